using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Resources;

namespace Sellerix.Probability.DAL.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class AddBaseItemSlot : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBaseItemSlot));
        
        string IMigrationMetadata.Id
        {
            get { return "201612011639040_AddBaseItemSlot"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}

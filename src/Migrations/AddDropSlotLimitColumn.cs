/*
 * Adds an optional string column DropSlotLimit to the slot table; existing rows get null, and Down
 * drops the column along with its data.
 */
using System;
using System.Data.Entity.Migrations;
namespace Sellerix.Probability.DAL.Migrations
{
    public partial class AddDropSlotLimitColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BaseItemSlots", "DropSlotLimit", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.BaseItemSlots", "DropSlotLimit");
        }
    }
}

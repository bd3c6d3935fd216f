/*
 * Creates the first schema: a table of drop chances and a table of custom parameters, with no link
 * between them; Down drops both.
 */
using System;
using System.Data.Entity.Migrations;

namespace Sellerix.Probability.DAL.Migrations
{
    public partial class Init : DbMigration
    {
        public override void Up()
        {
            // Id is an identity column, so the database assigns it; Value is the only nullable
            // column and holds a string, not a number.
            CreateTable(
                "dbo.BaseItemProbabilities",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        DropedBaseItemId = c.Int(nullable: false),
                        Slot = c.Short(nullable: false),
                        BaseItemId = c.Int(nullable: false),
                        Value = c.String(),
                        Probability = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Id has no identity flag, so every insert must supply its own short key.
            CreateTable(
                "dbo.CustomParameters",
                c => new
                    {
                        Id = c.Short(nullable: false),
                        Value = c.String(),
                        ChangedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.CustomParameters");
            DropTable("dbo.BaseItemProbabilities");
        }
    }
}

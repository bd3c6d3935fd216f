/*
 * Adds a slot table keyed by dropped item and slot, and links chance rows to it; Down undoes the
 * steps in reverse order.
 */
using System.Data.Entity.Migrations;
namespace Sellerix.Probability.DAL.Migrations
{
    public partial class AddBaseItemSlot : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.BaseItemSlots",
                c => new
                    {
                        DropedBaseItemId = c.Int(nullable: false),
                        Slot = c.Short(nullable: false),
                        Count = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.DropedBaseItemId, t.Slot });
            
            CreateIndex("dbo.BaseItemProbabilities", new[] { "DropedBaseItemId", "Slot" });
            // Every existing chance row must match a slot row before this runs, or adding the key
            // fails; deleting a slot row deletes its chance rows too.
            AddForeignKey("dbo.BaseItemProbabilities", new[] { "DropedBaseItemId", "Slot" }, "dbo.BaseItemSlots", new[] { "DropedBaseItemId", "Slot" }, cascadeDelete: true);
        }
        
        public override void Down()
        {
            // The key goes first because the slot table cannot be dropped while chance rows still
            // refer to it.
            DropForeignKey("dbo.BaseItemProbabilities", new[] { "DropedBaseItemId", "Slot" }, "dbo.BaseItemSlots");
            DropIndex("dbo.BaseItemProbabilities", new[] { "DropedBaseItemId", "Slot" });
            DropTable("dbo.BaseItemSlots");
        }
    }
}

/*
 * A slot row of dbo.BaseItemSlots, keyed by dropped item and slot.
 */
namespace Sellerix.Probability.DAL.Models
{
    public class BaseItemSlot
    {
        public int DropedBaseItemId { get; set; }
        public short Slot { get; set; }
        public int Count { get; set; }
        public string DropSlotLimit { get; set; }
    }
}

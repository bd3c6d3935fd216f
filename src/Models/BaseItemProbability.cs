/*
 * A drop chance row of dbo.BaseItemProbabilities, tied to its slot row by (DropedBaseItemId, Slot).
 */
namespace Sellerix.Probability.DAL.Models
{
    public class BaseItemProbability
    {
        public BaseItemProbability()
        {
        }

        public BaseItemProbability(int dropedBaseItemId, short slot, int baseItemId, string value, double probability,
                                   BaseItemSlot baseItemSlot)
        {
            Update(dropedBaseItemId, slot, baseItemId, value, probability, baseItemSlot);
        }

        public long Id { get; set; }
        public int DropedBaseItemId { get; set; }
        public short Slot { get; set; }
        public int BaseItemId { get; set; }
        public string Value { get; set; }
        public double Probability { get; set; }
        public BaseItemSlot BaseItemSlot { get; set; }

        /// <summary>
        /// Sets each non-null argument; a null one keeps the current value.
        /// </summary>
        public void Update(int? dropedBaseItemId, short? slot, int? baseItemId, string value, double? probability,
                           BaseItemSlot baseItemSlot)
        {
            DropedBaseItemId = dropedBaseItemId ?? DropedBaseItemId;
            Slot = slot ?? Slot;
            BaseItemId = baseItemId ?? BaseItemId;
            Value = value ?? Value;
            Probability = probability ?? Probability;
            BaseItemSlot = baseItemSlot ?? BaseItemSlot;
        }
    }
}

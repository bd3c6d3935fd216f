/*
 * The key of an item/level pair: an item id and its level string.
 */
namespace Sellerix.Probability.Common.Types
{
    public record BaseItemIdLevel(int BaseItemId, string Level);
}

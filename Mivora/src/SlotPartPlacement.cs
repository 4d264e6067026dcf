/*
 * Pure, stateless rule: any part index at or below zero, including a negative one such as -3,
 * gives cell 0; every positive index gives -1.
 */
namespace Mivora
{
// =====================================================================
//  SlotPartPlacement - where a part's cells sit inside its module's frame.
//
//  The anchor part (index 0 or below) is placed at cell 0; every other
//  part returns -1.
// =====================================================================
internal static class SlotPartPlacement
{
    internal static int PlacementCell(int partIndex)
    {
        return partIndex <= 0 ? 0 : -1;
    }
}
}

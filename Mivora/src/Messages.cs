/*
 * Values of the engine's message codes that the plug-in compares with. SlotGrowthStatus holds the
 * per-slot bytes of Session.GrowthSlotStatusBulk: 0 placed, 1 undetermined, 2 empty (the same
 * reading as GrowthSlotCounts.FromStatuses).
 */
namespace Mivora
{
    internal static class Messages
    {
        internal static class SlotGrowthStatus
        {
            /// <summary>The slot is neither placed nor empty yet.</summary>
            internal const byte Undetermined = 1;
        }
    }
}

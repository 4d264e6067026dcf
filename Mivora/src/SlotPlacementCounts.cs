/*
 * Tallies solved slots by outcome, with one AddSlot call per slot carrying that slot's counts.
 */
namespace Mivora
{
// =====================================================================
//  SlotPlacementCounts - categorise what each solved slot voxelised to.
// =====================================================================
internal struct SlotPlacementCounts
{
    internal int NotFittingModules;
    internal int NotFittingNoPlacement;
    internal int MissingPartialPlacement;
    internal int MissingNoPlacement;
    internal int MultiplePlacedModules;
    internal int EmptyModules;
    internal int Unresolved;
    internal int NonDeterministic;
    internal int Contradictory;

    /// <summary>
    /// Categories overlap: placed 0, missing 1, notFitting 1 raises NotFittingModules,
    /// NotFittingNoPlacement, MissingNoPlacement and Unresolved at once. AddSlot never changes
    /// NonDeterministic or Contradictory, and as a struct it must be called on a variable, not on a
    /// copy.
    /// </summary>
    internal void AddSlot(int placed, int missing, int notFitting, int empty)
    {
        if (empty > 0) EmptyModules++;
        if (placed > 1) MultiplePlacedModules++;
        if (notFitting > 0) NotFittingModules++;
        if (notFitting > 0 && placed == 0) NotFittingNoPlacement++;
        if (missing > 0 && placed > 0) MissingPartialPlacement++;
        if (missing > 0 && placed == 0) MissingNoPlacement++;
        if (placed == 0) Unresolved++;
    }
}
}

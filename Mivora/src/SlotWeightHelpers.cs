/*
 * Turns per-slot module weights into one flat array aligned with all slots' module names in order,
 * or null when every weight is exactly 1.
 */
using System.Collections.Generic;

namespace Mivora
{
// =====================================================================
//  Slot-weight flattening. Per-slot module weights are flattened parallel
//  to the flat module-name list; null when weights are all default (1.0f),
//  so the common unweighted case takes the no-weight fast path.
// =====================================================================
internal static class SlotWeightHelpers
{
    internal static float[] BuildFlatWeights(List<GH_Slot> slots, int totalNames)
    {
        bool hasCustomWeight = false;
        for (int s = 0; s < slots.Count && !hasCustomWeight; s++)
            for (int j = 0; j < slots[s].ModuleWeights.Count; j++)
                if (slots[s].ModuleWeights[j] != Config.DefaultModuleWeight) { hasCustomWeight = true; break; }
        if (!hasCustomWeight) return null;
        // totalNames must be at least the sum of all ModuleNames counts. Names past a slot's
        // weight list get 1: names [a,b] with weights [2], then names [c] with no weights, give
        // [2,1,1].
        float[] flat = new float[totalNames];
        int idx = 0;
        for (int s = 0; s < slots.Count; s++)
            for (int m = 0; m < slots[s].ModuleNames.Count; m++)
                { flat[idx] = m < slots[s].ModuleWeights.Count ? slots[s].ModuleWeights[m] : Config.DefaultModuleWeight; idx++; }
        return flat;
    }
}
}

/*
 * Where a previewed rule came from, as bit flags that callers test with &. None is a rule drawn
 * without a known origin, Direct a rule given on the input, and Rotation a rule the engine derived
 * for a rotation variant; rotation-derived curves are drawn dashed.
 */
using System;

namespace Mivora
{
    [Flags]
    internal enum RuleOrigin
    {
        None = 0,
        Direct = 1,
        Rotation = 2,
    }
}

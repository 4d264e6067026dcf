/*
 * Rebuilds a session from serialized engine state after narrowing each slot's allowed modules; on
 * failure it returns null and puts a message in error instead of throwing.
 */
namespace Mivora
{
// =====================================================================
//  SolvedAssemblySession - reconstruct an open session from a solved
//  assembly, restricted to the given per-slot allowed module names.
// =====================================================================
internal static class SolvedAssemblySession
{
    internal static Session Create(byte[] assemblyBytes,
                                  string[][] slotAllowedNames,
                                  out string error)
    {
        error = null;
        // Missing state is reported without calling the engine.
        if (assemblyBytes == null || assemblyBytes.Length == 0)
        {
            error = "Assembly carries no serialized engine state.";
            return null;
        }
        try
        {
            using (SoltanixAssembly asm = SoltanixAssembly.Deserialize(assemblyBytes))
            using (SoltanixAssembly restricted = asm.SetSlotsAllowed(slotAllowedNames))
                return Session.Create(restricted, unchecked((ulong)0), unchecked((ulong)0));
        }
        catch (SoltanixException mex)
        {
            error = "Solved state could not be reconstructed (" + mex.Message + ").";
            return null;
        }
    }
}
}

/*
 * Decides how a face address selects or resolves exposed faces; the address is a direction plus a
 * cell ordinal, where -1 means the whole side.
 */
namespace Mivora;

internal static class FaceAddressSelection
{
    internal static bool Covers(int direction, int ordinal, int candidateDirection, int candidateOrdinal)
    {
        // A candidate with no ordinal counts as cell 0, so Covers(2, 0, 2, -1) is true and
        // Covers(2, 1, 2, -1) is false. An address ordinal of -1 covers every cell of its
        // direction.
        var candidateCell = candidateOrdinal == -1 ? 0 : candidateOrdinal;
        return direction == candidateDirection &&
            (ordinal == -1 || ordinal == candidateCell);
    }

    internal static bool ResolvePrototype(
        int ordinal,
        int exposedCount,
        out int resolvedOrdinal,
        out string? error
    )
    {
        resolvedOrdinal = ordinal;
        error = null;
        if (ordinal < -1 || exposedCount < 0)
        {
            error = "The prototype face address is invalid.";
            return false;
        }
        if (ordinal == -1)
        {
            // An ordinal of -1 resolves only when exactly one face is exposed, and then it becomes
            // 0; with exposedCount 3 the caller must name the cell.
            if (exposedCount != 1)
            {
                error =
                    exposedCount == 0
                        ? "The prototype direction has no exposed face."
                        : "The prototype direction has several exposed faces; supply an exact cell ordinal.";
                return false;
            }
            resolvedOrdinal = 0;
        }
        else if (ordinal >= exposedCount)
        {
            error = "The prototype cell ordinal does not name an exposed face.";
            return false;
        }
        return true;
    }
}

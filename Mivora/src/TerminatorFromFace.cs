/*
 * Validates a face-ID wrapper and turns it into a terminator, giving the reason when it cannot.
 */
namespace Mivora
{
    /// <summary>
    /// Builds a GH_Terminator from the output of the Terminator (Face) component.
    /// </summary>
    internal static class TerminatorFromFace
    {
        /// <summary>
        /// Attempt to build a GH_Terminator from a GH_FaceId wrapper (the per-item
        /// output of Terminator (Face)). Returns false with a diagnostic message
        /// on null, invalid, or out-of-range input.
        /// </summary>
        internal static bool TryCreate(GH_FaceId faceId, out GH_Terminator terminator, out string errorMessage)
        {
            // Both outputs are cleared first. On failure, terminator is null and errorMessage
            // holds either the fixed wrapper message or the candidate's own IsValidWhyNot text.
            terminator = null;
            errorMessage = null;

            if (faceId == null || !faceId.IsValid)
            {
                errorMessage = "Face is null or invalid.";
                return false;
            }

            var candidate = new GH_Terminator(faceId.GH_ModuleName, faceId.GH_FaceIndex);
            if (!candidate.IsValid)
            {
                errorMessage = candidate.IsValidWhyNot;
                return false;
            }

            terminator = candidate;
            return true;
        }
    }
}

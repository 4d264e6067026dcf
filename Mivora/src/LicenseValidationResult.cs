/*
 * Carries the outcome of one licence validation: whether it succeeded, the message to show, and
 * the licence type the server confirmed (null unless the validation succeeded).
 */
namespace Mivora
{
    internal class LicenseValidationResult
    {
        internal bool Success { get; set; }

        internal string Message { get; set; }

        // "free", "annual", "edu" or "lifetime"; null when no licence was confirmed.
        internal string LicenseType { get; set; }
    }
}

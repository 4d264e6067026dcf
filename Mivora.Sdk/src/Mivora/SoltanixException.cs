/*
 * Exception carrying a result code and JSON error text; only code in its own assembly can create
 * or fill it.
 */
namespace Mivora
{
    public class SoltanixException : System.Exception
    {
        internal Soltanix.SoltanixResult Result;

        /// <summary>
        /// Starts empty rather than null when no JSON is set.
        /// </summary>
        public string StructuredErrorJson { get; internal set; } = string.Empty;

        internal SoltanixException(Soltanix.SoltanixResult result, string message) : base(message)
        {
            Result = result;
        }
    }
}

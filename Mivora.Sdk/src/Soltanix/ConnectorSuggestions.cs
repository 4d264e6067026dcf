/*
 * Declares interop structs for connector suggestions: an opaque pointer handle, and one suggestion
 * holding two names as byte pointer and length pairs, plus face and kind bytes.
 */
using System;

namespace Soltanix
{
    internal struct ConnectorSuggestionsHandle
    {
        public IntPtr Item1;
    }

    internal unsafe struct FfiConnectorSuggestion
    {
        /// <summary>
        /// Structs use sequential layout by default, so reordering these fields changes the memory
        /// layout each suggestion is read with.
        /// </summary>
        public byte* module_name_ptr;
        public UIntPtr module_name_len;
        public byte face;
        public byte* connector_name_ptr;
        public UIntPtr connector_name_len;
        public byte kind;
    }
}

/*
 * Represents a compatibility rule between two connector names, with four rotation flags, one per
 * quarter turn of the target. Instances come from the constructors, from CastFrom parsing the
 * exact text that ToString emits, or from Read loading what Write stored. All three paths fill the
 * same three fields. IsValid and IsValidWhyNot run the same checks, and ToString and CastTo fall
 * back to the reason text when the pair is invalid. Equals and GetHashCode treat the two names as
 * an unordered pair but keep the flag order.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;

namespace Mivora
{
    /// <summary>
    /// A connector compatibility relation between two connector names.
    ///
    /// Format version history:
    ///   2 — Stores the four CompatibleRotation flags (keys 0, 90, 180 and 270).
    ///
    /// Other format versions are rejected on read.
    /// </summary>
    public class GH_ConnectorPair : IGH_Goo, GH_ISerializable
    {
        // ----- State -----------------------------------------------------
        private string _sourceConnectorName;
        /// <summary>
        /// The string constructor and CastFrom lowercase and trim both names, so 'Wall ' and 'wall'
        /// end up equal under the ordinal comparisons that Equals and GetHashCode use.
        /// </summary>
        private string _targetConnectorName;

        /// <summary>
        /// Length-4 array of rotation flags. Index n corresponds to n * 90 degrees
        /// of target rotation.
        /// </summary>
        private bool[] _compatibleRotations;

        // ----- Construction ----------------------------------------------

        public GH_ConnectorPair()
        {
            // A default instance has empty names and all flags false, so it stays invalid until
            // CastFrom or Read fills it.
            _sourceConnectorName = "";
            _targetConnectorName = "";
            _compatibleRotations = new bool[4];
        }

        public GH_ConnectorPair(string sourceConnectorName, string targetConnectorName, bool[] compatibleRotations)
        {
            _sourceConnectorName = (sourceConnectorName ?? "").ToLowerInvariant().Trim();
            _targetConnectorName = (targetConnectorName ?? "").ToLowerInvariant().Trim();
            // The array is cloned so later changes by the caller do not reach this pair. A null
            // array stays null and its length is not checked here; IsValid rejects both cases.
            _compatibleRotations = compatibleRotations == null ? null : (bool[])compatibleRotations.Clone();
        }

        public GH_ConnectorPair(GH_ConnectorPair other)
        {
            _sourceConnectorName = other._sourceConnectorName;
            _targetConnectorName = other._targetConnectorName;
            // Duplicate uses this constructor. The immutable strings are shared, while the flag
            // array is cloned so the two instances never share one array.
            _compatibleRotations = other._compatibleRotations == null ? null : (bool[])other._compatibleRotations.Clone();
        }

        // ----- Properties --------------------------------------------------

        public string SourceConnectorName
        {
            get { return _sourceConnectorName; }
        }

        public string TargetConnectorName
        {
            get { return _targetConnectorName; }
        }

        public bool[] CompatibleRotations
        {
            // Each call returns a copy, so a caller that edits the result cannot change this
            // pair's flags.
            get { return _compatibleRotations == null ? null : (bool[])_compatibleRotations.Clone(); }
        }

        // ----- IGH_Goo interface -------------------------------------------

        public bool IsValid
        {
            get
            {
                // These checks must stay in step with IsValidWhyNot, which runs them in the same
                // order and reports the first one that fails.
                return !string.IsNullOrEmpty(_sourceConnectorName)
                    && !string.IsNullOrEmpty(_targetConnectorName)
                    && !SoltanixNative.ConnectorNameIsReserved(_sourceConnectorName)
                    && !SoltanixNative.ConnectorNameIsReserved(_targetConnectorName)
                    && _compatibleRotations != null
                    && _compatibleRotations.Length == 4
                    && (_compatibleRotations[0] || _compatibleRotations[1]
                        || _compatibleRotations[2] || _compatibleRotations[3]);
            }
        }

        public string IsValidWhyNot
        {
            get
            {
                if (string.IsNullOrEmpty(_sourceConnectorName)) return "Source connector name is empty.";
                if (string.IsNullOrEmpty(_targetConnectorName)) return "Target connector name is empty.";
                if (SoltanixNative.ConnectorNameIsReserved(_sourceConnectorName))
                    return "Source connector name contains a reserved character or sequence.";
                if (SoltanixNative.ConnectorNameIsReserved(_targetConnectorName))
                    return "Target connector name contains a reserved character or sequence.";
                if (_compatibleRotations == null || _compatibleRotations.Length != 4)
                    return "Exactly four compatible rotation flags are required.";
                if (!(_compatibleRotations[0] || _compatibleRotations[1]
                       || _compatibleRotations[2] || _compatibleRotations[3]))
                    return "At least one compatible rotation must be enabled.";
                return "Connector Pair is valid.";
            }
        }

        public string TypeName
        {
            get { return "Soltanix 3 Connector Pair"; }
        }

        public string TypeDescription
        {
            get { return "Declares that two connector types can connect across opposing faces."; }
        }

        // The text form is also parsed back by CastFrom. Do NOT reformat casually.
        public override string ToString()
        {
            // An invalid pair prints its reason text instead, and since none of those texts
            // contains a colon, CastFrom rejects them. For source 'a', target 'b' and flags
            // {true,false,true,false}, the result is 'a -> b : 1,0,1,0'.
            if (!IsValid)
                return IsValidWhyNot;
            return _sourceConnectorName + " -> " + _targetConnectorName + " : " +
                string.Join(",", Array.ConvertAll(_compatibleRotations, flag => flag ? "1" : "0"));
        }

        // Semantic equality: A->B is equal to B->A. Flag sets must match in order.
        public override bool Equals(object obj)
        {
            GH_ConnectorPair other = obj as GH_ConnectorPair;
            if (other == null)
                return false;
            // 'a -> b : 1,0,0,0' equals 'b -> a : 1,0,0,0' because the names match when swapped.
            // The flags are compared index by index and are not remapped for the swap.
            bool sameOrder =
                _sourceConnectorName == other._sourceConnectorName &&
                _targetConnectorName == other._targetConnectorName;
            bool swappedOrder =
                _sourceConnectorName == other._targetConnectorName &&
                _targetConnectorName == other._sourceConnectorName;
            if (!sameOrder && !swappedOrder)
                return false;
            return EqualsFlags(_compatibleRotations, other._compatibleRotations);
        }

        private static bool EqualsFlags(bool[] a, bool[] b)
        {
            // Two null arrays count as equal, and a null array never equals a non-null one.
            if (a == null || b == null) return a == b;
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Compute hash to match Equals: canonical name set (A->B == B->A).
            int hash = -1802172230;
            // Canonical order: lower string comes first.
            bool sortedAsSource = string.CompareOrdinal(_sourceConnectorName, _targetConnectorName) <= 0;
            // Hashing the ordinally smaller name first makes the hash independent of order. For
            // 'b' -> 'a', sortedAsSource is false, so 'a' is hashed before 'b', exactly as for 'a'
            // -> 'b'.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(
                sortedAsSource ? _sourceConnectorName : _targetConnectorName);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(
                sortedAsSource ? _targetConnectorName : _sourceConnectorName);
            // Flags are mixed in by index, as Equals compares them without reordering, and a null
            // array adds nothing.
            if (_compatibleRotations != null) {
                foreach (bool f in _compatibleRotations) {
                    hash = hash * -1521134295 + f.GetHashCode();
                }
            }
            return hash;
        }

        public IGH_Goo Duplicate()
        {
            return new GH_ConnectorPair(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public bool CastFrom(object inputData)
        {
            if (inputData == null)
                return false;

            // Only an object whose runtime type is exactly GH_String is parsed. Anything else,
            // including derived types, falls through to return false.
            if (inputData.GetType() == typeof(GH_String))
            {
                string s = ((GH_String)inputData).Value;
                if (s == null)
                    return false;
                // The text must follow the ToString layout 'source -> target : f0,f1,f2,f3'. A
                // name containing ':' or '->' changes the part counts, so the text is rejected.
                string[] colonParts = s.Trim().Split(new char[]{':'});
                if (colonParts.Length != 2)
                    return false;
                string[] arrowParts = colonParts[0].Split(new string[]{"->"}, StringSplitOptions.None);
                if (arrowParts.Length != 2)
                    return false;
                string[] rotParts = colonParts[1].Split(new char[]{','});
                if (rotParts.Length != 4)
                    return false;

                bool[] flags = new bool[4];
                for (int i = 0; i < rotParts.Length; i++) {
                    string t = rotParts[i].Trim();
                    // Each flag must be exactly '0' or '1' after trimming, so 'true' or '2' fails
                    // the cast.
                    if (t != "0" && t != "1")
                        return false;
                    flags[i] = (t == "1");
                }
                // Parsing goes into a temporary pair so the constructor can lowercase and trim the
                // names (' Wall ' becomes 'wall') and IsValid can check the result before this
                // instance changes.
                var testGoo = new GH_ConnectorPair(arrowParts[0], arrowParts[1], flags);
                if (!testGoo.IsValid)
                    return false;
                // This instance changes only after every check has passed; any failure above
                // leaves its previous state as it was.
                _sourceConnectorName = testGoo._sourceConnectorName;
                _targetConnectorName = testGoo._targetConnectorName;
                _compatibleRotations = testGoo._compatibleRotations;
                return true;
            }

            return false;
        }

        public bool CastTo<T>(out T target)
        {
            // Both text targets use ToString, so an invalid pair casts to its reason text rather
            // than to text CastFrom can parse.
            if (typeof(T) == typeof(string))
            {
                target = (T)(object)this.ToString();
                return true;
            }
            if (typeof(T) == typeof(GH_String))
            {
                target = (T)(object)new GH_String(this.ToString());
                return true;
            }

            target = default(T);
            return false;
        }

        public object ScriptVariable()
        {
            return this;
        }

        // ----- GH_ISerializable ----------------------------------------------
        // FormatVersion = 2. Any other version is rejected on read.

        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Only exactly four flags are written, because Read always reads four.
            if (_compatibleRotations == null || _compatibleRotations.Length != 4) {
                throw new InvalidDataException("Exactly four compatible rotation flags are required.");
            }
            writer.SetInt32("FormatVersion", 2);
            writer.SetString("SourceConnectorName", _sourceConnectorName);
            writer.SetString("TargetConnectorName", _targetConnectorName);
            for (int i = 0; i < 4; i++) {
                // The keys are 'CompatibleRotation0', 'CompatibleRotation90',
                // 'CompatibleRotation180' and 'CompatibleRotation270', built as index times 90.
                // Read builds the same keys in the same loop.
                writer.SetBoolean("CompatibleRotation" + (i * 90).ToString(), _compatibleRotations[i]);
            }
            return true;
        }

        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A missing version key makes Read return false, while a version other than 2 throws.
            if (!reader.ItemExists("FormatVersion"))
                return false;
            int version = reader.GetInt32("FormatVersion");
            if (version != 2) {
                throw new InvalidDataException(string.Format(
                    "Unsupported GH_ConnectorPair format version {0}. Expected 2.",
                    version));
            }
            bool[] flags = new bool[4];
            for (int i = 0; i < 4; i++) {
                flags[i] = reader.GetBoolean("CompatibleRotation" + (i * 90).ToString());
            }
            // Names are assigned exactly as stored, without the constructor's lowercase-and-trim
            // step.
            _sourceConnectorName = reader.GetString("SourceConnectorName");
            _targetConnectorName = reader.GetString("TargetConnectorName");
            _compatibleRotations = flags;
            return true;
        }
    }
}

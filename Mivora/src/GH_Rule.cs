/*
 * Stores a connection rule as two module faces, each with a module name, a face index and a cell
 * ordinal, kept as plain fields. Every public way of building a rule sends the two face ids
 * through HostInterop.Rule and copies the engine's normalized values back; ToEngineRule and the
 * SourceFaceId and TargetFaceId properties rebuild the richer objects on demand. Equality, hashing
 * and ordering all treat a rule and its reversed copy as the same. Text casting parses the "A:i ->
 * B:j" and "A:i -> B" forms. Documents save the engine's rule bytes, and an older field-based
 * format can still be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using GH_ModuleNamelib = Mivora.GH_ModuleName;

namespace Mivora
{
    public class GH_Rule : IGH_Goo, GH_IO.GH_ISerializable, IComparable<GH_Rule>
    {
        private string _srcModule;
        private int _srcFace;
        private string _tgtModule;
        private int _tgtFace;
        /// <summary>
        /// Cell ordinals come from the engine together with the face indices and are part of
        /// equality and of both saved formats.
        /// </summary>
        private int _srcOrdinal;
        private int _tgtOrdinal;

        #region Constructors

        public GH_Rule(GH_ModuleNamelib sourceModuleName, GH_FaceIndex sourceFaceIndex, GH_ModuleNamelib targetModuleName, GH_FaceIndex targetFaceIndex)
        {
            SetFromFaceIds(new GH_FaceId(sourceModuleName, sourceFaceIndex), new GH_FaceId(targetModuleName, targetFaceIndex));
        }

        public GH_Rule()
        {
            // Every field set to empty or -1 makes IsValid false, because the face range check
            // fails.
            _srcModule = "";
            _srcFace = -1;
            _tgtModule = "";
            _tgtFace = -1;
            _srcOrdinal = -1;
            _tgtOrdinal = -1;
        }

        public GH_Rule(GH_FaceId sourceFaceId, GH_FaceId targetFaceId)
        {
            // The face ids are copied before they reach the engine, so the caller's objects are
            // never passed to it directly.
            SetFromFaceIds(new GH_FaceId(sourceFaceId), new GH_FaceId(targetFaceId));
        }

        /// <summary>
        /// Raw field copy with no engine round trip; only Duplicate uses it, and it keeps values
        /// that were already normalized.
        /// </summary>
        private GH_Rule(string sourceModule, int sourceFace, int sourceOrdinal, string targetModule, int targetFace, int targetOrdinal)
        {
            _srcModule = sourceModule;
            _srcFace = sourceFace;
            _srcOrdinal = sourceOrdinal;
            _tgtModule = targetModule;
            _tgtFace = targetFace;
            _tgtOrdinal = targetOrdinal;
        }

        private void SetFromFaceIds(GH_FaceId sourceFaceId, GH_FaceId targetFaceId)
        {
            // The engine rule is disposed as soon as its six values have been copied, so the
            // instance never holds a native object.
            using (var rule = HostInterop.Rule(sourceFaceId, targetFaceId)) {
                _srcModule = rule.SourceModule;
                _srcFace = rule.SourceFaceIndex;
                _srcOrdinal = rule.SourceCellOrdinal;
                _tgtModule = rule.TargetModule;
                _tgtFace = rule.TargetFaceIndex;
                _tgtOrdinal = rule.TargetCellOrdinal;
            }
        }

        internal Rule ToEngineRule()
        {
            // Each call creates a new engine rule that the caller owns and must dispose, as Write
            // does with a using block.
            return HostInterop.Rule(SourceFaceId, TargetFaceId);
        }

        private static GH_FaceIndex FaceIndexOf(int face, int ordinal)
        {
            return new GH_FaceIndex(face) { CellOrdinal = ordinal };
        }

        #endregion

        public GH_FaceId SourceFaceId
        {
            get
            {
                // A new GH_ModuleName is built on every access, so the stored name goes through
                // ParseString again each time.
                return new GH_FaceId(new GH_ModuleNamelib(_srcModule), FaceIndexOf(_srcFace, _srcOrdinal));
            }
        }

        public GH_FaceId TargetFaceId
        {
            get
            {
                return new GH_FaceId(new GH_ModuleNamelib(_tgtModule), FaceIndexOf(_tgtFace, _tgtOrdinal));
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) {
                return false;
            }

            // An exact type match is required, so a subclass instance never equals a GH_Rule.
            if (obj.GetType() != typeof(GH_Rule)) {
                return false;
            }

            GH_Rule typedObj = (GH_Rule)obj;

            bool isSame = _srcModule == typedObj._srcModule && _srcFace == typedObj._srcFace && _srcOrdinal == typedObj._srcOrdinal
                          && _tgtModule == typedObj._tgtModule && _tgtFace == typedObj._tgtFace && _tgtOrdinal == typedObj._tgtOrdinal;

            // Reversed match: "a:0 -> b:1" equals "b:1 -> a:0" because each side matches the
            // other's opposite side, ordinals included.
            bool isReversed = _srcModule == typedObj._tgtModule && _srcFace == typedObj._tgtFace && _srcOrdinal == typedObj._tgtOrdinal
                              && _tgtModule == typedObj._srcModule && _tgtFace == typedObj._srcFace && _tgtOrdinal == typedObj._srcOrdinal;

            // Check the equality of the pairs: Source == Target && Target == Source
            return isSame || isReversed;
        }

        #region Required

        public bool IsValid
        {
            get
            {
                // Checks only that both names are present and both faces are in the range 0
                // through 5; it does not parse names or consult the engine.
                return !string.IsNullOrEmpty(_srcModule) && _srcFace >= 0 && _srcFace <= 5
                       && !string.IsNullOrEmpty(_tgtModule) && _tgtFace >= 0 && _tgtFace <= 5;
            }
        }

        public bool IsOpposingFaces
        {
            get
            {
                var src = SourceFaceId;
                var trg = TargetFaceId;
                // An invalid face on either side gives false rather than comparing directions.
                if (src.IsValid && trg.IsValid) {
                    return src.Direction.IsOpposite(trg.Direction);
                }

                return false;
            }
        }

        public string IsValidWhyNot
        {
            get
            {
                // Reports on the face ids rather than the range checks in IsValid, and returns a
                // "valid" message when both faces pass.
                GH_FaceId src = SourceFaceId;
                GH_FaceId trg = TargetFaceId;
                if (!src.IsValid) {
                    return "Source Face of " + this + " is invalid: " + src.IsValidWhyNot + ".";
                }
                if (!trg.IsValid) {
                    return "Target Face of " + this + " is invalid: " + trg.IsValidWhyNot + ".";
                }

                return "Rule " + this + " is valid.";
            }
        }

        public string TypeName => "Soltanix 3 Rule";

        public string TypeDescription => "Soltanix 3 Connection rule.";

        #endregion

        public override string ToString()
        {
            return string.Format("{0} -> {1}", SourceFaceId, TargetFaceId);
        }

        /// <summary>
        /// Names are collected into a set so that each lookup is a hash check; duplicate modules
        /// collapse into one entry.
        /// </summary>
        public bool IsValidWithModules(IEnumerable<GH_Module> modules)
        {
            // To hashset
            HashSet<GH_ModuleNamelib> moduleNames = new HashSet<GH_ModuleNamelib>();
            foreach (GH_Module module in modules) {
                moduleNames.Add(module.GH_ModuleName);
            }

            return IsValidWithModuleNames(moduleNames);
        }

        public bool IsValidWithModuleNames(HashSet<GH_ModuleNamelib> moduleNames)
        {
            // Membership uses GH_ModuleName equality, so a name matches only when both its text
            // and its validity agree.
            return moduleNames.Contains(SourceFaceId.GH_ModuleName)
                   && moduleNames.Contains(TargetFaceId.GH_ModuleName);
        }

        public int CompareTo(GH_Rule other)
        {
            if (other == null) {
                return 1;
            }

            // Checking Equals first makes a rule and its reversed copy compare as 0 before any
            // sorting key is examined.
            if (Equals(other)) {
                return 0;
            }

            GH_FaceId tMinSource;
            GH_FaceId tMinTarget;

            GH_FaceId tMaxSource;
            GH_FaceId tMaxTarget;

            GH_FaceId source = SourceFaceId;
            GH_FaceId target = TargetFaceId;
            GH_FaceId otherSource = other.SourceFaceId;
            GH_FaceId otherTarget = other.TargetFaceId;

            // Puts each rule into a canonical order: the face with the smaller ordinal name comes
            // first, and on equal names the smaller face index; "b:1 -> a:0" becomes (a:0, b:1).
            int sourceNameCmp = string.Compare(source.GH_ModuleName.Name, target.GH_ModuleName.Name, StringComparison.Ordinal);
            if (sourceNameCmp < 0 || sourceNameCmp == 0 && source.GH_FaceIndex.IntIndex <= target.GH_FaceIndex.IntIndex) {
                tMinSource = source;
                tMinTarget = target;
            }
            else {
                tMinSource = target;
                tMinTarget = source;
            }

            sourceNameCmp = string.Compare(otherSource.GH_ModuleName.Name, otherTarget.GH_ModuleName.Name, StringComparison.Ordinal);
            if (sourceNameCmp < 0 || sourceNameCmp == 0 && otherSource.GH_FaceIndex.IntIndex <= otherTarget.GH_FaceIndex.IntIndex) {
                tMaxSource = otherSource;
                tMaxTarget = otherTarget;
            }
            else {
                tMaxSource = otherTarget;
                tMaxTarget = otherSource;
            }

            // The canonical pairs are compared by first name, second name, first face index, then
            // second face index.
            int cmp = string.Compare(tMinSource.GH_ModuleName.Name, tMaxSource.GH_ModuleName.Name, StringComparison.Ordinal);
            if (cmp == 0) {
                cmp = string.Compare(tMinTarget.GH_ModuleName.Name, tMaxTarget.GH_ModuleName.Name, StringComparison.Ordinal);
                if (cmp == 0) {
                    cmp = tMinSource.GH_FaceIndex.CompareTo(tMaxSource.GH_FaceIndex);
                    if (cmp == 0) {
                        cmp = tMinTarget.GH_FaceIndex.CompareTo(tMaxTarget.GH_FaceIndex);
                    }
                }
            }

            return cmp;
        }

        public override int GetHashCode()
        {
            // Ordinals are left out of the hash; since Equals compares every field, equal rules
            // still hash the same.
            int sourceHash = EqualityComparer<string>.Default.GetHashCode(_srcModule) * -1521134295 + _srcFace;
            int targetHash = EqualityComparer<string>.Default.GetHashCode(_tgtModule) * -1521134295 + _tgtFace;

            // Taking the min and max makes the result independent of direction: swapping source
            // and target only swaps the two partial hashes.
            int minHash = Math.Min(sourceHash, targetHash);
            int maxHash = Math.Max(sourceHash, targetHash);

            return minHash * -1521134295 + maxHash;
        }

        public IGH_Goo Duplicate() { return new GH_Rule(_srcModule, _srcFace, _srcOrdinal, _tgtModule, _tgtFace, _tgtOrdinal); }

        public IGH_GooProxy EmitProxy() { return null; }

        public bool CastFrom(object inputData)
        {
            if (inputData == null) {
                return false;
            }

            if (inputData.GetType() == typeof(GH_String)) {
                string inputRule = ((GH_String)inputData).Value;
                if (inputRule == null) {
                    return false;
                }

                // A String rule has two states:
                // - "ModuleNameA:FaceIndex -> ModuleNameB:FaceIndex"
                // - "ModuleNameA:FaceIndex -> ModuleNameB"
                if (inputRule.Contains(":") && inputRule.Contains("->")) {
                    // "A:2 -> B" splits into "A:2 " and " B"; a second arrow gives three parts and
                    // the cast fails.
                    string[] fromTo = inputRule.Split(new string[] { "->" }, StringSplitOptions.None);
                    if (fromTo.Length != 2) {
                        return false;
                    }

                    string[] fromName = fromTo[0].Split(':');
                    string[] toName = fromTo[1].Split(':');

                    if (fromName.Length == 0 || toName.Length == 0) {
                        return false;
                    }

                    // At least one side must carry exactly one face index.
                    if (fromName.Length != 2 && toName.Length != 2) {
                        return false;
                    }

                    // Arrange the side with the face index in front of the arrow.
                    if (fromName.Length != 2 && toName.Length == 2) {
                        var swap = fromName;
                        fromName = toName;
                        toName = swap;
                    }

                    string sourceName = fromName[0].Trim();
                    string sourceIndex = fromName[1].Trim();

                    GH_FaceIndex sourceFace = new GH_FaceIndex();
                    // Errors in parsing the face index turn into a failed cast instead of escaping
                    // to Grasshopper.
                    try {
                        if (!sourceFace.CastFrom(sourceIndex)) {
                            return false;
                        }
                    }
                    catch {
                        return false;
                    }

                    string targetName = toName[0].Trim();
                    GH_FaceIndex targetFace = new GH_FaceIndex();

                    switch (toName.Length) {
                        case 1: // No specified target face index.
                            // Without a target index, the target face is the opposite of the
                            // source face: "A:2 -> B" connects to B's opposite face.
                            targetFace = sourceFace.GetOpposite();
                            break;
                        case 2: // Specified target face index.
                            string targetIndex = toName[1].Trim();
                            try {
                                if (!targetFace.CastFrom(targetIndex)) {
                                    return false;
                                }
                            }
                            catch {
                                return false;
                            }

                            break;
                        default:
                            return false;
                    }

                    GH_ModuleNamelib nameSource = new GH_ModuleNamelib(sourceName);
                    GH_ModuleNamelib nameTarget = new GH_ModuleNamelib(targetName);
                    GH_FaceId idSource = new GH_FaceId(nameSource, sourceFace);
                    GH_FaceId idTarget = new GH_FaceId(nameTarget, targetFace);

                    if (!idSource.IsValid || !idTarget.IsValid) {
                        return false;
                    }

                    // Only face ids that passed validation reach the engine, and the final result
                    // is the range check on the fields it wrote back.
                    SetFromFaceIds(idSource, idTarget);
                    return IsValid;
                }

                return false;
            }

            return false;
        }

        internal bool UsesFaceId(GH_FaceId faceId)
        {
            return SourceFaceId.Equals(faceId) || TargetFaceId.Equals(faceId);
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(string)) {
                // The cast through object is needed before converting to the generic T.
                target = (T)(object)ToString();
                return true;
            }

            if (typeof(T) == typeof(GH_String)) {
                target = (T)(object)new GH_String(ToString());
                return true;
            }

            target = default(T);
            return false;
        }

        public object ScriptVariable() { return this; }

        public bool Write(GH_IWriter writer)
        {
            // Version 2 saves only the engine's serialized rule; Read still accepts the
            // field-based version 1.
            writer.SetInt32("FormatVersion", 2);

            using (var rule = ToEngineRule()) {
                writer.SetByteArray("EngineData", rule.Serialize());
            }

            return true;
        }

        public bool Read(GH_IReader reader)
        {
            // Missing version data means this is not a rule record, so the method fails without
            // throwing.
            if (!reader.ItemExists("FormatVersion")) {
                return false;
            }

            int formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion == 1) {
                // Version 1 stored names and face indices as separate fields, and they are rebuilt
                // through the engine just like new rules.
                GH_ModuleNamelib sourceModuleName = new GH_ModuleNamelib(reader.GetString("SourceModuleName"));
                GH_ModuleNamelib targetModuleName = new GH_ModuleNamelib(reader.GetString("TargetModuleName"));
                GH_FaceId sourceFaceId = new GH_FaceId(sourceModuleName, new GH_FaceIndex(reader.GetInt32("SourceFaceIndex")));
                GH_FaceId targetFaceId = new GH_FaceId(targetModuleName, new GH_FaceIndex(reader.GetInt32("TargetFaceIndex")));
                SetFromFaceIds(sourceFaceId, targetFaceId);
            }
            else if (formatVersion == 2) {
                // Format version 2 writes the engine's rule bytes.
                using (var rule = Rule.Deserialize(reader.GetByteArray("EngineData"))) {
                    _srcModule = rule.SourceModule;
                    _srcFace = rule.SourceFaceIndex;
                    _srcOrdinal = rule.SourceCellOrdinal;
                    _tgtModule = rule.TargetModule;
                    _tgtFace = rule.TargetFaceIndex;
                    _tgtOrdinal = rule.TargetCellOrdinal;
                }
            }
            else {
                // Versions other than 1 and 2 throw instead of returning false, so a file with an
                // unknown format is reported rather than silently skipped.
                throw new InvalidDataException(
                    $"Unsupported {nameof(GH_Rule)} format version {formatVersion}. Expected 1 or 2.");
            }

            return true;
        }
    }
}

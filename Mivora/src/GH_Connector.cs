/*
 * Wraps a connector (a name placed on one module face with a quarter-turn rotation and a cell
 * ordinal) as a Grasshopper value that checks itself, parses and prints the text form
 * name#rot-angle@module:face, and saves with documents. Name, module, face and rotation pass
 * through the native engine's Connector on construction, cast and load. The cell ordinal is kept
 * beside it and written under its own key. The static preview part groups connectors by the module
 * cell face they cover and asks the native engine for arrow and label geometry per group. It
 * collects colored lines and text that DrawPreviewWires then renders.
 */
using _Environment = System.Environment;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Mivora.Sdk;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

#region class GH_Connector

namespace Mivora
{

    /// <summary>
    /// class <c>GH_Connector</c>
    /// </summary>
    public class GH_Connector : IGH_Goo, GH_ISerializable
    {

        #region private members

        private string _name;
        private string _moduleName;
        private int _faceIndex;
        private int _rotation;
        /// <summary>
        /// Not part of the engine connector, so Write and Read carry it under a separate key, and
        /// the constructors set it after the engine round-trip.
        /// </summary>
        private int _cellOrdinal;

        /// <summary>
        /// Estimated character width as a fraction of text height, used to guess a label's width
        /// from its length for centering and fitting.
        /// </summary>
        private const double CharWidthRatio = 0.6;
        /// <summary>
        /// The name-label block may span faceSize * 2 * 0.15, that is 0.3 of the smaller face side.
        /// </summary>
        private const double NameSquareHalf = 0.15;
        /// <summary>
        /// A row of name labels takes 1.2 label heights unless the block limit forces it tighter.
        /// </summary>
        private const double NameRowSpacing = 1.2;

        // Schema v4: format-version tag, cell ordinal carried alongside the engine bytes
        private const int FormatVersion = 4;

        #endregion private members

        #region ctor

        /// <summary>
        /// Empty instance, as Grasshopper requires a parameterless constructor.
        /// </summary>
        public GH_Connector()
        {
            _name = "";
            _moduleName = "";
            _faceIndex = 0;
            _rotation = 0;
            // With an empty name and module this instance reports itself invalid until CastFrom or
            // Read fills it.
            _cellOrdinal = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_Connector"/> class.
        /// </summary>
        public GH_Connector(string name, GH_ModuleName moduleName, GH_FaceIndex faceIndex, int rotation)
        {
            // The name is lowercased and trimmed, then the engine builds the connector, and the
            // fields are taken back from it rather than from the arguments.
            SetFromParts(NormalizeName(name), moduleName.Name, faceIndex.IntIndex, rotation);
            _cellOrdinal = faceIndex.CellOrdinal;
        }

        /// <summary>
        /// Internal ctor that skips normalization (source already normalized).
        /// </summary>
        private GH_Connector(string name, string moduleName, int faceIndex, int cellOrdinal, int rotation)
        {
            _name = name;
            _moduleName = moduleName;
            _faceIndex = faceIndex;
            _cellOrdinal = cellOrdinal;
            _rotation = rotation;
        }

        private void SetFromParts(string name, string moduleName, int faceIndex, int rotation)
        {
            // The engine object is disposed at the end of the method; only its read-back values
            // are kept.
            using var engine = Connector.Create(name, moduleName, faceIndex, rotation);
            _name = engine.Name;
            _moduleName = engine.ModuleName;
            _faceIndex = engine.FaceIndex;
            _rotation = engine.Rotation;
        }

        /// <summary>
        /// Rebuilds a fresh engine connector from the fields without the cell ordinal; callers own
        /// it and dispose it, as Write does.
        /// </summary>
        internal Connector ToEngineConnector()
            => Connector.Create(_name, _moduleName, _faceIndex, _rotation);

        #endregion ctor

        #region public properties

        public string Name => _name;

        public GH_ModuleName ModuleName => new GH_ModuleName(_moduleName);

        /// <summary>
        /// A new GH_FaceIndex is built on each read, so changing the returned value does not touch
        /// this connector.
        /// </summary>
        public GH_FaceIndex FaceIndex => new GH_FaceIndex(_faceIndex) { CellOrdinal = _cellOrdinal };

        public int Rotation => _rotation;

        public bool IsValid
        {
            get
            {
                // Checks run in the same order as IsValidWhyNot, so that property names the first
                // check that fails here.
                if (string.IsNullOrEmpty(_name)) return false;
                if (SoltanixNative.ConnectorNameIsReserved(_name)) return false;
                if (string.IsNullOrEmpty(_moduleName)) return false;
                // Only face indices 0 to 5 and the four quarter-turn angles in degrees pass.
                if (_faceIndex < 0 || _faceIndex > 5) return false;
                return _rotation == 0 || _rotation == 90 || _rotation == 180 || _rotation == 270;
            }
        }

        public string IsValidWhyNot
        {
            get
            {
                if (string.IsNullOrEmpty(_name)) return $"Connector name is empty.";
                if (SoltanixNative.ConnectorNameIsReserved(_name)) return $"Connector name contains a reserved character or sequence.";
                if (string.IsNullOrEmpty(_moduleName)) return $"Module name is invalid.";
                if (_faceIndex < 0 || _faceIndex > 5) return $"Face index is invalid.";
                if (_rotation != 0 && _rotation != 90 && _rotation != 180 && _rotation != 270)
                    return $"Rotation {_rotation} is not one of 0, 90, 180, 270.";
                return "Connector is valid.";
            }
        }

        public string TypeName => "Soltanix 3 Connector";

        public string TypeDescription => "A named, rotation-aware interface placed on a specific module face.";

        #endregion public properties

        #region public methods

        public override string ToString()
        {
            // An invalid connector prints its reason instead, so CastTo to text yields the reason
            // text too.
            if (!IsValid) return IsValidWhyNot;
            // Produces the form CastFrom reads back, for example "wall#rot-90@cube:" followed by
            // the face index text.
            return $"{_name}#rot-{_rotation}@{_moduleName}:{FaceIndex}";
        }

        #region equality

        public override bool Equals(object obj)
        {
            if (!(obj is GH_Connector goo)) return false;
            if (_name != goo._name) return false;
            if (_moduleName != goo._moduleName) return false;
            if (_faceIndex != goo._faceIndex) return false;
            // The cell ordinal takes part, so two connectors differing only in it are unequal, and
            // GetHashCode mixes the same five fields.
            if (_cellOrdinal != goo._cellOrdinal) return false;
            return _rotation == goo._rotation;
        }


        public override int GetHashCode()
        {
            var hashCode = -1802172230;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_moduleName);
            hashCode = hashCode * -1521134295 + _faceIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + _cellOrdinal.GetHashCode();
            hashCode = hashCode * -1521134295 + _rotation.GetHashCode();
            return hashCode;
        }

        #endregion equality

        #region Grasshopper

        public IGH_Goo Duplicate()
        {
            // Uses the private constructor, so the copy skips normalization and the engine
            // round-trip and keeps the cell ordinal.
            return new GH_Connector(_name, _moduleName, _faceIndex, _cellOrdinal, _rotation);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public bool CastFrom(object inputData)
        {
            if (inputData == null) return false;
            if (inputData.GetType() == typeof(GH_String))
            {
                var str = ((GH_String)inputData).Value;
                if (str is null) return false;
                var value = str.Trim();
                // Exactly one '@' is accepted: the left part holds the name and optional rotation
                // marker, the right part holds module and face.
                if (!value.Contains("@")) return false;
                var parts = value.Split('@');
                if (parts.Length != 2) return false;
                var left = parts[0].Trim();
                var right = parts[1].Trim();

                var rotation = 0;
                var name = left;
                // The last "#rot-" marker splits the name from the angle; 5 is the marker's
                // length. Without the marker the rotation stays 0, so "wall@cube:" plus a face
                // parses as rotation 0.
                var markerIdx = left.LastIndexOf("#rot-");
                if (markerIdx >= 0)
                {
                    name = left.Substring(0, markerIdx).Trim();
                    // Only the angle in degrees is accepted here, so "#rot-1" parses but is
                    // rejected by the switch below.
                    if (!int.TryParse(left.Substring(markerIdx + 5).Trim(), out rotation))
                        return false;
                }

                if (!right.Contains(":")) return false;
                var mface = right.Split(':');
                if (mface.Length != 2) return false;
                var mName = mface[0].Trim();
                var mIndex = mface[1].Trim();

                var nName = NormalizeName(name);
                var nModuleName = new GH_ModuleName(mName);
                var nFaceIndex = new GH_FaceIndex();
                // The face text is parsed by GH_FaceIndex, which also supplies the cell ordinal
                // stored below.
                if (!nFaceIndex.CastFrom(mIndex)) return false;

                switch (rotation)
                {
                    case 0: case 90: case 180: case 270: break;
                    default: return false;
                }
                // Name and module are checked before the engine sees them; if any check fails the
                // fields stay untouched and the cast returns false.
                if (!SoltanixNative.ConnectorNameIsReserved(nName)
                    && !string.IsNullOrEmpty(nName)
                    && nModuleName.IsValid
                    && !SoltanixNative.ModuleNameIsReserved(nModuleName.Name))
                {
                    SetFromParts(nName, nModuleName.Name, nFaceIndex.IntIndex, rotation);
                    _cellOrdinal = nFaceIndex.CellOrdinal;
                    // Returns the validity of the values the engine gave back, not just of the
                    // parsed input.
                    return IsValid;
                }

                return false;
            }

            return false;
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(string))
            {
                // Both string targets use ToString, so the result is true even for an invalid
                // connector.
                target = (T)(object)ToString();
                return true;
            }

            if (typeof(T) == typeof(GH_String))
            {
                target = (T)(object)new GH_String(ToString());
                return true;
            }

            target = default;
            return false;
        }
        public object ScriptVariable()
        {
            return this;
        }

        public bool Write(GH_IWriter writer)
        {
            // Keys are written in a fixed layout that Read expects: version, cell ordinal, then
            // the engine's serialized bytes.
            writer.SetInt32("FormatVersion", FormatVersion);
            writer.SetInt32("CellOrdinal", _cellOrdinal);
            using (var engine = ToEngineConnector())
                writer.SetByteArray("EngineData", engine.Serialize());
            return true;
        }
        public bool Read(GH_IReader reader)
        {
            // A missing version makes the load fail quietly, while a different version throws so
            // the mismatch is reported.
            if (!reader.ItemExists("FormatVersion")) return false;
            var formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion != FormatVersion)
                throw new InvalidDataException(
                    $"Unsupported GH_Connector format version {formatVersion}. Expected {FormatVersion}.");

            byte[] bytes = reader.GetByteArray("EngineData");
            // The engine bytes restore name, module, face and rotation; the cell ordinal is read
            // separately afterwards.
            using (var engine = Connector.Deserialize(bytes))
            {
                _name = engine.Name;
                _moduleName = engine.ModuleName;
                _faceIndex = engine.FaceIndex;
                _rotation = engine.Rotation;
            }
            _cellOrdinal = reader.GetInt32("CellOrdinal");
            return true;
        }

        #endregion Grasshopper

        #endregion public methods

        #region internal methods

        internal static bool TryCreate(GH_ConnectorName connectorName, GH_FaceId faceId, int rotation, out GH_Connector connector, out string? errorMessage)
        {
            connector = null;
            errorMessage = null;
            if (connectorName is null || !connectorName.IsValid)
            {
                errorMessage = "Connector Name is null or invalid.";
                return false;
            }

            if (faceId is null || !faceId.IsValid)
            {
                errorMessage = $"Face is null or invalid.";
                return false;
            }

            // Takes a quarter-turn selector rather than degrees: 3 becomes 3 * 90 = 270 below.
            if (rotation < 0 || rotation > 3)
            {
                errorMessage = "Face Rotation accepts quarter-turn selectors 0, 1, 2 or 3. " +
                               $"Got {rotation}.";
                return false;
            }

            var angle = rotation * 90;
            // The full validity check, including module name and face range, runs on the built
            // candidate, and its reason is passed on when it fails.
            var candidate = new GH_Connector(connectorName.Name, faceId.GH_ModuleName, faceId.GH_FaceIndex, angle);
            if (!candidate.IsValid)
            {
                errorMessage = candidate.IsValidWhyNot;
                return false;
            }

            connector = candidate;
            return true;
        }

        /// <summary>
        /// Lowercases before trimming; a null name throws because ToLowerInvariant is called on it.
        /// </summary>
        private static string NormalizeName(string name) => name.ToLowerInvariant().Trim();

        #endregion internal methods

        #region UI rendering

        /// <summary>
        /// Deterministic per-name color: FNV-1a hash of the name mapped onto the hue
        /// circle at a fixed saturation and lightness, half transparent.
        /// </summary>
        internal static Color ColorFromName(string name)
        {
            // FNV-1a 32-bit over the name, then a final avalanche mix: FNV-1a
            // barely diffuses the last character into the high bits, so near-identical
            // names ("x","y","z") would otherwise land on almost the same hue.
            uint h = 2166136261;
            foreach (var ch in name)
            {
                h ^= ch;
                h *= 16777619;
            }
            h ^= h >> 16;
            h *= 2246822507;
            h ^= h >> 13;
            h *= 3266489909;
            h ^= h >> 16;

            // Maps the 32-bit hash evenly onto 0 to 360 degrees.
            double hueAngle = h / 4294967295.0 * 360.0;
            const double s = 0.5525, l = 0.85;
            // The six branches below place the hue on the color wheel. For a hue of 30: 30/60 % 2
            // = 0.5, so c = 0.5525 * 0.5 = 0.27625, and m = 0.85 - 0.5525 = 0.2975.
            double c = s * (1.0 - Math.Abs(hueAngle / 60.0 % 2 - 1.0));
            double m = l - s;

            double r1, g1, b1;
            if (hueAngle < 60) { r1 = s; g1 = c; b1 = 0; }
            else if (hueAngle < 120) { r1 = c; g1 = s; b1 = 0; }
            else if (hueAngle < 180) { r1 = 0; g1 = s; b1 = c; }
            else if (hueAngle < 240) { r1 = 0; g1 = c; b1 = s; }
            else if (hueAngle < 300) { r1 = c; g1 = 0; b1 = s; }
            else { r1 = s; g1 = 0; b1 = c; }

            // For the hue of 30 this gives red (0.5525+0.2975)*255 = 216, green 0.57375*255 = 146
            // and blue 0.2975*255 = 75. Alpha 128 makes it half transparent. Every channel stays
            // between 75 and 216.
            return Color.FromArgb(128, (int)((r1 + m) * 255), (int)((g1 + m) * 255), (int)((b1 + m) * 255));
        }

        internal static ConnectorPreviewData BuildPreview(
            List<GH_Connector> connectors,
            List<GH_Module> modules,
            IList<GH_ConnectorPair> pairs)
        {
            var textEntries = new List<ConnectorPreviewTextEntry>();
            var lines = new List<ConnectorPreviewLineEntry>();

            // The clipping box covers every cell of every given module, whether or not a connector
            // sits on it.
            var clip = BoundingBox.Empty;
            var moduleMap = new Dictionary<string, GH_Module>();
            foreach (var module in modules)
            {
                // A module name appearing twice keeps the last module; connectors whose module is
                // not in the list are skipped below.
                moduleMap[module.GH_ModuleName.Name] = module;
                foreach (var cell in module.Cells)
                    clip.Union(cell.BoundingBox);
            }

            var groups = new Dictionary<(GH_Module module, int faceAddress), int>();
            var groupModule = new List<GH_Module>();
            var groupFaceId = new List<int>();
            var groupItems = new List<List<GH_Connector>>();
            foreach (var connector in connectors)
            {
                // Group connectors by each module cell face their address covers.
                if (!moduleMap.TryGetValue(connector.ModuleName.Name, out var module)) continue;
                // A connector joins one group for each module face id that
                // FaceAddressSelection.Covers matches, so one connector can appear on several cell
                // faces.
                foreach (var id in module.FaceIds)
                    if (FaceAddressSelection.Covers(connector.FaceIndex.IntIndex,
                        connector.FaceIndex.CellOrdinal, id.GH_FaceIndex.IntIndex,
                        id.GH_FaceIndex.CellOrdinal))
                    {
                        // The group key packs cell and face as cell * Count + face; with cell 2
                        // and face 3 it is 2 * Count + 3. The loop below unpacks it with % and /,
                        // and module.Faces is indexed by the same key.
                        var key = module.FaceCellAt(id.GH_FaceIndex) * GH_FaceIndex.Count
                                  + connector.FaceIndex.IntIndex;
                        // The first connector for a key opens a new group; the parallel lists hold
                        // its module, key and members at the same index.
                        if (!groups.TryGetValue((module, key), out int groupIdx))
                        {
                            groupIdx = groupItems.Count;
                            groups[(module, key)] = groupIdx;
                            groupModule.Add(module);
                            groupFaceId.Add(key);
                            groupItems.Add(new List<GH_Connector>());
                        }
                        groupItems[groupIdx].Add(connector);
                    }
            }

            // Labels of the quarter-turn rotations, indexed by the arrow buffer.
            string[] degreeLabels = { "0°", "90°", "180°", "270°" };

            for (var groupIdx = 0; groupIdx < groupItems.Count; groupIdx++)
            {
                var module = groupModule[groupIdx];
                var faceId = groupFaceId[groupIdx];
                var items = groupItems[groupIdx];

                // The face number alone goes to the native arrow and label calls; the cell part
                // picks the cell plane below.
                var fIdx = faceId % GH_FaceIndex.Count;
                var face = module.Faces[faceId];
                // Arrows and labels are sized from the smaller face side, while the text
                // visibility test gets the larger one.
                var faceSize = Math.Min(face.Width, face.Height);
                var faceMaxDimension = Math.Max(face.Width, face.Height);

                // toFace maps the cell plane onto world XY, toWorld maps back: arrows
                // and labels are built in the cell-local frame and carried back by toWorld.
                var cellIndex = faceId / GH_FaceIndex.Count;
                var toFace  = Transform.PlaneToPlane(module.Cells[cellIndex].Plane, Plane.WorldXY);
                var toWorld = Transform.PlaneToPlane(Plane.WorldXY, module.Cells[cellIndex].Plane);

                // Each arrow record is 29 doubles: spoke ends 0-5, right head ends 6-11, left head
                // ends 12-17, an index into degreeLabels at 18, label origin 19-21, label X and Y
                // axes 22-27 and label height 28. All of these are cell-local and carried to world
                // by toWorld.
                void AppendArrows(double[] arrowBuf, uint arrowCount, System.Drawing.Color arrowColor,
                    string labelPrefix)
                {
                    // The count returned by the engine decides how many records are read, so it
                    // must fit the buffer passed to it.
                    for (var i = 0; i < arrowCount; i++)
                    {
                        var idx = i * 29;
                        var spokeEntry = new ConnectorPreviewLineEntry();
                        spokeEntry.Line = new Line(
                            new Point3d(arrowBuf[idx + 0], arrowBuf[idx + 1], arrowBuf[idx + 2]),
                            new Point3d(arrowBuf[idx + 3], arrowBuf[idx + 4], arrowBuf[idx + 5]));
                        spokeEntry.Line.Transform(toWorld);
                        spokeEntry.Color = arrowColor;
                        lines.Add(spokeEntry);

                        var headRightEntry = new ConnectorPreviewLineEntry();
                        headRightEntry.Line = new Line(
                            new Point3d(arrowBuf[idx + 6], arrowBuf[idx + 7], arrowBuf[idx + 8]),
                            new Point3d(arrowBuf[idx + 9], arrowBuf[idx + 10], arrowBuf[idx + 11]));
                        headRightEntry.Line.Transform(toWorld);
                        headRightEntry.Color = arrowColor;
                        lines.Add(headRightEntry);

                        var headLeftEntry = new ConnectorPreviewLineEntry();
                        headLeftEntry.Line = new Line(
                            new Point3d(arrowBuf[idx + 12], arrowBuf[idx + 13], arrowBuf[idx + 14]),
                            new Point3d(arrowBuf[idx + 15], arrowBuf[idx + 16], arrowBuf[idx + 17]));
                        headLeftEntry.Line.Transform(toWorld);
                        headLeftEntry.Color = arrowColor;
                        lines.Add(headLeftEntry);

                        var degreeIndex = (int)arrowBuf[idx + 18];
                        var labelOrigin = new Point3d(
                            arrowBuf[idx + 19], arrowBuf[idx + 20], arrowBuf[idx + 21]);
                        var labelX = new Vector3d(
                            arrowBuf[idx + 22], arrowBuf[idx + 23], arrowBuf[idx + 24]);
                        var labelY = new Vector3d(
                            arrowBuf[idx + 25], arrowBuf[idx + 26], arrowBuf[idx + 27]);
                        var labelHeight = arrowBuf[idx + 28];
                        var labelPlane = new Plane(labelOrigin, labelX, labelY);
                        // The prefix tells the record sets apart, for example "cage 0°" for the
                        // unrotated comparison arrows.
                        var labelText = labelPrefix + degreeLabels[degreeIndex];
                        // Center the label on its anchor before carrying it into world coordinates.
                        var labelWidth = labelText.Length * labelHeight * CharWidthRatio;
                        labelPlane.Origin = labelOrigin - labelPlane.XAxis * (labelWidth * 0.5)
                                                        - labelPlane.YAxis * (labelHeight * 0.5);

                        var labelEntry = new ConnectorPreviewTextEntry();
                        labelEntry.Text = labelText;
                        labelEntry.Color = arrowColor;
                        labelPlane.Transform(toWorld);
                        labelEntry.Plane = labelPlane;
                        labelEntry.Height = labelHeight;
                        // The larger face side travels with the text so the drawing step can hide
                        // labels when the face is small on screen.
                        labelEntry.FaceSize = faceMaxDimension;
                        textEntries.Add(labelEntry);
                    }
                }

                // The face origin taken into the cell-local frame.
                var anchor = face.Origin;
                // The engine works in the cell-local frame, so the world face origin is moved
                // there first.
                anchor.Transform(toFace);

                // Each name and rotation combination is drawn once per face.
                var seen = new HashSet<(string, int)>();

                foreach (var connector in items)
                {
                    var key = (connector.Name, connector.Rotation);
                    // Duplicates within this group are skipped for arrows only; the name labels
                    // below still use every item.
                    if (!seen.Add(key)) continue;

                    var color = ColorFromName(connector.Name);
                    // Room for four 29-value arrow records, one per entry in degreeLabels.
                    var arrowBuf = new double[116];
                    var arrowCount = SoltanixNative.ConnectorArrows(
                        (uint)fIdx,
                        anchor.X, anchor.Y, anchor.Z,
                        faceSize, connector.Rotation,
                        arrowBuf);
                    AppendArrows(arrowBuf, arrowCount, color, "");

                    // A rotated connector also gets one unrotated arrow at 0.75 of the size in the
                    // neutral color, so the turn can be compared against it.
                    if (connector.Rotation != 0)
                    {
                        // Smaller set of unrotated arrows for comparison.
                        var baseBuf = new double[29];
                        var baseCount = SoltanixNative.ConnectorArrows(
                            (uint)fIdx, anchor.X, anchor.Y, anchor.Z, faceSize * 0.75, 0, baseBuf);
                        AppendArrows(baseBuf, baseCount, Config.RuleNeutralColor, "cage ");
                    }

                    // Pair arrows: one bundle per pair that names this connector.
                    foreach (var pair in pairs)
                    {
                        string partnerName;
                        // A pair counts when this connector's name is either its source or its
                        // target, and the partner is the other end.
                        if (pair.SourceConnectorName == connector.Name)
                            partnerName = pair.TargetConnectorName;
                        else if (pair.TargetConnectorName == connector.Name)
                            partnerName = pair.SourceConnectorName;
                        else continue;

                        // Only drawn when a partner connector sits on an existing face.
                        var reachable = false;
                        // Scans every connector, not only this group, for a partner whose module
                        // is known and whose face frame exists.
                        foreach (var other in connectors)
                        {
                            if (other.Name != partnerName) continue;
                            if (!moduleMap.TryGetValue(other.ModuleName.Name, out var otherModule)) continue;
                            if (otherModule.FaceFrameAt(other.FaceIndex) != null)
                            {
                                reachable = true;
                                break;
                            }
                        }
                        if (!reachable) continue;

                        var chainBuf = new double[116];
                        var chainCount = SoltanixNative.ConnectorPairArrows(
                            (uint)fIdx,
                            anchor.X, anchor.Y, anchor.Z,
                            faceSize * 0.85, connector.Rotation,
                            pair.CompatibleRotations,
                            chainBuf);
                        AppendArrows(chainBuf, chainCount, ColorFromName(partnerName),
                            pair.SourceConnectorName + " ↔ " + pair.TargetConnectorName + " ");
                    }
                }

                // Connector name labels: start point, plane axes and row height from the engine.
                var namePtrs = new double[10];
                // The engine fills ten values: start point, two plane direction vectors and a row
                // height.
                SoltanixNative.ConnectorNameLabel(
                    (uint)fIdx,
                    anchor.X, anchor.Y, anchor.Z, faceSize, 0,
                    namePtrs);

                var labelTextStart = new Point3d(namePtrs[0], namePtrs[1], namePtrs[2]);
                var labelNormal = new Vector3d(namePtrs[3], namePtrs[4], namePtrs[5]);
                var labelDir = new Vector3d(namePtrs[6], namePtrs[7], namePtrs[8]);
                var nameRowHeight = namePtrs[9];

                // Labels are stacked along the plane's Y axis, centered on the start point.
                // Rows are spaced 1.2 label heights apart, tightened so the block fits the face.
                var blockLimit = faceSize * 2.0 * NameSquareHalf;
                // Every group holds at least one connector, so the division by items.Count has a
                // nonzero divisor.
                var nameRowStep = Math.Min(nameRowHeight * NameRowSpacing, blockLimit / items.Count);

                for (var k = 0; k < items.Count; k++)
                {
                    var connectorLabel = items[k];
                    // Text height also shrinks so one name's estimated width fits the limit. For
                    // "wall": min(0.075/1.2, 0.3/(4*0.6)) = min(0.0625, 0.125) = 0.0625.
                    var stackingHeight = Math.Min(nameRowStep / NameRowSpacing, blockLimit / (connectorLabel.Name.Length * CharWidthRatio));
                    // The rows are centered on the start point: with 4 items and step 0.075, k = 0
                    // sits 0.1125 above it and k = 3 sits 0.1125 below.
                    var stackingOffset = ((items.Count - 1) * 0.5 - k) * nameRowStep;
                    var labelWidth = connectorLabel.Name.Length * stackingHeight * CharWidthRatio;
                    // Plane(origin, x, y) takes the vector read into labelNormal as the X axis and
                    // labelDir as the Y axis.
                    var labelPlane = new Plane(labelTextStart, labelNormal, labelDir);
                    labelPlane.Origin = labelTextStart + labelPlane.YAxis * stackingOffset
                                        - labelPlane.XAxis * (labelWidth * 0.5)
                                        - labelPlane.YAxis * (stackingHeight * 0.5);

                    var labelEntry = new ConnectorPreviewTextEntry();
                    labelEntry.Text = connectorLabel.Name;
                    labelEntry.Color = ColorFromName(connectorLabel.Name);
                    labelPlane.Transform(toWorld);
                    labelEntry.Plane = labelPlane;
                    labelEntry.Height = stackingHeight;
                    labelEntry.FaceSize = faceMaxDimension;
                    textEntries.Add(labelEntry);
                }
            }

            return new ConnectorPreviewData
            {
                TextEntries = textEntries,
                Lines = lines,
                Curves = new List<ConnectorPreviewCurveEntry>(),
                ClippingBox = clip
            };
        }

        internal static void DrawPreviewWires(ConnectorPreviewData data, DisplayPipeline display, int defaultThickness)
        {
            foreach (var te in data.TextEntries)
                if (Config.ScreenSizeAtLeast(display, te.Plane.Origin, te.FaceSize, Config.MinTextCellPixels))
                    display.Draw3dText(te.Text, te.Color, te.Plane, te.Height, "Mark Pro");
            foreach (var le in data.Lines)
                display.DrawLine(le.Line, le.Color, Config.PreviewBoldThickness(defaultThickness));
            foreach (var ce in data.Curves)
                display.DrawCurve(ce.Curve, ce.Color, Config.PreviewBoldThickness(defaultThickness));
        }

        #endregion UI rendering
    }
}

#endregion class GH_Connector

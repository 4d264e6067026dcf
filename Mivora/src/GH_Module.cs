/*
 * Represents one placeable building part as Grasshopper goo. It holds an absolute-coordinate box,
 * an integer footprint of one or more cells, duplicated Rhino geometry with parallel per-geometry
 * display and print lists, derived face frames, and a lazily created native engine Module that
 * carries the name and orientation mask. Constructors and Read fill these fields together so
 * Faces, Cells, Footprint and the cached bounding box agree, and Write and Read must stay
 * key-for-key symmetric. Preview draws geometry, cell edges, face arrows, rotation arcs and name
 * labels from glyph buffers and caches that only Read and the orientation setters reset. Transform
 * returns a new part instead of changing this one, and Dispose releases the engine handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using GH_IO.Types;
using GH_IO.Serialization;
using System.IO;
using Rhino.Display;

namespace Mivora
    {
    /// <summary>
    /// A Module part, as a Grasshopper data type.
    /// Combines a GH_ModuleName, a Rhino Box (the bounding box in absolute coordinates),
    /// geometry with per-geometry display colors and print colors, and derived face info.
    /// </summary>
    public class GH_Module : IGH_Goo, IGH_PreviewData, IGH_BakeAwareObject, IGH_GeometricGoo, IDisposable
        {

        #region MEMBERS

        /// <summary>
        /// GH_ModuleName data type of the Module.
        /// </summary>
        public GH_ModuleName GH_ModuleName;

        /// <summary>
        /// Box with the bounding box of all Module geometry in absolute coordinates.
        /// </summary>
        public Box Box;

        /// <summary>
        /// Module part geometry as Rhino geometry (polysurface, polyline, point, and mesh supported)
        /// </summary>
        public List<GeometryBase> Geometry;

        /// <summary>
        /// Display colors for each geometry object (Color.Empty for default).
        /// </summary>
        public List<Color> GeometryColors;

        /// <summary>
        /// Display materials for each geometry object (null for default).
        /// </summary>
        public List<DisplayMaterial> GeometryMaterials;

        /// <summary>
        /// Print colors for each geometry object (Color.Empty = default/unset).
        /// </summary>
        public List<Color> GeometryPrintColors;

        /// <summary>
        /// Layer names for each geometry object (null = default/unset).
        /// </summary>
        public List<string> GeometryLayerNames;

        /// <summary>
        /// Linetype names for each geometry object (null = default/unset).
        /// </summary>
        public List<string> GeometryLinetypeNames;

        /// <summary>
        /// Evaluated segment lengths for each geometry object's linetype (null = default/unset).
        /// </summary>
        public List<double[]> GeometryLinetypeSegments;

        /// <summary>
        /// Lineweight for each geometry object (-1 = default/unset).
        /// </summary>
        public List<double> GeometryLineweights;

        /// <summary>
        /// Module Faces, one <see cref="FaceFrame"/> per face of each cell, indexed cell * <see cref="GH_FaceIndex.Count"/> + face.
        /// </summary>
        public FaceFrame[] Faces;

        /// <summary>
        /// _rotationalFreedom and _orientationMask are kept in step: each setter derives the other,
        /// and Read and the copy constructor assign both directly without going through the
        /// setters.
        /// </summary>
        private int _rotationalFreedom;

        /// <summary>Source Module name (for history).</summary>
        public GH_ModuleName SourceModuleName;

        /// <summary>Rotation index (for history).</summary>
        public int RotationIndex;

        /// <summary>Preset rotational freedom. Setting it updates the engine orientation mask.</summary>
        public int RotationalFreedom
            {
            get { return _rotationalFreedom; }
            set
                {
                // The mask comes from the helper given the current engine handle, which is still
                // null if EngineModule was never read. Resetting _glyphBuffersBuilt makes the next
                // DrawViewportWires rebuild the rotation arcs for the new mask.
                _orientationMask = ModuleEngineData.SetRotationalFreedom(_module, value);
                _rotationalFreedom = value; _glyphBuffersBuilt = false;
                }
            }

        /// <summary>
        /// Starts at 1, the mask for which EnsureGlyphBuffers and DrawViewportWires draw no
        /// rotation arcs.
        /// </summary>
        private uint _orientationMask = 1u;

        /// <summary>Orientation mask of the Module (1 = default, no rotation constraint drawn).</summary>
        public uint OrientationMask
            {
            get { return _orientationMask; }
            set
                {
                // The null-conditional call updates only an engine that already exists. Otherwise
                // the mask is kept here and passed in when EngineModule first creates the engine.
                // The rotational freedom is then recomputed from the mask so both values agree.
                _module?.SetOrientationMask(value);
                _orientationMask = value; _rotationalFreedom = ModuleRotationMerge.PresetOf(value);
                _glyphBuffersBuilt = false;
                }
            }

        /// <summary>Native Module engine, created lazily.</summary>
        private Module EngineModule
            {
            get
                {
                // Creates the engine on first access from the current name and mask and stores it
                // in _module through the ref argument, so later reads reuse the same handle. Write
                // is the shown caller, so saving a part that never had an engine creates one.
                return ModuleEngineData.GetOrCreate(ref _module,
                    GH_ModuleName.Name, _orientationMask);
                }
            }

        /// <summary>
        /// Pivot of the Module. This is the plane of the Module Box moved to its centerpoint.
        /// </summary>
        public Plane Pivot
            {
            get
                {
                // Only the origin changes. The axes stay those of Box.Plane, so the pivot keeps
                // the box orientation but sits at the box center.
                Plane pivot = Box.Plane.Clone();
                pivot.Origin = Box.Center;
                return pivot;
                }
            }

        /// <summary>Denormalized cell list matching <see cref="Footprint"/>; the contiguous part box is <c>Cells[0]</c>.</summary>
        public List<Box> Cells;

        /// <summary>Flat X/Y/Z offsets of each footprint cell, three values per cell.</summary>
        public int[] Footprint;

        /// <summary>
        /// Part index of the Module.
        /// </summary>
        public int PartIndex;

        /// <summary>
        /// Three zeros mean one cell at offset (0,0,0), giving CellCount 3 / 3 = 1. With two cells,
        /// for example {0,0,0, 1,0,0}, the second cell sits one step along X and CellCount is 2.
        /// </summary>
        private static int[] SingleCellFootprint() => new int[3];

        /// <summary>Number of cells in the footprint.</summary>
        public int CellCount => Footprint.Length / 3;

        /// <summary>Empty Module (Name = "Invalid").</summary>
        public GH_Module()
            {
            // The default part is a placeholder. Box.Empty makes IsDegenerate true, so IsValid is
            // false. A single empty cell keeps Cells.Count * 3 equal to Footprint.Length.
            GH_ModuleName = new GH_ModuleName("Invalid");
            Box = Box.Empty;
            Geometry = new List<GeometryBase>();
            GeometryColors = new List<Color>();
            GeometryMaterials = new List<DisplayMaterial>();
            GeometryPrintColors = new List<Color>();
            GeometryLayerNames = new List<string>();
            GeometryLinetypeNames = new List<string>();
            GeometryLinetypeSegments = new List<double[]>();
            GeometryLineweights = new List<double>();
            Faces = Array.Empty<FaceFrame>();
            Footprint = SingleCellFootprint();
            Cells = new List<Box> { Box.Empty };
            _boundingBox = BoundingBox.Empty;
            }

        /// <summary>Single-cell Module.</summary>
        public GH_Module(GH_ModuleName name, List<GeometryBase> geometry, List<Color> geometryColors, List<DisplayMaterial> geometryMaterials, List<Color> geometryPrintColors, List<string> geometryLayerNames, List<string> geometryLinetypeNames, List<double[]> geometryLinetypeSegments, List<double> geometryLineweights, GH_Cell cell)
            {
            // The cell box becomes both the part box and the only entry in Cells. Geometry is
            // duplicated, but the colour, material, layer, linetype and lineweight lists are
            // stored as passed, so the caller should not reuse them for another part. Write and
            // the preview check each index against the list length, so shorter lists are
            // tolerated.
            Box = cell.Box;
            GH_ModuleName = name;
            Geometry = new List<GeometryBase>();
            foreach (GeometryBase geo in geometry)
                Geometry.Add(geo.Duplicate());
            GeometryColors = geometryColors;
            GeometryMaterials = geometryMaterials;
            GeometryPrintColors = geometryPrintColors;
            GeometryLayerNames = geometryLayerNames;
            GeometryLinetypeNames = geometryLinetypeNames;
            GeometryLinetypeSegments = geometryLinetypeSegments;
            GeometryLineweights = geometryLineweights;
            // Six face frames are built for the single cell. The cached bounding box starts from
            // the box and then grows to cover every geometry, so parts that stick out of the cell
            // are included.
            Faces = FaceAnalysisTools.ComputeFaceFrames(Box);
            Footprint = SingleCellFootprint();
            Cells = new List<Box> { Box };
            _boundingBox = Box.BoundingBox;
            foreach (GeometryBase geo in Geometry)
                _boundingBox.Union(geo.GetBoundingBox(false));
            }

        /// <summary>Footprint part: <paramref name="cells"/>[0] is the contiguous part box.</summary>
        public GH_Module(GH_ModuleName name, List<GeometryBase> geometry, List<Color> geometryColors, List<DisplayMaterial> geometryMaterials, List<Color> geometryPrintColors, List<string> geometryLayerNames, List<string> geometryLinetypeNames, List<double[]> geometryLinetypeSegments, List<double> geometryLineweights, List<Box> cells, int[] footprint)
            {
            // cells[0] must be the contiguous part box, because Box, Pivot, the casts and Write
            // all use it, and Read puts the saved Box back into slot 0. cells and footprint are
            // copied, so later changes by the caller do not reach this part, while the
            // per-geometry lists are kept as passed.
            Box = cells[0];
            GH_ModuleName = name;
            Geometry = new List<GeometryBase>();
            foreach (GeometryBase geo in geometry)
                Geometry.Add(geo.Duplicate());
            GeometryColors = geometryColors;
            GeometryMaterials = geometryMaterials;
            GeometryPrintColors = geometryPrintColors;
            GeometryLayerNames = geometryLayerNames;
            GeometryLinetypeNames = geometryLinetypeNames;
            GeometryLinetypeSegments = geometryLinetypeSegments;
            GeometryLineweights = geometryLineweights;
            Cells = new List<Box>(cells);
            Footprint = (int[])footprint.Clone();
            // Faces follow Cells order, six per cell. The bounding box starts empty and unions
            // every cell and then every geometry. For example, two unit cells side by side along X
            // plus a pole rising above them give a box that spans both cells and the top of the
            // pole.
            Faces = ComputeCellFaceFrames(Cells);
            _boundingBox = BoundingBox.Empty;
            foreach (Box cell in Cells)
                _boundingBox.Union(cell.BoundingBox);
            foreach (GeometryBase geo in Geometry)
                _boundingBox.Union(geo.GetBoundingBox(false));
            }

        /// <summary>One <see cref="FaceFrame"/> per face of every cell, in the layout <see cref="GH_FaceIndex"/> expects.</summary>
        private static FaceFrame[] ComputeCellFaceFrames(List<Box> cells)
            {
            // Uses the flat layout cell * Count + face. With two cells and Count 6, cell 1's face
            // 2 goes to slot 1 * 6 + 2 = 8. Each cell's frames come from FaceAnalysisTools in
            // face-index order and are copied slot by slot.
            FaceFrame[] frames = new FaceFrame[cells.Count * GH_FaceIndex.Count];
            for (int cellOrdinal = 0; cellOrdinal < cells.Count; cellOrdinal++)
                {
                FaceFrame[] perCell = FaceAnalysisTools.ComputeFaceFrames(cells[cellOrdinal]);
                for (int faceIntIndex = 0; faceIntIndex < GH_FaceIndex.Count; faceIntIndex++)
                    frames[cellOrdinal * GH_FaceIndex.Count + faceIntIndex] = perCell[faceIntIndex];
                }
            return frames;
            }

        /// <summary>
        /// Duplicates each segment array so a copied part can change its segment lengths without
        /// touching the source. Null entries stay null, meaning no segments are set.
        /// </summary>
        private static List<double[]> CloneLinetypeSegments(List<double[]> source)
            {
            List<double[]> copy = new List<double[]>(source.Count);
            foreach (double[] segments in source)
                copy.Add(segments is null ? null : (double[])segments.Clone());
            return copy;
            }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="module"> Module for copying</param>
        public GH_Module(GH_Module module)
            {
            // Every container is copied so edits on the copy stay local: geometry is duplicated,
            // arrays are cloned and lists are rebuilt. DisplayMaterial is a reference type, so the
            // new material list still points at the same material objects. Caches such as glyph
            // buffers, face labels, external cells and the clipping box start empty and are
            // rebuilt on demand.
            GH_ModuleName = module.GH_ModuleName is null ? null : new GH_ModuleName(module.GH_ModuleName);
            Geometry = new List<GeometryBase>(module.Geometry.Count);
            foreach (GeometryBase geo in module.Geometry)
                {
                Geometry.Add(geo.Duplicate());
                }
            GeometryColors = new List<Color>(module.GeometryColors);
            GeometryMaterials = new List<DisplayMaterial>(module.GeometryMaterials);
            GeometryPrintColors = new List<Color>(module.GeometryPrintColors);
            GeometryLayerNames = new List<string>(module.GeometryLayerNames);
            GeometryLinetypeNames = new List<string>(module.GeometryLinetypeNames);
            GeometryLinetypeSegments = CloneLinetypeSegments(module.GeometryLinetypeSegments);
            GeometryLineweights = new List<double>(module.GeometryLineweights);
            Box = module.Box;
            Faces = (FaceFrame[])module.Faces.Clone();
            _rotationalFreedom = module._rotationalFreedom;
            _orientationMask = module._orientationMask;
            SourceModuleName = module.SourceModuleName is null ? null : new GH_ModuleName(module.SourceModuleName);
            RotationIndex = module.RotationIndex;
            Footprint = (int[])module.Footprint.Clone();
            Cells = new List<Box>(module.Cells);
            PartIndex = module.PartIndex;
            _boundingBox = module._boundingBox;
            // The copy stores the result of Clone, not the same reference, so each part's Dispose
            // releases only the handle it holds. A source without an engine gives a copy without
            // one, which EngineModule creates later.
            _module = module._module?.Clone();
            }

        #endregion
        //

        #region CLASSIFIERS

        /// <summary>Face signature.</summary>
        public GH_FaceId FaceId_XPositive
            {
            // Built fresh on every access from the current name, so renaming the part changes all
            // six signatures.
            get { return new GH_FaceId(GH_ModuleName, GH_FaceIndex.XPositive); }
            }

        /// <summary>Face signature.</summary>
        public GH_FaceId FaceId_YPositive
            {
            get { return new GH_FaceId(GH_ModuleName, GH_FaceIndex.YPositive); }
            }

        /// <summary>Face signature.</summary>
        public GH_FaceId FaceId_ZPositive
            {
            get { return new GH_FaceId(GH_ModuleName, GH_FaceIndex.ZPositive); }
            }

        /// <summary>Face signature.</summary>
        public GH_FaceId FaceId_XNegative
            {
            get { return new GH_FaceId(GH_ModuleName, GH_FaceIndex.XNegative); }
            }

        /// <summary>Face signature.</summary>
        public GH_FaceId FaceId_YNegative
            {
            get { return new GH_FaceId(GH_ModuleName, GH_FaceIndex.YNegative); }
            }

        /// <summary>Face signature.</summary>
        public GH_FaceId FaceId_ZNegative
            {
            get { return new GH_FaceId(GH_ModuleName, GH_FaceIndex.ZNegative); }
            }

        /// <summary>
        /// For each face direction, holds the indices of the cells whose face in that direction is
        /// exposed. It is computed once from Footprint and cleared only by Read.
        /// </summary>
        private List<int>[] _externalCells;

        /// <summary>
        /// External cells for every face direction, cached.
        /// A single-cell Module has one external cell per face; a footprint has its exposed outer cells.
        /// </summary>
        public List<int>[] ExternalCells
            {
            get
                {
                if (_externalCells is null)
                    _externalCells = FootprintCells.External(Footprint, CellCount);
                return _externalCells;
                }
            }

        private string[] _faceLabels;

        /// <summary>
        /// Builds one label per cell face, in the same cell * Count + face layout as Faces. Only
        /// exposed faces get a label and the rest stay null. A single cell gets the plain
        /// face-index text. With several cells, the position in the exposed list is appended: if
        /// cells 3 and 5 are exposed in a direction, cell 3 gets the text plus 0 and cell 5 the
        /// text plus 1, matching the ordinals used by FaceIds and FaceCellAt.
        /// </summary>
        private string[] FaceLabels()
            {
            if (_faceLabels is null)
                {
                _faceLabels = new string[CellCount * GH_FaceIndex.Count];
                List<int>[] external = ExternalCells;
                bool indexFaces = CellCount > 1;
                for (int faceInt = 0; faceInt < GH_FaceIndex.Count; faceInt++)
                    {
                    string sign = new GH_FaceIndex(faceInt).ToString();
                    List<int> externalCells = external[faceInt];
                    for (int i0 = 0; i0 < externalCells.Count; i0++)
                        {
                        int cell = externalCells[i0];
                        _faceLabels[cell * GH_FaceIndex.Count + faceInt] = indexFaces ? sign + i0 : sign;
                        }
                    }
                }
            return _faceLabels;
            }

        private List<FootprintEdgeLine> _footprintEdgeLines;

        /// <summary>
        /// Turns footprint edges into world lines once and caches them until Read. Edge endpoints
        /// are in footprint grid units, so the owning cell's offset is subtracted to get
        /// coordinates local to that cell, which Box.PointAt evaluates as unitized parameters. For
        /// example, a cell at offset (1,0,0) with an edge from (2,0,0) to (2,1,0) gives
        /// PointAt(1,0,0) to PointAt(1,1,0), the bottom edge on the cell's +X side.
        /// </summary>
        private List<FootprintEdgeLine> FootprintEdgeLines()
            {
            if (_footprintEdgeLines is null)
                {
                List<FootprintEdge> edges = FootprintCells.Edges(Footprint, CellCount);
                _footprintEdgeLines = new List<FootprintEdgeLine>(edges.Count);
                foreach (FootprintEdge edge in edges)
                    {
                    Box box = Cells[edge.Cell];
                    int offX = Footprint[edge.Cell * 3], offY = Footprint[edge.Cell * 3 + 1], offZ = Footprint[edge.Cell * 3 + 2];
                    FootprintEdgeLine line;
                    line.Line = new Line(box.PointAt(edge.Ax - offX, edge.Ay - offY, edge.Az - offZ), box.PointAt(edge.Bx - offX, edge.By - offY, edge.Bz - offZ));
                    // Inner marks an edge shared between cells; DrawViewportWires draws those
                    // edges dotted and all others solid.
                    line.Inner = edge.Inner;
                    _footprintEdgeLines.Add(line);
                    }
                }
            return _footprintEdgeLines;
            }

        /// <summary>The cell a face belongs to, or -1 for an invalid or missing face.</summary>
        public int FaceCellAt(GH_FaceIndex faceIndex)
            {
            // An invalid index returns -1 before the external-cell lists are touched.
            if (!faceIndex.IsValid)
                return -1;
            List<int> externalCells = ExternalCells[faceIndex.IntIndex];
            // A negative cell ordinal, which FaceIds uses for single-cell parts, is read as the
            // first exposed cell. An ordinal past the end of the list returns -1, for example
            // ordinal 2 when only two cells are exposed in that direction.
            int faceOrdinal = faceIndex.CellOrdinal < 0 ? 0 : faceIndex.CellOrdinal;
            return faceOrdinal >= externalCells.Count ? -1 : externalCells[faceOrdinal];
            }

        /// <summary>Frame of a face addressed by its face index (null for an invalid face).</summary>
        public FaceFrame? FaceFrameAt(GH_FaceIndex faceIndex)
            {
            // Combines FaceCellAt with the Faces layout: cell 1 and face int 4 read Faces[1 *
            // Count + 4]. A null result means the face does not exist on this part.
            int cell = FaceCellAt(faceIndex);
            return cell < 0 ? (FaceFrame?)null : Faces[cell * GH_FaceIndex.Count + faceIndex.IntIndex];
            }

        /// <summary>Every external face signature of this Module.</summary>
        public IEnumerable<GH_FaceId> FaceIds
            {
            get
                {
                // Returns one ID per exposed cell face, grouped by direction, and builds a new
                // list on every access. Single-cell parts get ordinal -1, so their IDs carry no
                // cell number. Footprint parts number the exposed cells 0, 1, and so on in
                // ExternalCells order, which is the same numbering FaceLabels and FaceCellAt use.
                List<GH_FaceId> ids = new List<GH_FaceId>();
                List<int>[] external = ExternalCells;
                bool indexFaces = CellCount > 1;
                for (int faceInt = 0; faceInt < GH_FaceIndex.Count; faceInt++)
                    {
                    for (int i0 = 0; i0 < external[faceInt].Count; i0++)
                        {
                        GH_FaceIndex faceIndex = new GH_FaceIndex(faceInt);
                        faceIndex.CellOrdinal = indexFaces ? i0 : -1;
                        ids.Add(new GH_FaceId(GH_ModuleName, faceIndex));
                        }
                    }
                return ids;
                }
            }

        /// <summary>
        /// True for an invalid box or any side of zero or negative length, for example a flat 2 x 2
        /// x 0 box. Preview then falls back to the substitute box from PreviewCells and skips the
        /// face markers.
        /// </summary>
        private bool IsDegenerate => !Box.IsValid || Box.X.Length <= 0 || Box.Y.Length <= 0 || Box.Z.Length <= 0;

        /// <summary>True if this Module has geometry to draw/bake.</summary>
        public bool HasGeometry => Geometry.Count > 0;

        /// <summary>True if the cells form one face-connected block (cached).</summary>
        private bool FootprintIsConnected => _footprintConnected ?? (_footprintConnected = FootprintCells.IsConnected(Footprint, CellCount)).Value;
        /// <summary>
        /// Caches the connectivity test on first use; null means not yet computed, and Read sets it
        /// back to null when the footprint changes.
        /// </summary>
        private bool? _footprintConnected;

        /// <summary>Validity of the Module; geometry is not required.</summary>
        public bool IsValid
            {
            get
                {
                // Checks the cheap structural rules before the connectivity test, which runs last
                // through the cached property. The footprint must hold three offsets per cell, at
                // least one cell must exist, and Faces must hold six frames per cell; three cells,
                // for example, need 9 offsets and 18 frames. Geometry may be empty.
                return !IsDegenerate && GH_ModuleName.IsValid && Pivot.IsValid &&
                    Footprint.Length == Cells.Count * 3 && CellCount > 0 &&
                    Faces.Length == CellCount * GH_FaceIndex.Count && FootprintIsConnected;
                }
            }

        public string IsValidWhyNot
            {
            get
                {
                // Runs the same checks as IsValid in the same order and returns the message of the
                // first one that fails, so the two properties must be changed together.
                if (IsDegenerate) return "The Module box is degenerate.";
                else if (!GH_ModuleName.IsValid) return GH_ModuleName.IsValidWhyNot;
                else if (!Pivot.IsValid) return "The Module pivot plane is invalid.";
                else if (Footprint.Length != Cells.Count * 3 || CellCount == 0) return "The Module footprint and Cell list disagree.";
                else if (Faces.Length != CellCount * GH_FaceIndex.Count) return $"Module Faces count is not {CellCount * GH_FaceIndex.Count}.";
                else if (!FootprintIsConnected) return $"The Module occupies {CellCount} cells that do not form one " +
                    "face-connected block. Every Module Box must touch another one across a full face; corner and edge contact is not enough.";
                else return "Module is valid.";
                }
            }

        public string TypeName
            {
            get { return "Soltanix 3 Module"; }
            }

        public string TypeDescription
            {
            get { return "Soltanix 3 Module for Wave Function Collapse solution."; }
            }

        /// <summary>Union of all cell bounding boxes, in absolute coordinates.</summary>
        public BoundingBox CellsBoundingBox
            {
            get
                {
                // Packs each cell's bounds as six doubles, minimum X, Y, Z then maximum X, Y, Z,
                // so two cells give twelve values. The union is read back in the same order.
                double[] bounds = new double[Cells.Count * 6];
                for (int cellIndex = 0; cellIndex < Cells.Count; cellIndex++)
                    {
                    BoundingBox bb = Cells[cellIndex].BoundingBox;
                    bounds[cellIndex * 6] = bb.Min.X; bounds[cellIndex * 6 + 1] = bb.Min.Y; bounds[cellIndex * 6 + 2] = bb.Min.Z;
                    bounds[cellIndex * 6 + 3] = bb.Max.X; bounds[cellIndex * 6 + 4] = bb.Max.Y; bounds[cellIndex * 6 + 5] = bb.Max.Z;
                    }
                double[] union = FootprintCells.UnionBounds(bounds, Cells.Count);
                return new BoundingBox(union[0], union[1], union[2], union[3], union[4], union[5]);
                }
            }

        private bool _previewClippingBoxComputed;
        private BoundingBox _previewClippingBox;

        /// <summary>
        /// Computed once and cached until Read clears the flag, so cells or geometry changed
        /// directly through the public fields do not move the clipping box.
        /// </summary>
        BoundingBox IGH_PreviewData.ClippingBox
            {
            get
                {
                if (_previewClippingBoxComputed)
                    return _previewClippingBox;
                // Starts from the cells, then adds every face frame rectangle and every geometry,
                // and tracks the largest face width or height along the way.
                BoundingBox bbox = CellsBoundingBox;
                double width = 0;
                foreach (FaceFrame face in Faces)
                    {
                    BoundingBox rectBox = FaceAnalysisTools.FaceFrameRect(face).BoundingBox;
                    bbox.Union(rectBox);
                    width = Math.Max(width, face.Width);
                    width = Math.Max(width, face.Height);
                    }
                foreach (GeometryBase geo in Geometry)
                    bbox.Union(geo.GetBoundingBox(false));

                // A world-aligned cube with a half-side equal to the largest face side is centered
                // on the pivot and added, so the clipping box reaches at least that far from the
                // pivot on every axis. For example, faces up to 2 by 3 give width 3 and a cube
                // from -3 to 3 on each axis around the pivot.
                width = width == 0 ? 1 : width;
                Interval range = new Interval(-width, width);
                Plane p = Plane.WorldXY;
                p.Origin = Pivot.Origin;
                Box clipping = new Box(p, range, range, range);
                bbox.Union(clipping.BoundingBox);
                _previewClippingBox = bbox;
                _previewClippingBoxComputed = true;
                return _previewClippingBox;
                }
            }

        /// <summary>
        /// Nothing converts into a part by casting; every source is rejected.
        /// </summary>
        public bool CastFrom(object source)
            {
            return false;
            }

        public bool CastTo<T>(out T target)
            {
            // The name and cell casts require a valid part, while the point, plane and vector
            // casts work even on an invalid one.
            if (IsValid && typeof(T) == typeof(GH_ModuleName))
                {
                target = (T)(object)GH_ModuleName.Duplicate();
                return true;
                }

            //cast to cell
            if (IsValid && typeof(T) == typeof(GH_Cell))
                {
                GH_Cell cell = new GH_Cell(this.Box);
                target = (T)(object)cell.Duplicate();
                return true;
                }

            //cast to center point
            if (typeof(T) == typeof(GH_Point))
                {
                GH_Point pointAbsolute = new GH_Point(Box.Center);
                target = (T)(object)pointAbsolute.Duplicate();
                return true;
                }

            //cast to plane
            if (typeof(T) == typeof(GH_Plane))
                {
                GH_Plane planeGH = new GH_Plane(Box.Plane);
                target = (T)(object)planeGH.Duplicate();
                return true;
                }

            //cast to vector
            if (typeof(T) == typeof(GH_Vector))
                {
                // The vector carries the box side lengths, not a direction: a 2 x 3 x 4 box gives
                // (2, 3, 4).
                GH_Vector vectorGH = new GH_Vector(new Vector3d(Box.X.Length, Box.Y.Length, Box.Z.Length));
                target = (T)(object)vectorGH.Duplicate();
                return true;
                }

            target = default;
            return false;

            }

        public IGH_Goo Duplicate()
            {
            return new GH_Module(this);
            }

        public bool Write(GH_IWriter writer)
            {
            // Read accepts only this exact number and throws for any other, so any change to the
            // keys below must be made in both methods. The name and orientation mask travel only
            // inside the engine blob written next, which goes through EngineModule and so can
            // create the engine.
            writer.SetInt32("FormatVersion", 6);

            // Native engine data
            writer.SetByteArray("EngineData", EngineModule.SerializeProject());

            // Rhino bounding box
            BoxSerialization.WriteBox(writer, "Box_", Box);

            // Geometry count and geometry
            writer.SetInt32("GeometryCount", Geometry.Count);
            for (int i = 0; i < Geometry.Count; i++)
                {
                GH_IWriter chunk = writer.CreateChunk("Geo", i);

                // Extrusion is tested before Surface because an Extrusion is also a Surface in
                // RhinoCommon. Testing it first saves it as a Brep, which Read can load, since
                // Read has no Extrusion type. Points are saved by location only.
                switch (Geometry[i])
                    {
                    case Extrusion ext:
                        chunk.SetString("GeomType", "Brep");
                        new GH_Brep(ext.ToBrep()).Write(chunk);
                        break;
                    case Curve curve:
                        chunk.SetString("GeomType", "Curve");
                        new GH_Curve(curve).Write(chunk);
                        break;
                    case Surface surf:
                        chunk.SetString("GeomType", "Surface");
                        new GH_Surface(surf).Write(chunk);
                        break;
                    case Mesh mesh:
                        chunk.SetString("GeomType", "Mesh");
                        new GH_Mesh(mesh).Write(chunk);
                        break;
                    case Brep brep:
                        chunk.SetString("GeomType", "Brep");
                        new GH_Brep(brep).Write(chunk);
                        break;
                    case Rhino.Geometry.Point pt:
                        chunk.SetString("GeomType", "Point");
                        new GH_Point(pt.Location).Write(chunk);
                        break;
                    default:
                        // Any other type is saved as a Brep when RhinoCommon can convert it.
                        // Otherwise Write throws and the part is not saved.
                        Brep converted = Brep.TryConvertBrep(Geometry[i]);
                        if (converted is not null)
                            {
                            chunk.SetString("GeomType", "Brep");
                            new GH_Brep(converted).Write(chunk);
                            }
                        else
                            throw new InvalidOperationException(
                                $"Cannot serialize geometry of type {Geometry[i].GetType().FullName}. " +
                                "Only Brep, Extrusion, Mesh, Curve, Surface, and Point are directly supported; other types must be convertible to Brep.");
                        break;
                    }
                }

            // Per-geometry display color, material, layer, and print color (saved in a single pass)
            for (int i = 0; i < Geometry.Count; i++)
                {
                // Each optional setting is written only when it is set; empty colours, null
                // materials, names and segment arrays, and negative lineweights are skipped. Read
                // treats a missing key as that same unset value, so every list comes back as long
                // as Geometry. The index checks let shorter lists through, and their missing tail
                // is read back as unset.
                if (i < GeometryColors.Count && !GeometryColors[i].IsEmpty)
                    {
                    string cKey = $"GeoColor_{i}_";
                    writer.SetInt32(cKey + "A", GeometryColors[i].A);
                    writer.SetInt32(cKey + "R", GeometryColors[i].R);
                    writer.SetInt32(cKey + "G", GeometryColors[i].G);
                    writer.SetInt32(cKey + "B", GeometryColors[i].B);
                    }

                if (i < GeometryMaterials.Count && GeometryMaterials[i] is not null)
                    {
                    DisplayMaterial mat = GeometryMaterials[i];
                    string mKey = $"GeoMaterial_{i}_";
                    // Colours are stored as packed ARGB integers and the two textures by file name
                    // only. Read rebuilds the material from these values with a black ambient
                    // colour.
                    writer.SetInt32(mKey + "Diffuse", mat.Diffuse.ToArgb());
                    writer.SetInt32(mKey + "Specular", mat.Specular.ToArgb());
                    writer.SetInt32(mKey + "Emission", mat.Emission.ToArgb());
                    writer.SetDouble(mKey + "Shine", mat.Shine);
                    writer.SetDouble(mKey + "Transparency", mat.Transparency);
                    Texture bTex = mat.GetBitmapTexture(true);
                    if (bTex is not null && !string.IsNullOrEmpty(bTex.FileName))
                        writer.SetString(mKey + "BitmapTexture", bTex.FileName);
                    Texture tTex = mat.GetTransparencyTexture(true);
                    if (tTex is not null && !string.IsNullOrEmpty(tTex.FileName))
                        writer.SetString(mKey + "TransparencyTexture", tTex.FileName);
                    }

                if (i < GeometryPrintColors.Count && !GeometryPrintColors[i].IsEmpty)
                    {
                    string pKey = $"GeoPrintColor_{i}_";
                    writer.SetInt32(pKey + "A", GeometryPrintColors[i].A);
                    writer.SetInt32(pKey + "R", GeometryPrintColors[i].R);
                    writer.SetInt32(pKey + "G", GeometryPrintColors[i].G);
                    writer.SetInt32(pKey + "B", GeometryPrintColors[i].B);
                    }

                if (i < GeometryLayerNames.Count && GeometryLayerNames[i] is not null)
                    writer.SetString($"GeoLayer_{i}", GeometryLayerNames[i]);

                if (i < GeometryLinetypeNames.Count && GeometryLinetypeNames[i] is not null)
                    {
                    writer.SetString($"GeoLinetype_{i}", GeometryLinetypeNames[i]);
                    // Segments are written only under a linetype name. Read looks for them only
                    // when the name key exists, so segments without a name are not saved.
                    if (i < GeometryLinetypeSegments.Count && GeometryLinetypeSegments[i] is not null)
                        {
                        double[] segs = GeometryLinetypeSegments[i];
                        writer.SetInt32($"GeoLinetypeSegCount_{i}", segs.Length);
                        for (int j = 0; j < segs.Length; j++)
                            writer.SetDouble($"GeoLinetypeSeg_{i}_{j}", segs[j]);
                        }
                    }

                if (i < GeometryLineweights.Count && GeometryLineweights[i] >= 0)
                    writer.SetDouble($"GeoLineweight_{i}", GeometryLineweights[i]);
                }

            // Module Faces, rebuilt from the cell boxes on Read.

            // Source module (for history)
            if (SourceModuleName is not null)
                {
                writer.SetString("SourceModuleName", SourceModuleName.Name);
                }

            // Rotation index (for history)
            writer.SetInt32("RotationIndex", RotationIndex);

            // Footprint: flat offsets plus every cell box after the first (cell 0 is the Module Box).
            writer.SetInt32("CellCount", CellCount);
            // Offsets are written for every cell, but cell 0's box is left out because it equals
            // Box, and Read puts the saved Box back into slot 0. A two-cell part, for example,
            // writes Cell_0_X to Z, Cell_1_X to Z and CellBox_1_.
            for (int c = 0; c < CellCount; c++)
                {
                writer.SetInt32($"Cell_{c}_X", Footprint[c * 3]);
                writer.SetInt32($"Cell_{c}_Y", Footprint[c * 3 + 1]);
                writer.SetInt32($"Cell_{c}_Z", Footprint[c * 3 + 2]);
                if (c > 0)
                    BoxSerialization.WriteBox(writer, $"CellBox_{c}_", Cells[c]);
                }

            // Part Index (for history)
            writer.SetInt32("PartIndex", PartIndex);
            return true;
            }

        public bool Read(GH_IReader reader)
            {
            // A missing version key means the chunk is not part data, so Read returns false
            // instead of throwing. A key with any other value throws.
            if (!reader.ItemExists("FormatVersion"))
                return false;

            int formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion != 6)
                throw new InvalidDataException($"Unsupported GH_Module format version {formatVersion}. Expected 6.");
            // Everything is read into locals first and assigned to fields only at the end, so a
            // missing chunk or a bad value throws before this part is changed.
            Module engineModule = null;
            GH_ModuleName name;
            uint orientationMask;

            // The engine bytes are read now but deserialized only after every other item has been
            // read successfully.
            byte[] engineData = reader.GetByteArray("EngineData");
            // Rhino bounding box
            Box box = BoxSerialization.ReadBox(reader, "Box_");

            // Geometry
            int geometryCount = reader.GetInt32("GeometryCount");
            List<GeometryBase> geometry = new List<GeometryBase>(geometryCount);

            for (int i = 0; i < geometryCount; i++)
                {
                // Geometry chunks are looked up by index, so a gap throws instead of silently
                // shortening the list. Each type reader checks for a null value for the same
                // reason.
                GH_IReader chunk = reader.FindChunk("Geo", i);
                if (chunk is null)
                    throw new InvalidDataException($"Missing 'Geo' chunk at index {i}.");

                string geomType = chunk.GetString("GeomType");

                switch (geomType)
                    {
                    case "Brep":
                        GH_Brep ghBrep = new GH_Brep();
                        ghBrep.Read(chunk);
                        if (ghBrep.Value is null) throw new InvalidDataException($"Brep geometry at index {i} failed to deserialize.");
                        geometry.Add(ghBrep.Value);
                        break;
                    case "Mesh":
                        GH_Mesh ghMesh = new GH_Mesh();
                        ghMesh.Read(chunk);
                        if (ghMesh.Value is null) throw new InvalidDataException($"Mesh geometry at index {i} failed to deserialize.");
                        geometry.Add(ghMesh.Value);
                        break;
                    case "Curve":
                        GH_Curve ghCurve = new GH_Curve();
                        ghCurve.Read(chunk);
                        if (ghCurve.Value is null) throw new InvalidDataException($"Curve geometry at index {i} failed to deserialize.");
                        geometry.Add(ghCurve.Value);
                        break;
                    case "Surface":
                        GH_Surface ghSurface = new GH_Surface();
                        ghSurface.Read(chunk);
                        if (ghSurface.Value is null) throw new InvalidDataException($"Surface geometry at index {i} failed to deserialize.");
                        geometry.Add(ghSurface.Value);
                        break;
                    case "Point":
                        GH_Point ghPoint = new GH_Point();
                        ghPoint.Read(chunk);
                        if (!ghPoint.IsValid) throw new InvalidDataException($"Point geometry at index {i} failed to deserialize.");
                        geometry.Add(new Rhino.Geometry.Point(ghPoint.Value));
                        break;
                    default:
                        throw new InvalidDataException($"Unknown geometry type \"{geomType}\" at index {i}.");
                    }
                }

            // Per-geometry display color, material, layer, and print color (in a single pass)
            List<Color> geoColors = new List<Color>();
            List<DisplayMaterial> geoMaterials = new List<DisplayMaterial>();
            List<Color> geoPrintColors = new List<Color>();
            List<string> geoLayerNames = new List<string>();
            List<string> geoLinetypeNames = new List<string>();
            List<double[]> geoLinetypeSegments = new List<double[]>();
            List<double> geoLineweights = new List<double>();
            // One entry per geometry is appended to every list, with Color.Empty, null or -1 when
            // the key is absent, so all lists end up exactly as long as Geometry.
            for (int i = 0; i < geometry.Count; i++)
                {
                string cKey = $"GeoColor_{i}_";
                if (reader.ItemExists(cKey + "A"))
                    {
                    geoColors.Add(Color.FromArgb(
                        reader.GetInt32(cKey + "A"),
                        reader.GetInt32(cKey + "R"),
                        reader.GetInt32(cKey + "G"),
                        reader.GetInt32(cKey + "B")));
                    }
                else
                    geoColors.Add(Color.Empty);

                string mKey = $"GeoMaterial_{i}_";
                if (reader.ItemExists(mKey + "Diffuse"))
                    {
                    DisplayMaterial mat = new DisplayMaterial(
                        Color.FromArgb(reader.GetInt32(mKey + "Diffuse")),
                        Color.FromArgb(reader.GetInt32(mKey + "Specular")),
                        Color.Black,
                        Color.FromArgb(reader.GetInt32(mKey + "Emission")),
                        reader.GetDouble(mKey + "Shine"),
                        reader.GetDouble(mKey + "Transparency"));
                    string bTexKey = mKey + "BitmapTexture";
                    if (reader.ItemExists(bTexKey))
                        mat.SetBitmapTexture(reader.GetString(bTexKey), true);
                    string tTexKey = mKey + "TransparencyTexture";
                    if (reader.ItemExists(tTexKey))
                        mat.SetTransparencyTexture(reader.GetString(tTexKey), true);
                    geoMaterials.Add(mat);
                    }
                else
                    geoMaterials.Add(null);

                string pKey = $"GeoPrintColor_{i}_";
                if (reader.ItemExists(pKey + "A"))
                    {
                    geoPrintColors.Add(Color.FromArgb(
                        reader.GetInt32(pKey + "A"),
                        reader.GetInt32(pKey + "R"),
                        reader.GetInt32(pKey + "G"),
                        reader.GetInt32(pKey + "B")));
                    }
                else
                    geoPrintColors.Add(Color.Empty);

                string layerKey = $"GeoLayer_{i}";
                if (reader.ItemExists(layerKey))
                    geoLayerNames.Add(reader.GetString(layerKey));
                else
                    geoLayerNames.Add(null);

                string ltKey = $"GeoLinetype_{i}";
                if (reader.ItemExists(ltKey))
                    {
                    geoLinetypeNames.Add(reader.GetString(ltKey));
                    string segCountKey = $"GeoLinetypeSegCount_{i}";
                    if (reader.ItemExists(segCountKey))
                        {
                        int count = reader.GetInt32(segCountKey);
                        double[] segs = new double[count];
                        for (int j = 0; j < count; j++)
                            segs[j] = reader.GetDouble($"GeoLinetypeSeg_{i}_{j}");
                        geoLinetypeSegments.Add(segs);
                        }
                    else
                        geoLinetypeSegments.Add(null);
                    }
                else
                    {
                    geoLinetypeNames.Add(null);
                    geoLinetypeSegments.Add(null);
                    }

                string lwKey = $"GeoLineweight_{i}";
                if (reader.ItemExists(lwKey))
                    geoLineweights.Add(reader.GetDouble(lwKey));
                else
                    geoLineweights.Add(-1);
                }

            // Source module
            GH_ModuleName sourceModuleName = reader.ItemExists("SourceModuleName") ? new GH_ModuleName(reader.GetString("SourceModuleName")) : null;

            // Rotation index
            int rotationIndex = reader.GetInt32("RotationIndex");

            // Footprint (flat offsets); cell 0 repeats the contiguous part box.
            int cellCount = reader.GetInt32("CellCount");
            // At least one cell is required because slot 0 always receives the part box.
            if (cellCount < 1)
                throw new InvalidDataException($"GH_Module CellCount {cellCount} is not at least 1.");
            int[] footprint = new int[cellCount * 3];
            List<Box> cells = new List<Box>(cellCount);
            for (int c = 0; c < cellCount; c++)
                {
                footprint[c * 3] = reader.GetInt32($"Cell_{c}_X");
                footprint[c * 3 + 1] = reader.GetInt32($"Cell_{c}_Y");
                footprint[c * 3 + 2] = reader.GetInt32($"Cell_{c}_Z");
                cells.Add(c == 0 ? box : BoxSerialization.ReadBox(reader, $"CellBox_{c}_"));
                }

            // Part Index
            int partIndex = reader.GetInt32("PartIndex");

            // Faces are derived from the cell boxes.
            FaceFrame[] faces = ComputeCellFaceFrames(cells);

            // Cached bounding box
            BoundingBox bb = box.BoundingBox;
            // Faces are never stored; rebuilding them from the cell boxes keeps them consistent
            // with Cells. The bounding box is rebuilt the same way as in the footprint
            // constructor: the part box, then every cell, then every geometry.
            foreach (Box cell in cells)
                bb.Union(cell.BoundingBox);
            foreach (GeometryBase geo in geometry)
                bb.Union(geo.GetBoundingBox(false));

            // If reading the name or mask from the new engine throws, that engine is disposed
            // before rethrowing, so its handle is not left behind and the fields are still
            // unchanged.
            engineModule = ModuleEngineData.Deserialize(formatVersion, engineData);
            try
                {
                name = new GH_ModuleName(engineModule.Name);
                orientationMask = engineModule.GetOrientationMask();
                }
            catch
                {
                engineModule.Dispose();
                throw;
                }

            // The engine held before Read is released unless Dispose has already released it, and
            // is then replaced. Clearing _disposed lets the reloaded part be disposed again.
            if (!_disposed)
                ModuleEngineData.Release(ref _module);
            _module = engineModule;

            GH_ModuleName = name;
            _orientationMask = orientationMask;
            _rotationalFreedom = ModuleRotationMerge.PresetOf(orientationMask);
            Box = box;
            Geometry = geometry;
            Faces = faces;
            GeometryColors = geoColors;
            GeometryMaterials = geoMaterials;
            GeometryPrintColors = geoPrintColors;
            GeometryLayerNames = geoLayerNames;
            GeometryLinetypeNames = geoLinetypeNames;
            GeometryLinetypeSegments = geoLinetypeSegments;
            GeometryLineweights = geoLineweights;
            Footprint = footprint;
            Cells = cells;
            PartIndex = partIndex;
            // Every cache derived from the old fields is dropped: shaded materials, glyph buffers,
            // clipping box, exposed cells, edge lines, face labels and connectivity. Any cache
            // added to the class needs resetting here too.
            _colorMaterialCache = null;
            _glyphBuffersBuilt = false;
            _previewClippingBoxComputed = false;
            _externalCells = null;
            _footprintEdgeLines = null;
            _faceLabels = null;
            _footprintConnected = null;
            SourceModuleName = sourceModuleName;
            RotationIndex = rotationIndex;
            _boundingBox = bb;
            _disposed = false;

            return true;
            }

        public object ScriptVariable()
            {
            return this;
            }

        public override string ToString()
            {
            // For an invalid part the text starts with the reason from IsValidWhyNot. It is
            // followed by the name, the rotation label, the geometry count in singular or plural,
            // and the box.
            string validPrefix = IsValid ? "" : $"{IsValidWhyNot} ";
            string rotationLabel = ModuleRotationMerge.Label(OrientationMask);
            return $"{validPrefix}Module \"{GH_ModuleName}\"{rotationLabel} with {Geometry.Count} {(Geometry.Count == 1 ? "geometry" : "geometries")} in {GridTools.BoxToString(Box)}.";
            }
        #endregion

        #region PREVIEW

        /// <summary>Cell boxes for preview: a degenerate box degrades to a cube centered on its placement origin.</summary>
        private List<Box> PreviewCells()
            {
            // A valid box returns the actual Cells list, not a copy. For a degenerate box, every
            // zero-length side is replaced by an interval centered on zero and as long as the
            // longest side, or 1 if all sides are zero. The result is one world-aligned box at the
            // pivot; sides 0, 2 and 4, for example, give an X interval from -2 to 2 and keep Y and
            // Z.
            if (!IsDegenerate)
                return Cells;
            double maxSide = Math.Max(Box.X.Length, Math.Max(Box.Y.Length, Box.Z.Length));
            maxSide = maxSide <= 0 ? 1 : maxSide;
            Interval xi = Box.X.Length <= 0 ? new Interval(-maxSide / 2, maxSide / 2) : Box.X;
            Interval yi = Box.Y.Length <= 0 ? new Interval(-maxSide / 2, maxSide / 2) : Box.Y;
            Interval zi = Box.Z.Length <= 0 ? new Interval(-maxSide / 2, maxSide / 2) : Box.Z;
            Plane p = Plane.WorldXY;
            p.Origin = Pivot.Origin;
            return new List<Box> { new Box(p, xi, yi, zi) };
            }

        // Viewport glyph geometry, computed once per part and rebuilt when the orientation changes.
        private bool _glyphBuffersBuilt;
        private List<double[]> _cellEdgeBufs;
        private double[] _rotationArcBuf;
        private uint _rotationArcCount;
        private double[] _nameLabelBuf;

        /// <summary>
        /// Fills the buffers once and then returns early until something clears _glyphBuffersBuilt.
        /// Each cell gets 72 doubles, twelve edges of two points each. Rotation arcs get 144
        /// doubles, read as 24-double records, and name labels get 30 doubles, three records of
        /// ten. The side lengths come from the box spanning all preview cells.
        /// </summary>
        private void EnsureGlyphBuffers(List<Box> cells, Box footprintBox)
            {
            if (_glyphBuffersBuilt)
                return;
            _cellEdgeBufs = new List<double[]>(cells.Count);
            foreach (Box cell in cells)
                {
                var edges = new double[72];
                SoltanixNative.CellEdges(cell.X.Length, cell.Y.Length, cell.Z.Length, edges);
                _cellEdgeBufs.Add(edges);
                }
            double[] sides = { footprintBox.X.Length, footprintBox.Y.Length, footprintBox.Z.Length };
            // The default mask draws no rotation arcs.
            if (OrientationMask != 1u)
                {
                // The arc buffer is filled only for a non-default mask, and DrawViewportWires
                // reads it under the same test, so the two conditions must match.
                _rotationArcBuf = new double[144];
                _rotationArcCount = SoltanixNative.RotationArcs(sides[0], sides[1], sides[2], OrientationMask, _rotationArcBuf);
                }
            _nameLabelBuf = new double[30];
            SoltanixNative.NameLabelPlanes(sides[0], sides[1], sides[2], _nameLabelBuf);
            _glyphBuffersBuilt = true;
            }

        public void DrawViewportWires(GH_PreviewWireArgs args)
            {
            // Geometry is drawn first in the wire colour, with one pipeline call per object type.
            foreach (GeometryBase geo in Geometry)
                {
                switch (geo.ObjectType)
                    {
                    case ObjectType.Point:
                        args.Pipeline.DrawPoint(((Rhino.Geometry.Point)geo).Location, args.Color);
                        break;

                    case ObjectType.Curve:
                        args.Pipeline.DrawCurve((Curve)geo, args.Color, args.Thickness);
                        break;

                    case ObjectType.Extrusion:
                        // Extrusions are converted to a Brep on every draw, and a failed
                        // conversion draws nothing.
                        Brep extrusionBrep = ((Extrusion)geo).ToBrep();
                        if (extrusionBrep is not null)
                            args.Pipeline.DrawBrepWires(extrusionBrep, args.Color);
                        break;

                    case ObjectType.Brep:
                        args.Pipeline.DrawBrepWires((Brep)geo, args.Color);
                        break;

                    case ObjectType.Mesh:
                        args.Pipeline.DrawMeshWires((Mesh)geo, args.Color);
                        break;
                    }
                }

            // Cell boxes drawn every time; a footprint part draws every member cell with its shared edges dotted.
            List<Box> previewCells = PreviewCells();
            // For several cells, the outline box is fitted in cell 0's plane around all their
            // corners; for one cell it is that cell's own box. Its side lengths, center and plane
            // drive the rotation arcs and name labels.
            Box cellsBox = previewCells[0];
            if (previewCells.Count > 1)
                {
                List<Point3d> corners = new List<Point3d>(previewCells.Count * 8);
                foreach (Box cellBox in previewCells)
                    corners.AddRange(cellBox.GetCorners());
                cellsBox = new Box(previewCells[0].Plane, corners);
                }
            double sizeX = cellsBox.X.Length;
            double sizeY = cellsBox.Y.Length;
            double sizeZ = cellsBox.Z.Length;
            Point3d centerpoint = cellsBox.Center;
            Plane plane = cellsBox.Plane;

            // Glyph geometry, computed once per part.
            EnsureGlyphBuffers(previewCells, cellsBox);

            // Cells are drawn in the error colour whenever IsValid fails, so a disconnected
            // footprint or a degenerate box shows up in the preview.
            Color cellColor = IsValid ? Config.CellUnknownColor : Config.CellErrorColor;
            int cellThickness = Config.PreviewBoldThickness(args.Thickness);
            if (previewCells.Count <= 1)
                {
                // Single-cell part: the 12 edges of its own cell box.
                Point3d cellCenter = previewCells[0].Center;
                Plane cellPlane = previewCells[0].Plane;
                // Edge endpoints in the buffer are offsets from the cell center along its plane
                // axes, six doubles per edge. Offset e * 6 holds the start point's X, Y and Z, and
                // e * 6 + 3 holds the end point's.
                double[] edges = _cellEdgeBufs[0];
                for (int e = 0; e < 12; e++)
                    {
                    int o = e * 6;
                    Point3d from = cellCenter + edges[o] * cellPlane.XAxis + edges[o + 1] * cellPlane.YAxis + edges[o + 2] * cellPlane.ZAxis;
                    Point3d to = cellCenter + edges[o + 3] * cellPlane.XAxis + edges[o + 4] * cellPlane.YAxis + edges[o + 5] * cellPlane.ZAxis;
                    args.Pipeline.DrawLine(new Line(from, to), cellColor, cellThickness);
                    }
                }
            else
                {
                // Footprint: outer edges solid, shared inner edges dotted.
                foreach (FootprintEdgeLine line in FootprintEdgeLines())
                    {
                    if (line.Inner)
                        args.Pipeline.DrawDottedLine(line.Line, cellColor);
                    else
                        args.Pipeline.DrawLine(line.Line, cellColor, cellThickness);
                    }
                }

            // Face markers: an arrow and a label on every external face.
            if (!IsDegenerate)
                {
                // Face markers are skipped for a degenerate box, so here previewCells is the real
                // Cells list and cell indices line up with Faces and the labels. A single cell
                // marks all six faces, while footprint cells mark only the faces listed in
                // ExternalCells.
                string[] faceLabels = FaceLabels();
                List<int>[] external = ExternalCells;
                for (int cellIndex = 0; cellIndex < previewCells.Count; cellIndex++)
                    {
                    for (int faceInt = 0; faceInt < GH_FaceIndex.Count; faceInt++)
                        {
                        if (previewCells.Count <= 1 || external[faceInt].Contains(cellIndex))
                            {
                            FaceFrame face = Faces[cellIndex * GH_FaceIndex.Count + faceInt];
                            Plane frame = FaceAnalysisTools.FaceFramePlane(face);
                            Color axisColor = Config.ColorFromAxis(face.Direction.Axis);
                            // The arrow points outward: along the frame's Z axis for positive
                            // faces and against it for negative ones. Its length is a quarter of
                            // the shorter face side, so a 2 by 4 face gives 0.5, and the label
                            // height is a sixteenth of that side, 0.125.
                            double outwardSign = face.Direction.Orientation == AxisOrientation.Positive ? 1 : -1;
                            double length = Math.Min(face.Width, face.Height);

                            Line normal = new Line(frame.Origin, frame.ZAxis * outwardSign, length * Config.ModuleFaceArrowLengthMultiplier);
                            args.Pipeline.DrawArrow(normal, axisColor);

                            // Labels are drawn only while the face passes the screen-size check,
                            // so small or distant parts show arrows without text.
                            if (Config.ScreenSizeAtLeast(args.Pipeline, frame.Origin, Math.Max(face.Width, face.Height), Config.MinTextCellPixels))
                                {
                                Plane textPlane = new Plane(frame.Origin, frame.ZAxis * outwardSign, frame.YAxis);
                                args.Pipeline.Draw3dText(faceLabels[cellIndex * GH_FaceIndex.Count + faceInt], axisColor, textPlane, length * Config.ModuleFaceNameHeightMultiplier, "Mark Pro");
                                }
                            }
                        }
                    }
                }

            // Rotation arcs, cached with the rest of the glyph geometry.
            if (OrientationMask != 1u)
                {
                // Each arc record is 24 doubles, with points and axes given as offsets along the
                // outline box's plane axes. The center is at 0 to 2, the arc X axis at 3 to 5, the
                // arc Y axis at 6 to 8, the radius at 9, the sweep at 10 and the axis number for
                // the colour at 11. Two line segments follow at 12 to 17 and 18 to 23. Only the
                // first arcCount records are read.
                double[] rotationArcs = _rotationArcBuf;
                uint arcCount = _rotationArcCount;
                int rotationThickness = Config.PreviewBoldThickness(args.Thickness);
                for (int a = 0; a < (int)arcCount; a++)
                    {
                    int o = a * 24;
                    Point3d arcCenter = centerpoint
                        + rotationArcs[o] * plane.XAxis + rotationArcs[o + 1] * plane.YAxis + rotationArcs[o + 2] * plane.ZAxis;
                    Vector3d arcXAxis = rotationArcs[o + 3] * plane.XAxis + rotationArcs[o + 4] * plane.YAxis + rotationArcs[o + 5] * plane.ZAxis;
                    Vector3d arcYAxis = rotationArcs[o + 6] * plane.XAxis + rotationArcs[o + 7] * plane.YAxis + rotationArcs[o + 8] * plane.ZAxis;
                    double arcRadius = rotationArcs[o + 9];
                    double arcSweep = rotationArcs[o + 10];
                    Color arcColor = Config.ColorFromAxis((Axis)(int)rotationArcs[o + 11]);
                    args.Pipeline.DrawArc(new Arc(new Plane(arcCenter, arcXAxis, arcYAxis), arcRadius, arcSweep), arcColor, rotationThickness);

                    // Two lines per arc record.
                    Point3d chordA = centerpoint + rotationArcs[o + 12] * plane.XAxis + rotationArcs[o + 13] * plane.YAxis + rotationArcs[o + 14] * plane.ZAxis;
                    Point3d chordB = centerpoint + rotationArcs[o + 15] * plane.XAxis + rotationArcs[o + 16] * plane.YAxis + rotationArcs[o + 17] * plane.ZAxis;
                    args.Pipeline.DrawLine(new Line(chordA, chordB), arcColor, rotationThickness);
                    Point3d tipA = centerpoint + rotationArcs[o + 18] * plane.XAxis + rotationArcs[o + 19] * plane.YAxis + rotationArcs[o + 20] * plane.ZAxis;
                    Point3d tipB = centerpoint + rotationArcs[o + 21] * plane.XAxis + rotationArcs[o + 22] * plane.YAxis + rotationArcs[o + 23] * plane.ZAxis;
                    args.Pipeline.DrawLine(new Line(tipA, tipB), arcColor, rotationThickness);
                    }
                }

            // Name label on three planes.
            double maxSize = Math.Max(sizeX, Math.Max(sizeY, sizeZ));
            // The screen-size test for name labels uses the outline box's largest side. Each label
            // record is ten doubles: center offset, text X axis, text Y axis, then text height.
            // The label colour switches to the error colour for an invalid part.
            if (Config.ScreenSizeAtLeast(args.Pipeline, centerpoint, maxSize, Config.MinTextCellPixels))
                {
                double[] namePlanes = _nameLabelBuf;
                Color nameColor = IsValid ? Config.ModuleNameColor : Config.CellErrorColor;
                for (int n = 0; n < 3; n++)
                    {
                    int o = n * 10;
                    Point3d nameCenter = centerpoint
                        + namePlanes[o] * plane.XAxis + namePlanes[o + 1] * plane.YAxis + namePlanes[o + 2] * plane.ZAxis;
                    Vector3d textX = namePlanes[o + 3] * plane.XAxis + namePlanes[o + 4] * plane.YAxis + namePlanes[o + 5] * plane.ZAxis;
                    Vector3d textY = namePlanes[o + 6] * plane.XAxis + namePlanes[o + 7] * plane.YAxis + namePlanes[o + 8] * plane.ZAxis;
                    double textHeight = namePlanes[o + 9];
                    args.Pipeline.Draw3dText(GH_ModuleName.Name, nameColor, new Plane(nameCenter, textX, textY), textHeight, "Mark Pro");
                    }
                }
            }

        // Lazily built per-geometry materials for the viewport shaded pass.
        private List<DisplayMaterial> _colorMaterialCache;

        /// <summary>
        /// Only extrusions, Breps and meshes are shaded here; curves and points are left to
        /// DrawViewportWires.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
            {
            // No shaded pipeline: construct nothing.
            if (!args.Viewport.DisplayMode.ShadedPipelineRequired)
                return;

            // Each geometry's material is chosen in order. First comes the assigned material, used
            // only when the display mode uses object materials. If that is absent or null, the
            // cached material built from the geometry colour is used. Otherwise the material
            // Grasshopper passes in is used.
            bool useAssignedObject = args.Viewport.DisplayMode.DisplayAttributes.UseAssignedObjectMaterial;

            // One material per geometry, built once from GeometryColors instead of per frame.
            if (_colorMaterialCache is null)
                {
                // Built from GeometryColors on the first shaded draw and reused until Read clears
                // it, so direct changes to GeometryColors are not seen until then. Empty colours
                // become null entries, which fall through to args.Material.
                _colorMaterialCache = new List<DisplayMaterial>(GeometryColors.Count);
                foreach (Color c in GeometryColors)
                    _colorMaterialCache.Add(c.IsEmpty ? null : new DisplayMaterial(c));
                }

            for (int i = 0; i < Geometry.Count; i++)
                {
                GeometryBase geo = Geometry[i];

                DisplayMaterial mat = null;

                if (useAssignedObject)
                    {
                    // The display mode uses object materials: the material assigned to this geometry.
                    if (i < GeometryMaterials.Count)
                        mat = GeometryMaterials[i];
                    }

                // Fallback (no assigned material): the shared per-geometry material.
                if (mat is null && i < _colorMaterialCache.Count)
                    mat = _colorMaterialCache[i];
                if (mat is null)
                    mat = args.Material;

                switch (geo.ObjectType)
                    {
                    case ObjectType.Extrusion:
                        Brep extrusionBrep = ((Extrusion)geo).ToBrep();
                        if (extrusionBrep is not null)
                            args.Pipeline.DrawBrepShaded(extrusionBrep, mat);
                        break;

                    case ObjectType.Brep:
                        args.Pipeline.DrawBrepShaded((Brep)geo, mat);
                        break;

                    case ObjectType.Mesh:
                        args.Pipeline.DrawMeshShaded((Mesh)geo, mat);
                        break;

                        // Curves and points have no shaded pass - they're drawn by DrawViewportWires.
                    }
                }
            }
        #endregion

        #region BAKING
        /// <summary>
        /// Baking is offered only for a valid part, while BakeGeometry itself checks only that
        /// geometry exists.
        /// </summary>
        public bool IsBakeCapable => IsValid;

        /// <summary>
        /// Returns the box cached by the constructors, the copy constructor or Read, covering the
        /// part box, cells and geometry in absolute coordinates.
        /// </summary>
        public BoundingBox Boundingbox => _boundingBox;
        private BoundingBox _boundingBox;


        public Guid ReferenceID { get; set; }




        #region Original GH Module methods




        public bool IsReferencedGeometry => false;

        public bool IsGeometryLoaded => true;

        /// <summary>
        /// Six faces per cell, one per axis direction.
        /// </summary>
        public static int FaceCount => 6;

        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
            {
            BakeGeometry(doc, new ObjectAttributes(), obj_ids);
            }

        /// <summary>
        /// Bakes the geometry as a block definition and places one instance of it. Nothing is added
        /// when there is no geometry or when adding the definition fails, which returns a negative
        /// index.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
            {
            if (att is null)
                att = doc.CreateDefaultAttributes();

            if (Geometry.Count == 0)
                return;

            // Set per-geometry attributes (color + print color + layer + linetype) for the block definition
            List<ObjectAttributes> objectAttrs = BakingTools.BuildGeometryAttributes(
                doc, att, Geometry.Count,
                GeometryColors, GeometryPrintColors,
                GeometryLayerNames, GeometryLinetypeNames,
                GeometryLinetypeSegments, GeometryLineweights);

            // Block name is the Module name, with a disambiguation suffix on conflict.
            string blockName = BakingTools.NextUnusedBlockName(doc, GH_ModuleName.Name);

            // The definition's base point is the world origin and the geometry is already in
            // absolute coordinates. The instance is therefore placed with the identity transform
            // and lands where the preview shows the part.
            int xIndex = doc.InstanceDefinitions.Add(blockName, "", Rhino.Geometry.Point3d.Origin,
                Geometry, objectAttrs);

            if (xIndex < 0)
                return;

            // Add the instance to the Rhino document.
            ObjectAttributes instanceAttributes = att.Duplicate();
            // The instance goes on the current layer instead of the layer in att. The per-geometry
            // attributes built above stay with the objects inside the definition.
            instanceAttributes.LayerIndex = doc.Layers.CurrentLayerIndex;
            Guid instanceId = doc.Objects.AddInstanceObject(xIndex, Rhino.Geometry.Transform.Identity, instanceAttributes);

            // Only an instance that was added successfully is reported back in obj_ids.
            if (instanceId != Guid.Empty)
                obj_ids.Add(instanceId);
            }
        #endregion
        #endregion

        #region Extras

        IGH_GooProxy IGH_Goo.EmitProxy ()
            {
            return null;
            }

        public IGH_GeometricGoo DuplicateGeometry()
            {
            return new GH_Module(this);
            }

        /// <summary>
        /// Computes where the transformed part would lie without building it, using the same
        /// reduced transform that Transform builds.
        /// </summary>
        public BoundingBox GetBoundingBox(Transform xform)
            {
            Plane plane = Box.Plane;
            Vector3d xAxis = Box.Plane.XAxis;
            Vector3d yAxis = Box.Plane.YAxis;
            Vector3d zAxis = Box.Plane.ZAxis;

            // The box plane and its three unit axes are pushed through xform, and the transformed
            // axis lengths become the scale factors. The reduced transform first maps the old
            // plane onto the new one and then scales about the new plane, so the box stays a box.
            // For example, a uniform scale by 2 gives unit axes of length 2 and a scale of 2 about
            // the moved plane.
            plane.Transform(xform);
            xAxis.Transform(xform);
            yAxis.Transform(xform);
            zAxis.Transform(xform);
            Transform scaleTransform = Rhino.Geometry.Transform.Scale(plane, xAxis.Length, yAxis.Length, zAxis.Length) * Rhino.Geometry.Transform.PlaneToPlane(Box.Plane, plane);

            Box boxAbsolute = Box;
            boxAbsolute.Transform(scaleTransform);
            BoundingBox bounds = boxAbsolute.BoundingBox;
            foreach (Box cell in Cells)
                {
                cell.Transform(scaleTransform);
                bounds.Union(cell.BoundingBox);
                }
            foreach (GeometryBase geometry in Geometry)
                {
                GeometryBase transformed = geometry.Duplicate();
                transformed.Transform(scaleTransform);
                bounds.Union(transformed.GetBoundingBox(false));
                }
            return bounds;
            }

        /// <summary>
        /// Returns a new part and leaves this one unchanged. The new part gets its own duplicated
        /// geometry and copies of the per-geometry lists, while the DisplayMaterial objects are
        /// still shared by reference.
        /// </summary>
        public IGH_GeometricGoo Transform(Transform xform)
            {
            Plane plane = Box.Plane;
            Vector3d xAxis = Box.Plane.XAxis;
            Vector3d yAxis = Box.Plane.YAxis;
            Vector3d zAxis = Box.Plane.ZAxis;

            plane.Transform(xform);
            xAxis.Transform(xform);
            yAxis.Transform(xform);
            zAxis.Transform(xform);
            Transform scaleTransform = Rhino.Geometry.Transform.Scale(plane, xAxis.Length, yAxis.Length, zAxis.Length) * Rhino.Geometry.Transform.PlaneToPlane(Box.Plane, plane);

            Box boxAbsolute = Box;
            boxAbsolute.Transform(scaleTransform);
            List<GeometryBase> geometryAbsolute = new List<GeometryBase>(Geometry.Count);
            foreach (GeometryBase geo in Geometry)
                {
                GeometryBase geometryTransformed = geo.Duplicate();
                geometryTransformed.Transform(scaleTransform);
                geometryAbsolute.Add(geometryTransformed);
                }
            List<Box> cellsAbsolute = new List<Box>(Cells.Count);
            foreach (Box cell in Cells)
                {
                cell.Transform(scaleTransform);
                cellsAbsolute.Add(cell);
                }

            // The initializer runs the OrientationMask setter, which also derives
            // RotationalFreedom. The new part has no engine yet, so the mask is only stored until
            // EngineModule creates one.
            return new GH_Module(new GH_ModuleName(GH_ModuleName), geometryAbsolute, new List<Color>(GeometryColors),
                new List<DisplayMaterial>(GeometryMaterials), new List<Color>(GeometryPrintColors), new List<string>(GeometryLayerNames),
                new List<string>(GeometryLinetypeNames), CloneLinetypeSegments(GeometryLinetypeSegments), new List<double>(GeometryLineweights),
                cellsAbsolute, (int[])Footprint.Clone()) {
                    OrientationMask = OrientationMask,
                    SourceModuleName = SourceModuleName is null ? null : new GH_ModuleName(SourceModuleName),
                    RotationIndex = RotationIndex,
                    PartIndex = PartIndex,
                };
            }

        public IGH_GeometricGoo Morph(SpaceMorph xmorph)
            {
            return null;
            }

        public bool LoadGeometry()
            {
            return false;
            }

        public bool LoadGeometry(RhinoDoc doc)
            {
            return false;
            }

        public void ClearCaches()
            {

            }


        #endregion

        #region UNMANAGED ENGINE RELEASE

        /// <summary>
        /// Engine handle owned by this part: created lazily by EngineModule, replaced by Read,
        /// cloned by the copy constructor and released by Dispose.
        /// </summary>
        private Module _module;
        private bool _disposed;

        public void Dispose()
            {
            // _disposed ensures repeated calls release the handle only once, and
            // GC.SuppressFinalize stops the finalizer from running after an explicit Dispose.
            if (!_disposed) { ModuleEngineData.Release(ref _module); _disposed = true; }
            GC.SuppressFinalize(this);
            }

        /// <summary>
        /// The finalizer calls Dispose so the engine handle is released even when a part is dropped
        /// without being disposed.
        /// </summary>
        ~GH_Module() { Dispose(); }

        #endregion
        }
    }

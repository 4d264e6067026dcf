/*
 * Holds one grid cell: a box in absolute position, the parallel lists of allowed Module names and
 * weights, and the total Module count used to judge how constrained the cell is. Grasshopper moves
 * it through CastTo, Duplicate, Transform and Read/Write. The preview and bake paths classify the
 * slot as contradictory, deterministic or non-deterministic and pick a color from Config. When the
 * slot is large enough on screen, the preview also draws labels and a weight chart. The only
 * cached state is the clipping box, which the Box setter invalidates, so every change to the
 * geometry must go through that setter.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using GH_IO;
using GH_IO.Serialization;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Mivora
{
    // Represents a Slot: a cell with its allowed Modules, their weights and its geometry
    public class GH_Slot : IGH_Goo, GH_ISerializable, IGH_PreviewData, IGH_BakeAwareObject, IGH_GeometricGoo
    {
        /// <summary>
        /// _box is assigned only inside the Box setter, so the clipping-box cache below always
        /// learns about a new box.
        /// </summary>
        private Box _box;
        /// <summary>
        /// When false, _cachedClippingBox is stale and ClippingBox recomputes it on the next read.
        /// </summary>
        private bool _clippingBoxComputed;
        private BoundingBox _cachedClippingBox;

        /// <summary>
        /// The geometry of this Slot — a box in absolute position.
        /// </summary>
        public Box Box
        {
            get => _box;
            set
            {
                _box = value;
                // Read, the constructors and Transform all assign through this setter, so the
                // cache is reset for them too.
                _clippingBoxComputed = false;
            }
        }
        /// <summary>
        /// Total number of Modules the slot was chosen from. 0 means the total is not given, and
        /// together with empty ModuleNames it marks a slot that allows everything. It is the
        /// denominator of the preview color ratio and of the "n / m" label.
        /// </summary>
        public int AllModulesCount;
        /// <summary>
        /// Parallel to ModuleWeights: entry i of each list describes the same Module. The
        /// constructors, Read and IsValid keep the two counts equal.
        /// </summary>
        public List<GH_ModuleName> ModuleNames;
        public List<float> ModuleWeights;

        /// <summary>
        /// Was this Slot created with the "All" input keyword (rather than the Slot
        /// input with explicit Modules)? When true, the Slot's AllModulesCount is 0
        /// and ModuleNames is empty, so the "-" symbol doesn't carry this information.
        /// Preserved through duplication so the Slot keeps its origin across iterations.
        /// </summary>
        public bool WasOriginallyAllowAll;

        /// <summary>
        /// The number of Modules allowed in this Slot.
        /// </summary>
        public int AllowedModulesCount => ModuleNames.Count;

        /// <summary>
        /// True when no Modules are listed and no Module count is set.
        /// </summary>
        public bool AllowsAll => ModuleNames.Count == 0 && AllModulesCount == 0;

        /// <summary>
        /// Initializes a new empty instance of the GH_Slot
        /// </summary>
        public GH_Slot()
        {
          // Empty lists with AllModulesCount 0 make a new slot report AllowsAll. The box keeps its
          // default value, whose zero extents IsValid reports as degenerate.
          this.ModuleNames = new List<GH_ModuleName>();
          this.ModuleWeights = new List<float>();
        }

        /// <summary>
        /// Initializes a new instance of the GH_Slot from a Cell, the allowed Modules and their weights
        /// </summary>
        public GH_Slot(GH_Cell cell, List<GH_ModuleName> moduleNames, List<float> weights, int allModulesCount)
        {
          // All arguments are checked before any field is set, so a rejected call leaves no
          // half-built slot.
          if (allModulesCount < 0)
            throw new ArgumentException($"Module count must be non-negative, got {allModulesCount}.", nameof(allModulesCount));
          if (moduleNames == null) throw new ArgumentNullException(nameof(moduleNames));
          if (weights == null) throw new ArgumentNullException(nameof(weights));
          if (moduleNames.Count != weights.Count)
            throw new ArgumentException(
                $"Module names count ({moduleNames.Count}) must equal weights count ({weights.Count}).");

          // The list of allowed Modules may exceed the given count of all Modules.
          // Raise the count to match in that case.
          if (allModulesCount > 0 && moduleNames.Count > allModulesCount)
          {
            // Example: 5 names with allModulesCount 3 give 5, so the ratio allowed/all never
            // exceeds 1. A count of 0 is left at 0.
            allModulesCount = moduleNames.Count;
          }

          this.Box = cell.Box;
          // The caller's list objects are stored, not copied, so later edits to them change this
          // slot; the copy constructor gives independent lists. WasOriginallyAllowAll is not set
          // here and stays false.
          this.ModuleNames = moduleNames;
          this.ModuleWeights = weights;
          this.AllModulesCount = allModulesCount;
        }

        /// <summary>
        /// Initializes a new instance of the GH_Slot by duplicating another GH_Slot
        /// </summary>
        /// <param name="slot"></param>
        public GH_Slot(GH_Slot slot)
        {
          this.Box = slot.Box;
          // Each name is rebuilt with new GH_ModuleName(moduleName) and the weights go into a new
          // list, so the duplicate shares neither list with the source.
          this.ModuleNames = new List<GH_ModuleName>(slot.ModuleNames.Count);
          foreach (var moduleName in slot.ModuleNames)
          {
            this.ModuleNames.Add(new GH_ModuleName(moduleName));
          }
          this.ModuleWeights = new List<float>(slot.ModuleWeights);
          this.AllModulesCount = slot.AllModulesCount;
          this.WasOriginallyAllowAll = slot.WasOriginallyAllowAll;
        }

        /// <summary>
        /// Provides an Explicit cast from obj, to An instance of this class.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <returns>True on success, false on failure.</returns>
        public bool CastFrom(object source)
        {
          // No input type is accepted, so every cast into a slot fails.
          return false;
        }

        /// <summary>
        /// Provides an explicit cast from this instance to the target type specified as T.
        /// Currently supported conversions are:
        /// - target = GH_Point
        /// - target = GH_Plane
        /// - target = GH_Box
        /// - target = GH_Cell
        /// - target = GH_Brep
        /// - target = GH_Vector
        /// </summary>
        /// <typeparam name="T">The type to cast to.</typeparam>
        /// <param name="target">The instance to assign casted data to.</param>
        /// <returns>True on success, false on failure</returns>
        public bool CastTo<T>(out T target)
        {
          // Each branch wraps a fresh value and returns its Duplicate. Only the GH_Cell branch
          // also requires IsValid, so a degenerate slot still casts to a point, plane, box, Brep
          // and vector.
          if (typeof(T) == typeof(GH_Point))
          {
            // The point is the box center, not the plane origin.
            var point = new GH_Point(AbsoluteCenter);
            target = (T)(object)point.Duplicate();
            return true;
          }

          if (typeof(T) == typeof(GH_Plane))
          {
            var plane = new GH_Plane(this.Box.Plane);
            target = (T)(object)plane.Duplicate();
            return true;
          }

          if (typeof(T) == typeof(GH_Box))
          {
            var box = new GH_Box(Box);
            target = (T)(object)box.Duplicate();
            return true;
          }

          if (IsValid && typeof(T) == typeof(GH_Cell))
          {
            var cell = new GH_Cell(Box);
            target = (T)(object)cell.Duplicate();
            return true;
          }

          if(typeof(T) == typeof(GH_Brep))
          {
            // If ToBrep gives null, the cast fails instead of wrapping null.
            var geo = Box.ToBrep();
            if (geo == null)
            {
              target = default(T);
              return false;
            }
            var brep = new GH_Brep(geo);
            target = (T)(object)brep.Duplicate();
            return true;
          }

          if (typeof(T) == typeof(GH_Vector))
          {
            // The vector carries the three extents, e.g. a 2 x 3 x 4 box gives (2, 3, 4); it is
            // not a direction.
            var vector = new GH_Vector(new Vector3d(Box.X.Length, Box.Y.Length, Box.Z.Length));
            target = (T)(object)vector.Duplicate();
            return true;

          }

          target = default(T);
          return false;
        }

        /// <summary>
        /// Gets a protected, non-duplicable instance.
        /// </summary>
        /// <returns>
        /// A reference to this object, not a copy.
        /// </returns>
        public object ScriptVariable()
        {
          return this;
        }

        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A record without FormatVersion is reported as unreadable (false). A record with any
            // version other than 3 throws.
            if (!reader.ItemExists("FormatVersion")) return false;

            int version = reader.GetInt32("FormatVersion");
            if (version != 3)
                throw new InvalidDataException(
                    $"Unsupported GH_Slot format version {version}. Expected 3.");

            // The box keys use an empty prefix here and in Write, so the two calls must change
            // together.
            Box = BoxSerialization.ReadBox(reader, "");
            AllModulesCount = reader.GetInt32("AllModulesCount");
            WasOriginallyAllowAll = reader.GetBoolean("WasOriginallyAllowAll");

            // Names and weights are read by the same index i, matching Write's ModuleName_i and
            // ModuleWeight_i keys. Weights are stored as doubles and narrowed back to float.
            int count = reader.GetInt32("ModuleCount");
            ModuleNames = new List<GH_ModuleName>(count);
            ModuleWeights = new List<float>(count);
            for (int i = 0; i < count; i++)
            {
                ModuleNames.Add(new GH_ModuleName(reader.GetString($"ModuleName_{i}")));
                ModuleWeights.Add((float)reader.GetDouble($"ModuleWeight_{i}"));
            }

            if (ModuleNames.Count != ModuleWeights.Count)
                throw new InvalidDataException(
                    $"GH_Slot: ModuleNames count ({ModuleNames.Count}) does not match " +
                    $"ModuleWeights count ({ModuleWeights.Count}).");

            return true;
        }

        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The version number written here is the only one Read accepts, and the keys must
            // match Read's.
            writer.SetInt32("FormatVersion", 3);

            BoxSerialization.WriteBox(writer, "", Box);
            writer.SetInt32("AllModulesCount", AllModulesCount);
            writer.SetBoolean("WasOriginallyAllowAll", WasOriginallyAllowAll);
            writer.SetInt32("ModuleCount", ModuleNames.Count);
            for (int i = 0; i < ModuleNames.Count; i++)
            {
                writer.SetString($"ModuleName_{i}", ModuleNames[i].Name);
                // The float weight widens to double for storage, and Read's cast back to float
                // returns the same value.
                writer.SetDouble($"ModuleWeight_{i}", ModuleWeights[i]);
            }
            return true;
        }

        // A Slot whose box is invalid or has a zero extent along any axis is degenerate.
        private bool IsDegenerate
        {
            get
            {
                // Besides Box.IsValid, any axis whose interval length is zero or negative counts
                // as degenerate, e.g. a 2 x 2 x 0 box.
                if (!Box.IsValid) return true;
                if (Box.X.Length <= 0) return true;
                if (Box.Y.Length <= 0) return true;
                if (Box.Z.Length <= 0) return true;
                return false;
            }
        }

        /// <summary>
        /// Validity needs a non-degenerate box and two non-null lists of equal length. Whether the
        /// slot is contradictory does not affect it.
        /// </summary>
        public bool IsValid => !IsDegenerate
                && ModuleNames != null
                && ModuleWeights != null
                && ModuleNames.Count == ModuleWeights.Count;

        /// <summary>
        /// The checks run in the same order as IsValid, so the text names the first failing
        /// condition.
        /// </summary>
        public string IsValidWhyNot
        {
            get
            {
                if (IsDegenerate)
                    return "The Slot box is degenerate.";
                if (ModuleNames == null)
                    return "Allowed Modules are null.";
                if (ModuleWeights == null)
                    return "Allowed Module Weights are null.";
                if (ModuleNames.Count != ModuleWeights.Count)
                    return "The number of allowed Modules is not equal to their Weights.";
                return "Apparently OK";
            }
        }

        public string TypeName => "Soltanix 3 Slot";

        public string TypeDescription => "Soltanix 3 Slot allows placement of Modules.";

        public IGH_Goo Duplicate()
        {
          // Duplicate and DuplicateGeometry both go through the copy constructor, so copies own
          // their lists.
          return new GH_Slot(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // The color is chosen by successive overrides. The three state tests are mutually
            // exclusive: a slot with 0 names is either AllowsAll or contradictory, 1 name is
            // deterministic, and more are non-deterministic. A degenerate box overrides them all
            // with the error color.
            System.Drawing.Color cellColor = Config.CellUnknownColor;

            if (IsContradictory)
                cellColor = Config.CellNoneColor;

            if (IsDeterministic)
                cellColor = Config.CellOneColor;

            if (IsNonDeterministic)
            {
                // Interpolate between CellTwoColor and CellEverythingColor by the
                // ratio of allowed Modules to all Modules.
                double t = AllModulesCount > 0
                    ? (double)AllowedModulesCount / AllModulesCount
                    : 1.0;
                // Example: 3 allowed of 12 gives t = 0.25, a quarter of the way to the everything
                // color. An AllowsAll slot, or one with AllModulesCount 0, uses t = 1.
                cellColor = InterpolateColor(Config.CellTwoColor, Config.CellEverythingColor, t);
            }

            if (IsDegenerate)
                cellColor = Config.CellErrorColor;

            // The inset is a fraction of the smallest extent of the source Box. For a degenerate
            // box that extent is not positive, so the padded box gets no positive inset.
            double shrink = Math.Min(Box.X.Length, Math.Min(Box.Y.Length, Box.Z.Length)) * Config.SlotShrinkFactor;

            Box drawBox;
            if (IsDegenerate)
            {
                // Degenerate boxes have zero extent along at least one axis, which
                // cannot be drawn as a box. Such axes are padded with the largest
                // extent (or 1), centered on the pivot.
                double padding = Math.Max(Box.X.Length, Math.Max(Box.Y.Length, Box.Z.Length));
                // Example: extents 4, 2, 0 give padding 4, so Z becomes -2..2. All-zero extents
                // fall back to 1, giving -0.5..0.5 on each axis.
                padding = padding <= 0 ? 1.0 : padding;

                Interval xInterval = Box.X.Length <= 0
                    ? new Interval(-padding / 2, padding / 2)
                    : Box.X;
                Interval yInterval = Box.Y.Length <= 0
                    ? new Interval(-padding / 2, padding / 2)
                    : Box.Y;
                Interval zInterval = Box.Z.Length <= 0
                    ? new Interval(-padding / 2, padding / 2)
                    : Box.Z;

                // The padded box is world-aligned and placed at the slot's center. Axes that keep
                // their interval reuse it unchanged from that new origin.
                Plane paddedPlane = Plane.WorldXY;
                paddedPlane.Origin = Pivot.Origin;

                drawBox = new Box(paddedPlane, xInterval, yInterval, zInterval);
            }
            else
            {
                drawBox = Box;
            }

            drawBox.Inflate(-shrink);
            args.Pipeline.DrawBox(drawBox, cellColor, Config.PreviewBoldThickness(args.Thickness));

            // Each axis line is a quarter of the smallest dimension of the drawn box.
            double l = Math.Min((drawBox.X.Length), Math.Min(drawBox.Y.Length, drawBox.Z.Length)) * 0.5 * 0.5;
            // The axis markers start at face centers: corners 1, 2, 5, 6 average to the +X face,
            // 2, 3, 6, 7 to the +Y face and 4 to 7 to the top (+Z) face. Each marker points
            // outward along the box plane's axis.
            Point3d[] corners = drawBox.GetCorners();

            // for the X-axis, midpoints between these corners: (B, C), (F, G)
            Point3d originX = (corners[1] + corners[2] + corners[6] + corners[5]) / 4;
            Line lineX = new Line(originX, drawBox.Plane.XAxis, l);
            // Marker thickness is half the preview thickness, truncated, with a floor of 1; e.g.
            // thickness 3 gives 1.
            args.Pipeline.DrawLine(lineX, Config.XColor, Math.Max((int)(args.Thickness * 0.5), 1));

            // for the Y-axis, midpoints between these corners: (C, D), (G, H)
            Point3d originY = (corners[7] + corners[6] + corners[2] + corners[3]) / 4;
            Line lineY = new Line(originY, drawBox.Plane.YAxis, l);
            args.Pipeline.DrawLine(lineY, Config.YColor, Math.Max((int)(args.Thickness * 0.5), 1));

            // for the z-axis, midpoints between these corners: (E, F), (G, H)
            Point3d originZ = (corners[4] + corners[5] + corners[6] + corners[7]) / 4;
            Line lineZ = new Line(originZ, drawBox.Plane.ZAxis, l);
            args.Pipeline.DrawLine(lineZ, Config.ZColor, Math.Max((int)(args.Thickness * 0.5), 1));

            // The screen-size test uses the largest extent of the undrawn Box, so labels appear
            // only when Config.ScreenSizeAtLeast accepts it at Config.MinTextCellPixels.
            double maxLength = Math.Max((Box.X.Length), Math.Max(Box.Y.Length, Box.Z.Length));
            if (Config.ScreenSizeAtLeast(args.Pipeline, drawBox.Center, maxLength, Config.MinTextCellPixels))
            {
                // Deterministic is tested first, so a single Module shows its name. The other
                // cases show "(-)" when contradictory, "All", "3 / 12" when the total is known, or
                // just "3" when it is not.
                string label = "";
                if (IsDeterministic)
                {
                    label = ModuleNames[0].Name;
                }
                else if (IsContradictory)
                {
                    label = "(-)";
                }
                else if (AllowsAll)
                {
                    label = "All";
                }
                else if (AllModulesCount > 0)
                {
                    label = $"{AllowedModulesCount} / {AllModulesCount}";
                }
                else
                {
                    label = $"{AllowedModulesCount}";
                }

                // The top label plane is drawBox.Plane moved to corner 4 of the box.
                // Corner indices from `corners`:
                // 0 = (-,-,-)   1 = (+,-,-)   2 = (+,+,-)   3 = (-,+,-)
                // 4 = (-,-,+)   5 = (+,-,+)   6 = (+,+,+)   7 = (-,+,+)

                Plane textPlane = drawBox.Plane;
                // The same label is drawn three times: on the top face from corner 4, on the -Y
                // side in an XZ plane at corner 0, and on the +X side in a YZ plane at corner 1.
                textPlane.Origin = corners[4];
                // Text heights are 5% of the source Box extents, not of the inset drawBox.
                double textHeight = Box.Y.Length * 0.05;
                args.Pipeline.Draw3dText(label, cellColor, textPlane, textHeight, "Mark Pro");

                // Side at corner [0], XZ plane
                Plane textPlaneX = new Plane(corners[0], drawBox.Plane.XAxis, drawBox.Plane.ZAxis);
                double textHeightX = Box.Z.Length * 0.05;
                args.Pipeline.Draw3dText(label, cellColor, textPlaneX, textHeightX, "Mark Pro");

                // Side at corner [1], YZ plane
                Plane textPlaneY = new Plane(corners[1], drawBox.Plane.YAxis, drawBox.Plane.ZAxis);
                double textHeightY = Box.Z.Length * 0.05;
                args.Pipeline.Draw3dText(label, cellColor, textPlaneY, textHeightY, "Mark Pro");

                // Weights indicator: one bar per allowed Module, heights normalised
                // to the largest weight. Drawn only when the weights differ.
                bool hasNonUniformWeights = false;
                // Weights count as uniform when every value is within 1e-6 of the first. A single
                // weight, or none, is never non-uniform.
                if (ModuleWeights != null && ModuleWeights.Count > 1)
                {
                    float first = ModuleWeights[0];
                    foreach (float w in ModuleWeights)
                    {
                        if (Math.Abs(w - first) > 1e-6f)
                        {
                            hasNonUniformWeights = true;
                            break;
                        }
                    }
                }

                // The indicator requires a screen size of at least 750 px.
                const double slotWeightsMinScreenSize = 750.0;
                // The chart needs both differing weights and the larger 750 threshold, so it shows
                // only at a closer zoom than the labels.
                if (hasNonUniformWeights && Config.ScreenSizeAtLeast(args.Pipeline, drawBox.Center, maxLength, slotWeightsMinScreenSize))
                {
                    // nb is the shorter list's count, so indexing below stays in range for both
                    // lists.
                    int nb = Math.Min(ModuleNames.Count, ModuleWeights.Count);
                    float maxWeight = float.MinValue;
                    for (int i = 0; i < nb; ++i)
                    {
                        float w = ModuleWeights[i];
                        // NaN and infinite weights are left out of the maximum and get no bar
                        // below. If no finite weight exceeds 0, maxWeight stays at or below 0 and
                        // the chart is skipped.
                        if (float.IsNaN(w) || float.IsInfinity(w)) continue;
                        maxWeight = Math.Max(maxWeight, w);
                    }
                    // Slots whose stored weights are all ≤ 0 are degenerate as a
                    // visual indicator: each bar would clamp to its minimum
                    // height (10% of h), rendering as uniform short stubs that
                    // falsely read as "uniform". Suppress the indicator entirely.
                    if (maxWeight > 0f)
                    {
                        // The chart lies in the top face plane from corner 4. Bars run along its X
                        // axis and rise along its Y axis, starting 1.5 text heights in and
                        // reaching at most half the face depth.
                        Plane planeSW = drawBox.Plane;
                        planeSW.Origin = corners[4];

                        double planeWidth = drawBox.X.Length;
                        double planeHeight = drawBox.Y.Length;

                        int thickness = Config.PreviewThickness(args.Thickness);
                        // Forces full opacity on the state color for the chart.
                        System.Drawing.Color chartColor = System.Drawing.Color.FromArgb(255, cellColor);

                        double baselineOffsetY = textHeight * 1.5;
                        double bandHeight = planeHeight * 0.5;

                        double slotWidth = planeWidth / nb;
                        // barWidth is a half-width, so each bar spans 15% of its slot, centered at
                        // (i + 0.5) * slotWidth. Example: width 10 with 4 Modules gives slots of
                        // 2.5 and bars 0.375 wide.
                        double barWidth = slotWidth * 0.075;

                        // The label height is limited by the text height and the slot
                        // width; labels are skipped when too small on screen.
                        const double barHeightLabelsMinScreenSize = 2.0;
                        // Weight labels are capped at three quarters of the text height and at
                        // half a slot width. They are drawn only if that height passes
                        // Config.ScreenSizeAtLeast at 2.
                        double textHeightH = Math.Min(textHeight * 0.75, slotWidth * 0.5);
                        bool slotDrawLabels = Config.ScreenSizeAtLeast(
                            args.Pipeline, drawBox.Center, textHeightH,
                            barHeightLabelsMinScreenSize);

                        // Dotted reference line at the full band height
                        double xMin = slotWidth * 0.5 - barWidth;
                        // xMin is the left edge of the first bar and xMax the mirrored right edge
                        // of the last, so the dotted full-height line spans exactly the bars.
                        double xMax = planeWidth - xMin;
                        args.Pipeline.DrawDottedLine(
                            new Line(planeSW.PointAt(xMin, baselineOffsetY + bandHeight), planeSW.PointAt(xMax, baselineOffsetY + bandHeight)),
                            chartColor);

                        for (int i = 0; i < nb; ++i)
                        {
                            float w = ModuleWeights[i];
                            if (float.IsNaN(w) || float.IsInfinity(w)) continue;
                            // Example: weights 2, 1, -1 with max 2 give norms 1, 0.5 and 0, so bar
                            // heights are 100%, 55% and 10% of bandHeight. The 10% floor keeps
                            // zero and negative weights visible.
                            double normWeight = Math.Max(0f, w) / maxWeight;

                            double barHeight = bandHeight * (0.1 + 0.9 * normWeight);
                            double barCenterX = (i + 0.5) * slotWidth;

                            Polyline polyline = new Polyline(5);
                            polyline.Add(planeSW.PointAt(barCenterX - barWidth, baselineOffsetY));            // S-side base (left)
                            polyline.Add(planeSW.PointAt(barCenterX + barWidth, baselineOffsetY));            // S-side base (right)
                            polyline.Add(planeSW.PointAt(barCenterX + barWidth, baselineOffsetY + barHeight)); // S-side top (right)
                            polyline.Add(planeSW.PointAt(barCenterX - barWidth, baselineOffsetY + barHeight)); // S-side top (left)
                            polyline.Add(polyline[0]);                                                   // close
                            args.Pipeline.DrawPolyline(polyline, chartColor, thickness);

                            if (slotDrawLabels)
                            {
                                // The label plane's X runs along the chart's Y axis and its Y
                                // along -X, so the text rises alongside the bar, just left of it.
                                // It shows the raw weight with two decimals in invariant culture,
                                // then the Module name.
                                Plane textPlaneW = new Plane(
                                    planeSW.PointAt(barCenterX - barWidth - textHeightH * 0.2, baselineOffsetY),
                                    planeSW.YAxis, -planeSW.XAxis);
                                args.Pipeline.Draw3dText(w.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + ModuleNames[i].Name,
                                                         chartColor, textPlaneW, textHeightH, "Mark Pro");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Represents a cell state where no Modules are allowed.
        /// </summary>
        public bool IsContradictory => AllowedModulesCount == 0 && !AllowsAll;

        /// <summary>
        /// Represents a cell state where all or more than one Module are allowed.
        /// </summary>
        public bool IsNonDeterministic => AllowsAll || AllowedModulesCount > 1;

        /// <summary>
        /// Represents a cell state where exactly one Module is allowed.
        /// </summary>
        public bool IsDeterministic => !AllowsAll && AllowedModulesCount == 1;

        public override string ToString()
        {
            // Invalid slots prefix their reason, e.g. "The Slot box is degenerate. Slot allows 2
            // Modules in ...".
            string invalidReason = IsValid ? "" : IsValidWhyNot + " ";
            if (AllowsAll)
            {
                return invalidReason + "Slot [All allowed] at " + GridTools.BoxToString(Box) + ".";
            }
            else
            {
                string modules = "";
                if (IsContradictory)
                {
                    modules = "no Modules";
                }
                else if (IsDeterministic)
                {
                    modules = $"Module \"{ModuleNames[0]}\"";
                }
                else
                {
                    modules = AllowedModulesCount.ToString() + " Modules";
                }
                return invalidReason + "Slot allows " + modules + " in " + GridTools.BoxToString(Box) + ".";
            }
        }

        public BoundingBox ClippingBox
        {
            get
            {
                // The cached box is reused until the Box setter clears the flag.
                if (_clippingBoxComputed)
                    return _cachedClippingBox;

                BoundingBox bb = BoundingBox.Empty;

                // Always include own bounds
                bb.Union(Box.BoundingBox);

                // Find the largest dimension and extend the clipping box
                // by a cube around the box origin reaching that far on each side
                double maxSize = double.MinValue;
                maxSize = Math.Max(maxSize, Box.X.Length);
                maxSize = Math.Max(maxSize, Box.Y.Length);
                maxSize = Math.Max(maxSize, Box.Z.Length);
                // A maxSize of 0 (a fully collapsed box) becomes 1, so the cube still has volume.
                maxSize = (maxSize == 0) ? 1 : maxSize;

                Interval side = new Interval(-maxSize, maxSize);
                Plane plane = Plane.WorldXY;
                plane.Origin = Box.Plane.Origin;

                // Example: extents 2, 4, 6 give a world-aligned cube reaching 6 each way from the
                // box plane's origin. The union with the box's own bounds keeps the whole box
                // inside even when that origin lies far from it.
                Box b = new Box(plane, side, side, side);
                bb.Union(b.BoundingBox);

                _cachedClippingBox = bb;
                _clippingBoxComputed = true;

                return _cachedClippingBox;
            }
        }

        /// <summary>
        /// Baking is offered only for valid slots.
        /// </summary>
        public bool IsBakeCapable => IsValid;

        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
          // This overload always passes fresh ObjectAttributes, so the null branch below serves
          // only direct callers of the three-argument form.
          BakeGeometry(doc, new ObjectAttributes(), obj_ids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Bake with custom attributes but add the color source by object.
            if (att == null)
            {
                att = doc.CreateDefaultAttributes();
            }

            // This uses the same precedence as the preview, except that an invalid slot starts
            // from the none color. The deterministic, non-deterministic and degenerate tests still
            // override it.
            System.Drawing.Color cellColor = Config.CellUnknownColor;
            if (IsContradictory || !IsValid)
                cellColor = Config.CellNoneColor;

            if (IsDeterministic)
                cellColor = Config.CellOneColor;

            if (IsNonDeterministic)
            {
                // Same interpolation as the viewport preview.
                double t = AllModulesCount > 0
                    ? (double)AllowedModulesCount / AllModulesCount
                    : 1.0;
                cellColor = InterpolateColor(Config.CellTwoColor, Config.CellEverythingColor, t);
            }

            if (IsDegenerate)
                cellColor = Config.CellErrorColor;

            // The attributes are duplicated so the caller's object keeps its own color settings.
            // Only the copy is set to take its color from the object.
            var boxAtts = att.Duplicate();
            boxAtts.ObjectColor = cellColor;
            boxAtts.ColorSource = ObjectColorSource.ColorFromObject;

            obj_ids.Add(doc.Objects.AddBox(Box, boxAtts));
        }

        // Linear blend of two colors, per channel including alpha, clamped to 0..255.
        private static System.Drawing.Color InterpolateColor(System.Drawing.Color a, System.Drawing.Color b, double t)
        {
            // Example: t = 0.25 from red 0 to red 200 gives 50. A t outside 0..1 is clamped first,
            // and each channel is rounded and clamped to 0..255.
            double clamped = Math.Max(0.0, Math.Min(t, 1.0));
            int alpha = (int)Math.Round(Math.Max(0.0, Math.Min(255.0, a.A + (b.A - a.A) * clamped)));
            int red   = (int)Math.Round(Math.Max(0.0, Math.Min(255.0, a.R + (b.R - a.R) * clamped)));
            int green = (int)Math.Round(Math.Max(0.0, Math.Min(255.0, a.G + (b.G - a.G) * clamped)));
            int blue  = (int)Math.Round(Math.Max(0.0, Math.Min(255.0, a.B + (b.B - a.B) * clamped)));
            return System.Drawing.Color.FromArgb(alpha, red, green, blue);
        }

        public IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_Slot(this);
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            // The plane and its three axes go through xform. The box is then mapped from its old
            // plane to the new one and scaled about the new plane by each axis's new length, so it
            // is moved, turned and stretched only along its own axes. Example: a uniform scale by
            // 2 gives axis lengths 2, so the box follows the scale and doubles every extent.
            Plane transformedPlane = this.Box.Plane;
            Vector3d transformedX = this.Box.Plane.XAxis;
            Vector3d transformedY = this.Box.Plane.YAxis;
            Vector3d transformedZ = this.Box.Plane.ZAxis;

            transformedPlane.Transform(xform);
            transformedX.Transform(xform);
            transformedY.Transform(xform);
            transformedZ.Transform(xform);
            Transform scaleRetainOrientation = Rhino.Geometry.Transform.Scale(transformedPlane, transformedX.Length, transformedY.Length, transformedZ.Length)
                * Rhino.Geometry.Transform.PlaneToPlane(this.Box.Plane, transformedPlane);

            Box transformedBox = this.Box;
            transformedBox.Transform(scaleRetainOrientation);

            return transformedBox.BoundingBox;
        }

        public IGH_GeometricGoo Transform(Transform xform)
        {
            // This uses the same reduction as GetBoundingBox but applies it to a duplicate. This
            // slot stays unchanged, and the copy's Box setter resets its clipping cache.
            Plane transformedPlane = this.Box.Plane;
            Vector3d transformedX = this.Box.Plane.XAxis;
            Vector3d transformedY = this.Box.Plane.YAxis;
            Vector3d transformedZ = this.Box.Plane.ZAxis;

            transformedPlane.Transform(xform);
            transformedX.Transform(xform);
            transformedY.Transform(xform);
            transformedZ.Transform(xform);
            Transform scaleRetainOrientation = Rhino.Geometry.Transform.Scale(transformedPlane, transformedX.Length, transformedY.Length, transformedZ.Length)
                * Rhino.Geometry.Transform.PlaneToPlane(this.Box.Plane, transformedPlane);

            GH_Slot transformedSlot = new GH_Slot(this);
            Box transformedBox = transformedSlot.Box;
            transformedBox.Transform(scaleRetainOrientation);
            transformedSlot.Box = transformedBox;
            return transformedSlot;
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

        /// <summary>
        /// Pivot keeps the box plane's orientation but moves its origin to the box center; the
        /// degenerate preview places its padded box there.
        /// </summary>
        public Plane Pivot { get { var plane = Box.Plane.Clone(); plane.Origin = AbsoluteCenter; return plane; } }

        /// <summary>
        /// With the identity transform every axis length is 1, so this is the box's own bounds.
        /// </summary>
        public BoundingBox Boundingbox { get { return GetBoundingBox(Rhino.Geometry.Transform.Identity); } }

        public Guid ReferenceID { get; set; }

        public bool IsReferencedGeometry { get { return false; } }

        public bool IsGeometryLoaded { get { return true; } }

        public Point3d AbsoluteCenter { get { return Box.Center; } }
    }
}

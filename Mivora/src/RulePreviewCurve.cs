/*
 * Holds a preview curve with its color and origin flags, plus the static helpers the rule
 * components share: resolving rules against modules into bezier curves, computing a clipping box,
 * drawing curves solid or dashed, and baking them. BuildCurves finds each rule's face origins and,
 * for each end, the distance to the face three indices over. It then asks the native routine for
 * four control points and builds a cubic curve from them. Drawing uses a dashed style only when a
 * curve's origin flags include rotation. Baking duplicates the given attributes per curve so each
 * curve keeps its own color.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Mivora
{
    /// <summary>
    /// A rule preview curve with its display color and origin flags, plus the helpers
    /// that the rule-based preview/bake components share.
    /// </summary>
    internal struct RulePreviewCurve
    {
        internal Rhino.Geometry.Curve Curve;
        internal System.Drawing.Color Color;
        internal RuleOrigin Origin;

        // Dashing parameters
        private const int DashSampleCount = 36;   // divide curve into 36 samples => 36 internal segments
        /// <summary>
        /// On and off lengths are counted in sample intervals, and their sum is the pattern period,
        /// 6 here, so the 36 intervals give 6 dashes. A DashSampleCount not divisible by the period
        /// leaves a partial last dash.
        /// </summary>
        private const int DashOnSegments = 3;
        private const int DashOffSegments = 3;

        /// <summary>
        /// Create a rule preview bezier curve between two face origins in world space.
        /// The X-axis dimension of each end is passed to the native control point computation.
        /// </summary>
        internal static Rhino.Geometry.Curve CreateBezierBetween(
            Point3d from, int srcFaceIdx, double srcAxisDimension,
            Point3d to, int tgtFaceIdx, double tgtAxisDimension)
        {
            // Twelve doubles hold four control points as consecutive x, y, z triples, read back in
            // that order below.
            var cp = new double[12];
            // Delegate to the native preview bezier computation.
            SoltanixNative.RulePreviewControlPoints(
                (uint)srcFaceIdx, from.X, from.Y, from.Z, srcAxisDimension,
                (uint)tgtFaceIdx, to.X, to.Y, to.Z, tgtAxisDimension,
                cp);

            var p0 = new Point3d(cp[0], cp[1], cp[2]);
            var p1 = new Point3d(cp[3], cp[4], cp[5]);
            var p2 = new Point3d(cp[6], cp[7], cp[8]);
            var p3 = new Point3d(cp[9], cp[10], cp[11]);

            // Degree 3 with four control points. RhinoCommon stores order plus point count minus 2
            // knots, here 6. The clamped vector 0,0,0,1,1,1 makes a single Bezier span with
            // parameters from 0 to 1 that passes through the first and last control points.
            var bez = new NurbsCurve(3, 4);
            bez.Points.SetPoint(0, p0);
            bez.Points.SetPoint(1, p1);
            bez.Points.SetPoint(2, p2);
            bez.Points.SetPoint(3, p3);
            bez.Knots[0] = 0.0;
            bez.Knots[1] = 0.0;
            bez.Knots[2] = 0.0;
            bez.Knots[3] = 1.0;
            bez.Knots[4] = 1.0;
            bez.Knots[5] = 1.0;

            return bez;
        }

        /// <summary>
        /// Unions the bounding box of every preview curve — useful as a clipping hint for
        /// Rhino's viewport culling.
        /// </summary>
        internal static Rhino.Geometry.BoundingBox GetClippingBox(List<RulePreviewCurve> curves)
        {
            // Starts empty, so an empty list returns an invalid box. The false argument requests
            // the fast, possibly loose, box for each curve.
            var bbox = Rhino.Geometry.BoundingBox.Empty;
            foreach (var c in curves) bbox.Union(c.Curve.GetBoundingBox(false));
            return bbox;
        }

        /// <summary>
        /// Build preview curves from a collection of rules resolved against a module set.
        /// Duplicate rules are drawn once. Rules whose modules can't be found, or whose
        /// modules don't expose the referenced faces, produce no curves.
        /// </summary>
        internal static void BuildCurves(
            IEnumerable<GH_Rule> rules,
            List<GH_Module> modules,
            System.Drawing.Color color,
            List<RulePreviewCurve> output)
        {
            // Copying into a hash set drops repeated rules within this call only, using GH_Rule's
            // equality.
            foreach (var rule in new HashSet<GH_Rule>(rules))
            {
                var srcFaceIdx = rule.SourceFaceId.GH_FaceIndex.IntIndex;
                var tgtFaceIdx = rule.TargetFaceId.GH_FaceIndex.IntIndex;
                // Index of the face three positions further around a six-face cell, wrapping past
                // 5: face 1 maps to 4, and face 4 maps back to 1. The distance between the two
                // origins is passed as that end's axis dimension.
                var oppFaceIdx = (srcFaceIdx + 3) % GH_FaceIndex.Count;
                var oppTgtFaceIdx = (tgtFaceIdx + 3) % GH_FaceIndex.Count;

                var srcCells = new List<(Point3d Origin, double XDimension)>();
                var tgtCells = new List<(Point3d Origin, double XDimension)>();

                // A module whose name matches both ends adds to both lists, so a rule connecting a
                // module to itself still draws.
                foreach (var m in modules)
                {
                    if (m.GH_ModuleName.Equals(rule.SourceFaceId.GH_ModuleName))
                    {
                        // A negative cell index means the module does not carry that face, so the
                        // module is skipped for that end.
                        var cuboidIdx = m.FaceCellAt(rule.SourceFaceId.GH_FaceIndex);
                        if (cuboidIdx >= 0)
                        {
                            // Faces are stored in blocks of GH_FaceIndex.Count per cell, so the
                            // faces of cell 2 start at 2 × Count. The face index is then added as
                            // an offset within that block.
                            var cellBase = cuboidIdx * GH_FaceIndex.Count;
                            var origin = m.Faces[cellBase + srcFaceIdx].Origin;
                            var xDim = origin.DistanceTo(m.Faces[cellBase + oppFaceIdx].Origin);
                            srcCells.Add((origin, xDim));
                        }
                    }
                    if (m.GH_ModuleName.Equals(rule.TargetFaceId.GH_ModuleName))
                    {
                        var cuboidIdx = m.FaceCellAt(rule.TargetFaceId.GH_FaceIndex);
                        if (cuboidIdx >= 0)
                        {
                            var cellBase = cuboidIdx * GH_FaceIndex.Count;
                            var origin = m.Faces[cellBase + tgtFaceIdx].Origin;
                            var xDim = origin.DistanceTo(m.Faces[cellBase + oppTgtFaceIdx].Origin);
                            tgtCells.Add((origin, xDim));
                        }
                    }
                }

                // Every source cell is paired with every target cell, so 2 source cells and 3
                // target cells yield 6 curves. A rule with no matching cell on either end adds
                // nothing.
                foreach (var s in srcCells)
                    foreach (var t in tgtCells)
                    {
                        var crv = CreateBezierBetween(s.Origin, srcFaceIdx, s.XDimension, t.Origin, tgtFaceIdx, t.XDimension);
                        output.Add(new RulePreviewCurve { Curve = crv, Color = color, Origin = RuleOrigin.None });
                    }
            }
        }

        /// <summary>
        /// Draw one dashed curve as a polyline of line segments.
        ///
        /// The curve is subdivided into <see cref="DashSampleCount"/> equal parameter intervals.
        /// In every group of 6 intervals, the first 3 are drawn with <c>display.DrawLine</c>,
        /// producing a regular dash pattern.
        /// </summary>
        internal static void DrawDashedCurve(Rhino.Display.DisplayPipeline display, Rhino.Geometry.Curve curve, System.Drawing.Color color, int thickness)
        {
            var dom = curve.Domain;
            // Sample DashSampleCount + 1 evenly spaced parameter values across the full curve.
            var samples = new Rhino.Geometry.Point3d[DashSampleCount + 1];
            // i runs up to DashSampleCount inclusive, giving 37 points for 36 intervals. The
            // normalized parameter i/36 is mapped into the curve's own domain, so any curve is
            // sampled from end to end.
            for (int i = 0; i <= DashSampleCount; i++)
            {
                double t = dom.ParameterAt((double)i / DashSampleCount);
                samples[i] = curve.PointAt(t);
            }

            // Draw only the "on" segments of the 3-on-3-off pattern.
            for (int i = 0; i < DashSampleCount; i++)
            {
                // For interval indices 0, 1 and 2 the remainder modulo 6 is below 3, so a line is
                // drawn; indices 3, 4 and 5 are skipped, and the pattern restarts at 6. Samples
                // are equally spaced in parameter, not arc length, so dash lengths can vary along
                // the curve.
                if ((i % (DashOnSegments + DashOffSegments)) < DashOnSegments)
                {
                    display.DrawLine(samples[i], samples[i + 1], color, thickness);
                }
            }
        }

        /// <summary>
        /// Render a collection of bezier curves as viewport wires with dashed polyline visualization for rotational direction.
        /// </summary>
        internal static void DrawWires(
            List<RulePreviewCurve> curves,
            IGH_PreviewArgs args)
        {
            // Thickness is derived once from the viewport default and applied to every curve.
            var thickness = Config.PreviewThickness(args.DefaultCurveThickness);

            foreach (var item in curves)
            {
                // Curves made by BuildCurves and by the curve component carry RuleOrigin.None, so
                // they draw solid.
                bool isDashed = (item.Origin & RuleOrigin.Rotation) != 0;

                if (isDashed)
                {
                    DrawDashedCurve(args.Display, item.Curve, item.Color, thickness);
                }
                else
                {
                    args.Display.DrawCurve(item.Curve, item.Color, thickness);
                }
            }
        }

        /// <summary>
        /// Variant of <see cref="DrawWires"/> that targets a <see cref="Rhino.Display.DisplayPipeline"/>
        /// directly instead of a <c>GH_PreviewArgs</c>, with an explicit thickness.
        /// </summary>
        internal static void DrawWiresToPipeline(
            List<RulePreviewCurve> curves,
            Rhino.Display.DisplayPipeline pipeline,
            int thickness)
        {
            foreach (var item in curves)
            {
                // Same dashing choice as DrawWires, but here the caller supplies the pipeline and
                // thickness.
                bool isDashed = (item.Origin & RuleOrigin.Rotation) != 0;

                if (isDashed)
                {
                    DrawDashedCurve(pipeline, item.Curve, item.Color, thickness);
                }
                else
                {
                    pipeline.DrawCurve(item.Curve, item.Color, thickness);
                }
            }
        }

        /// <summary>
        /// Commit each preview curve to the active document on the current layer, preserving its
        /// color via per-object attributes rather than the layer colour.
        /// </summary>
        internal static void Bake(
            List<RulePreviewCurve> curves,
            Rhino.RhinoDoc doc,
            Rhino.DocObjects.ObjectAttributes att,
            List<System.Guid> obj_ids)
        {
            // Fallback for callers that pass null attributes.
            if (att == null) att = doc.CreateDefaultAttributes();

            var layer = doc.Layers.CurrentLayerIndex;
            foreach (var crv in curves)
            {
                // Duplicated per curve so the caller's attributes stay unchanged and each object
                // gets its own color. ColorFromObject makes ObjectColor take effect instead of the
                // layer color, and the layer from att is replaced by the current layer.
                var localAtt = att.Duplicate();
                localAtt.ObjectColor = crv.Color;
                localAtt.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                localAtt.LayerIndex = layer;
                // Each new object id is appended to the caller's list in the same order as the
                // curves.
                obj_ids.Add(doc.Objects.AddCurve(crv.Curve, localAtt));
            }
        }
    }
}

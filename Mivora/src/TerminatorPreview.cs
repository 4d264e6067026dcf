/*
 * Builds the badge previews of terminators, boundary slot faces, uncovered module faces, faulty
 * slots and unmatched points, as ConnectorPreviewData that the components draw as wires. A badge
 * is a ring (an octagon of lines) with a cross through its centre, lying in the face plane and
 * sized from the face's shorter side. Faulty slots are marked by the four space diagonals of
 * their box instead. Only lines are made; the text and curve lists stay empty, and the clipping
 * box covers every line end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Mivora
{
    internal static class TerminatorPreview
    {
        /// <summary>Ring radius as a fraction of the shorter face side.</summary>
        private const double BadgeRadius = 0.25;
        private const int RingSegments = 8;

        /// <summary>
        /// A badge on every module cell face a terminator covers, colored by the face's axis. A
        /// terminator without a cell ordinal covers every exposed cell on its side. Terminators
        /// whose module is not in <paramref name="modules"/> are skipped; a module name given twice
        /// uses the last module.
        /// </summary>
        internal static ConnectorPreviewData BuildPreview(List<GH_Terminator> terminators, List<GH_Module> modules)
        {
            var data = NewData();
            var moduleMap = new Dictionary<string, GH_Module>();
            foreach (var module in modules)
                moduleMap[module.GH_ModuleName.Name] = module;

            foreach (var terminator in terminators)
            {
                if (!moduleMap.TryGetValue(terminator.ModuleName.Name, out var module)) continue;
                var faceIndex = terminator.FaceIndex;
                foreach (var id in module.FaceIds)
                {
                    if (!FaceAddressSelection.Covers(faceIndex.IntIndex, faceIndex.CellOrdinal,
                        id.GH_FaceIndex.IntIndex, id.GH_FaceIndex.CellOrdinal))
                        continue;
                    FaceFrame? frame = module.FaceFrameAt(id.GH_FaceIndex);
                    if (frame == null) continue;
                    AddFaceBadge(ref data, frame.Value, Config.ColorFromAxis(frame.Value.Direction.Axis));
                }
            }
            return data;
        }

        /// <summary>
        /// A badge on every slot face that no other slot touches, that is on every face of the
        /// envelope's boundary, which terminators must cover when boundary mode is strict. Two
        /// faces touch when their centres coincide within Config.Epsilon.
        /// </summary>
        internal static ConnectorPreviewData BuildSlotPreview(List<GH_Slot> slots)
        {
            var data = NewData();
            var frames = new List<FaceFrame[]>(slots.Count);
            // Counts how many slot faces have their centre at each (rounded) point; a face centre
            // met twice is shared by two neighbouring slots.
            var centres = new Dictionary<(long, long, long), int>();
            foreach (var slot in slots)
            {
                var slotFrames = FaceAnalysisTools.ComputeFaceFrames(slot.Box);
                frames.Add(slotFrames);
                foreach (var frame in slotFrames)
                {
                    var key = CentreKey(frame.Origin);
                    centres.TryGetValue(key, out int count);
                    centres[key] = count + 1;
                }
            }

            foreach (var slotFrames in frames)
                foreach (var frame in slotFrames)
                    if (centres[CentreKey(frame.Origin)] == 1)
                        AddFaceBadge(ref data, frame, Config.RuleNeutralColor);
            return data;
        }

        /// <summary>
        /// A badge on every face id that no rule, connector or terminator covers, in the error
        /// color. Face ids whose module is not given or whose face does not exist are skipped.
        /// </summary>
        internal static ConnectorPreviewData BuildUncoveredFacePreview(List<GH_FaceId> faceIds, List<GH_Module> modules)
        {
            var data = NewData();
            var moduleMap = new Dictionary<string, GH_Module>();
            foreach (var module in modules)
                moduleMap[module.GH_ModuleName.Name] = module;

            foreach (var faceId in faceIds)
            {
                if (!moduleMap.TryGetValue(faceId.GH_ModuleName.Name, out var module)) continue;
                FaceFrame? frame = module.FaceFrameAt(faceId.GH_FaceIndex);
                if (frame == null) continue;
                AddFaceBadge(ref data, frame.Value, Config.CellErrorColor);
            }
            return data;
        }

        /// <summary>
        /// The four space diagonals of each listed slot's box, in <paramref name="color"/>.
        /// Indices outside the slot list are skipped.
        /// </summary>
        internal static ConnectorPreviewData BuildSlotFaultPreview(List<GH_Slot> slots, List<int> slotIndices, Color color)
        {
            var data = NewData();
            foreach (int index in slotIndices)
            {
                if (index < 0 || index >= slots.Count) continue;
                // Box corners 0 to 3 are the bottom and 4 to 7 the top, in the same turning order,
                // so corner i and corner (i + 2) % 4 + 4 are opposite.
                var corners = slots[index].Box.GetCorners();
                for (int i = 0; i < 4; i++)
                    AddLine(ref data, corners[i], corners[(i + 2) % 4 + 4], color);
            }
            return data;
        }

        /// <summary>
        /// A badge in the world XY direction at a point, for a point that matched no module face;
        /// <paramref name="size"/> plays the part of the face side.
        /// </summary>
        internal static ConnectorPreviewData BuildPointBadge(Point3d point, double size)
        {
            var data = NewData();
            var plane = new Plane(point, new Vector3d(1.0, 0.0, 0.0), new Vector3d(0.0, 1.0, 0.0));
            AddBadge(ref data, plane, size * BadgeRadius, Config.CellErrorColor);
            return data;
        }

        private static ConnectorPreviewData NewData()
        {
            return new ConnectorPreviewData
            {
                TextEntries = new List<ConnectorPreviewTextEntry>(),
                Lines = new List<ConnectorPreviewLineEntry>(),
                Curves = new List<ConnectorPreviewCurveEntry>(),
                ClippingBox = BoundingBox.Empty
            };
        }

        private static void AddFaceBadge(ref ConnectorPreviewData data, FaceFrame frame, Color color)
        {
            var radius = Math.Min(frame.Width, frame.Height) * BadgeRadius;
            AddBadge(ref data, FaceAnalysisTools.FaceFramePlane(frame), radius, color);
        }

        /// <summary>An octagon of the given radius around the plane origin, and its two diameters along the plane axes.</summary>
        private static void AddBadge(ref ConnectorPreviewData data, Plane plane, double radius, Color color)
        {
            Point3d previous = RingPoint(plane, radius, 0);
            for (int i = 1; i <= RingSegments; i++)
            {
                Point3d next = RingPoint(plane, radius, i);
                AddLine(ref data, previous, next, color);
                previous = next;
            }
            AddLine(ref data, plane.Origin - plane.XAxis * radius, plane.Origin + plane.XAxis * radius, color);
            AddLine(ref data, plane.Origin - plane.YAxis * radius, plane.Origin + plane.YAxis * radius, color);
        }

        private static Point3d RingPoint(Plane plane, double radius, int index)
        {
            double angle = 2.0 * Math.PI * index / RingSegments;
            return plane.Origin + plane.XAxis * (radius * Math.Cos(angle)) + plane.YAxis * (radius * Math.Sin(angle));
        }

        private static void AddLine(ref ConnectorPreviewData data, Point3d from, Point3d to, Color color)
        {
            var entry = new ConnectorPreviewLineEntry();
            entry.Line = new Line(from, to);
            entry.Color = color;
            data.Lines.Add(entry);
            data.ClippingBox.Union(from);
            data.ClippingBox.Union(to);
        }

        /// <summary>A face centre rounded to Config.Epsilon steps, so coinciding centres share a key.</summary>
        private static (long, long, long) CentreKey(Point3d p)
        {
            return ((long)Math.Round(p.X / Config.Epsilon), (long)Math.Round(p.Y / Config.Epsilon), (long)Math.Round(p.Z / Config.Epsilon));
        }
    }
}

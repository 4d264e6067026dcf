/*
 * Preview geometry collected while solving and drawn later: colored text labels, lines and curves,
 * plus the box the viewport must not clip. The fields are changed in place (lists appended to,
 * the box widened with Union), so the entries are plain structs with fields. A default value has
 * null lists; callers create them before appending.
 */
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Mivora
{
    internal struct ConnectorPreviewData
    {
        internal List<ConnectorPreviewTextEntry> TextEntries;
        internal List<ConnectorPreviewLineEntry> Lines;
        internal List<ConnectorPreviewCurveEntry> Curves;
        internal BoundingBox ClippingBox;
    }

    internal struct ConnectorPreviewTextEntry
    {
        internal string Text;
        internal Color Color;
        internal Plane Plane;
        internal double Height;
        /// <summary>Larger side of the face the label sits on, for the screen-size test.</summary>
        internal double FaceSize;
    }

    internal struct ConnectorPreviewLineEntry
    {
        internal Line Line;
        internal Color Color;
    }

    internal struct ConnectorPreviewCurveEntry
    {
        internal Curve Curve;
        internal Color Color;
    }
}

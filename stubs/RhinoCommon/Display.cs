// Stand-in for the host (RhinoCommon of Rhino 7): holds only the members the Mivora plug-in calls; not the real library.
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        Color Ambient;
        Texture m_bitmapFront, m_bitmapBack, m_transparencyFront, m_transparencyBack;

        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; Specular = Color.White; Ambient = Color.Black; Emission = Color.Black; }
        public DisplayMaterial(Color diffuse, double transparency) : this(diffuse) { Transparency = transparency; }
        public DisplayMaterial(Color diffuse, Color specular, Color ambient, Color emission, double shine, double transparency)
        {
            Diffuse = diffuse; Specular = specular; Ambient = ambient; Emission = emission; Shine = shine; Transparency = transparency;
        }
        // The stand-in's Material carries no colours, so a material gives the default display material.
        public DisplayMaterial(Material material) : this(Color.White) { }

        public Color Diffuse { get; set; }
        public Color Specular { get; set; }
        public Color Emission { get; set; }
        public double Shine { get; set; }
        public double Transparency { get; set; }

        public Texture GetBitmapTexture(bool front) => front ? m_bitmapFront : m_bitmapBack;
        public Texture GetTransparencyTexture(bool front) => front ? m_transparencyFront : m_transparencyBack;

        public bool SetBitmapTexture(string filename, bool front)
        {
            if (string.IsNullOrEmpty(filename)) return false;
            var t = new Texture { FileName = filename };
            if (front) m_bitmapFront = t; else m_bitmapBack = t;
            return true;
        }

        public bool SetTransparencyTexture(string filename, bool front)
        {
            if (string.IsNullOrEmpty(filename)) return false;
            var t = new Texture { FileName = filename };
            if (front) m_transparencyFront = t; else m_transparencyBack = t;
            return true;
        }
    }

    public class DisplayPipelineAttributes
    {
        /// <summary>
        /// Always false here; in RhinoCommon it follows the display mode's setting.
        /// </summary>
        public bool UseAssignedObjectMaterial => false;
    }

    public class DisplayModeDescription
    {
        public DisplayPipelineAttributes DisplayAttributes { get; } = new DisplayPipelineAttributes();
        /// <summary>
        /// Fixed at false here; in RhinoCommon it depends on the display mode.
        /// </summary>
        public bool ShadedPipelineRequired => false;
    }

    public class RhinoViewport
    {
        public DisplayModeDescription DisplayMode { get; set; } = new DisplayModeDescription();

        /// <summary>
        /// Always fails with zero pixels per unit here, unlike RhinoCommon, which computes the
        /// scale at the given point in the viewport.
        /// </summary>
        public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit)
        {
            pixelsPerUnit = 0.0;
            return false;
        }
    }

    public class DisplayPipeline
    {
        public RhinoViewport Viewport { get; } = new RhinoViewport();

        /// <summary>
        /// Each draw method here has an empty body and draws nothing, unlike RhinoCommon, where
        /// these calls draw into the viewport.
        /// </summary>
        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface) { }
        public void DrawArc(Arc arc, Color color, int thickness) { }
        public void DrawArrow(Line line, Color color) { }
        public void DrawBox(Box box, Color color, int thickness) { }
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawBrepWires(Brep brep, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawDottedLine(Line line, Color color) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawMeshWires(Mesh mesh, Color color, int thickness) { }
        public void DrawPoint(Point3d point, Color color) { }
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) { }
    }
}

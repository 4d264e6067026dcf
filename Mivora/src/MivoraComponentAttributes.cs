/*
 * Canvas attributes of every Soltanix 3 component. On top of Grasshopper's standard component
 * attributes they draw a thin line under each parameter that ends a group (the component's two
 * index arrays), and, for the components that ask for it, the product header: a strip on top of
 * the component with the high-resolution icon and the product name, version and licence tier
 * (Config.FullVersion). OpenUrl opens a link in the default browser for the dialogs and menus of
 * the plugin.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Mivora
{
    public class MivoraComponentAttributes : GH_ComponentAttributes
    {
        private const float HeaderHeight = 16f;

        private readonly GH_MivoraComponent _owner;

        public MivoraComponentAttributes(GH_MivoraComponent owner)
            : base(owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The product header adds a strip above the standard layout.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            if (!_owner.ShowProductHeader) return;
            RectangleF b = Bounds;
            Bounds = new RectangleF(b.X, b.Y - HeaderHeight, b.Width, b.Height + HeaderHeight);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects) return;
            DrawGroupEnds(graphics, _owner.Params.Input, _owner.InputParamIdsExposedLevel);
            DrawGroupEnds(graphics, _owner.Params.Output, _owner.OutputParamIdsExposedLevel);
            if (_owner.ShowProductHeader) DrawProductHeader(graphics);
        }

        // Indices outside the parameter list are skipped.
        private static void DrawGroupEnds(Graphics graphics, List<IGH_Param> parameters, int[] indices)
        {
            foreach (int i in indices)
            {
                if (i < 0 || i >= parameters.Count || parameters[i].Attributes == null) continue;
                RectangleF b = parameters[i].Attributes.Bounds;
                graphics.DrawLine(Pens.DimGray, b.Left, b.Bottom, b.Right, b.Bottom);
            }
        }

        private void DrawProductHeader(Graphics graphics)
        {
            RectangleF header = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, HeaderHeight);
            Bitmap icon = _owner.HiresIcon;
            if (icon != null)
            {
                graphics.DrawImage(icon, new RectangleF(header.X + 2, header.Y + 2, HeaderHeight - 4, HeaderHeight - 4));
                header = new RectangleF(header.X + HeaderHeight, header.Y, header.Width - HeaderHeight, header.Height);
            }
            using (var font = new Font(Config.FontFace, 7f))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.DrawString(Config.FullVersion, font, Brushes.Black, header, format);
            }
        }

        /// <summary>
        /// A failure to start the browser only goes to the trace output.
        /// </summary>
        internal static void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: failed to open " + url + ": " + ex.Message);
            }
        }
    }
}

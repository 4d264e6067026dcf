/*
 * Tallies a growth result as placed, empty and undetermined over chosen slots, and draws 24-pixel
 * component icons that show a name's capital initials on a filled square. FromStatuses reads only
 * the status entries named by the index list. GenerateComponentIcon and GenerateGroupIcon differ
 * only in background colour. Both go through Render, which fills the background and then calls
 * DrawText.
 */
using System;
using System.Drawing;

namespace Mivora
{
    // Counts of placed, empty and undetermined Slots of a growth result.
    internal struct GrowthSlotCounts
    {
        internal int Placed, Empty, Undetermined;

        // The three counts over the authored Solution Slots, derived from the statuses
        // (0 = placed, 2 = empty, anything else = undetermined).
        internal static GrowthSlotCounts FromStatuses(byte[] statuses, int[] authoredSlotIndices)
        {
            var counts = default(GrowthSlotCounts);
            // Each index is looked up once per occurrence, so a repeated index is counted twice
            // and an index past the end of statuses throws.
            foreach (int authored in authoredSlotIndices)
            {
                if (statuses[authored] == 0) counts.Placed++;
                else if (statuses[authored] == 2) counts.Empty++;
                else counts.Undetermined++;
            }
            return counts;
        }
    }

    internal static class IconGenerator
    {
        private const int IconSize = 24;
        private static readonly Color ComponentBackgroundColor = Color.FromArgb(64, 64, 64);
        private static readonly Color TextColor = Color.FromArgb(255, 255, 255);
        /// <summary>
        /// A single shared font instance is kept for the whole session and reused by every icon.
        /// </summary>
        private static readonly Font IconFont = new Font("Arial", 6, FontStyle.Bold);

        private static void DrawText(System.Drawing.Graphics graphics, string name)
        {
            // Splits on spaces and underscores; only words starting with an uppercase letter
            // contribute, up to six initials. Example: "Slot from Point_Cloud" gives "SPC", while
            // a name with no capitalised word draws no text.
            string[] words = name.Split(new[] { ' ', '_' }, StringSplitOptions.RemoveEmptyEntries);
            string iconText = "";

            if (words.Length > 0)
            {
                string initials = "";
                int count = 0;

                for (int i = 0; i < words.Length && count < 6; i++)
                {
                    char firstChar = words[i][0];
                    if (char.IsLetter(firstChar) && char.IsUpper(firstChar))
                    {
                        initials += firstChar.ToString();
                        count++;
                    }
                }

                iconText = initials.ToUpper();
            }

            using (var brush = new SolidBrush(TextColor))
            using (var format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                // The fixed 24 × 24 rectangle with centred alignment puts the initials in the
                // middle of the icon.
                graphics.DrawString(iconText, IconFont, brush,
                    new System.Drawing.RectangleF(0, 0, IconSize, IconSize), format);
            }
        }

        public static Bitmap GenerateComponentIcon(string name)
        {
            return Render(name, ComponentBackgroundColor);
        }

        public static Bitmap GenerateGroupIcon(string name, Color background)
        {
            return Render(name, background);
        }

        private static Bitmap Render(string name, Color background)
        {
            // The caller owns the returned bitmap and must dispose it.
            var bitmap = new Bitmap(IconSize, IconSize);
            // Pin the physical resolution to 96 DPI so the 24 px icon does not
            // inherit the desktop DPI.
            bitmap.SetResolution(96, 96);

            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                using (var brush = new SolidBrush(background))
                {
                    graphics.FillRectangle(brush, 0, 0, IconSize, IconSize);
                }

                DrawText(graphics, name);
            }

            return bitmap;
        }
    }
}

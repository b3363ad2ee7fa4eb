// Stand-in for the SevenSegment display library, which no package registry serves: a plain
// Windows Forms Control that draws its Text as seven-segment digits (0-9 and '-') in ForeColor on
// BackColor, right-aligned, and repaints when its Text changes.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SevenSegment
{
    public class SevenSegmentDisplay : Control
    {
        // Bit i lights segment i: top, upper right, lower right, bottom, lower left, upper left, middle.
        private static readonly int[] digitSegments = { 0x3F, 0x06, 0x5B, 0x4F, 0x66, 0x6D, 0x7D, 0x07, 0x7F, 0x6F };
        private const int minusSegments = 0x40;

        public SevenSegmentDisplay()
        {
            DoubleBuffered = true;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            int height = Height - 8, half = height / 2, width = half, thickness = Math.Max(height / 10, 2);
            int x = Width - 4 - Text.Length * (width + thickness), y = 4;
            using (Brush brush = new SolidBrush(ForeColor))
                foreach (char ch in Text)
                {
                    int segments = ch == '-' ? minusSegments : ch >= '0' && ch <= '9' ? digitSegments[ch - '0'] : 0;
                    Rectangle[] rectangles =
                    {
                        new Rectangle(x, y, width, thickness),
                        new Rectangle(x + width - thickness, y, thickness, half),
                        new Rectangle(x + width - thickness, y + half, thickness, half),
                        new Rectangle(x, y + height - thickness, width, thickness),
                        new Rectangle(x, y + half, thickness, half),
                        new Rectangle(x, y, thickness, half),
                        new Rectangle(x, y + half - thickness / 2, width, thickness),
                    };
                    for (int i = 0; i < rectangles.Length; ++i)
                        if ((segments & (1 << i)) != 0)
                            e.Graphics.FillRectangle(brush, rectangles[i]);
                    x += width + thickness;
                }
        }
    }
}

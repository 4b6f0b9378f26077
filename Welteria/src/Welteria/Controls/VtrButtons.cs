/*
 * Paints transport buttons. The base class draws a filled symbol centred on the check box, and
 * each subclass supplies only its shape. The symbol fits a square half the control's shorter side,
 * drawn in the fore colour, or in grey text when the button is disabled. A latching button sets
 * Checked when clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welteria.Controls
{
    /// <summary>
    /// A transport button (a check box shown as a button, so Checked shows it pressed) with its
    /// symbol drawn on it. A latching button stays pressed once clicked.
    /// </summary>
    public abstract class VtrButton : CheckBox
    {
        public bool Latches { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (Latches)
                Checked = true;
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A 40 by 30 client gives a size of 15 and a square at (12, 7).
            int size = Math.Min(ClientSize.Width, ClientSize.Height) / 2;
            Rectangle symbol = new Rectangle((ClientSize.Width - size) / 2, (ClientSize.Height - size) / 2, size, size);
            // The using block disposes the brush once the symbol is drawn.
            using (Brush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
            {
                DrawSymbol(e.Graphics, brush, symbol);
            }
        }

        protected abstract void DrawSymbol(Graphics g, Brush brush, Rectangle r);

        protected static void DrawTriangle(Graphics g, Brush brush, Rectangle r, bool pointsRight)
        {
            // The triangle spans the full height of r, with its tip at the middle of the far side.
            if (pointsRight)
                g.FillPolygon(brush, new Point[] { new Point(r.Left, r.Top), new Point(r.Right, r.Top + r.Height / 2), new Point(r.Left, r.Bottom) });
            else
                g.FillPolygon(brush, new Point[] { new Point(r.Right, r.Top), new Point(r.Left, r.Top + r.Height / 2), new Point(r.Right, r.Bottom) });
        }
    }

    public class VtrPlayButton : VtrButton
    {
        protected override void DrawSymbol(Graphics g, Brush brush, Rectangle r)
        {
            DrawTriangle(g, brush, r, true);
        }
    }

    public class VtrPauseButton : VtrButton
    {
        protected override void DrawSymbol(Graphics g, Brush brush, Rectangle r)
        {
            // Two bars each a third of the width leave a gap of about a third between them: width
            // 15 gives bars of 5 and a gap of 5.
            int bar = r.Width / 3;
            g.FillRectangle(brush, r.Left, r.Top, bar, r.Height);
            g.FillRectangle(brush, r.Right - bar, r.Top, bar, r.Height);
        }
    }

    public class VtrStepForwardButton : VtrButton
    {
        protected override void DrawSymbol(Graphics g, Brush brush, Rectangle r)
        {
            // The bar is a sixth of the width and at least 2 pixels. The triangle gets the width
            // less two bars, which leaves one bar of gap: width 15 gives a bar of 2, a triangle
            // over 0..11 and a bar over 13..15.
            int bar = Math.Max(2, r.Width / 6);
            DrawTriangle(g, brush, new Rectangle(r.Left, r.Top, r.Width - bar * 2, r.Height), true);
            g.FillRectangle(brush, r.Right - bar, r.Top, bar, r.Height);
        }
    }

    public class VtrStepBackwardButton : VtrButton
    {
        protected override void DrawSymbol(Graphics g, Brush brush, Rectangle r)
        {
            int bar = Math.Max(2, r.Width / 6);
            g.FillRectangle(brush, r.Left, r.Top, bar, r.Height);
            // This mirrors the step-forward symbol, with the bar on the left and the triangle
            // shifted right by two bars and pointing left.
            DrawTriangle(g, brush, new Rectangle(r.Left + bar * 2, r.Top, r.Width - bar * 2, r.Height), false);
        }
    }
}

/*
 * Shared drawing helpers and palette for the launcher's custom-painted controls, plus a button
 * that paints itself from its state flags. LauncherActionButton uses Round and the palette,
 * repainting on each mouse and focus change so OnPaint can read the latest flags.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal static class LauncherDrawing {
    /// <summary>
    /// Builds a rounded rectangle from four corner arcs clockwise from the top-left; the diameter
    /// is capped at the shorter side so opposite arcs never overlap.
    /// </summary>
    internal static GraphicsPath Round(RectangleF r, float radius) {
        var path = new GraphicsPath();
        float diameter = Math.Min(radius * 2f, Math.Min(r.Width, r.Height));
        path.AddArc(r.X, r.Y, diameter, diameter, 180f, 90f);
        path.AddArc(r.Right - diameter, r.Y, diameter, diameter, 270f, 90f);
        path.AddArc(r.Right - diameter, r.Bottom - diameter, diameter, diameter, 0f, 90f);
        path.AddArc(r.X, r.Bottom - diameter, diameter, diameter, 90f, 90f);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// Font size is in pixels; text is vertically centered and trimmed with an ellipsis. Font,
    /// brush and format are created and disposed on every call.
    /// </summary>
    internal static void Text(Graphics g, string text, float size,
            FontStyle style, Color color,
            RectangleF bounds, StringAlignment align = StringAlignment.Near) {
        using (var font = new Font("Segoe UI", size, style,
                GraphicsUnit.Pixel))
        using (var brush = new SolidBrush(color))
        using (var format = new StringFormat()) {
            format.Alignment = align;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.EllipsisCharacter;
            g.DrawString(text, font, brush, bounds, format);
        }
    }

    /// <summary>
    /// Resource names are prefixed with "GemsLauncher.". Copying into a new Bitmap lets the stream
    /// be disposed, since a GDI+ Bitmap built directly from a stream needs that stream to stay
    /// open.
    /// </summary>
    internal static Bitmap Asset(string name) {
        Stream source = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("GemsLauncher." + name);
        if (source == null) {
            throw new InvalidOperationException("A arte do launcher nao foi encontrada.");
        }
        using (source)
        using (var decoded = new Bitmap(source)) {
            return new Bitmap(decoded);
        }
    }

    /// <summary>
    /// Shared palette: Panel is the button background, and Violet and Gold mark the selected and
    /// hover or focus borders.
    /// </summary>
    internal static readonly Color Base = Color.FromArgb(17, 16, 25);
    internal static readonly Color Panel = Color.FromArgb(25, 22, 34);
    internal static readonly Color Violet = Color.FromArgb(142, 72, 221);
    internal static readonly Color Orange = Color.FromArgb(245, 140, 53);
    internal static readonly Color Gold = Color.FromArgb(217, 177, 106);
    internal static readonly Color Ink = Color.FromArgb(241, 233, 220);
    internal static readonly Color Muted = Color.FromArgb(184, 173, 189);
}

/// <summary>
/// Primary outranks Selected, which outranks hover or focus when choosing colors; UiScale scales
/// the radius, border and font.
/// </summary>
internal sealed class LauncherActionButton : Button {
    internal bool Primary;
    internal bool Selected;
    internal bool Quiet;
    bool hovered;
    bool pressed;
    internal float UiScale = 1f;

    /// <summary>
    /// UserPaint with double buffering hands all drawing to OnPaint, and ResizeRedraw repaints on
    /// every size change.
    /// </summary>
    public LauncherActionButton() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
            ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        BackColor = LauncherDrawing.Panel;
        ForeColor = LauncherDrawing.Ink;
        Cursor = Cursors.Hand;
        UseMnemonic = true;
        TabStop = true;
    }

    protected override void OnMouseEnter(EventArgs e) {
        hovered = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    /// <summary>
    /// Leaving also clears pressed, so dragging out while the button is held does not leave it
    /// drawn pressed.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e) {
        hovered = false;
        pressed = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e) {
        pressed = true;
        Invalidate();
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e) {
        pressed = false;
        Invalidate();
        base.OnMouseUp(e);
    }

    protected override void OnGotFocus(EventArgs e) {
        Invalidate();
        base.OnGotFocus(e);
    }

    protected override void OnLostFocus(EventArgs e) {
        Invalidate();
        base.OnLostFocus(e);
    }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Inset by one pixel and shrunk by three so the border pen stays inside the client area;
        // the 1-pixel minimum keeps the path valid on tiny sizes.
        var r = new RectangleF(1, 1,
            Math.Max(1, Width - 3), Math.Max(1, Height - 3));
        using (var path = LauncherDrawing.Round(r, Math.Max(4f, 9f * UiScale))) {
            var top = LauncherDrawing.Panel;
            var bottom = Color.FromArgb(28, 23, 38);
            var border = Color.FromArgb(77, 63, 89);
            if (Primary) {
                top = Color.FromArgb(255, 178, 76);
                bottom = Color.FromArgb(198, 90, 29);
                border = Color.FromArgb(255, 216, 139);
            } else if (Selected) {
                top = Color.FromArgb(74, 44, 112);
                bottom = Color.FromArgb(52, 33, 80);
                border = LauncherDrawing.Violet;
            } else if (hovered || Focused) {
                top = Color.FromArgb(54, 39, 69);
                bottom = Color.FromArgb(38, 29, 51);
                border = LauncherDrawing.Gold;
            }
            // Pressing moves the lower color to the top and darkens the bottom; the default bottom
            // (28,23,38) becomes (18,15,32), clamped at 0.
            if (pressed) {
                top = bottom;
                bottom = Color.FromArgb(
                    Math.Max(0, bottom.R - 10),
                    Math.Max(0, bottom.G - 8),
                    Math.Max(0, bottom.B - 6));
            }
            // Disabled colors are applied last and so override the primary, selected, hover and
            // pressed styling.
            if (!Enabled) {
                top = Color.FromArgb(38, 34, 43);
                bottom = Color.FromArgb(29, 26, 35);
                border = Color.FromArgb(65, 57, 70);
            }
            using (var fill = new LinearGradientBrush(
                    r, top, bottom, 90f)) {
                g.FillPath(fill, path);
            }
            using (var pen = new Pen(border, Math.Max(1f, UiScale))) {
                g.DrawPath(pen, path);
            }
        }
        var bounds = new Rectangle(3, 2, Width - 6, Height - 4);
        // Base pixel sizes are 25 for primary, 12 for quiet and 14 otherwise, multiplied by
        // UiScale.
        float fontSize = (Primary ? 25 : Quiet ? 12 : 14) * UiScale;
        using (var font = new Font("Segoe UI", fontSize,
                Primary ? FontStyle.Bold : FontStyle.Regular,
                GraphicsUnit.Pixel)) {
            TextRenderer.DrawText(g, Text, font, bounds,
                Enabled ? (Primary ? Color.FromArgb(37, 21, 22) : LauncherDrawing.Ink)
                    : Color.FromArgb(125, 115, 132),
                TextFormatFlags.EndEllipsis |
                TextFormatFlags.HorizontalCenter |
                TextFormatFlags.SingleLine |
                TextFormatFlags.VerticalCenter);
        }
        // The focus cue is drawn last, six pixels inside the edge, so it sits over the fill and
        // text.
        if (Focused) {
            var inside = Rectangle.Inflate(ClientRectangle, -6, -6);
            ControlPaint.DrawFocusRectangle(g, inside, LauncherDrawing.Gold, BackColor);
        }
    }
}

/*
 * A check box that paints itself as a pill-shaped switch instead of the standard glyph and text.
 * Each paint fills the background, then a rounded track colored by Checked, then a circular thumb
 * at the track's left or right end, and finally a focus rectangle. Margins and outline width scale
 * with the control's DPI through ScaleDip. When disabled, every color is faded toward BackColor
 * through Blend. Check, enable and focus changes only invalidate, and OnPaint reads the current
 * properties each time, so no drawing state is kept between paints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SyviBex
{
    /// <summary>
    /// An Edge-like pill toggle: blue track with a white thumb, hand cursor, and
    /// keyboard focus rings. Defaults to 48x24.
    /// </summary>
    [DefaultEvent(nameof(CheckedChanged))]
    [DefaultProperty(nameof(Checked))]
    public sealed class ToggleSwitch : CheckBox
    {
        private static readonly Color CheckedTrackColor = Color.FromArgb(0, 120, 215);
        private static readonly Color UncheckedTrackColor = Color.FromArgb(142, 142, 142);
        private static readonly Color ThumbColor = Color.White;
        private static readonly Color ThumbOutlineColor = Color.FromArgb(90, 90, 90);

        public ToggleSwitch()
        {
            AutoSize = false;
            ThreeState = false;
            TabStop = true;
            Cursor = Cursors.Hand;
            AccessibleRole = AccessibleRole.CheckButton;
            // UserPaint means the base check box never draws its own glyph or text, so OnPaint
            // must draw everything; AllPaintingInWmPaint with OptimizedDoubleBuffer avoids
            // flicker, and ResizeRedraw repaints the whole control on resize.
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.StandardClick
                | ControlStyles.Selectable
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor,
                true);
            Size = DefaultSize;
            MinimumSize = new Size(32, 18);
        }

        protected override Size DefaultSize => new(48, 24);

        /// <summary>
        /// Ignores the proposed size, so an autosizing layout always gets 48x24.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize) => DefaultSize;

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base OnPaint is not called, so the background has to be painted here before the
            // track.
            OnPaintBackground(e);

            Rectangle bounds = ClientRectangle;
            if (bounds.Width <= 2 || bounds.Height <= 2)
            {
                return;
            }

            Graphics graphics = e.Graphics;
            SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
            PixelOffsetMode oldPixelOffsetMode = graphics.PixelOffsetMode;

            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // At 96 DPI and 48x24: min(2, 24*0.12 = 2.88) = 2, giving a 44x20 track at (2,2);
                // on small controls the 12% term keeps the margin proportional.
                float outerMargin = MathF.Min(ScaleDip(2f), MathF.Min(bounds.Width, bounds.Height) * 0.12f);
                RectangleF track = new(
                    bounds.Left + outerMargin,
                    bounds.Top + outerMargin,
                    bounds.Width - outerMargin * 2,
                    bounds.Height - outerMargin * 2);

                // Returning here still runs the finally block, which restores the Graphics modes.
                if (track.Width <= 2 || track.Height <= 2)
                {
                    return;
                }

                Color trackColor = Checked ? CheckedTrackColor : UncheckedTrackColor;
                Color thumbColor = ThumbColor;
                Color thumbOutlineColor = ThumbOutlineColor;
                if (!Enabled)
                {
                    // Larger fractions fade more; the track at 0.58 on BackColor (240,240,240)
                    // turns (0,120,215) into (139,189,229).
                    trackColor = Blend(trackColor, BackColor, 0.58f);
                    thumbColor = Blend(thumbColor, BackColor, 0.40f);
                    thumbOutlineColor = Blend(thumbOutlineColor, BackColor, 0.65f);
                }

                // A radius of half the height gives the track semicircular ends.
                using (GraphicsPath trackPath = CreateRoundedRectangle(track, track.Height / 2f))
                using (SolidBrush trackBrush = new(trackColor))
                {
                    graphics.FillPath(trackBrush, trackPath);
                }

                // For the 44x20 track: margin max(2, 2) = 2, thumb 16, left 4 when unchecked or
                // 46-2-16 = 28 when checked, top 2+(20-16)/2 = 4.
                float thumbMargin = MathF.Max(ScaleDip(2f), track.Height * 0.1f);
                float thumbSize = MathF.Max(1f, track.Height - thumbMargin * 2);
                thumbSize = MathF.Min(thumbSize, MathF.Max(1f, track.Width - thumbMargin * 2));
                float leftMinimum = track.Left + thumbMargin;
                float leftMaximum = track.Right - thumbMargin - thumbSize;
                // If the track is too narrow, leftMaximum falls below leftMinimum and Max keeps
                // the thumb at the left edge.
                float thumbLeft = Checked ? MathF.Max(leftMinimum, leftMaximum) : leftMinimum;
                float thumbTop = track.Top + (track.Height - thumbSize) / 2f;
                RectangleF thumb = new(thumbLeft, thumbTop, thumbSize, thumbSize);

                using (SolidBrush thumbBrush = new(thumbColor))
                using (Pen thumbPen = new(thumbOutlineColor, MathF.Max(1f, ScaleDip(0.75f))))
                {
                    graphics.FillEllipse(thumbBrush, thumb);
                    graphics.DrawEllipse(thumbPen, thumb);
                }
            }
            finally
            {
                // Restored before the focus rectangle so it is drawn without antialiasing and the
                // shared Graphics is left as it was received.
                graphics.SmoothingMode = oldSmoothingMode;
                graphics.PixelOffsetMode = oldPixelOffsetMode;
            }

            if (Focused && ShowFocusCues)
            {
                // Inset by one pixel so the dotted rectangle stays inside the client area.
                Rectangle focusBounds = Rectangle.Inflate(bounds, -1, -1);
                if (focusBounds.Width > 0 && focusBounds.Height > 0)
                {
                    ControlPaint.DrawFocusRectangle(e.Graphics, focusBounds);
                }
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            // The thumb position and track color follow Checked only at paint time, so a repaint
            // is required.
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // The hand cursor is shown only while the switch can be clicked.
            Cursor = Enabled ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        private float ScaleDip(float value)
        {
            // Falls back to 96 when DeviceDpi is zero; at 144 DPI, ScaleDip(2) returns 3.
            int dpi = DeviceDpi > 0 ? DeviceDpi : 96;
            return value * dpi / 96f;
        }

        private static GraphicsPath CreateRoundedRectangle(RectangleF bounds, float radius)
        {
            // The radius is clamped to half the shorter side, and a negative radius yields a
            // diameter of zero, which produces a plain rectangle.
            float diameter = MathF.Max(0f, MathF.Min(radius, MathF.Min(bounds.Width, bounds.Height) / 2f)) * 2f;
            GraphicsPath path = new();

            if (diameter <= 0f)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // Angles run clockwise from the positive x-axis, so the arcs go top-left, top-right,
            // bottom-right, bottom-left; AddArc joins consecutive arcs with straight edges, and
            // CloseFigure adds the final left edge.
            RectangleF arc = new(bounds.Left, bounds.Top, diameter, diameter);
            path.AddArc(arc, 180f, 90f);

            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270f, 90f);

            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0f, 90f);

            arc.X = bounds.Left;
            path.AddArc(arc, 90f, 90f);
            path.CloseFigure();
            return path;
        }

        private static Color Blend(Color foreground, Color background, float backgroundAmount)
        {
            // The fraction is clamped to [0,1]; alpha is blended as well, and the casts truncate
            // rather than round.
            float t = Math.Min(Math.Max(backgroundAmount, 0f), 1f);
            float foregroundAmount = 1f - t;
            return Color.FromArgb(
                (int)(foreground.A * foregroundAmount + background.A * t),
                (int)(foreground.R * foregroundAmount + background.R * t),
                (int)(foreground.G * foregroundAmount + background.G * t),
                (int)(foreground.B * foregroundAmount + background.B * t));
        }
    }
}

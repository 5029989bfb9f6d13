/*
 * Draws an animated busy indicator as a ring of spokes around the control's centre. A WinForms
 * timer moves progress one spoke per tick and invalidates, and OnPaint gives each spoke an alpha
 * set by how far it trails progress. StylePreset writes preset geometry into the same properties
 * the spokes are drawn from, and Dispose releases the timer with the control.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SolvaTra.Common
{
    /// <summary>
    /// Busy spinner: NumberSpoke spokes from InnerCircleRadius to OuterCircleRadius, drawn in Color
    /// with a fading tail; while Active a timer steps the lit spoke every RotationSpeed ms.
    /// </summary>
    public class LoadingCircle : Control
    {
        public enum StylePresets
        {
            MacOSX,
            SafariMac,
            Custom
        }

        private readonly Timer timer;
        private int progress;
        /// <summary>
        /// Starts as Custom, even though the constructor's geometry equals the MacOSX preset.
        /// </summary>
        private StylePresets stylePreset = StylePresets.Custom;

        public LoadingCircle()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            Color = Color.DarkGray;
            NumberSpoke = 12;
            SpokeThickness = 2;
            InnerCircleRadius = 5;
            OuterCircleRadius = 11;
            timer = new Timer { Interval = 100 };
            // The modulo keeps progress in 0..NumberSpoke-1, and Math.Max avoids a division by
            // zero when NumberSpoke is 0 or negative.
            timer.Tick += (s, e) => { progress = (progress + 1) % Math.Max(1, NumberSpoke); Invalidate(); };
        }

        public Color Color { get; set; }
        public int NumberSpoke { get; set; }
        public int SpokeThickness { get; set; }
        public int InnerCircleRadius { get; set; }
        public int OuterCircleRadius { get; set; }

        public int RotationSpeed
        {
            get { return timer.Interval; }
            // Non-positive values are ignored, and the previous interval stays.
            set { if (value > 0) timer.Interval = value; }
        }

        public bool Active
        {
            get { return timer.Enabled; }
            // Repaints at once, because inactive spokes are drawn at a fixed alpha.
            set { timer.Enabled = value; Invalidate(); }
        }

        public StylePresets StylePreset
        {
            get { return stylePreset; }
            set
            {
                stylePreset = value;
                // Custom changes nothing and leaves the current geometry as it was set.
                switch (value)
                {
                    case StylePresets.MacOSX:
                        NumberSpoke = 12; SpokeThickness = 2; InnerCircleRadius = 5; OuterCircleRadius = 11;
                        break;
                    case StylePresets.SafariMac:
                        NumberSpoke = 12; SpokeThickness = 4; InnerCircleRadius = 7; OuterCircleRadius = 11;
                        break;
                }
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (NumberSpoke <= 0)
                return;
            PointF center = new PointF(Width / 2f, Height / 2f);
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            for (int i = 0; i < NumberSpoke; i++)
            {
                // The lit spoke is the full colour, the ones behind it fade out.
                int age = (progress - i + NumberSpoke) % NumberSpoke;
                // With 12 spokes and progress 3, spoke 3 has age 0 and alpha 255, spoke 2 has age
                // 1 and 255-200/12=239 in integer arithmetic, and spoke 4 has age 11 and
                // 255-183=72. When the spinner is not Active, every spoke is drawn at alpha 80.
                int alpha = Active ? 255 - age * 200 / NumberSpoke : 80;
                // Angle 0 points right, and because screen Y grows downward, a rising i goes
                // clockwise.
                double angle = 2 * Math.PI * i / NumberSpoke;
                using (Pen pen = new Pen(Color.FromArgb(alpha, Color), SpokeThickness) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    e.Graphics.DrawLine(pen,
                        center.X + (float)(InnerCircleRadius * Math.Cos(angle)), center.Y + (float)(InnerCircleRadius * Math.Sin(angle)),
                        center.X + (float)(OuterCircleRadius * Math.Cos(angle)), center.Y + (float)(OuterCircleRadius * Math.Sin(angle)));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is released only on explicit disposal, after which its Tick no longer
            // fires.
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

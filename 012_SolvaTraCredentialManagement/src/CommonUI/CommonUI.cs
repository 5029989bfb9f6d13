using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

// The shared UI helpers the accounts dialog uses (CommonUI); only the members it calls.
namespace CommonUI
{
    public static class MessageBox
    {
        public static DialogResult ShowErrorOk(string text)
        {
            return System.Windows.Forms.MessageBox.Show(text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>Scales sizes laid out for 96 DPI to the screen's DPI.</summary>
    public static class HiDpiUtils
    {
        private static readonly float _scale = GetScale();

        private static float GetScale()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return g.DpiX / 96f;
            }
        }

        public static int ScaleValue(int value)
        {
            return (int)Math.Round(value * _scale);
        }

        public static Size ScaleValue(Size size)
        {
            return new Size(ScaleValue(size.Width), ScaleValue(size.Height));
        }
    }

    public static class RenderUtils
    {
        public static readonly Font Segoe11 = new Font("Segoe UI", 11F);
        public static readonly Font Segoe9Bold = new Font("Segoe UI", 9F, FontStyle.Bold);
        public static readonly Font Segoe8 = new Font("Segoe UI", 8F);
    }
}

namespace CommonUI.Misc
{
    public static class CommonUiUtils
    {
        /// <summary>Runs the action on the control's UI thread; a disposed control is skipped.</summary>
        public static void InvokeAction(Control control, Action action)
        {
            if (control.IsDisposed)
                return;
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }
    }
}

namespace CommonUI.Properties
{
    /// <summary>The account type logos and the empty-list arrow (blank placeholder images).</summary>
    public static class CachedResources
    {
        public static readonly Image Twitter = new Bitmap(16, 16);
        public static readonly Image Facebook = new Bitmap(16, 16);
        public static readonly Image Linkedin = new Bitmap(16, 16);
        public static readonly Image Producteev = new Bitmap(16, 16);
        public static readonly Image Jive = new Bitmap(16, 16);
        public static readonly Image BottomArrow = new Bitmap(32, 48);
    }
}

namespace CommonUI.GalleryImages
{
    /// <summary>16x16 parts of one gallery strip: the gear and the coloured status dots.</summary>
    public static class Common16Images
    {
        private static readonly Image _gallery = CreateGallery();

        public static readonly GalleryImagePart Gear = Part(0);
        public static readonly GalleryImagePart DotGreen = Part(1);
        public static readonly GalleryImagePart DotRed = Part(2);
        public static readonly GalleryImagePart DotYellow = Part(3);
        public static readonly GalleryImagePart DotGrey = Part(4);

        private static GalleryImagePart Part(int index)
        {
            return new GalleryImagePart(_gallery, new Rectangle(index * 16, 0, 16, 16));
        }

        private static Image CreateGallery()
        {
            var bitmap = new Bitmap(5 * 16, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawEllipse(Pens.DimGray, 3, 3, 9, 9);
                Color[] dots = { Color.LimeGreen, Color.Red, Color.Gold, Color.Gray };
                for (int i = 0; i < dots.Length; i++)
                {
                    using (var brush = new SolidBrush(dots[i]))
                        g.FillEllipse(brush, (i + 1) * 16 + 4, 4, 8, 8);
                }
            }
            return bitmap;
        }
    }
}

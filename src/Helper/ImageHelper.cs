/*
 * Rescales a GDI+ bitmap either by a factor or to an exact size. Both Resize overloads pass the
 * source's full dimensions to Process, which draws the whole image stretched into a new
 * transparent bitmap using high-quality interpolation and smoothing.
 */
using System;
using System.Drawing;

namespace EvraDex.Helper
{
    public class ImageHelper
    {
        public static Bitmap Resize(Bitmap originImage, double times)
        {
            // Convert.ToInt32 rounds half to even, so a 641-pixel width times 0.5 gives 320.5 and
            // becomes 320, while 643 times 0.5 gives 321.5 and becomes 322.
            int resize_width = Convert.ToInt32(originImage.Width * times);
            int resize_height = Convert.ToInt32(originImage.Height * times);
            return Process(originImage, originImage.Width, originImage.Height, resize_width, resize_height);
        }

        public static Bitmap Resize(Bitmap originImage, int resize_width, int resize_height)
        {
            return Process(originImage, originImage.Width, originImage.Height, resize_width, resize_height);
        }

        private static Bitmap Process(Bitmap originImage, int oriwidth, int oriheight, int width, int height)
        {
            Bitmap resizedbitmap = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(resizedbitmap);
            
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.Clear(Color.Transparent);
            g.DrawImage(originImage, new System.Drawing.Rectangle(0, 0, width, height), new System.Drawing.Rectangle(0, 0, oriwidth, oriheight), GraphicsUnit.Pixel);
            g.Dispose();
            return resizedbitmap;
        }
    }
}

// Stand-in for BitmapConverter of the OpenCvSharp4.Extensions package, which no registry here
// serves: only ToMat(Bitmap), the one member AssessEye calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        // Copies the pixels into a new 8-bit Mat with one channel per byte of the pixel, so an
        // 8bpp indexed bitmap gives a one-channel Mat of its raw byte values.
        public static Mat ToMat(Bitmap src)
        {
            int channels = Image.GetPixelFormatSize(src.PixelFormat) / 8;
            Mat dst = new Mat(src.Height, src.Width, MatType.CV_8UC(channels));
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                byte[] row = new byte[src.Width * channels];
                for (int i = 0; i < src.Height; ++i)
                {
                    Marshal.Copy(data.Scan0 + i * data.Stride, row, 0, row.Length);
                    Marshal.Copy(row, 0, dst.Ptr(i), row.Length);
                }
            }
            finally
            {
                src.UnlockBits(data);
            }
            return dst;
        }
    }
}

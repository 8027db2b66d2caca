/*
 * Scores one eye image from the command line: the image path and seven numbers, in the order of
 * the usage comment, become an EyeParams, its sharpness is measured on a Mat copy of the same
 * bitmap, and M_AssessEye's result is printed. Missing arguments throw IndexOutOfRangeException
 * and unparsable ones FormatException.
 */
using System;
using System.Drawing;

using CaptureEye;
using OpenCvSharp.Extensions;

namespace AssessEye.Example
{
    // example IMAGE HM_ROW HM_COL HM_RADIUS TK_ROW TK_COL TK_RADIUS EFFECT_AREA
    public static class Program
    {
        public static void Main(string[] args)
        {
            AssessEye assessEye = new AssessEye();
            using (Bitmap bitmap = new Bitmap(args[0]))
            {
                EyeParams eyeParams = new EyeParams
                {
                    Hm_row = int.Parse(args[1]), Hm_col = int.Parse(args[2]), Hm_radius = int.Parse(args[3]),
                    Tk_row = int.Parse(args[4]), Tk_col = int.Parse(args[5]), Tk_radius = int.Parse(args[6]),
                    Hm_Effect_Area = double.Parse(args[7]),
                    Sharpness = assessEye.Sharpness(BitmapConverter.ToMat(bitmap))
                };
                Console.WriteLine("score: " + assessEye.M_AssessEye(bitmap, eyeParams));
            }
        }
    }
}

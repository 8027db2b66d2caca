/*
 * Checks AssessEye with xUnit: one test draws a synthetic eye with OpenCV, saves it as a temporary
 * bitmap and scores it end to end, while the others call Assess_Score, Sharpness,
 * iris_pupil_circle and average directly with fixed inputs and exact expected values.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using OpenCvSharp;
using CaptureEye;
using Xunit;

namespace AssessEye.Tests
{
    public class AssessEyeTests
    {
        private readonly AssessEye assessEye = new AssessEye();

        /// <summary>
        /// Sets only the two circles; Hm_Effect_Area and Sharpness stay 0 until a test assigns
        /// them.
        /// </summary>
        private static EyeParams Eye(int Hm_row, int Hm_col, int Hm_radius, int Tk_row, int Tk_col, int Tk_radius)
        {
            return new EyeParams
            {
                Hm_row = Hm_row, Hm_col = Hm_col, Hm_radius = Hm_radius,
                Tk_row = Tk_row, Tk_col = Tk_col, Tk_radius = Tk_radius
            };
        }

        [Fact]
        public void M_AssessEye_ScoresASyntheticEye()
        {
            // Sclera 200, iris 120, pupil 30: both contrasts score their top, so only the area
            // moves the score.
            string path = Path.Combine(Path.GetTempPath(), "assesseye-synthetic-eye.bmp");
            // The Mat is 300 rows by 400 columns filled with 200; Circle takes the centre as x
            // then y, so (200, 150) is column 200, row 150, matching Eye(150, 200, ...) below.
            using (Mat eye = new Mat(300, 400, MatType.CV_8UC1, new Scalar(200)))
            {
                // Thickness -1 fills the disc instead of drawing its outline.
                Cv2.Circle(eye, 200, 150, 120, new Scalar(120), -1);
                Cv2.Circle(eye, 200, 150, 40, new Scalar(30), -1);
                Cv2.ImWrite(path, eye);
            }
            EyeParams eyeParams = Eye(150, 200, 120, 150, 200, 40);
            eyeParams.Sharpness = 42.7;
            using (Bitmap bitmap = new Bitmap(path))
            {
                eyeParams.Hm_Effect_Area = 0.85;
                // Precision 6 compares to six decimal places; lowering the area from 0.85 to 0.5
                // takes 25.5 off the score.
                Assert.Equal(85.1, assessEye.M_AssessEye(bitmap, eyeParams), 6);
                eyeParams.Hm_Effect_Area = 0.5;
                Assert.Equal(59.6, assessEye.M_AssessEye(bitmap, eyeParams), 6);
            }
            // A flat image has all three medians equal: its contrasts are 0, with no division by zero.
            using (Bitmap flat = new Bitmap(400, 300, PixelFormat.Format8bppIndexed))
            {
                // Same parameters as the 0.5 case, but 10 points lower than the drawn eye.
                Assert.Equal(49.6, assessEye.M_AssessEye(flat, eyeParams), 6);
            }
            File.Delete(path);
        }

        [Fact]
        public void Assess_Score_WeighsEachMeasurement()
        {
            Assert.Equal(80.1, assessEye.Assess_Score(42.7, 120, 0.85, 20, 50), 6);
            Assert.Equal(0, assessEye.Assess_Score(34.9, 99, 0.59, 9, 29), 6);
            Assert.Equal(100, assessEye.Assess_Score(50.1, 141, 1.0, 31, 71), 6);
        }

        [Fact]
        public void Sharpness_CountsOnlyPositiveLaplacianResponses()
        {
            using (Mat img = new Mat(10, 10, MatType.CV_8UC1, new Scalar(0)))
            {
                img.Set<byte>(5, 5, 255);
                Assert.Equal(10.2, assessEye.Sharpness(img), 6);
            }
        }

        [Fact]
        public void iris_pupil_circle_LiesMidwayBetweenTheEdges()
        {
            int row, col, raduis;
            assessEye.iris_pupil_circle(Eye(150, 200, 120, 150, 200, 40), out row, out col, out raduis);
            Assert.Equal(new[] { 150, 200, 80 }, new[] { row, col, raduis });

            assessEye.iris_pupil_circle(Eye(100, 100, 120, 100, 110, 40), out row, out col, out raduis);
            // Centres (100, 100) and (100, 110) give column 105, and radius (120 + 40) / 2 = 80.
            Assert.Equal(new[] { 100, 105, 80 }, new[] { row, col, raduis });

            assessEye.iris_pupil_circle(Eye(100, 100, 120, 103, 104, 40), out row, out col, out raduis);
            // The midway row of 101.5 is expected as 101, so the midpoint is truncated.
            Assert.Equal(new[] { 101, 102, 80 }, new[] { row, col, raduis });
        }

        [Fact]
        public void average_TruncatesAndTakesAnEmptyListAsZero()
        {
            Assert.Equal(0, assessEye.average(new ArrayList()));
            // (1 + 2 + 4) / 3 = 2.33, truncated to 2.
            Assert.Equal(2, assessEye.average(new ArrayList { (byte)1, (byte)2, (byte)4 }));
        }
    }
}

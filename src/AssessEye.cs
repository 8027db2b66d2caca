/*
 * Scores an eye image by combining a sharpness value and a usable-area value read from EyeParams
 * with two grey-level contrasts measured on the image itself. M_AssessEye converts the bitmap to a
 * Mat and runs Iris_Sclera_Constrast and Iris_Pupil_Constrast. Each of these draws filled-circle
 * masks around the Hm and Tk circles, collects image bytes under the masks and takes their
 * medians. Both contrast methods call iris_pupil_circle to get the circle that separates samples
 * near the Tk circle from samples further out. Assess_Score then maps all five measures to partial
 * scores and returns their weighted sum.
 */
using System;
using System.Linq;

using System.Drawing;
using System.Collections;

using OpenCvSharp;
using CaptureEye;
using OpenCvSharp.Extensions;

namespace AssessEye
{
    /// <summary>
    /// The only fields are the four score weights, so one instance can score many images in turn.
    /// </summary>
    public class AssessEye
    {
        /// <summary>
        /// The Mat is disposed only after both contrast methods have finished, because they read
        /// its rows through raw pointers. The bitmap is left to the caller.
        /// </summary>
        public double M_AssessEye(Bitmap bitmap, EyeParams eyeParams)
        {
            Mat image = BitmapConverter.ToMat(bitmap);

            double usable_iris_area = eyeParams.Hm_Effect_Area;//可用面积，遮挡
            double sharpness = eyeParams.Sharpness;//清晰度
            double iris_sclera_constrast = Iris_Sclera_Constrast(image, eyeParams);//虹膜巩膜的对比度
            double iris_pupil_constrast = Iris_Pupil_Constrast(image, eyeParams);//虹膜瞳孔的对比度
            image.Dispose();
            int Hm_raduis = eyeParams.Hm_radius;//虹膜半径


            return Assess_Score(sharpness,  Hm_raduis,  usable_iris_area,  iris_sclera_constrast, iris_pupil_constrast);
           
        }

        
        /// <summary>
        /// Three lists are filled. sclera_list takes the ring between 1.1 and 1.2 times Hm_radius
        /// around the Hm centre. iris_list takes the disk of 0.9 times Hm_radius, minus the
        /// iris_pupil_circle disk. pupil_list takes the disk of 0.8 times Tk_radius around the Tk
        /// centre. Only rows in the Tk band are scanned, so all samples come from that horizontal
        /// strip.
        /// </summary>
        private unsafe double Iris_Sclera_Constrast(Mat FaceImage, EyeParams eyeParams)
        {


            ArrayList iris_list = new ArrayList();
            ArrayList sclera_list = new ArrayList();
            ArrayList pupil_list = new ArrayList();


            int width = FaceImage.Cols;
            int height = FaceImage.Rows;

  
            // The Tk band must lie inside the image rows, because every row in it is read through
            // a pointer.
            int min_row = eyeParams.Tk_row - eyeParams.Tk_radius;
            int max_row = eyeParams.Tk_row + eyeParams.Tk_radius;


            Mat iris_sclera = new Mat(height, width, MatType.CV_8UC1, new Scalar(0, 0, 0));
            // Circle takes the column as x and the row as y. Filling white at 1.2 and then black
            // at 1.1 leaves only a ring.
            Cv2.Circle(iris_sclera, eyeParams.Hm_col, eyeParams.Hm_row, (int)(eyeParams.Hm_radius * 1.2), new Scalar(255, 255, 255),
                -1, LineTypes.Link8);
            Cv2.Circle(iris_sclera, eyeParams.Hm_col, eyeParams.Hm_row, (int)(eyeParams.Hm_radius * 1.1), new Scalar(0, 0, 0), -1,
                LineTypes.Link8);

            int circle_row; int circle_col; int circle_raduis;

            iris_pupil_circle(eyeParams, out circle_row, out circle_col, out circle_raduis);

            Mat iris_pupil = new Mat(height, width, MatType.CV_8UC1, new Scalar(0, 0, 0));
            Cv2.Circle(iris_pupil, eyeParams.Hm_col, eyeParams.Hm_row, (int)(eyeParams.Hm_radius * 0.9), new Scalar(255, 255, 255),
                -1, LineTypes.Link8);
            Cv2.Circle(iris_pupil, circle_col, circle_row, circle_raduis, new Scalar(0, 0, 0), -1, LineTypes.Link8);

            Mat pupil_sclera = new Mat(height, width, MatType.CV_8UC1, new Scalar(0, 0, 0));//瞳孔和巩膜
            Cv2.Circle(pupil_sclera, eyeParams.Tk_col, eyeParams.Tk_row, (int)(eyeParams.Tk_radius * 0.8), new Scalar(255, 255, 255),
                -1, LineTypes.Link8);

            for (int i = min_row; i <= max_row; ++i)
            {
                byte* eyeImagePtr = (byte*)FaceImage.Ptr(i).ToPointer();
                byte* irisScleraPtr = (byte*)iris_sclera.Ptr(i).ToPointer();
                byte* irisPupilPtr = (byte*)iris_pupil.Ptr(i).ToPointer();
                byte* pupilScleraPtr = (byte*)pupil_sclera.Ptr(i).ToPointer();

                for (int j = 0; j < width; ++j)
                {


                    // Setting visited mask pixels to 150 does not change the result, since the
                    // masks are disposed right after the loop.
                    if (255 == irisScleraPtr[j])
                    {
                        irisScleraPtr[j] = 150;
                        sclera_list.Add(eyeImagePtr[j]);
                    }
                    if (255 == irisPupilPtr[j])
                    {
                        irisPupilPtr[j] = 150;
                        iris_list.Add(eyeImagePtr[j]);
                    }
                    if (255 == pupilScleraPtr[j])
                    {
                        pupilScleraPtr[j] = 150;
                        pupil_list .Add(eyeImagePtr[j]);
                    }

                }

            }
            iris_sclera.Dispose();
            iris_pupil.Dispose();
            pupil_sclera.Dispose();


            // ArrayList.Sort compares the boxed bytes numerically. Index Count / 2 is the middle
            // sample, or the upper middle for an even count: 10, 20, 30, 40 gives 30. An empty
            // list makes the indexer throw ArgumentOutOfRangeException.
            sclera_list.Sort();
            iris_list.Sort();
            pupil_list.Sort();
            byte sclera_value = (byte)sclera_list[sclera_list.Count / 2];
            byte iris_value = (byte)iris_list[iris_list.Count / 2];//虹膜灰度中值
            byte pupil_value = (byte)pupil_list[pupil_list.Count / 2];
            double iris_sclera_constrast = 0;
            // The contrast stays 0 unless the iris median is at least the pupil median and the
            // divisor is not 0, as it is when all three medians are equal.
            if (iris_value >=pupil_value && sclera_value + iris_value - 2 * pupil_value != 0)
            {
                // The operands are bytes promoted to int, so the division is integer and truncates
                // before the result becomes a double. For example, sclera 200, iris 120 and pupil
                // 60 give 8000 / 200 = 40.
                iris_sclera_constrast = Math.Abs(sclera_value-iris_value) * 100 / (sclera_value + iris_value - 2 * pupil_value);
                
            }  

            //iris_sclera_constrast 就是巩膜虹膜的对比度
            return iris_sclera_constrast;
        }

        /// <summary>
        /// Pupil samples come from the disk of 0.8 times Tk_radius. Iris samples come from the
        /// iris_pupil_circle disk, minus a disk of 1.1 times Tk_radius. The result is a ring just
        /// outside the Tk circle, read over the same row band as in Iris_Sclera_Constrast.
        /// </summary>
        private unsafe double Iris_Pupil_Constrast(Mat FaceImage, EyeParams eyeParams)
        {
            ArrayList iris_list = new ArrayList();
            ArrayList pupil_list = new ArrayList();
          

            int height = FaceImage.Rows;
            int width = FaceImage.Cols;

            int min_row = eyeParams.Tk_row - eyeParams.Tk_radius;
            int max_row = eyeParams.Tk_row + eyeParams.Tk_radius;

            Mat pupil_sclera = new Mat(height, width, MatType.CV_8UC1, new Scalar(0, 0, 0));
            Cv2.Circle(pupil_sclera, eyeParams.Tk_col, eyeParams.Tk_row, (int)(eyeParams.Tk_radius * 0.8), new Scalar(255, 255, 255),
               -1, LineTypes.Link8);

            int circle_row; int circle_col; int circle_raduis;

            iris_pupil_circle(eyeParams, out circle_row, out circle_col, out circle_raduis);

            Mat iris_pupil = new Mat(height, width, MatType.CV_8UC1, new Scalar(0, 0, 0));
            Cv2.Circle(iris_pupil, circle_col, circle_row, circle_raduis, new Scalar(255, 255, 255), -1, LineTypes.Link8);
            Cv2.Circle(iris_pupil, eyeParams.Tk_col, eyeParams.Tk_row, (int)(eyeParams.Tk_radius * 1.1), new Scalar(0, 0, 0), -1,
                LineTypes.Link8);

            for (int i = min_row; i <= max_row; ++i)
            {
                byte* eyeImagePtr = (byte*)FaceImage.Ptr(i).ToPointer();
                byte* irisPupilPtr = (byte*)iris_pupil.Ptr(i).ToPointer();
                byte* pupilScleraPtr = (byte*)pupil_sclera.Ptr(i).ToPointer();

                for (int z = 0; z < width; ++z)
                {
                    if (255 == irisPupilPtr[z])
                    {

                        irisPupilPtr[z] = 150;
                        iris_list.Add(eyeImagePtr[z]);

                    }
                    if (255 == pupilScleraPtr[z])
                    {
                        pupilScleraPtr[z] = 150;
                        pupil_list.Add(eyeImagePtr[z]);

                    }

                }

            }
            iris_pupil.Dispose();
            pupil_sclera.Dispose();

            iris_list.Sort();
            pupil_list.Sort();
            byte m_iris_value = (byte)iris_list[iris_list.Count / 2];//虹膜灰度中值
            byte m_pupil_value = (byte)pupil_list[pupil_list.Count / 2];//瞳孔灰度中值
            // The added 20 keeps the divisor above zero when the pupil median is 0. For example,
            // iris 120 and pupil 40 give 80 / 60 ≈ 1.333.
            double iris_pupil_Relative_contrast = (double)Math.Abs(m_iris_value - m_pupil_value) / (20 + m_pupil_value);
            // The relative contrast r is squashed into the range 0 to 100: r = 0.75 gives 50, and
            // r ≈ 1.333 gives 133.3 / 2.083 ≈ 64.
            return (iris_pupil_Relative_contrast * 100) / (0.75 + iris_pupil_Relative_contrast);

        }

        /// <summary>
        /// Callers pass (row, col) pairs. Only consistency between the two points matters, because
        /// the distance is symmetric.
        /// </summary>
        public double Distance(int x1, int y1, int x2, int y2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }
        /// <summary>
        /// Finds the circle lying midway between the Hm and Tk boundaries. Its centre ends up at
        /// the midpoint of the two centres, and its radius at about the mean of the two radii, with
        /// each step truncated to int.
        /// </summary>
        public void iris_pupil_circle(EyeParams eyeParams, out int circle_row, out int circle_col, out int circle_raduis)
        {
            double dis = Distance(eyeParams.Hm_row, eyeParams.Hm_col, eyeParams.Tk_row, eyeParams.Tk_col);
            // Centres that coincide make the direction undefined, so the midway circle is simply
            // concentric, with the averaged radius.
            if (dis == 0)
            {
                circle_row = eyeParams.Hm_row;
                circle_col = eyeParams.Hm_col;
                circle_raduis = (int)((eyeParams.Hm_radius + eyeParams.Tk_radius) * 0.5); 
            }
            else
            {
                int circle_row_1;
                int circle_col_1;
                int circle_row_2;
                int circle_col_2;
                // Along the line through both centres, the point midway between the two circles'
                // edges is found on each side. The special cases handle horizontal and vertical
                // lines with integer maths.
                if (eyeParams.Hm_row == eyeParams.Tk_row)
                {
                    circle_row_1 = eyeParams.Tk_row;
                    circle_row_2 = eyeParams.Tk_row;
                    circle_col_1 = (eyeParams.Hm_col + eyeParams.Hm_radius + (eyeParams.Tk_col + eyeParams.Tk_radius)) / 2;
                    circle_col_2 = (eyeParams.Hm_col - eyeParams.Hm_radius + (eyeParams.Tk_col - eyeParams.Tk_radius)) / 2;
                }
                else if (eyeParams.Hm_col == eyeParams.Tk_col)
                {
                    circle_col_1 = eyeParams.Tk_col;
                    circle_col_2 = eyeParams.Tk_col;
                    circle_row_1 = (eyeParams.Hm_row + eyeParams.Hm_radius + (eyeParams.Tk_row + eyeParams.Tk_radius)) / 2;
                    circle_row_2 = (eyeParams.Hm_row - eyeParams.Hm_radius + (eyeParams.Tk_row - eyeParams.Tk_radius)) / 2;
                }
                else
                {
                    // General case, with Hm at row 0, col 0, radius 50 and Tk at row 30, col 40,
                    // radius 20, so dis is 50. Point 1 is 60 units along the line toward Tk, at
                    // row 36, col 48. Point 2 is 10 units along it, at row 6, col 8.
                    circle_row_1 = (int)(eyeParams.Hm_row + (eyeParams.Hm_radius + eyeParams.Tk_radius + dis) * (eyeParams.Tk_row - eyeParams.Hm_row) / (2.0 * dis));
                    circle_col_1 = (int)(eyeParams.Hm_col + (eyeParams.Hm_radius + eyeParams.Tk_radius + dis) * (eyeParams.Tk_col - eyeParams.Hm_col) / (2.0 * dis));
                    circle_row_2 = (int)(eyeParams.Hm_row - (eyeParams.Hm_radius + eyeParams.Tk_radius - dis) * (eyeParams.Tk_row - eyeParams.Hm_row) / (2.0 * dis));
                    circle_col_2 = (int)(eyeParams.Hm_col - (eyeParams.Hm_radius + eyeParams.Tk_radius - dis) * (eyeParams.Tk_col - eyeParams.Hm_col) / (2.0 * dis));
                }
              
                // Averaging the two edge midpoints gives the centre. For Hm at col 100, radius 50
                // and Tk at col 110, radius 20 on one row, col_1 is 140 and col_2 is 70. That
                // gives centre col 105 and radius 35.
                circle_row = (circle_row_1 + circle_row_2) / 2;
                circle_col = (circle_col_1 + circle_col_2) / 2;
                circle_raduis =(int)Distance(circle_row, circle_col, circle_row_1, circle_col_1);
            }
           
        }

        /// <summary>
        /// Returns the truncated integer mean of the items, and 0 for an empty list so the division
        /// never sees zero. The foreach casts each element to byte, so any other element type
        /// throws InvalidCastException.
        /// </summary>
        public int average(ArrayList list)
        {
    
            if (list.Count == 0)
            {
                return 0;
            }
            else
            {
                int result = 0;
                foreach (byte item in list)
                {
                    result += item;

                }
                return (result / list.Count);

            }
        }

        
        /// <summary>
        /// Because the output depth is 8-bit unsigned, negative Laplacian responses saturate to 0
        /// and large ones to 255 before averaging. Only the first channel's mean is returned.
        /// </summary>
        public double Sharpness(Mat img)
        {
           Mat img_laplacian = new Mat();

            Cv2.Laplacian(img, img_laplacian , MatType.CV_8UC1);
            return Cv2.Mean(img_laplacian ).Val0;
        }

        /// <summary>
        /// The weights sum to 1.0. At full partial scores, sharpness gives 40, radius 20, area 30
        /// (when the area is 1.0) and contrast 10, for a total of 100.
        /// </summary>
        private double sharpnessWeight = 0.4;
        private double radiusWeight = 0.2;
        private double areaWeight = 0.3;
        private double constrastWeight = 0.1;

        /// <summary>
        /// Each measure is mapped to a piecewise-linear partial score, and the weighted sum is
        /// returned.
        /// </summary>
        public double Assess_Score(double sharpness, int Hm_raduis, double usable_iris_area, double iris_sclera_constrast, double iris_pupil_constrast)
        {

            int sharpness_low_threshold = 35;
            int sharpness_high_threshold = 50;
            int sharpness_score = 0;
            if (sharpness < sharpness_low_threshold)
            {
                sharpness_score = 0;
            }
            else if (sharpness > sharpness_high_threshold)
            {
                sharpness_score = 100;
            }
            else
            {
                // The cast applies to sharpness before the doubling, so 42.7 scores 84. The band
                // runs from 70 at 35 to 100 at 50.
                sharpness_score = (int)sharpness * 2;
            }

            int iris_raduis_min = 100;
            int iris_raduis_max = 140;
            int iris_raduis_score = 0;
            if (Hm_raduis < iris_raduis_min)
            {
                iris_raduis_score = 0;
            }
            else if (Hm_raduis > iris_raduis_max)
            {
                iris_raduis_score = 100;
            }
            else
            {
                // Maps radii 100 through 140 onto scores 60 through 100. A radius of 120 scores
                // 80.
                iris_raduis_score = Hm_raduis - iris_raduis_min + 60;
            }


            double area_low_threshold = 0.6;
            double area_score = 0.0;

            if (usable_iris_area < area_low_threshold)
            {
                area_score=0.0;
            }
            else
            {
                // At or above 0.6, the score is the area scaled by 100, so 0.6 scores 60. Below
                // it, the score drops straight to 0.
                area_score = usable_iris_area * 100;
            }
            // The sclera band ends and the pupil band starts at the same value, 30.
            double constrast_outLow = 10;
            double constrast_lowconstrast = 30;
            double constrast_higConstrast = 30;
            double constrast_outHigh = 70;

            double sclera_contrast_score = 0;
            if (iris_sclera_constrast < constrast_outLow)
            {
                sclera_contrast_score = 0;
            }
            else if (iris_sclera_constrast>= constrast_outLow && iris_sclera_constrast <= constrast_lowconstrast)
            {
                // Scales 10 to 30 onto 0 to 60, so a contrast of 20 scores 30.
                sclera_contrast_score = (iris_sclera_constrast - constrast_outLow) * 60 / (constrast_lowconstrast - constrast_outLow);
            }
            else
            {
                sclera_contrast_score = 60;
            }


            double pupil_contrast_score = 0;
            if (iris_pupil_constrast < constrast_higConstrast)
            {
                pupil_contrast_score = 0;
            }
            else if (iris_pupil_constrast >= constrast_higConstrast && iris_pupil_constrast <= constrast_outHigh)
            {
                // Scales 30 to 70 onto 0 to 40, so a contrast of 50 scores 20.
                pupil_contrast_score = (iris_pupil_constrast - constrast_higConstrast) * 40 / (constrast_outHigh - constrast_higConstrast);
            }

            else
            {
                pupil_contrast_score = 40;
            }


            // Worked example: sharpness 45 gives 90 × 0.4 = 36, and radius 120 gives 80 × 0.2 =
            // 16. Area 0.8 gives 80 × 0.3 = 24. Contrasts 20 and 50 give (30 + 20) × 0.1 = 5, for
            // a total of 81.
            double assessScore = sharpness_score * sharpnessWeight + iris_raduis_score * radiusWeight + area_score * areaWeight +
               (pupil_contrast_score + sclera_contrast_score) * constrastWeight;

           // Each input is logged next to its partial score, so a low total can be traced to the
           // measure behind it.
           Console.WriteLine("sharpness: " + sharpness + ", score: " + sharpness_score);
           Console.WriteLine("raduis: " + Hm_raduis + ", score: " + iris_raduis_score);
            Console.WriteLine("area: " + usable_iris_area + ", score: " + area_score);
            Console.WriteLine("iris_sclera_constrast: " + iris_sclera_constrast + ", score: " + sclera_contrast_score);
            Console.WriteLine("iris_pupil_constrast: " + iris_pupil_constrast + ", score: " + pupil_contrast_score);

            Console.WriteLine("assecc_score: " + assessScore);

            Console.WriteLine("========================================");

            return assessScore;
        }

    }


}

namespace CaptureEye
{
    // The eye found in an image, as AssessEye reads it: the iris circle (Hm_*), the pupil
    // circle (Tk_*), the usable iris area as a fraction of 1 and the image's sharpness.
    public class EyeParams
    {
        public int Hm_row { get; set; }
        public int Hm_col { get; set; }
        public int Hm_radius { get; set; }

        public int Tk_row { get; set; }
        public int Tk_col { get; set; }
        public int Tk_radius { get; set; }

        public double Hm_Effect_Area { get; set; }
        public double Sharpness { get; set; }
    }
}

namespace CalreTor.DataSection
{
    /// <summary>
    /// Plain fields with no change notification, so bound views do not refresh by themselves.
    /// </summary>
    public class Recipe
    {

        public byte nNum;
        public double BasePosition; //distanza tra piano di base e presa pezzo da damare

        public double OffsetPosition;

        public double Teach1Position;

        public double Teach2Position;

        public double LimitPosition;
        public double TollInPos;

        public double VSw1Position;
        public double VSw2Position;
        public double VSw3Position;
        public double VSw4Position;
        public double TollVSw1234;

        public double DriveVelocity;
        public double GripForce;
        /// <summary>
        /// The static members below are shared by all eight recipes. Setting one changes it for
        /// every recipe.
        /// </summary>
        public static double HomePosition;

        public static double LimiteH; //scostamento a Home massimo consentito
        public static double LimiteL; //scostamento a Home massimo consentito

        public static double Acceleration;
        public static double Deceleration;

        public Recipe() { }
    }
}

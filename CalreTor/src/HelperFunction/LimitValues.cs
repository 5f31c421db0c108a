/*
 * Holds upper and lower limits for position, velocity, acceleration, deceleration and torque as
 * public doubles, all 0 until a caller sets them.
 */
namespace CalreTor.HelperFunction
{
    public class LimitValues
    { 
        public double   PosMax=0 ;
        public double PosMin = 0;
        public double VelMax = 0;
        public double VelMin = 0;
        public double AccMax = 0;
        public double AccMin = 0;
        public double DecMax = 0;
        public double DecMin = 0;
        public double TorqueMax = 0;
        public double TorqueMin = 0;
    }
;
   
}

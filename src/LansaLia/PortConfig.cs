/*
 * Defines two data holders. Attitude is a motion sample: a timestamp, world position, angles,
 * linear and angular velocities and accelerations, speed, four tire pressures, engine RPM and
 * wheel force. OutState is a set of on/off outputs plus two integer vibration levels. Neither
 * class computes or checks anything, so units and ranges are set by the code that fills them.
 */
namespace LansaLia
{
    public class Attitude
    {

        public double Timestamp { get; set; }

        public double WorldPos_x { get; set; }
        public double WorldPos_y { get; set; }
        public double WorldPos_z { get; set; }

        public double Pitch { get; set; }
        public double Yaw { get; set; }
        public double Roll { get; set; }

        public double Velocity_x { get; set; }
        public double Velocity_y { get; set; }
        public double Velocity_z { get; set; }

        public double Speed { get; set; }
        public double Velocity_Pitch { get; set; }
        public double Velocity_Yaw { get; set; }
        public double Velocity_Roll { get; set; }

        public double Acc_x { get; set; }
        public double Acc_y { get; set; }
        public double Acc_z { get; set; }

        public double Acc_Pitch { get; set; }
        public double Acc_Yaw { get; set; }
        public double Acc_Roll { get; set; }

        public double TirePressure_LF { get; set; } // tire left front
        public double TirePressure_RF { get; set; }// tire right front
        public double TirePressure_LB { get; set; } // tire left back
        public double TirePressure_RB { get; set; }// tire right back

        public double RPM { get; set; }

        public double WheelForce { get; set; }
    }


    public class OutState
    {
        public bool AlarmLight { get; set; }
        public bool LED1 { get; set; }
        public bool LED2 { get; set; }
        public bool LED3 { get; set; }
        public bool MagLock { get; set; }
        /// <summary>
        /// VibrationBody and VibrationClutch are plain ints, and no range is enforced on them here.
        /// </summary>
        public int VibrationBody { get; set; }
        public int VibrationClutch { get; set; }
    }
}

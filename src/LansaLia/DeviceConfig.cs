/*
 * Holds one device's settings as plain properties: three angles, three accelerations, smoothness,
 * and vibration amplitude and frequency, with no logic or range checks.
 */
namespace LansaLia
{
    public class DeviceConfig
    {
        public double Pitch { get; set; }

        public double Yaw { get; set; }

        public double Roll { get; set; }

        public double Acc_x { get; set; }

        public double Acc_y { get; set; }

        public double Acc_z { get; set; }

        public double Smoothness { get; set; }      //阻尼

        public double VibrationAmplitude { get; set; }  //震动幅值

        public double VibrationFreq { get; set; }   //震动频率
    }
}

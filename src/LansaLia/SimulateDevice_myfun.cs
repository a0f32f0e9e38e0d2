/*
 * Runs the device at runtime. It decodes wheel and I/O board readings into curstate according to
 * the controller version, turns attitudes into actuator pulses for the main platform and the seat,
 * streams those targets, and sends wheel and output commands. Main-platform poses go through
 * updateAxis, which moves the anchor points built by initPoint with a rotation-translation matrix
 * and converts leg lengths into pulses in axis; seat poses go through StewartPlatform into
 * realpulse2. While runing is set, thSendacc copies axis and realpulse2 into frames about every 8
 * ms and adds the engine vibration offset. Wheel and output commands fill btn.sedData and call
 * UpdateButton, and cached last values skip repeated commands. curstate is written on the wheel
 * thread and read by GetState and the CSV thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;

namespace LansaLia
{
    public partial class SimulateDevice
    {
        /// <summary>
        /// Main-platform pulse targets. updateAxis writes the first six, and thSendacc copies all
        /// seven into each frame.
        /// </summary>
        int[] axis = new int[7];
        /// <summary>
        /// 加速度幅值
        /// </summary>
        double accAmp = 0;
        /// <summary>
        /// A value of 1 inverts the seat-belt input in controller version 3; it is set by
        /// SafeBeltMode in YSConfig.ini.
        /// </summary>
        int SafeBeltMode = 0;
        bool EnableEngineAcc = false;
        /// <summary>
        /// Vibration amplitude and frequency in Hz, set by EngineAcc and used by the sine in
        /// thSendacc.
        /// </summary>
        double accqiangdu = 1000;
        double accfreq = 10;
        /// <summary>
        /// 初始化位置
        /// </summary>
        private double Xmax = 10;
        private double Ymax = 10;
        /// <summary>
        /// initPoint sets this to 255 for axiscount 3, 4 and 6. It is the ramp span (the ramps go
        /// to half of it), the leg limit in updateAxis and twice the height SetAttitude uses.
        /// </summary>
        private double Zmax = 200;
        private double Amax = 0;
        private double Bmax = 0;
        private double Cmax = 0;

        /// <summary>
        /// Set only when the ramp in thStart ends and cleared by thStop. While it is false, the
        /// attitude setters return and thSendacc sends nothing.
        /// </summary>
        bool runing = false;


        State curstate = new State();
        /// <summary>
        /// Text dump of every analog channel, one "index:value" line each, rebuilt by processState
        /// for versions 2, 3 and 58.
        /// </summary>
        string sadc = "";
        /// <summary>
        /// Selects the input decoding in processState. Versions 1, 2, 3 and 58 have their own
        /// mappings; any other value decodes only the wheel angle and the pedals.
        /// </summary>
        int controlversion = 1;

        /// <summary>
        /// Calibration ends in the units of the values passed to the Cali methods. Either order
        /// works: the brake defaults have max below min, so that pedal maps inversely.
        /// </summary>
        double MaxThrottle = 3.0;
        double MinThrottle = 2.0;

        double MaxClutch = 3.0, MinClutch = 2.1;
        double MaxHandbrake = 3.1, MinHandbrake = 2.5;
        double Maxbrake = 2.1, Minbrake = 3.0;
        /// <summary>
        /// Scaled pedal samples, collected until five are present for a trimmed mean.
        /// </summary>
        List<double> tmplihe = new List<double>();
        List<double> tmpyoumen = new List<double>();
        List<double> tmpbrake = new List<double>();

        /// <summary>
        /// Set by GetState and cleared by each CSV row, which records whether the state was read
        /// since the previous row.
        /// </summary>
        bool bStateGeted = false;

        public UpdateError updateError = null;
        /// <summary>
        /// Called with the board error code and a fixed description whenever processState sees a
        /// non-zero error code.
        /// </summary>
        public delegate int UpdateError(int id, string des);



        public SimulateDevice()
        {
            try
            {
                // The command arrays are sized before any command can be built from them.
                btn.sedData.m_OutIo = new byte[8];
                btn.sedData.m_RegConfig = new byte[8];
                btn.sedData.m_SetPos = new int[4];
                btn.recData.fval = new float[14];
                LoadConfig();
                BlendDemo.MyPort.Init();
                BlendDemo.MyPort.PortType = 0;
                // axiscount is static, so this selects the 3-leg geometry for every instance
                // before initPoint builds it.
                axiscount = 3;
                initPoint();
                // The sender waits a second and then idles until thStart sets runing.
                if (thSendAcc == null)
                {
                    thSendAcc = new Thread(thSendacc);
                    thSendAcc.IsBackground = true;
                    thSendAcc.Start();
                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        byte[] Getbytes(myacction ma)
        {
            // Packs an action into a Play6Axis frame. The first six positions are also copied into
            // the action's own XYZUVW, and the first Dac entry goes out as BaseDout.
            BlendDemo.MyUDPMessage msg = new BlendDemo.MyUDPMessage(BlendDemo.MsgKind.Play6Axis);
            msg.ObjectChannel = 1;
            msg.FunctionCode = 0x1401;
            msg.time = ma.time;
            msg.XYZ = ma.position;
            for (int i = 0; i < 6; i++)
            {
                ma.XYZUVW[i] = ma.position[i];
            }
            msg.XYZUVW = ma.XYZUVW;
            msg.BaseDout = (short)ma.Dac[0];
            msg.Dac = 0x12345678;
            return msg.GetBytes();
        }


        Thread thSendAcc = null;

        private void thSendacc()
        {
            // The stopwatch is the sine's time base. It restarts whenever vibration is off, so
            // each new vibration starts at phase 0.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Thread.Sleep(1000);
            while (true)
            {
                // Each cycle, about 8 ms plus send time, builds fresh actions from the latest axis
                // and realpulse2. Targets written by other threads therefore go out on the next
                // cycle.
                if (runing)
                {
                    myacction ma = new myacction();
                    for (int i = 0; i < ma.position.Length; i++)
                    {
                        ma.position[i] = axis[i];
                    }
                    BlendDemo.MyPort.SendAction(ma);

                    myacction maplat2 = new myacction();
                    for (int i = 0; i < realpulse2.Length; i++)
                    {
                        maplat2.position[i] = realpulse2[i];
                    }
                    BlendDemo.MyUDP.Send(Getbytes(maplat2), remoteplat2);
                    if (EnableEngineAcc)
                    {
                        // For example, amplitude 1000 at 10 Hz reaches 1000 at 0.025 s and -1000
                        // at 0.075 s.
                        accAmp = accqiangdu * Math.Sin(2 * Math.PI * (accfreq) * stopwatch.Elapsed.TotalSeconds);
                    }
                    else
                    {
                        accAmp = 0;
                        stopwatch.Reset();
                        stopwatch.Start();
                    }
                    // The same truncated offset goes to every axis, so all legs move together.
                    for (int i = 0; i < BlendDemo.MyPort.AxisOff.Length; i++)
                    {
                        BlendDemo.MyPort.AxisOff[i] = (int)accAmp;
                    }
                }
                Thread.Sleep(8);
            }
        }

        public void EngineAcc(bool b, double freq, double Amp)
        {
            // Takes effect on the next cycle of thSendacc; false returns the offset to 0.
            EnableEngineAcc = b;
            accqiangdu = Amp;
            accfreq = freq;
        }


        private int CaliThrottle(double dval)
        {
            // Maps a reading between MinThrottle and MaxThrottle to 0–100, counting from the min
            // end in either order. With min 2.0 and max 3.0, a reading of 2.5 gives 50, and 2.509
            // also gives 50 because of truncation. Readings outside the range clamp to 0 or 100.
            int val = 0;
            double vld = Math.Abs(MaxThrottle - MinThrottle);
            if (MaxThrottle > MinThrottle)
            {
                val = (int)((dval - MinThrottle) / vld * 100);
            }
            else
                val = (int)((MinThrottle - dval) / vld * 100);

            val = Math.Min(val, 100);
            val = Math.Max(val, 0);
            return val;
        }

        private int CaliClutch(double dval)
        {
            int val = 0;
            double vld = Math.Abs(MaxClutch - MinClutch);

            // Same mapping as CaliThrottle; the rising branch divides by the signed span, which
            // equals vld there.
            if (MaxClutch > MinClutch)
            {
                val = (int)((dval - MinClutch) / (MaxClutch - MinClutch) * 100);
            }
            else
                val = (int)((MinClutch - dval) / vld * 100);

            val = Math.Min(val, 100);
            val = Math.Max(val, 0);
            return val;
        }

        private int CaliHandbrake(double dval)
        {
            int val = 0;
            // Same mapping for the handbrake, which processState feeds with the unscaled channel 8
            // value.
            double vld = Math.Abs(MaxHandbrake - MinHandbrake);
            if (MaxHandbrake > MinHandbrake)
            {
                val = (int)((dval - MinHandbrake) / vld * 100);
            }
            else
                val = (int)((MinHandbrake - dval) / vld * 100);

            val = Math.Min(val, 100);
            val = Math.Max(val, 0);
            return val;
        }


        private int Calibrake(double dval)
        {
            int val = 0;
            // With the defaults Max 2.1 and Min 3.0 the inverse branch applies: 2.55 gives (3.0 -
            // 2.55) / 0.9 × 100 = 50, and 3.0 or more gives 0.
            double vld = Math.Abs(Maxbrake - Minbrake);
            if (Maxbrake > Minbrake)
            {
                val = (int)((dval - Minbrake) / vld * 100);
            }
            else
                val = (int)((Minbrake - dval) / vld * 100);

            val = Math.Min(val, 100);
            val = Math.Max(val, 0);
            return val;
        }

        public State GetState()
        {
            // Marks the read for the CSV log. The returned curstate is what processState keeps
            // updating on the wheel thread.
            bStateGeted = true;
            return curstate;
        }

        private void processState()
        {

            // The error is reported on every call with a non-zero code, even before the board is
            // initialised, so a lasting alarm fires the callback repeatedly.
            if (btn.recData.m_ErrorCode1 != 0)
            {
                if (updateError != null)
                    updateError(btn.recData.m_ErrorCode1, "伺服报警");
            }

            // Nothing below runs until btn is initialised and has new data.
            if (!btn.binitailed)
                return;
            if (!btn.NewData)
                return;

            if (controlversion == 1)
            {
                if (btn.recData.io1 == 1)
                    curstate.Frontfoglamp = true;
                else
                    curstate.Frontfoglamp = false;
                // In version 1, an input counts as active for any value other than 1.
                curstate.Frontfoglamp = btn.recData.io1 != 1;
                curstate.FRfoglight = btn.recData.io2 != 1;
                curstate.TurnRight = btn.recData.io3 != 1;
                curstate.TurnLeft = btn.recData.io4 != 1;
                curstate.Outlinelamp = btn.recData.io5 != 1;
                curstate.Lowbeam = btn.recData.io6 != 1;
                curstate.Highbeam = btn.recData.io7 != 1;
                curstate.HighbeamRaise = btn.recData.io8 != 1;
                curstate.KEYACC = btn.recData.io9 != 1;
                curstate.KEYON = btn.recData.io10 != 1;
                // The start position is taken to be ON without ACC.
                curstate.KEYStart = !curstate.KEYACC && curstate.KEYON;
                curstate.WiperHigh = btn.recData.io13 != 1;
                curstate.WiperMist = btn.recData.io14 != 1;
                curstate.WiperLow = btn.recData.io15 != 1;
                curstate.WiperRaise = btn.recData.io16 != 1;
                curstate.Horn = btn.recData.io12 != 1;
                curstate.Gear1 = btn.recData.io21 != 1;
                curstate.Gear3 = btn.recData.io22 != 1;
                curstate.Gear5 = btn.recData.io23 != 1;
                curstate.Gear2 = btn.recData.io24 != 1;
                curstate.Gear4 = btn.recData.io25 != 1;
                curstate.GearR = btn.recData.io26 != 1;
                // The belt input is read the other way round: any non-zero value sets SafeBelt.
                curstate.SafeBelt = btn.recData.io27 != 0;
            }
            else if (controlversion == 2)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < btn.recData.fval.Length; i++)
                {
                    sb.Append(i.ToString("00") + ":" + btn.recData.fval[i].ToString("0.000"));
                    sb.Append("\r\n");
                }
                sadc = sb.ToString();

                int id = 0;
                var val = btn.recData.fval;

                //近光 远光
                id = 4;
                // Each band test runs from the top down, and the first match wins. For channel 4,
                // above 2.9 clears both lamps, 2.5 to 2.9 sets both, 1.5 to 2.5 sets only the
                // outline lamp, and 1.5 or lower leaves both as they were.
                if (val[id] > 2.9)
                {
                    curstate.Outlinelamp = false;
                    curstate.Lowbeam = false;
                }
                else if (val[id] > 2.5)
                {
                    curstate.Outlinelamp = true;
                    curstate.Lowbeam = true;
                }
                else if (val[id] > 1.5)
                {
                    curstate.Outlinelamp = true;
                    curstate.Lowbeam = false;
                }
                //大灯拨杆开关
                id = 5;
                // Channel 5: above 2.8 both off, 2.0 to 2.8 high beam, 1.0 to 2.0 raise; lower
                // values keep the last state.
                if (val[id] > 2.8)
                {
                    curstate.Highbeam = false;
                    curstate.HighbeamRaise = false;
                }
                else if (val[id] > 2.0)
                {
                    curstate.Highbeam = true;
                    curstate.HighbeamRaise = false;
                }
                else if (val[id] > 1.0)
                {
                    curstate.Highbeam = false;
                    curstate.HighbeamRaise = true;

                }

                //转向开关
                id = 6;
                // Channel 6: 2.0 to 2.8 is a right turn and 1.5 to 2.0 a left turn; 1.5 or lower
                // keeps the last state.
                if (val[id] > 2.8)
                {
                    curstate.TurnLeft = false;
                    curstate.TurnRight = false;
                }
                else if (val[id] > 2.0)
                {
                    curstate.TurnLeft = false;
                    curstate.TurnRight = true;
                }
                else if (val[id] > 1.5)
                {
                    curstate.TurnLeft = true;
                    curstate.TurnRight = false;
                }
                //雾灯开关
                id = 7;
                if (val[id] > 2.8)
                {
                    curstate.Frontfoglamp = false;
                    curstate.FRfoglight = false;
                }
                else if (val[id] > 2.0)
                {
                    curstate.Frontfoglamp = false;
                    curstate.FRfoglight = true;
                }
                else if (val[id] > 1.5)
                {
                    curstate.Frontfoglamp = true;
                    curstate.FRfoglight = false;
                }
                //刮水器电位计
                id = 3;
                // Channel 3 selects at most one wiper mode. Above 3.0 selects none; below that
                // come high, low, intermittent and mist, in bands 0.5, 0.5, 1.0 and 0.3 wide down
                // to 0.7. At 0.7 or lower the last mode stays.
                if (val[id] > 3.0)
                {
                    curstate.WiperMist = false;
                    curstate.WiperINT = false;
                    curstate.WiperLow = false;
                    curstate.WiperHigh = false;

                }
                else if (val[id] > 2.5)
                {
                    curstate.WiperMist = false;
                    curstate.WiperINT = false;
                    curstate.WiperLow = false;
                    curstate.WiperHigh = true;
                }
                else if (val[id] > 2)
                {
                    curstate.WiperMist = false;
                    curstate.WiperINT = false;
                    curstate.WiperLow = true;
                    curstate.WiperHigh = false;

                }
                else if (val[id] > 1)
                {
                    curstate.WiperMist = false;
                    curstate.WiperINT = true;
                    curstate.WiperLow = false;
                    curstate.WiperHigh = false;

                }
                else if (val[id] > 0.7)
                {
                    curstate.WiperMist = true;
                    curstate.WiperINT = false;
                    curstate.WiperLow = false;
                    curstate.WiperHigh = false;

                }
                //刮水器间隔时间
                id = 9;
                // Channel 9 gives interval speed 1 above 2.5, down in half-volt bands to speed 5
                // for 0.5 to 1.0; e.g. 1.7 gives 3. At 0.5 or lower the last speed stays.
                if (val[id] > 2.5)
                {
                    curstate.WiperSpeed = 1;
                }
                else if (val[id] > 2.0)
                {
                    curstate.WiperSpeed = 2;
                }
                else if (val[id] > 1.5)
                {
                    curstate.WiperSpeed = 3;
                }
                else if (val[id] > 1.0)
                {
                    curstate.WiperSpeed = 4;
                }
                else if (val[id] > 0.5)
                {
                    curstate.WiperSpeed = 5;
                }
                //刮水器上摇杆开关
                id = 10;
                if (val[id] > 2.5)
                {
                    curstate.WiperRaise = false;
                }
                else
                    curstate.WiperRaise = true;

                //喇叭
                if (btn.recData.io12 == 0)
                {
                    // In version 2, the horn and gear inputs are active only at exactly 0, unlike
                    // the != 1 test of version 1.
                    curstate.Horn = true;
                }
                else
                    curstate.Horn = false;

                //档位
                if (btn.recData.io21 == 0)
                {
                    curstate.Gear1 = true;
                }
                else
                    curstate.Gear1 = false;
                if (btn.recData.io23 == 0)
                {
                    curstate.Gear5 = true;
                }
                else
                    curstate.Gear5 = false;

                if (btn.recData.io25 == 0)
                {
                    curstate.Gear4 = true;
                }
                else
                    curstate.Gear4 = false;

                if (btn.recData.io22 == 0)
                {
                    curstate.Gear3 = true;
                }
                else
                    curstate.Gear3 = false;
                if (btn.recData.io24 == 0)
                {
                    curstate.Gear2 = true;
                }
                else
                    curstate.Gear2 = false;

                if (btn.recData.io26 == 0)
                {
                    curstate.GearR = true;
                }
                else
                    curstate.GearR = false;

                //启动钥匙start
                curstate.KEYACC = btn.recData.io9 != 1;
                curstate.KEYON = btn.recData.io10 != 1;

                curstate.KEYStart = !curstate.KEYACC && curstate.KEYON;

                // Any positive value sets SafeBelt.
                if (btn.recData.io27 > 0)
                {
                    curstate.SafeBelt = true;
                }
                else
                    curstate.SafeBelt = false;



            }
            else if (controlversion == 3)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < btn.recData.fval.Length; i++)
                {
                    sb.Append(i.ToString("00") + ":" + btn.recData.fval[i].ToString("0.000"));
                    sb.Append("\r\n");
                }
                sadc = sb.ToString();
                int id = 0;
                var val = btn.recData.fval;

                id = 4;
                // Version 3 takes the wiper speed from channel 4: above 3.1 gives 1, 2.8 to 3.1
                // gives 2, 2.6 to 2.8 gives 3, 2.0 to 2.6 gives 4, and lower values keep the last
                // speed.
                if (val[id] > 3.1)
                {
                    curstate.WiperSpeed = 1;
                }
                else if (val[id] > 2.8)
                {
                    curstate.WiperSpeed = 2;
                }
                else if (val[id] > 2.6)
                {
                    curstate.WiperSpeed = 3;
                }
                else if (val[id] > 2.0)
                {
                    curstate.WiperSpeed = 4;
                }
                id = 5;
                // Channel 5 has a final else, so every reading sets both flags; 1.5 or lower means
                // high beam.
                if (val[id] > 2.8)
                {
                    curstate.Highbeam = false;
                    curstate.HighbeamRaise = false;
                }
                else if (val[id] > 1.5)
                {
                    curstate.Highbeam = false;
                    curstate.HighbeamRaise = true;
                }
                else
                {
                    curstate.Highbeam = true;
                    curstate.HighbeamRaise = false;
                }



                curstate.TurnRight = btn.recData.io1 != 1;
                curstate.FRfoglight = btn.recData.io2 != 1;
                curstate.Lowbeam = btn.recData.io3 != 1;
                curstate.Outlinelamp = btn.recData.io4 != 1;
                curstate.TurnLeft = btn.recData.io5 != 1;
                curstate.WiperHigh = btn.recData.io16 != 1;
                // Mist and low both turn on when either io16 or io17 is not 1.
                curstate.WiperMist = (btn.recData.io16 != 1 || btn.recData.io17 != 1);
                curstate.WiperLow = (btn.recData.io16 != 1 || btn.recData.io17 != 1);
                curstate.WiperINT = btn.recData.io7 != 1;
                curstate.WiperRaise = btn.recData.io8 != 1;


                curstate.KEYACC = btn.recData.io9 != 1;
                curstate.KEYON = btn.recData.io10 != 1;
                curstate.KEYStart = !curstate.KEYACC && curstate.KEYON;
                curstate.Horn = (btn.recData.io12 == 0) ? true : false;
                curstate.Gear1 = (btn.recData.io21 == 0);
                curstate.Gear5 = (btn.recData.io23 == 0);
                curstate.Gear4 = (btn.recData.io25 == 0);
                curstate.Gear3 = (btn.recData.io22 == 0);
                curstate.Gear2 = (btn.recData.io24 == 0);
                curstate.GearR = (btn.recData.io26 == 0);
                // The key fields are assigned three times. KEYACC and KEYON end up following io9
                // and io10, but KEYStart keeps the value from this swapped pass, which is true
                // when io10 is 1 and io9 is not.
                curstate.KEYACC = btn.recData.io10 != 1;
                curstate.KEYON = btn.recData.io9 != 1;
                curstate.KEYStart = !curstate.KEYACC && curstate.KEYON;
                curstate.KEYACC = btn.recData.io9 != 1;
                curstate.KEYON = btn.recData.io10 != 1;
                curstate.SafeBelt = btn.recData.io27 > 0;
                // SafeBeltMode 1 inverts the belt input for this version only.
                if (SafeBeltMode == 1)
                    curstate.SafeBelt = !curstate.SafeBelt;

            }
            else if (controlversion == 58)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < btn.recData.fval.Length; i++)
                {
                    sb.Append(i.ToString("00") + ":" + btn.recData.fval[i].ToString("0.000"));
                    sb.Append("\r\n");
                }
                sadc = sb.ToString();

                var val = btn.recData.fval;
                int id = 3;
                // Version 58 sets the wiper flags independently: each of channels 3, 4 and 5
                // counts as on below 3.1.
                curstate.WiperLow = val[id] < 3.1;
                id = 4;
                curstate.WiperMist = val[id] < 3.1;
                id = 5;
                curstate.WiperHigh = val[id] < 3.1;

                curstate.TurnRight = btn.recData.io3 != 1;
                curstate.FRfoglight = btn.recData.io1 != 1;
                curstate.Lowbeam = btn.recData.io6 != 1;
                curstate.Outlinelamp = btn.recData.io5 != 1;
                curstate.TurnLeft = btn.recData.io4 != 1;

                curstate.Highbeam = btn.recData.io8 != 1;
                curstate.HighbeamRaise = btn.recData.io7 != 1;



                // io2 drives the emergency flag. KEYACC and KEYON both follow io9, while io10
                // alone drives KEYStart.
                curstate.Emergency = btn.recData.io2 != 1;
                curstate.KEYACC = btn.recData.io9 != 1;
                curstate.KEYON = btn.recData.io9 != 1;
                curstate.KEYStart = (btn.recData.io10 != 1);
                curstate.Horn = (btn.recData.io12 == 0) ? true : false;
                curstate.Gear1 = (btn.recData.io21 == 0);
                curstate.Gear5 = (btn.recData.io23 == 0);
                curstate.Gear4 = (btn.recData.io25 == 0);
                curstate.Gear3 = (btn.recData.io22 == 0);
                curstate.Gear2 = (btn.recData.io24 == 0);
                curstate.GearR = (btn.recData.io26 == 0);
                curstate.KEYACC = btn.recData.io9 != 1;
                curstate.KEYON = btn.recData.io9 != 1;
                curstate.KEYStart = (btn.recData.io10 != 1);
                curstate.SafeBelt = btn.recData.io27 > 0;
                // Four extra keys, active at 0 on io13 to io16. Wiper speed is fixed at 1 in this
                // version.
                curstate.KEY1 = (btn.recData.io13 == 0);
                curstate.KEY2 = (btn.recData.io14 == 0);
                curstate.KEY3 = (btn.recData.io15 == 0);
                curstate.KEY4 = (btn.recData.io16 == 0);
                curstate.WiperSpeed = 1;

            }


            // The encoder gives PusleCircle pulses per turn, so actPos 163840 is 90 degrees. The
            // sign is flipped for WheelPos.
            float fval = (float)(btn.recData.actPos * 360.0 / PusleCircle);
            // GlobalAng keeps the unflipped angle in degrees.
            GlobalAng = fval;
            curstate.WheelPos = -fval;

            //利合 油门 刹车
            if (tmpcount < 15)
            {
                tmpcount++;
            }
            else
            {
                tmpcount = 0;
                int maxN = 2;
                int minN = 4;
                // Each pedal sample is the channel value × 0.001; the clutch, throttle and brake
                // filters work alike.
                double lihe = btn.recData.fval[1] * 0.001;
                tmplihe.Add(lihe);
                // Once five samples are held, a sorted copy drops the lowest and highest and
                // averages the middle three, so 2.0, 2.1, 2.2, 2.3 and 5.0 give 2.2. The samples
                // are then cleared, and llihe keeps the last two averages.
                if (tmplihe.Count > minN)
                {
                    List<double> ltmp = new List<double>();
                    for (int i = 0; i < tmplihe.Count; i++)
                    {
                        ltmp.Add(tmplihe[i]);
                    }
                    ltmp.Sort();
                    ltmp.RemoveAt(ltmp.Count - 1);
                    ltmp.RemoveAt(0);
                    lihe = getavg(ref ltmp);
                    tmplihe.Clear();
                    llihe.Add(lihe);
                    if (llihe.Count > maxN)
                        llihe.RemoveAt(0);
                }

                double youmen = btn.recData.fval[2] * 0.001;
                tmpyoumen.Add(youmen);
                if (tmpyoumen.Count > minN)
                {
                    List<double> ltmp = new List<double>();
                    for (int i = 0; i < tmpyoumen.Count; i++)
                    {
                        ltmp.Add(tmpyoumen[i]);
                    }
                    ltmp.Sort();
                    ltmp.RemoveAt(ltmp.Count - 1);
                    ltmp.RemoveAt(0);
                    youmen = getavg(ref ltmp);
                    tmpyoumen.Clear();
                    lyoumen.Add(youmen);
                    if (lyoumen.Count > maxN)
                        lyoumen.RemoveAt(0);
                }
                double brake = btn.recData.fval[0] * 0.001;
                tmpbrake.Add(brake);
                if (tmpbrake.Count > minN)
                {
                    List<double> ltmp = new List<double>();
                    for (int i = 0; i < tmpbrake.Count; i++)
                    {
                        ltmp.Add(tmpbrake[i]);
                    }
                    ltmp.Sort();
                    ltmp.RemoveAt(ltmp.Count - 1);
                    ltmp.RemoveAt(0);
                    brake = getavg(ref ltmp);
                    tmpbrake.Clear();
                    lshache.Add(brake);
                    if (lshache.Count > maxN)
                        lshache.RemoveAt(0);
                }

                // The handbrake uses the raw channel 8 value, with no scaling or filtering.
                curstate.Handbrake = CaliHandbrake(btn.recData.fval[8]);

                // On the four sampling calls that do not complete a set, lihe, youmen and brake
                // are single scaled samples; only the fifth call passes the trimmed mean to
                // calibration.
                curstate.Clutch = CaliClutch(lihe);

                curstate.Brake = Calibrake(brake);

                curstate.Throttle = CaliThrottle(youmen);

                if (controlversion == 3 || controlversion == 2 || controlversion == 58)
                {
                    lihe = lihe * 1000;
                    brake = brake * 1000;
                    youmen = youmen * 1000;
                }

                // The src fields keep the unscaled channel values for logging.
                curstate.srcClutch = btn.recData.fval[1];
                curstate.srcBrake = btn.recData.fval[0];
                curstate.srcThrottle = btn.recData.fval[2];
                curstate.srcHandbrake = btn.recData.fval[8];
                // Cleared only on the pedal-sampling calls.
                btn.bSendingData = false;
            }
        }

        double getavg(ref List<double> vl)
        {
            // Mean of the list. The callers above always pass exactly three values, since each
            // buffer is cleared as soon as it reaches five.
            double s = 0;
            for (int i = 0; i < vl.Count; i++)
            {
                s += vl[i];
            }
            return s / vl.Count;
        }

        int getavg(ref List<int> vl)
        {
            // Integer mean that truncates toward zero, so 1, 2 and 2 give 1. An empty list throws
            // DivideByZeroException.
            int s = 0;
            for (int i = 0; i < vl.Count; i++)
            {
                s += vl[i];
            }
            return s / vl.Count;
        }

        public int Friction
        {
            get { return friction; }
            set { friction = value; }
        }

        int nforce = 0;
        public int Neutralforce
        {
            get { return nforce; }
            set
            {
                // Above 10, the wheel is freed through UnlockWheel. At 10 or less, LockWheel(0)
                // sends a torque-mode command with both torques at 0.
                nforce = value;
                if (nforce > 10)
                {
                    UnlockWheel();
                }
                else
                {
                    LockWheel(0);
                }
            }
        }



        void autoCheck()
        {
            // Copies the lock, clutch vibration and LED flags into CuroutState and sends them;
            // body vibration is always 0. SetOutState writes only the lock and LED bytes.
            CuroutState.MagLock = MagLock;
            CuroutState.VibrationBody = 0;
            CuroutState.VibrationClutch = VibClutch ? 1 : 0;
            CuroutState.LED1 = Led1;
            CuroutState.LED2 = Led2;
            CuroutState.LED3 = Led3;
            SetOutState(CuroutState);
        }
        void setout()
        {
            // Same copy without sending; run before each wheel command so that CuroutState matches
            // the flags.
            CuroutState.MagLock = MagLock;
            CuroutState.VibrationBody = 0;
            CuroutState.VibrationClutch = VibClutch ? 1 : 0;
            CuroutState.LED1 = Led1;
            CuroutState.LED2 = Led2;
            CuroutState.LED3 = Led3;
        }


        bool maglock = false;
        /// <summary>
        /// true设置电磁锁为锁上(做法：设置某个继电器开关为true系统输出12v，继电器常开触点闭合，常吗电源电源进入电磁锁
        /// </summary>
        public bool MagLock
        {
            get { return maglock; }
            set
            {
                // Only a change sends an output frame.
                if (maglock != value)
                {
                    maglock = value;
                    autoCheck();

                }
            }
        }

        void StartTimeDelay()
        {
            if (SwTimeDelay == null)
            {
                // The writer opens once per StopTimeDelay cycle, so rows keep going into the day's
                // file opened here even after the date changes. A new file gets the header row; an
                // existing one is appended to without a second header.
                string path = @"C:\tmp\" + DateTime.Now.ToString("yyyy-MM-dd") + "Runingdata.csv";
                if (!System.IO.File.Exists(path))
                {

                    StringBuilder sw = new StringBuilder();
                    SwTimeDelay = new StreamWriter(path);
                    sw.Append("time");
                    sw.Append(',');
                    sw.Append("WheelPos");
                    sw.Append(',');
                    sw.Append("Clutch");
                    sw.Append(',');
                    sw.Append("Brake");
                    sw.Append(',');
                    sw.Append("Throttle");
                    sw.Append(',');
                    sw.Append("srcClutch");
                    sw.Append(',');
                    sw.Append("srcBrake");
                    sw.Append(',');
                    sw.Append("srcThrottle");
                    sw.Append(',');
                    sw.Append("Pitch");
                    sw.Append(',');
                    sw.Append("Roll");
                    sw.Append(',');
                    sw.Append("Acc_z");
                    sw.Append(',');

                    sw.Append("Pitch-O");
                    sw.Append(',');
                    sw.Append("Roll-O");
                    sw.Append(',');
                    sw.Append("Z");
                    sw.Append(',');
                    sw.Append("bStateGeted");
                    sw.Append(',');

                    SwTimeDelay.WriteLine(sw.ToString());
                }
                else
                {
                    SwTimeDelay = new StreamWriter(path, true, Encoding.Default);
                }

                // The row clock restarts only when a writer is opened, so row times count from
                // that moment.
                stopwatchrealtime = new Stopwatch();
                stopwatchrealtime.Start();
            }
            // The logging thread starts once and is reused until StopTimeDelay aborts it.
            if (thRunState == null)
            {
                thRunState = new Thread(CalTimeDelay);
                thRunState.IsBackground = true;
                thRunState.Start();
            }

        }
        void StopTimeDelay()
        {
            if (SwTimeDelay != null)
            {
                // The writer is closed before the thread is aborted. A row attempted in between
                // throws, and CalTimeDelay ignores the exception.
                SwTimeDelay.Close();
                SwTimeDelay = null;
            }
            if (thRunState != null)
            {
                thRunState.Abort();
                thRunState = null;
            }
        }
        StreamWriter SwTimeDelay = null;
        Stopwatch stopwatchrealtime = new Stopwatch();
        void CalTimeDelay()
        {
            // About every 9 ms, writes one row: elapsed seconds to three decimals, wheel and pedal
            // state, the last main attitude, the platform pose, and whether GetState was called
            // since the previous row. The columns follow the header in StartTimeDelay.
            StringBuilder stringBuilder = new StringBuilder();
            while (true)
            {
                stringBuilder = new StringBuilder();
                try
                {
                    stringBuilder.Append(stopwatchrealtime.Elapsed.TotalSeconds.ToString("F3"));
                    stringBuilder.Append(',');
                    stringBuilder.Append(curstate.WheelPos);
                    stringBuilder.Append(',');
                    stringBuilder.Append(curstate.Clutch);
                    stringBuilder.Append(',');
                    stringBuilder.Append(curstate.Brake);
                    stringBuilder.Append(',');
                    stringBuilder.Append(curstate.Throttle);
                    stringBuilder.Append(',');

                    stringBuilder.Append(curstate.srcClutch);
                    stringBuilder.Append(',');
                    stringBuilder.Append(curstate.srcBrake);
                    stringBuilder.Append(',');
                    stringBuilder.Append(curstate.srcThrottle);
                    stringBuilder.Append(',');

                    stringBuilder.Append(tempattitude.Pitch);
                    stringBuilder.Append(',');
                    stringBuilder.Append(tempattitude.Roll);
                    stringBuilder.Append(',');
                    stringBuilder.Append(tempattitude.Acc_z);
                    stringBuilder.Append(',');

                    stringBuilder.Append(position6.A);
                    stringBuilder.Append(',');
                    stringBuilder.Append(position6.B);
                    stringBuilder.Append(',');
                    stringBuilder.Append(position6.Z);
                    stringBuilder.Append(',');
                    if (bStateGeted)
                    {
                        stringBuilder.Append(1);
                        stringBuilder.Append(',');
                    }
                    else
                    {
                        stringBuilder.Append(0);
                        stringBuilder.Append(',');
                    }
                    // Cleared after each row, so 1 means at least one GetState call in that
                    // interval.
                    bStateGeted = false;


                    // Any failure, including a closed or null writer, is swallowed and the loop
                    // goes on.
                    SwTimeDelay.WriteLine(stringBuilder.ToString());
                }
                catch
                {
                }

                Thread.Sleep(9);
            }
        }

        void SaveLog(string s)
        {
            // Appends a timestamped line to the day's log file. Every error is swallowed, so
            // logging does not stop the caller.
            string path = @"C:\tmp\" + DateTime.Now.ToString("yyyy-MM-dd") + "App.Run.Log.txt";
            try
            {
                if (!System.IO.File.Exists(path))
                    System.IO.File.Create(path).Close();
                using (System.IO.StreamWriter sw = System.IO.File.AppendText(path))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + s);
                }
            }
            catch
            {
            }
        }
        bool vibClutch = false;
        /// <summary>
        /// 电磁离合
        /// </summary>
        public bool VibClutch
        {
            get { return vibClutch; }
            set { vibClutch = value; }
        }
        bool bled1 = true;
        /// <summary>
        /// led指示1
        /// </summary>
        public bool Led1
        {
            get { return bled1; }
            set
            {
                // The LED setters send outputs and log only when the value changes.
                if (bled1 != value)
                {
                    bled1 = value;
                    autoCheck();
                    SaveLog("Led1");
                }
            }
        }
        bool bled2 = false;
        /// <summary>
        /// led指示2
        /// </summary>
        public bool Led2
        {
            get { return bled2; }
            set
            {
                if (bled2 != value)
                {
                    bled2 = value;
                    autoCheck();
                    SaveLog("Led2");
                }
            }
        }

        bool bled3 = false;
        /// <summary>
        /// led指示3
        /// </summary>

        public bool Led3
        {
            get { return bled3; }
            set
            {
                if (bled3 != value)
                {
                    bled3 = value;
                    autoCheck();
                    SaveLog("Led3");
                }
            }
        }



        public void Close()
        {
            // Aborts the sender and wheel threads and nulls both, so thStart and Start recreate
            // them. The ramp thread and runing are left to Stop and thStop.
            if (thSendAcc != null)
            {
                thSendAcc.Abort();
                thSendAcc = null;
            }
            if (thControl != null)
            {
                thControl.Abort();
            }
            thControl = null;
            btn.Close();
            BlendDemo.MyUDP.close();
            StopTimeDelay();
        }

        /// <summary>
        /// 设置方向盘工作模式
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="zerotouch"></param>
        /// <param name="Maxtouch"></param>
        /// <param name="Ang"></param>
        public void SetWheelMode(int mode, byte zerotouch, byte Maxtouch, int[] Ang)
        {
            // Packs the mode, the two torques and four angles into seven values. They are sent
            // only when they differ from Lastparm, and Ang must hold at least four entries.
            int[] pm = new int[7];
            pm[0] = mode;
            pm[1] = zerotouch;
            pm[2] = Maxtouch;
            pm[3] = Ang[0];
            pm[4] = Ang[1];
            pm[5] = Ang[2];
            pm[6] = Ang[3];
            // gAng is updated even when the call is skipped, so LockWheel and UnlockWheel use the
            // new angles.
            gAng[0] = Ang[0];
            gAng[1] = Ang[1];
            gAng[2] = Ang[2];
            gAng[3] = Ang[3];
            bool breplace = false;
            for (int i = 0; i < Lastparm.Length; i++)
            {
                if (pm[i] != Lastparm[i])
                {
                    breplace = true;
                    break;
                }
            }

            if (!breplace)
                return;
            Lastparm = pm;

            if (mode == 1)
            {
                setout();
                btn.sedData.cmd = 1;
                // Mode 1 position cap: 800 degrees is 800 / 360 × 655360 = 1456355 pulses after
                // truncation.
                btn.sedData.m_MaxPos = (int)(800 / 360.0 * PusleCircle);
                btn.sedData.m_MaxVel = 5;
            }
            else if (mode == 2)
            {
                setout();
                btn.sedData.cmd = 2;
                btn.sedData.m_y1Torque = zerotouch;
                btn.sedData.m_MaxTorque = Maxtouch;
                btn.sedData.m_MaxVel = 0;
                // Angles in degrees become pulses: 15 gives 27306 and 360 gives 655360.
                btn.sedData.m_SetPos[0] = (int)(Ang[0] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[1] = (int)(Ang[1] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[2] = (int)(Ang[2] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[3] = (int)(Ang[3] / 360.0 * PusleCircle);
            }
            else if (mode == 5)
            {
                setout();
                btn.sedData.cmd = 5;
                btn.sedData.m_y1Torque = zerotouch;
                btn.sedData.m_MaxTorque = Maxtouch;
                btn.sedData.m_MaxVel = 0;
                btn.sedData.m_SetPos[0] = (int)(Ang[0] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[1] = (int)(Ang[1] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[2] = (int)(Ang[2] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[3] = (int)(Ang[3] / 360.0 * PusleCircle);

            }


            // Modes other than 1, 2 and 5 still call UpdateButton, with the command fields left
            // from the previous command.
            btn.UpdateButton();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 7; i++)
            {
                sb.Append(pm[i]);
                sb.Append(",");

            }
            SaveLog("SetWheelMode" + sb.ToString());

        }

        /// <summary>
        /// Default angles in degrees for the four set positions; LockWheel and UnlockWheel use them
        /// until SetWheelMode replaces them.
        /// </summary>
        int[] gAng = new int[] { 15, 360, 540, 600 };
        /// <summary>
        /// The last seven SetWheelMode parameters; LockWheel and UnlockWheel reset them to zeros.
        /// </summary>
        int[] Lastparm = new int[7];
        int lasttouch = -1;
        /// <summary>
        /// Encoder pulses per wheel revolution, for the commands here and the decoding in
        /// processState.
        /// </summary>
        int PusleCircle = 655360;
        /// <summary>
        /// 常开产生回弹力
        /// 万向盘锁方向盘 发送参数实现扭矩锁定方向盘   
        /// </summary>
        /// <param name="touch"></param>
        public void LockWheel(byte touch)
        {
            // Resetting wheelstate and Lastparm first makes the next UnlockWheel or SetWheelMode
            // call send, even if it matches what was sent before.
            wheelstate = -1;
            Lastparm = new int[7];
            // A repeated torque returns without sending; a call to UnlockWheel in between clears
            // lasttouch.
            if (lasttouch == touch)
                return;
            // Above 40, the wheel switches to position hold at the current angle.
            // curstate.WheelPos is the flipped encoder angle, so an encoder count of 163840 (90°)
            // gives a target of -163840.
            if (touch > 40)
            {
                setout();
                btn.sedData.cmd = 1;
                btn.sedData.m_MaxPos = (int)(curstate.WheelPos * 1.0 / 360 * PusleCircle);
                btn.sedData.m_MaxVel = 5;
            }
            else
            {
                // At 40 or less, torque mode uses touch as both torque values and holds the gAng
                // positions.
                setout();
                btn.sedData.cmd = 2;
                btn.sedData.m_y1Torque = touch;
                btn.sedData.m_MaxTorque = touch;
                btn.sedData.m_MaxVel = 0;
                btn.sedData.m_SetPos[0] = (int)(gAng[0] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[1] = (int)(gAng[1] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[2] = (int)(gAng[2] / 360.0 * PusleCircle);
                btn.sedData.m_SetPos[3] = (int)(gAng[3] / 360.0 * PusleCircle);

            }
            lasttouch = touch;
            btn.UpdateButton();
            SaveLog("LockWheel" + touch);
        }
        int wheelstate = -1;//0自由
                            /// <summary>
                            /// 常闭模式 没有产生回弹力
                            /// 解锁万向盘 发送参数实现扭矩限制
                            /// </summary>
        public void UnlockWheel()
        {
            // Returns while the wheel is free; only LockWheel or Start, which sets wheelstate to
            // -1, re-arms it.
            if (wheelstate == 0)
            {
                return;
            }

            setout();
            btn.sedData.cmd = 2;
            // Free mode uses fixed torques of 12 and 25 and a velocity of 700.
            btn.sedData.m_y1Torque = 12;
            btn.sedData.m_MaxTorque = 25; //回复原样25
            btn.sedData.m_MaxVel = 700;
            btn.sedData.m_SetPos[0] = (int)(gAng[0] / 360.0 * PusleCircle);
            btn.sedData.m_SetPos[1] = (int)(gAng[1] / 360.0 * PusleCircle);
            btn.sedData.m_SetPos[2] = (int)(gAng[2] / 360.0 * PusleCircle);
            btn.sedData.m_SetPos[3] = (int)(gAng[3] / 360.0 * PusleCircle);
            btn.UpdateButton();
            SaveLog("UnlockWheel");
            wheelstate = 0;
            // Clearing lasttouch and Lastparm makes the next lock or mode command send.
            lasttouch = -1;
            Lastparm = new int[7];
        }

        bool blockstate = false;
        Attitude tempattitude = new Attitude();
        bool bwheellocked = false;
        /// <summary>
        /// Maps vehicle attitude onto the main platform at mid height. Angles are negated. Acc_z is
        /// scaled by 2/12 into radians and averaged over FilterPlatform samples in laccz; the seat
        /// keeps its own average in laccz2.
        /// </summary>
        public void SetAttitude(Attitude attitude)
        {
            if (!runing)
                return;

            tempattitude = attitude;
            // For example, Acc_z 12 gives 12 × 2 / 12 = 2 degrees, about 0.0349 rad, which is
            // averaged and then added to the pitch.
            double vv = attitude.Acc_z * 2.0 / 12.0 / 180.0 * Math.PI;
            laccz.Add(vv);
            // The default FilterPlatform of 2 averages the current value with the previous one.
            while (laccz.Count > FilterPlatform)
                laccz.RemoveAt(0);
            double s = 0;
            for (int i = 0; i < laccz.Count; i++)
            {
                s += laccz[i];
            }
            s = s / laccz.Count;

            position6.A = attitude.Pitch + s;
            position6.B = attitude.Roll;
            // The height is fixed at mid range, 127.5 for Zmax 255.
            position6.Z = Zmax / 2.0f;
            position6.A = -position6.A;
            position6.B = -position6.B;
            // If the pose is out of range, updateAxis leaves axis unchanged, so the platform holds
            // its last reachable target.
            updateAxis();
        }

        int[] realpulse2 = new int[2];
        /// <summary>
        /// Full-scale seat pulse count: a normalised output of 0.5 becomes 75000.
        /// </summary>
        public int Maxpusles_plat2 = 150000;
        /// <summary>
        /// Seat kinematics. run2Pos sets its CenterZ, and SetAttitude2Axis uses that as the seat
        /// height.
        /// </summary>
        StewartPlatform stewartPlatform = new StewartPlatform();
        int friction = 0;
        List<double> laccz = new List<double>();
        List<double> laccz2 = new List<double>();
        List<double> listv = new List<double>();
        int speedwindowsize = 8;

        public void SetAttitude(Attitude attitude, Attitude attitude2)
        {
            if (!runing)
                return;
            //平台1号位置 
            SetAttitude(attitude);

            //座椅位置
            SetAttitude2Axis(attitude2);
        }
        /// <summary>
        /// Copies of the BlendDemo.MyPort settings, taken at construction; the properties below
        /// write through to MyPort.
        /// </summary>
        bool filterenable = BlendDemo.MyPort.filterEnalbed;
        int platformfilterlen = BlendDemo.MyPort.FilterLen;
        /// <summary>
        /// 平台
        /// </summary>
        public int FilterPlatform { get; set; } = 2;
        /// <summary>
        /// 座椅滤波参数
        /// </summary>
        public int FilterChair { get; set; } = 1;
        /// <summary>
        /// 滤波开关
        /// </summary>
        public bool FilterEnabled {
            get
            {
                return filterenable;
            }
            set
            {
                filterenable = value;
                BlendDemo.MyPort.filterEnalbed = value;
            }
        }
        /// <summary>
        /// 平台滤波长
        /// </summary>
        public int PlatformFilterlen {
            get
            {
                return platformfilterlen;
            }
            set
            {
                platformfilterlen = value;
                BlendDemo.MyPort.FilterLen = value;
                // The windows are rebuilt at the new length.
                BlendDemo.MyPort.Init();
            }
        }
        /// <summary>
        /// //座椅位置
        /// </summary>
        /// <param name="attitude"></param>
        public void SetAttitude2Axis(Attitude attitude)
        {
            if (!runing)
                return;
            // Unlike the main platform, Acc_z is converted from degrees to radians without the
            // 2/12 factor. The default FilterChair of 1 means no smoothing.
            double vv = attitude.Acc_z / 180.0 * Math.PI;
            laccz2.Add(vv);
            while (laccz2.Count > FilterChair)
                laccz2.RemoveAt(0);
            double s = 0;
            for (int i = 0; i < laccz2.Count; i++)
            {
                s += laccz2[i];
            }
            s = s / laccz2.Count;
            my6pos pos6 = new my6pos();
            pos6.A = attitude.Pitch + s;
            pos6.B = attitude.Roll;
            // The height comes from the last run2Pos, so the seat stays at the level the ramp left
            // it.
            pos6.Z = stewartPlatform.CenterZ;
            pos6.A = -pos6.A;
            pos6.B = -pos6.B;

            // thSendacc reads this on its next cycle.
            realpulse2 = p2pusles(pos6);
        }

        int[] p2pusles(my6pos pos6)
        {
            // Each normalised output is multiplied by Maxpusles_plat2 and truncated; the result
            // has one entry per output.
            var realout = stewartPlatform.GetAxisnormalization(pos6);
            int[] axistemp = new int[2];
            if (realout != null)
            {
                axistemp = new int[realout.Length];

                for (int i = 0; i < realout.Length; i++)
                {
                    axistemp[i] = (int)(realout[i] * Maxpusles_plat2);
                }

            }
            else
            {
                Debug.WriteLine("out error");
            }
            return axistemp;
        }

        /// <summary>
        /// //调试用的获取设置ok位置
        /// </summary>
        public void SetXX()
        {
            // Writes a freshly constructed Attitude to the same daily log as SaveLog, but without
            // its error handling, so a file error reaches the caller. While runing is set, it then
            // poses the platform from that Attitude, with Acc_z as a height offset above mid
            // range.
            Attitude at = new Attitude();
            string path = @"C:\tmp\" + DateTime.Now.ToString("yyyy-MM-dd") + "App.Run.Log.txt";
            if (!System.IO.File.Exists(path))
                System.IO.File.Create(path).Close();
            using (System.IO.StreamWriter sw = System.IO.File.AppendText(path))
            {
                string ss = string.Format("{0},{1},{2}", at.Pitch, at.Roll, at.Acc_z);
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ss);

            }
            if (runing)
            {
                position6.A = at.Acc_Pitch;
                position6.B = at.Roll;
                position6.Z = Zmax / 2 + at.Acc_z;
                updateAxis();
            }
        }

        OutState CuroutState = new OutState();

        public void SetOutState(OutState outState)
        {
            // Output command 3. Bytes 0, 4, 5 and 6 carry the lock and the LEDs; the other bytes
            // keep their last values.
            btn.sedData.cmd = 3;
            btn.sedData.m_OutIo[0] = (byte)(outState.MagLock ? 1 : 0);
            btn.sedData.m_OutIo[4] = (byte)(outState.LED1 ? 1 : 0);
            btn.sedData.m_OutIo[5] = (byte)(outState.LED2 ? 1 : 0);
            btn.sedData.m_OutIo[6] = (byte)(outState.LED3 ? 1 : 0);

            btn.UpdateButton();
        }


        double currentpos = 0;
        float lastpos = 0;
        List<double> Loutv = new List<double>();
        List<double> Lpos = new List<double>();

        double checkval(double v, double th)
        {
            // Clamps to ±th: 5 with th 3 gives 3, and -5 gives -3.
            if (v > th)
                return th;
            else if (v < -th)
                return -th;
            else
                return v;
        }



        int hzhuli = 15;
        List<int> listout = new List<int>();
        int windowsize = 7;


        public bool AutoCenterEnabled = false;
        List<double> llihe = new List<double>();
        List<double> lyoumen = new List<double>();
        List<double> lshache = new List<double>();
        /// <summary>
        /// Wheel angle in degrees before the sign flip, set by processState.
        /// </summary>
        double GlobalAng = 0;
        double AngOffset = -38;
        /// <summary>
        /// Holds the negated Wheel key from YSConfig.ini.
        /// </summary>
        double posoff = -0.56;
        /// <summary>
        /// 档位扩大
        /// </summary>
        double RoundScale = 8;



        /// <summary>
        /// Applies the config's engine vibration as EngineAcc does; the other members are unread.
        /// </summary>
        public void SetConfig(DeviceConfig deviceConfig)
        {
            EngineAcc(deviceConfig.VibrationAmplitude > 0, deviceConfig.VibrationFreq, deviceConfig.VibrationAmplitude);
        }
        /// <summary>
        /// Main-platform geometry. DW by DL is the anchor rectangle for axiscount 4, with corners
        /// at ±1000. Ra and Rb are radii, 950 and 850 divided by cos 30°, about 1097 and 981;
        /// initPoint sets both to 500 for axiscount 6.
        /// </summary>
        private double DW = 2000;
        private double DL = 2000;
        private double Ra = 950 / Math.Cos(Math.PI / 6);
        private double Rb = 850 / Math.Cos(Math.PI / 6);
        private double wa = 0;//固定角度
        private double wb = 0;//固定角度
        /// <summary>
        /// Anchor height. updateAxis subtracts the rest length L0 from each leg and divides by the
        /// stroke xingcheng.
        /// </summary>
        private double h = 1000;
        double L0 = 1430;
        /// <summary>
        /// PointA3 holds the moving anchors, NewPoint3 their transformed positions and SorPoint3
        /// the fixed base points.
        /// </summary>
        Point3[] PointA3 = new Point3[6];
        Point3[] NewPoint3 = new Point3[6];
        Point3[] SorPoint3 = new Point3[6];
        double xingcheng = 255;
        void initPoint()
        {
            if (axiscount == 3)
            {
                // Three anchors form a triangle at (0, 1039.2) and (±600, -1039.2), with base
                // points identical to them at height 0. With L0 0 and xingcheng 255, each leg
                // value is simply the distance its anchor moved: a pure height Z gives Z, and Z
                // 127.5 with maxPusle 200000 gives 100000 pulses.
                Xmax = 120;
                Ymax = 120;
                Zmax = 255;
                Amax = 3.2;
                Bmax = 6.4;
                Cmax = 1.6;
                h = 0;
                int rR = 600;
                L0 = 0;

                double[] temp1 = new double[3] { 0, rR * Math.Sqrt(3), h };

                double[] temp2 = new double[3] { rR, -rR * Math.Sqrt(3), h };

                double[] temp3 = new double[3] { -(rR), -rR * Math.Sqrt(3), h };

                double[] temp4 = new double[3];


                double[] temp5 = new double[3];


                double[] temp6 = new double[3];

                PointA3[0] = new Point3(temp1);
                PointA3[1] = new Point3(temp2);
                PointA3[2] = new Point3(temp3);
                PointA3[3] = new Point3(temp4);
                PointA3[4] = new Point3(temp5);
                PointA3[5] = new Point3(temp6);
                double[] temp11 = new double[3] { 0, rR * Math.Sqrt(3), h };

                double[] temp22 = new double[3] { rR, -rR * Math.Sqrt(3), h };

                double[] temp33 = new double[3] { -(rR), -rR * Math.Sqrt(3), h };

                double[] temp44 = new double[3];


                double[] temp55 = new double[3];


                double[] temp66 = new double[3];
                SorPoint3[0] = new Point3(temp11);
                SorPoint3[1] = new Point3(temp22);
                SorPoint3[2] = new Point3(temp33);
                SorPoint3[3] = new Point3(temp44);
                SorPoint3[4] = new Point3(temp55);
                SorPoint3[5] = new Point3(temp66);
            }
            else if (axiscount == 4)
            {
                // Four anchors sit at the corners of the DW by DL rectangle, using the same zero
                // rest length and 255 stroke as the three-leg case.
                Xmax = 120;
                Ymax = 120;
                Zmax = 255;
                Amax = 3.2;
                Bmax = 1.6;
                Cmax = 1.6;
                h = 0;
                L0 = 0;
                double[] temp1 = new double[3] { -(DW / 2), DL / 2, h };

                double[] temp2 = new double[3] { DW / 2, DL / 2, h };

                double[] temp3 = new double[3] { DW / 2, -(DL / 2), h };

                double[] temp4= new double[3] { -(DW / 2), -(DL / 2), h };


                double[] temp5 = new double[3];


                double[] temp6 = new double[3];

                PointA3[0] = new Point3(temp1);
                PointA3[1] = new Point3(temp2);
                PointA3[2] = new Point3(temp3);
                PointA3[3] = new Point3(temp4);
                PointA3[4] = new Point3(temp5);
                PointA3[5] = new Point3(temp6);
                double[] temp11 = new double[3] { -(DW / 2), DL / 2, h };

                double[] temp22 = new double[3] { DW / 2, DL / 2, h };

                double[] temp33 = new double[3] { DW / 2, -(DL / 2), h };

                double[] temp44 = new double[3] { -(DW / 2), -(DL / 2), h };


                double[] temp55 = new double[3];


                double[] temp66 = new double[3];
                SorPoint3[0] = new Point3(temp11);
                SorPoint3[1] = new Point3(temp22);
                SorPoint3[2] = new Point3(temp33);
                SorPoint3[3] = new Point3(temp44);
                SorPoint3[4] = new Point3(temp55);
                SorPoint3[5] = new Point3(temp66);

            }
            else if (axiscount == 6)
            {
                // The six-leg geometry passes unit direction vectors together with the radii to
                // Point3, at anchor height 600.
                h = 600;
                ///设置参数
                Ra = 500;
                Rb = Ra;
                Xmax = 100;
                Ymax = 100;
                Zmax = 255;
                Amax = 15;
                Bmax = 15;
                Cmax = 15;

                double[] temptmp6 = new double[3] { Math.Sin(Math.PI / 3 - wb), Math.Cos(Math.PI / 3 - wb), 0 };//A  1
                double[] temptmp5 = new double[3] { Math.Sin(-Math.PI / 3 + wb), Math.Cos(-Math.PI / 3 + wb), 0 };//A 2
                double[] temptmp3 = new double[3] { Math.Sin(-Math.PI / 3 - wb), Math.Cos(-Math.PI / 3 - wb), 0 };//C   5
                double[] temptmp1 = new double[3] { Math.Sin(-Math.PI + wb), Math.Cos(-Math.PI + wb), 0 };//C 1
                double[] temptmp2 = new double[3] { Math.Sin(-Math.PI + wb), Math.Cos(-Math.PI - wb), 0 };//B1
                double[] temptmp4 = new double[3] { Math.Sin(Math.PI / 3 + wb), Math.Cos(Math.PI / 3 + wb), 0 };//B2 1

                SorPoint3[0] = new Point3(temptmp6, Rb);
                SorPoint3[1] = new Point3(temptmp5, Rb);
                SorPoint3[2] = new Point3(temptmp3, Rb);
                SorPoint3[3] = new Point3(temptmp1, Rb);
                SorPoint3[4] = new Point3(temptmp2, Rb);
                SorPoint3[5] = new Point3(temptmp4, Rb);

                double[] temp5 = new double[3] { Math.Sin(wa), Math.Cos(wa), h }; // A
                double[] temp6 = new double[3] { Math.Sin(-wa), Math.Cos(-wa), h };//A


                double[] temp1 = new double[3] { Math.Sin(-2 * Math.PI / 3 + wa), Math.Cos(-2 * Math.PI / 3 + wa), h };//C
                double[] temp3 = new double[3] { Math.Sin(-2 * Math.PI / 3 - wa), Math.Cos(-2 * Math.PI / 3 - wa), h };//C



                double[] temp2 = new double[3] { Math.Sin(-4 * Math.PI / 3 + wa), Math.Cos(-4 * Math.PI / 3 + wa), h };//B
                double[] temp4 = new double[3] { Math.Sin(-4 * Math.PI / 3 - wa), Math.Cos(-4 * Math.PI / 3 - wa), h };//B



                PointA3[0] = new Point3(temp5, Ra);
                PointA3[1] = new Point3(temp6, Ra);
                PointA3[2] = new Point3(temp1, Ra);
                PointA3[3] = new Point3(temp3, Ra);
                PointA3[4] = new Point3(temp2, Ra);
                PointA3[5] = new Point3(temp4, Ra);

                {
                    // xingcheng is the length change of leg 0 when its anchor rises by Zmax, so
                    // full stroke maps to 255 in updateAxis. L0 is the rest length of leg 0 and is
                    // used for all legs.
                    Point3 pd = new Point3(new double[3] { PointA3[0].x, PointA3[0].y, h + Zmax });
                    xingcheng = Point3.Getdis(pd, SorPoint3[0]) - Point3.Getdis(PointA3[0], SorPoint3[0]);
                    L0 = Point3.Getdis(PointA3[0], SorPoint3[0]);
                }

            }
        }

        PlatForm _platform = PlatForm.Axis3yaw;
        my6pos position6 = new my6pos();
        /// <summary>
        /// Static. The constructor sets it to 3, and updateAxis transforms only the first axiscount
        /// anchors.
        /// </summary>
        public static int axiscount = 4;

        double[] Adir = new double[4];
        double[][] DRMatrix = new double[4][];

        private void updateAxis()
        {

            // Builds a homogeneous transform from the pose, with A, B and C in radians. Row1 to
            // Row3 become columns 0 to 2 and the translation column 3, so CalTrans computes x·Row1
            // + y·Row2 + z·Row3 + (X, Y, Z). With all angles at 0 this is a pure translation.
            double C, B, A, X, Y, Z;
            for (int i = 0; i < 4; i++)
            {
                DRMatrix[i] = new double[4];
            }
            C = position6.C;
            B = position6.B;
            A = position6.A;
            X = position6.X;
            Y = position6.Y;

            Z = position6.Z;
            double[] Row1 = new double[4] { Math.Cos(B) * Math.Cos(C), Math.Cos(B) * Math.Sin(C), -Math.Sin(B), 0 };
            double[] Row2 = new double[4] { Math.Sin(A) * Math.Sin(B) * Math.Cos(C) - Math.Cos(A) * Math.Sin(C), Math.Sin(A) * Math.Sin(B) * Math.Sin(C) + Math.Cos(A) * Math.Cos(C), Math.Sin(A) * Math.Cos(B), 0 };
            double[] Row3 = new double[4] { Math.Cos(A) * Math.Sin(B) * Math.Cos(C) + Math.Sin(A) * Math.Sin(C), Math.Cos(A) * Math.Sin(B) * Math.Sin(C) - Math.Sin(A) * Math.Cos(C), Math.Cos(A) * Math.Cos(B), 0 };

            double[] Row4 = new double[4] { X, Y, Z, 1 };


            for (int i = 0; i < 4; i++)
            {
                DRMatrix[i][0] = Row1[i];
            }
            for (int i = 0; i < 4; i++)
            {
                DRMatrix[i][1] = Row2[i];
            }
            for (int i = 0; i < 4; i++)
            {
                DRMatrix[i][2] = Row3[i];
            }

            for (int i = 0; i < 4; i++)
            {
                DRMatrix[i][3] = Row4[i];
            }
            for (int i = 0; i < axiscount; i++)
            {
                NewPoint3[i] = CalTrans(PointA3[i], DRMatrix);
            }

            double[] realout = new double[6];
            for (int i = 0; i < axiscount; i++)
            {
                // Leg value = (length − L0) / xingcheng × 255; for three legs, L0 0 and xingcheng
                // 255 leave the plain length.
                realout[i] = (Point3.Getdis(NewPoint3[i], SorPoint3[i]) - (L0)) / xingcheng * 255.0;


                // Any leg above Zmax, or any anchor below height 0, returns before axis is
                // written.
                if (realout[i] > Zmax || NewPoint3[i].z < (0))
                {
                    return;
                }
            }

            // Legs beyond axiscount stay 0 in realout, so their axis entries become 0; axis[6] is
            // not written here.
            for (int i = 0; i < 6; i++)
            {

                // A leg value of 255 maps to maxPusle pulses, truncated.
                axis[i] = (int)(realout[i] * maxPusle / 255.0);
            }
        }

        private Point3 CalTrans(Point3 pin, double[][] _R)
        {
            double[] x = new double[3];
            double[] In = new double[4] { pin.x, pin.y, pin.z, 1 };

            // Rows 0 to 2 of _R are dotted with (x, y, z, 1); the fourth row is not used.
            for (int n = 0; n < 3; n++)
            {
                x[n] = 0;
                for (int m = 0; m < 4; m++)
                {
                    x[n] = x[n] + In[m] * _R[n][m];
                }
            }


            return new Point3(x);
        }

        static double lastrealpos = 0;
    }
}

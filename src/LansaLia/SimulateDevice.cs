/*
 * Drives the simulator through its start and stop cycle and loads its settings. Start wakes the
 * wheel and I/O board, opens the UDP link, picks the seat endpoint and clears the cached
 * wheel-command state. It then runs thStart on a new thread, which raises the main platform and
 * the seat to mid height before setting runing, so that thSendacc begins streaming targets. It
 * also starts WheelAutoRun, which decodes board input whenever btn reports new data. Stop aborts a
 * live ramp and runs thStop, which lowers both platforms and calls Close. LoadConfig fills pedal
 * calibration, wheel settings, controller version and the static device addresses from
 * YSConfig.ini.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Net;

namespace LansaLia
{
    public partial class SimulateDevice
    {
        /// <summary>
        /// When true, the platform packets go to the local addresses (PlatformLocalIP, SeatLocalIP)
        /// instead of PlatformIP and SeatIP.
        /// </summary>
        public static bool bdebug = false;
        /// <summary>
        /// Device addresses, each an optional key of [Setting] in YSConfig.ini: the main platform
        /// (port 7409) and the seat (port 7410), the local addresses their frames leave from
        /// (ports 8411 and 8412), and the I/O board (port 7408).
        /// </summary>
        public static IPAddress PlatformIP = IPAddress.Parse("192.168.16.201");
        public static IPAddress PlatformLocalIP = IPAddress.Parse("192.168.16.101");
        public static IPAddress SeatIP = IPAddress.Parse("192.168.17.201");
        public static IPAddress SeatLocalIP = IPAddress.Parse("192.168.17.101");
        public static IPAddress BoardIP = IPAddress.Parse("192.168.15.255");
        /// <summary>
        /// Shared with the wheel thread. Wheel and output commands fill its sedData before
        /// UpdateButton, and its recData and NewData flag feed processState.
        /// </summary>
        buttonRec btn = new buttonRec();
        /// <summary>
        /// The ramp thread that runs thStart. Start replaces it, and Stop aborts it if it is still
        /// alive.
        /// </summary>
        Thread th = null;
        MYUDPClient mYUDPClient = new MYUDPClient();
        /// <summary>
        /// Seat endpoint for run2Pos and thSendacc, chosen once per Start. An address change from
        /// ReloadConfig therefore reaches the seat only at the next Start. thSendacc only sends
        /// after runing is set, which happens after this field is assigned.
        /// </summary>
        IPEndPoint remoteplat2;

        public void Start()
        {
            // runing turns true only when the ramp ends. A Start during the ramp therefore passes
            // this check and restarts the ramp from height 0.
            if (runing)
                return;

            runing = false;
            btn.Awake();
            // A failed Init is only logged; Start carries on.
            if (!BlendDemo.MyUDP.Init())
            {
                Debug.WriteLine("网络配置启动失败，检查ip 或端口是否被占用");
            }
            if (bdebug)
            {
                remoteplat2 = new IPEndPoint(SeatLocalIP, 7410);
            }
            else
            {
                remoteplat2 = new IPEndPoint(SeatIP, 7410);
            }

            // -1 never equals a real touch value or the free state 0, nor mode 0 a real wheel mode,
            // so the next LockWheel, UnlockWheel or SetWheelMode call always sends its command.
            lasttouch = -1;
            wheelstate = -1;
            Lastparm = new int[7];
            // These fields are set directly instead of through Led1 to Led3, so no output frame or
            // log line is sent here. The next autoCheck or setout picks them up.
            bled1 = false;
            bled2 = false;
            Led3 = true;
            // Both branches start a fresh ramp; a ramp thread that is still running is aborted
            // first.
            if (th != null)
            {
                if (th.IsAlive)
                {
                    th.Abort();

                }
                th = new Thread(thStart);
                th.IsBackground = true;
                th.Start();
            }
            else
            {
                th = new Thread(thStart);
                th.IsBackground = true;
                th.Start();
            }
            // The wheel thread is created once and survives repeated Starts. Close nulls it, so
            // the next Start recreates it.
            if (thControl == null)
            {
                thControl = new Thread(WheelAutoRun);
                thControl.IsBackground = true;
                thControl.Start();
            }

            string dllversion = System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location).ToString("yyyy-MM-dd HH:mm:ss");
            SaveLog("start DllVersion:" + dllversion + " DeviceVersion:0.0 Wheelversion:" + controlversion);
            // Realtime CSV logging starts only when RealtimeData in YSConfig.ini was greater than
            // 0 at the last load.
            if (benableRealtimeData)
            {
                StartTimeDelay();
            }
        }


        private void WheelAutoRun()
        {
            while (true)
            {

                // Polls about every millisecond. The flag is cleared only after processState has
                // run, and processState itself returns when the flag is already false.
                if (btn.NewData)
                {
                    processState();
                    btn.NewData = false;
                    //数据处理
                }
                else
                {
                    Thread.Sleep(1);
                    continue;
                }
                Thread.Sleep(1);
            }
        }

        void thStart()
        {
            // With Zmax 255, which initPoint sets for axiscount 3, Zmax / 2 is 127.5, so i runs
            // from 0 to 127. That is 128 steps of about 9 ms each, roughly 1.2 s from the bottom
            // to mid height.
            for (int i = 0; i <= Zmax / 2; i++)
            {
                run2Pos(i, 10);
                Thread.Sleep(9);
            }
            // SetAttitude, SetAttitude2Axis and thSendacc act only from here on, so attitude input
            // is ignored until the ramp is done.
            runing = true;
            // The constructor normally starts the sender already; it is recreated here only after
            // Close has nulled it.
            if (thSendAcc == null)
            {
                thSendAcc = new Thread(thSendacc);
                thSendAcc.IsBackground = true;
                thSendAcc.Start();
            }
        }




        private void thStop()
        {
            // The LED fields bypass their setters, while MagLock goes through its setter and sends
            // an output frame if the lock was on.
            bled1 = false;
            bled2 = false;
            Led3 = false;
            MagLock = false;
            // runing is cleared first so that thSendacc and SetAttitude stop overwriting the
            // descending targets.
            runing = false;
            // (int)Zmax / 2 is 127 for Zmax 255, so the descent mirrors thStart's ramp down to 0.
            for (int i = (int)Zmax/2; i > -1; i--)
            {
                run2Pos(i, 10);
                Thread.Sleep(9);
            }
            // Close runs only after the descent, so the last frames go out before the threads and
            // the UDP link are shut.
            Close();
        }

        public void Stop()
        {
            if (th != null)
            {
                if (th.IsAlive)
                {
                    th.Abort();
                }
            }
            // thStop runs on the caller's thread, so Stop blocks for the whole descent of about
            // 1.2 s.
            thStop();

        }
        private void run2Pos(int z, int tim)
        {
            // A fresh pose resets pitch, roll, yaw, X and Y to zero, so each ramp step is a pure
            // height move.
            position6 = new my6pos();
            position6.Z = z;
            updateAxis();
            myacction ac = new myacction();
            ac.position = axis;
            ac.time = tim;
            // Sent directly with duration tim, because thSendacc is idle while runing is false.
            BlendDemo.MyPort.SendActionNofilter(ac);

            // Maps the main height z onto the seat's own range. z 0 gives 0, and z 127 of 255
            // gives 127 / 255 × 2, about 0.996 times the seat's Zmax. SetAttitude2Axis later
            // reuses CenterZ as the seat height.
            stewartPlatform.CenterZ = (z / Zmax) * (stewartPlatform.Zmax * (2));

            myacction acplat2 = new myacction();

            my6pos pos6 = new my6pos();
            pos6.Z = stewartPlatform.CenterZ;

            // p2pusles returns two zeros when the platform cannot solve the pose, so the seat is
            // then sent to pulse 0. thSendacc keeps sending this target until SetAttitude2Axis.
            int[] tmp = p2pusles(pos6);
            realpulse2 = tmp;
            acplat2.position[0] = tmp[0];
            acplat2.position[1] = tmp[1];
            acplat2.time = tim;
            BlendDemo.MyUDP.Send(Getbytes(acplat2), remoteplat2);
        }

        Thread thControl = null;
        Thread thRunState = null;
        /// <summary>
        /// Static, so all instances share it; processState uses it to sample the pedals on every
        /// 16th decoded frame.
        /// </summary>
        static int tmpcount = 0;
        int cz = 0;
        /// <summary>
        /// Pulse count that updateAxis gives to a leg value of 255. MaxPusles in YSConfig.ini can
        /// override it.
        /// </summary>
        public int maxPusle { get; set; } = 200000;
        /// <summary>
        /// An empty value makes LoadConfig read YSConfig.ini from the process working directory.
        /// </summary>
        string gconfigpath = "";
        public string ConfigPath
        {
            get { return gconfigpath; }
            set { gconfigpath = value; }
        }
        /// <summary>
        /// Set by the RealtimeData key; Start reads it to decide on CSV logging.
        /// </summary>
        bool benableRealtimeData = false;

        public void ReloadConfig()
        {
            LoadConfig();
        }


        int baddHuizhong = 0;
        /// <summary>
        /// Reads pedal calibration, wheel settings and the controller version from YSConfig.ini.
        /// Required keys are read in order inside one try, so the first missing or bad key skips
        /// all keys after it, and the defaults stay. The keys after Version are optional and each
        /// has its own try.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                string path;
                if (ConfigPath == "")
                    path = System.IO.Directory.GetCurrentDirectory();
                else
                    path = ConfigPath;
                string iniPath = path + @"/YSConfig.ini";
                SaveLog(path);
                IniHelper ini = new IniHelper(iniPath);

                // Without the file, every field keeps its default and only a debug line is
                // written.
                if (System.IO.File.Exists(iniPath))
                {
                    string s = ini.ReadValue("Setting", "Clutch");
                    // Each pedal key holds "min,max", e.g. "2.1,3.0" gives MinClutch 2.1 and
                    // MaxClutch 3.0. A value with only one number throws at dsf[1] and, like any
                    // bad required key, ends the loading here.
                    double[] dsf = Getvalini(s);
                    MinClutch = dsf[0];
                    MaxClutch = dsf[1];
                    s = ini.ReadValue("Setting", "Brake");
                    dsf = Getvalini(s);
                    Minbrake = dsf[0];
                    Maxbrake = dsf[1];
                    s = ini.ReadValue("Setting", "CaliThrottle");
                    dsf = Getvalini(s);
                    MinThrottle = dsf[0];
                    MaxThrottle = dsf[1];
                    s = ini.ReadValue("Setting", "HandBrake");
                    dsf = Getvalini(s);
                    MinHandbrake = dsf[0];
                    MaxHandbrake = dsf[1];
                    // The Wheel value is stored negated, so 0.56 in the file gives posoff -0.56.
                    posoff = -double.Parse(ini.ReadValue("Setting", "Wheel"), CultureInfo.InvariantCulture);
                    RoundScale = double.Parse(ini.ReadValue("Setting", "RoundScale"), CultureInfo.InvariantCulture);

                    baddHuizhong = int.Parse(ini.ReadValue("Setting", "Huizhong"));
                    controlversion = int.Parse(ini.ReadValue("Setting", "Version"));
                    try
                    {
                        maxPusle = int.Parse(ini.ReadValue("Setting", "MaxPusles"));
                    }
                    catch (Exception) { }
                    try
                    {
                        SafeBeltMode = int.Parse(ini.ReadValue("Setting", "SafeBeltMode"));
                    }
                    catch (Exception) { }

                    try
                    {
                        benableRealtimeData = int.Parse(ini.ReadValue("Setting", "RealtimeData")) > 0;
                    }
                    catch (Exception) { }
                    // The addresses are static, so loading them changes them for every instance.
                    // Each one falls back to its current value when its key is missing or bad.
                    PlatformIP = ReadAddress(ini, "PlatformIP", PlatformIP);
                    PlatformLocalIP = ReadAddress(ini, "PlatformLocalIP", PlatformLocalIP);
                    SeatIP = ReadAddress(ini, "SeatIP", SeatIP);
                    SeatLocalIP = ReadAddress(ini, "SeatLocalIP", SeatLocalIP);
                    BoardIP = ReadAddress(ini, "BoardIP", BoardIP);
                }
                else
                {
                    Debug.WriteLine("文件不存在：" + iniPath);
                }


            }
            catch (Exception ee)
            {
                Debug.WriteLine("配置出错：" + ee);
            }

        }

        /// <summary>
        /// Reads an optional address key; a missing or bad value keeps the current address.
        /// </summary>
        private IPAddress ReadAddress(IniHelper ini, string key, IPAddress current)
        {
            try
            {
                return IPAddress.Parse(ini.ReadValue("Setting", key));
            }
            catch (Exception)
            {
                return current;
            }
        }

        private double[] Getvalini(string s)
        {
            // Splits on commas and parses every token with the invariant culture, so a decimal
            // point reads the same under any system locale. One bad token throws out of the
            // caller's try.
            var ss = s.Split(new char[] { ',' });
            double[] s1 = new double[ss.Length];
            for (int i = 0; i < s1.Length; i++)
            {
                s1[i] = double.Parse(ss[i], CultureInfo.InvariantCulture);
            }
            return s1;
        }
    }
}

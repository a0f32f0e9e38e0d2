/*
 * Wraps a SerialPort for opening, writing and reading raw bytes, and adds static helpers for
 * listing ports and converting between bytes and hex text. The parameterised constructors create
 * the port, hook its receive and error events, and try to open it at once. The parameterless
 * constructor creates no port until Open is called. Callers get received bytes either by polling
 * GetBytes and ReadBytes, or through the DataReceived event, which drains the whole input buffer
 * on each notification. isopned records whether an open succeeded, and closePort clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

 
   
public class SerialClass
{
      
    private SerialPort _serialPort = null;

    #region 构造函数
    

  
    /// <summary>
    /// GetBytes and the Write overloads check the port's own IsOpen rather than this field.
    /// </summary>
    public bool isopned = false;

    public string PortName = " ";


    public SerialClass()
    {
    }

    /// <summary>
    /// 根据指定的端口串口,打开端口
    /// </summary>
    /// <param name="comPortName"></param>
    /// <param name="iBoud"></param>
    /// <returns></returns>
    public bool Open(string comPortName, int iBoud)
    {          
        try
        {
            // A port opened earlier by this instance is closed first, so its handle is released.
            if (_serialPort != null)
                closePort();
            // Unlike the constructor path, this port gets no DataReceived or ErrorReceived
            // handlers, so the DataReceived event never fires for it and data must be polled with
            // GetBytes and ReadBytes.
            _serialPort = new SerialPort(comPortName, iBoud,
                                 Parity.None, 8, StopBits.One);//8, n, 1, 无校验

            if (_serialPort != null)
            {
                // Set before Open because SerialPort rejects changes to ReadBufferSize while the
                // port is open.
                _serialPort.ReadBufferSize = 8192;
                if (_serialPort.IsOpen)
                    _serialPort.Close();

                _serialPort.Open();
                isopned = true;
            }
            // Any exception, such as a missing or busy port, returns false; isopned is then false
            // if an earlier port was closed above, and otherwise unchanged.
            return true;
        }
        catch (Exception )
        {
            return false;
        }
    }
    /// <summary>
    /// Needs a port created by Open or a constructor first. It returns the number of bytes waiting,
    /// or -1 when the port is closed.
    /// </summary>
    public int GetBytes()      
    {
        if (_serialPort.IsOpen)
        {
            return _serialPort.BytesToRead;
        }
        else
        {
            return -1;
        }
    }
    public int ReadBytes(byte [] buffer,int count)
    {
        // Blocks until at least one byte arrives (ReadTimeout is infinite by default) and may
        // store fewer than count bytes; the result is the number actually written from buffer[0].
        return _serialPort.Read(buffer, 0, count);
    }
    /// <summary>
    /// 初使化
    /// </summary>
    /// <param name="comPortName">串口号</param>
    public SerialClass(string comPortName)
    {
        // Settings not given fall back to SerialPort defaults: 9600 baud, no parity, 8 data bits,
        // one stop bit.
        _serialPort = new SerialPort(comPortName);
        setSerialPort();
    }
    /// <summary>
    /// 初使化
    /// </summary>
    /// <param name="comPortName">串口</param>
    /// <param name="boud">波特率</param>
    public SerialClass(string comPortName, int boud)
    {
        _serialPort = new SerialPort(comPortName, boud);
        setSerialPort();
    }

    /// <summary>
    /// 初使化
    /// </summary>
    /// <param name="comPortName">串口号</param>
    /// <param name="baudRate">波特率</param>
    /// <param name="parity">奇偶校验</param>
    /// <param name="dataBits">数据位</param>
    /// <param name="stopBits">停止位</param>
    public SerialClass(string comPortName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
    {
        _serialPort = new SerialPort(comPortName, baudRate, parity, dataBits, stopBits);
        setSerialPort();
    }

    #endregion

    #region 公共变量
 


    /// <summary>
    /// 串口数据接收委托事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SerialPortDataReceiveEventArgs(object sender, SerialDataReceivedEventArgs e, Byte[] bits);
    public event SerialPortDataReceiveEventArgs DataReceived;
    #endregion

    #region 私有方法
    /// <summary>
    /// 设置端口属性
    /// </summary>
    private void setSerialPort()
    {
        if (_serialPort != null)
        {
            // A threshold of 1 raises DataReceived as soon as any byte is in the buffer.
            _serialPort.ReceivedBytesThreshold = 1;
            //设置数据接收事件  
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
            //端口接收错误事件
            _serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(_serialPort_ErrorReceived);
            // Set before openPort, since the buffer size cannot change once the port is open.
            _serialPort.ReadBufferSize = 8192;

            // The open result is dropped, so these constructors return with the port open or
            // closed, and callers must check isopned.
            openPort();
        }
    }

    /// <summary>
    /// 打开端口
    /// </summary>
    /// <returns></returns>
    private bool openPort()
    {
        bool opened = false;
        if (_serialPort.IsOpen) _serialPort.Close();

        try
        {
            //根据配置的串口号打开端口
            _serialPort.Open();
            opened = true;
            isopned = true;
        }
        catch (Exception )
        {
        }
        return opened;
    }
    /// <summary>
    /// 关闭端口
    /// </summary>
    public void closePort()
    {
        // Calling this on a closed port leaves isopned unchanged.
        if (_serialPort.IsOpen)
        {
            _serialPort.Close();
            isopned = false;
        }
    }
    #endregion

    #region 事件处理
    /// <summary>
    /// 串口数据接收触发事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {


        // Bytes are read only when someone subscribes; otherwise they stay buffered for ReadBytes.
        if (DataReceived != null)
        {
            // Takes a snapshot of BytesToRead, e.g. 12 bytes queued gives a 12-byte array; bytes
            // arriving later wait for the next event. SerialPort raises this event on a secondary
            // thread, so subscribers do not run on the caller's thread.
            Byte[] bits = new Byte[_serialPort.BytesToRead];
            _serialPort.Read(bits, 0, bits.Length);

            DataReceived(sender, e, bits);
        }
    }
    /// <summary>
    /// 出错处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
    }
    #endregion

	
    public void Write(string dataStr)
    {
        // Writes are skipped when the port is closed. The string is encoded with the port's
        // Encoding, which is ASCII by default.
        if (_serialPort.IsOpen)
            _serialPort.Write(dataStr);
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        if (_serialPort.IsOpen)
            _serialPort.Write(buffer, offset, count);
    }
    public void Write(byte[] buffer, int count)
    {

        if (_serialPort.IsOpen)
        {            
            // Always starts at offset 0, so count must not exceed buffer.Length.
            _serialPort.Write(buffer, 0, count);
        }
    }
    public void Write(byte[] buffer)
    {

        // A null buffer is not sent. The hex dump below still prints any non-null buffer, even
        // when the port is closed.
        if (_serialPort.IsOpen && buffer != null)
            _serialPort.Write(buffer, 0, buffer.Length);

        if (buffer != null)
            Console.WriteLine(ByteToString(buffer));
    }


    public string[] serialsIsConnected()
    {
        // Lists ports that can be opened right now by opening and closing each one briefly with
        // default settings. A port held by this or another program throws on Open and is left out.
        List<string> res = new List<string>();
         string [] allSerials = getSerials();
         foreach (string s in allSerials)
         {
             try
             {
                 using (SerialPort port = new SerialPort(s))
                 {
                     port.Open();
                     res.Add(s);
                     port.Close();
                 }
             }
             catch (Exception)
             {
             }
         }

         return res.ToArray();
    }

    /// <summary>
    /// 获取本机所有串口
    /// </summary>
    /// <returns></returns>
    public static string[] getSerials()
    {
        string[] Ports = SerialPort.GetPortNames();
        // GetPortNames gives no defined order, so sorting makes the list stable; as text, COM10
        // sorts before COM2.
        Array.Sort(Ports);
        return Ports;
    }


    /// <summary>
    /// 将字节数组转换为16进制字符
    /// </summary>
    /// <param name="InBytes"></param>
    /// <returns></returns>
    public static string ByteToString(byte[] InBytes)
    {
        string StringOut = "";
        foreach (byte InByte in InBytes)
        {
            // Each byte becomes two uppercase hex digits and a space, e.g. {0x0A, 0xFF} gives "0A
            // FF " with a trailing space.
            StringOut = StringOut + String.Format("{0:X2} ", InByte);
        }
        return StringOut;
    }

    public string GetPortName()
    {
        return  _serialPort.PortName;
    }
    /// <summary>
    /// 将HEX字符串转换为字节数组。
    /// </summary>
    /// <param name="InString">输入的String</param>
    /// <returns></returns>
    public static byte[] StringToByte(string InString)
    {
        string[] ByteStrings;
        // Expects the ByteToString format with its trailing space: "0A FF " splits into "0A", "FF"
        // and an empty last piece, which the Length - 1 bound drops, giving {0x0A, 0xFF}. Input
        // without the trailing space loses its last byte, and an empty string gives an empty
        // array.
        ByteStrings = InString.Split(" ".ToCharArray());
        byte[] ByteOut;
        ByteOut = new byte[ByteStrings.Length - 1];
        for (int i = 0; i < ByteStrings.Length - 1; i++)
        {
            // Base 16 conversion accepts the 0x prefix; a piece that is not valid hex throws
            // FormatException.
            ByteOut[i] = System.Convert.ToByte("0x" + ByteStrings[i], 16);
        }
        return ByteOut;
    }
   
} 

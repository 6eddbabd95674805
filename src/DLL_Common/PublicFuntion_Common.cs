/*
 * Packs, checks and converts bytes for a USB HID link, and runs the queue that sends commands over
 * it. PublicFuntion_Common holds stateless helpers: a sum check, hex and text conversions, struct
 * marshalling, array slicing and reinterpretation, file reading and a logarithmic frequency axis.
 * RS485Heard_Struct puts a packet_t header in front of a payload and splits long buffers into
 * pieces. SendMessageHelper keeps a static queue of Data_Return tasks, filled by the EnqueueTask
 * methods and a 150 ms timer thread. Its worker thread writes each task to MainWindow.usbHID,
 * waits for a reply signal and may resend once.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace KA_Upgrade.DLL_Common
{
    public static class PublicFuntion_Common
    {
        /// <summary>
        ///累加和校验  
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>累加和校验是否成功</returns>
        public static Boolean byteArraySumCheck(byte[] bytes)
        {
            // Adds every byte except the last two into a 16-bit sum that wraps past 65535, then
            // compares it with the last two bytes read as one ushort in machine byte order (low
            // byte first on x86). Example: {01, 02, 03, 06, 00} sums to 6, and the trailer 06 00
            // reads as 6, so the result is true. Arrays of two bytes or fewer return false.
            Boolean result = false;

            if (bytes.Length > 2)
            {
                ushort sum = 0;

                for (int i = 0; i < bytes.Length - 2; i++)
                {
                    sum += bytes[i];
                }

                ushort[] temp = ByteArrayToUshortArray(new byte[] { bytes[bytes.Length - 2], bytes[bytes.Length - 1] });

                if (sum.Equals(temp[0]))
                {
                    result = true;
                }

            }

            return result;
        }

        /// <summary>
        /// byte数组转为十六进制字符串,前面显示长度，后面显示数据
        /// </summary>
        /// <param name="bytes">byte数组</param>
        /// <param name="len">显示数据长度</param>
        /// <returns></returns>
        public static string byteToHexStr(byte[] bytes,int len)
        {
            // Writes the first len bytes as two uppercase hex digits each, followed by a space,
            // e.g. {0x0A, 0xFF} with len 2 gives "0A FF ". len must not exceed the array length.
            string returnStr = "";
            for (int i = 0; i < len; i++)
            {
                returnStr += bytes[i].ToString("X2") + " ";
            }
            return returnStr;
        }

        /// <summary>
        /// byte数组转为string
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string byteToStringByPassword(byte[] bytes, int len)
        {
            // Joins the decimal value of each of the first len bytes with no separator, e.g. {1,
            // 23} gives "123".
            string returnStr = "";
            for (int i = 0; i < len; i++)
            {
                returnStr += bytes[i].ToString();
            }
            return returnStr;
        }

        /// <summary>
        /// 字符串到byte数组  限定16字节长度 截取前16个字符
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StrToHex2Bytes(string hex)
        {

            // The result is always 22 bytes. Each character becomes its ASCII code in order,
            // non-ASCII characters become '?', and unused bytes stay 0, so the input must be at
            // most 22 characters.
            byte[] bytes = new byte[22];
            for (int i = 0; i < hex.Length; i++)
            {
                ASCIIEncoding ascii = new ASCIIEncoding();
                bytes[i] = ascii.GetBytes(hex.Substring(i, 1))[0];
            }
            return bytes;
        }

        /// <summary>
        /// 字符串到byte数组  限定16字节长度 截取前16个字符 按照空格划分
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StrToHex3Bytes(string hex)
        {

            // Reads space-separated hex tokens into one byte each, e.g. " 0A 1f " gives {0x0A,
            // 0x1F}; a token that is not hex or exceeds FF throws.
            string[] str = hex.Trim().Split(' ');
            byte[] bytes = new byte[str.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(str[i], 16);
            }

            return bytes;
        }

        /// <summary>
        /// 字符串到byte数组  限定25字节长度,抛去多出的
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StrToByte25(string hex)
        {
            // Encodes as UTF-8 and copies into a fixed 25-byte field, cutting longer text and
            // leaving the rest 0.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(hex);
            byte[] returnByte = new byte[25];
            for (int i = 0; i < bytes.Length && i < returnByte.Length; i++)
            {
                returnByte[i] = bytes[i];
            }
            return returnByte;
        }

        /// <summary>
        /// 字符串到byte数组  限定20字节长度,抛去多出的
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StrToByte20(string hex)
        {
            // Same as StrToByte25 but with a 20-byte field.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(hex);
            byte[] returnByte = new byte[20];
            for (int i = 0; i < bytes.Length && i < returnByte.Length; i++)
            {
                returnByte[i] = bytes[i];
            }
            return returnByte;
        }
        
        /// <summary>
        /// byte数组转为十六进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="startIndex"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string byteToCharStr(byte[] bytes,int startIndex,int len)
        {
            // Each byte becomes the character with that code, followed by a space: {0x41, 0x42}
            // gives "A B ".
            string returnStr = "";
            for (int i = startIndex; i < startIndex+len; i++)
            {                 
                returnStr += System.Convert.ToChar(bytes[i]).ToString() + " ";
            }            
            return returnStr;
        }

        /// <summary>
        /// byte数组合并
        /// </summary>
        /// <param name="First"></param>
        /// <param name="Second"></param>
        /// <returns></returns>
        public static byte[] MergerByteArray(this byte[] First, byte[] Second)
        {
            // Returns a new array holding First followed by Second; neither input is changed.
            Byte[] ret = new Byte[First.Length + Second.Length];
            First.CopyTo(ret, 0);
            Second.CopyTo(ret, First.Length);
            return ret;
        }

        /// <summary>
        /// 结构体转byte
        /// </summary>
        /// <param name="structObj"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] StructToBytes(Object structObj, int size)
        {
            // size must be at least the marshalled size of structObj. The struct is marshalled
            // into freshly allocated unmanaged memory, so there is no old content to release; it
            // is then copied back out, and the memory is freed before returning.
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(structObj, structPtr, false);
            Marshal.Copy(structPtr, bytes, 0, size);
            Marshal.FreeHGlobal(structPtr);
            return bytes;
        }
      
        /// <summary>
        /// byte数组转为结构体
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Object ByteToStruct(this byte[] bytes, Type type)
        {
            // Returns null when bytes is shorter than the marshalled size of type; bytes beyond
            // that size are ignored.
            int size = Marshal.SizeOf(type);
            if (size > bytes.Length)
            {
                return null;
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, structPtr, size);
            object obj = Marshal.PtrToStructure(structPtr, type);
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }

        /// <summary>
        /// 截取byte数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="startIndex">开始索引</param>
        /// <param name="len">获取数据长度</param>
        /// <returns></returns>
        public static byte[] ClipByteArray(this byte[] bytes, int startIndex, int len)
        {
            // A request that runs past the end of the source, or starts past it, returns len zero
            // bytes instead of copying.
            int fromLen = bytes.Length;
            byte[] toBytes = new byte[len];
            if (startIndex + len > fromLen || startIndex >= fromLen)
            {
                return toBytes;
            }
            IntPtr fromPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(bytes, startIndex, fromPtr, len);
            Marshal.Copy(fromPtr, toBytes, 0, len);
            Marshal.FreeHGlobal(fromPtr);
            return toBytes;
        }

        /// <summary>
        /// 截取Short数组
        /// </summary>
        /// <param name="shorts"></param>
        /// <param name="startIndex"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static short[] ClipShortArray(short[] shorts,int startIndex,int len)
        {
            // Only a len greater than the source length returns zeros; the copy goes through an
            // unmanaged buffer of len * 2 bytes, two per short.
            int fromLen = shorts.Length;
            short[] toShorts = new short[len];
            if (len > fromLen)
            {
                return toShorts;
            }
            IntPtr fromPtr = Marshal.AllocHGlobal(len * 2);
            Marshal.Copy(shorts, startIndex, fromPtr, len);
            Marshal.Copy(fromPtr, toShorts, 0, len);
            Marshal.FreeHGlobal(fromPtr);
            return toShorts;
        }

        /// <summary>
        /// 截取ushort数组
        /// </summary>
        /// <param name="ushorts"></param>
        /// <param name="startIndex"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static ushort[] ClipUshortArray(ushort[] ushorts, int startIndex, int len)
        {

            // Plain element-by-element copy of len items starting at startIndex; the caller keeps
            // startIndex + len within the array.
            ushort[] returnShort = new ushort[len];

            for (int i = 0; i < len; i++)
            {
                returnShort[i] = ushorts[i + startIndex];
            }

            return returnShort;
        }

        /// <summary>
        /// byte数组转为short数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static short[] ByteArrayToShortArray(byte[] bytes)
        {
            // Reinterprets pairs of bytes in machine byte order, and a trailing odd byte is
            // dropped, e.g. 5 bytes give 2 shorts.
            short[] shorts = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, shorts, 0, shorts.Length * 2);
            return shorts;
        }

        /// <summary>
        /// byte数组转为ushort数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static ushort[] ByteArrayToUshortArray(byte[] bytes)
        {
            // Same pairing as ByteArrayToShortArray but unsigned; byteArraySumCheck reads its
            // two-byte trailer this way.
            ushort[] ushorts = new ushort[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, ushorts, 0, ushorts.Length * 2);
            return ushorts;
        }

        /// <summary>
        /// byte数组转为int数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int[] ByteArrayToIntArray(byte[] bytes)
        {
            // Each group of four bytes becomes one int in machine byte order, and up to three
            // trailing bytes are dropped.
            int[] ints = new int[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, ints, 0, ints.Length * 4);
            return ints;
        }

        /// <summary>
        /// byte数组转uint数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static uint[] ByteArrayToUintArray(byte[] bytes)
        {
            // Unsigned version of the four-byte grouping above.
            uint[] uints = new uint[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, uints, 0, uints.Length * 4);
            return uints;
        }

        /// <summary>
        /// 获取ID的int值
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static byte[] GetIdByte(UInt32 Id)
        {
            // Marshals the boxed UInt32 into its 4 bytes in machine byte order, low byte first on
            // x86.
            return PublicFuntion_Common.StructToBytes(Id, Marshal.SizeOf(Id));
        }

        /// <summary>
        /// ID进制转为IP
        /// </summary>
        /// <param name="ipCode">进制码</param>
        /// <returns>IP</returns>
        public static string Int2IP(uint ipCode)
        {
            byte d = (byte)((ipCode & 0xff000000) >> 24);
            byte c = (byte)((ipCode & 0x00ff0000) >> 16);
            byte b = (byte)((ipCode & 0x0000ff00) >> 8);
            byte a = (byte)(ipCode & 0x000000ff);

            return string.Format("{0}.{1}.{2}.{3}", a, b, c, d);
        }

        /// <summary>
        /// 把Byte数据转为String,抛去值为0之后的数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string BytesToString(this byte[] bytes)
        {
            // Decodes UTF-8 up to the first zero byte, or the whole array when there is none, e.g.
            // {0x48, 0x69, 0x00, 0x41} gives "Hi".
            int firstIndex = -1;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i].Equals(0x00))
                {
                    firstIndex = i;
                    break;
                }
            }
            if (firstIndex == -1)
            {
                firstIndex = bytes.Length;
            }
            return System.Text.Encoding.UTF8.GetString(bytes, 0, firstIndex);
        }

        /// <summary>
        /// 对比两个byte数组是否一致,前提是长度一样
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <returns></returns>
        public static bool ByteCompare(byte[] data1, byte[] data2)
        {
            // Checks every position of data1 against data2 without stopping at the first
            // difference, so data2 must be at least as long as data1; extra bytes in data2 are not
            // compared.
            bool isSuc = true;

            for (int i = 0; i < data1.Length; i++)
            {
                if (!data1[i].Equals(data2[i]))
                {
                    isSuc = false;
                }
            }
            return isSuc;

        }

        public static byte[] FileToByte(string fileName)
        {
            // A file that cannot be opened throws from here, outside the try. Once the file is
            // open, a failure while reading returns null, and the stream is closed in every case.
            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
                return buffer;
            }
            catch (System.Exception) { return null; }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// 计算X轴的坐标
        /// </summary>
        /// <param name="sFreq">最小频率</param>
        /// <param name="eFreq">最大频率</param>
        /// <param name="freq">输入频率</param>
        /// <returns>坐标值</returns>
        public static double CalcXPos6(double sFreq, double eFreq, double freq,double widthvalue)
        {
            // Maps a frequency onto a logarithmic axis widthvalue units wide between sFreq and
            // eFreq, then adds sFreq as an offset. With 20, 20000 and width 300, XScale is 300 / 3
            // = 100, and 200 maps to (2.301 - 1.301) * 100 + 20 = 120.
            double XScale = widthvalue / (Math.Log10(eFreq) - Math.Log10(sFreq));
            return (Math.Log10(freq) - Math.Log10(sFreq)) * XScale + sFreq;
        }

        /// <summary>
        /// 坐标算频率
        /// </summary>
        /// <param name="x"></param>
        /// <param name="sFreq"></param>
        /// <param name="eFreq"></param>
        /// <returns></returns>
        public static double CalcFreq6(double x, double sFreq, double eFreq,double widthvalue)
        {
            // Computes 10 to the power (x + XScale * log10 sFreq) / XScale, which equals sFreq
            // times 10^(x / XScale): with 20, 20000 and width 300, x = 100 gives 20 * 10 = 200.
            double XScale = widthvalue /  (Math.Log10(eFreq) - Math.Log10(sFreq));
            return Math.Pow(10, (x + XScale * Math.Log10(sFreq)) / XScale);
        }

        /// <summary>
        /// 判断输入值是否是汉字
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool WordsIScn(String input)
        {
            // True when at least one character lies in U+4E00 to U+9FA5, the common CJK ideograph
            // block; the pattern is unanchored, so Latin text with a single such character also
            // matches.
            if (Regex.IsMatch(input, @"[\u4e00-\u9fa5]+"))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 数据发送返回函数
    /// </summary>
    public class Data_Return
    {
        /// <summary>
        /// No constructor sets this, so it stays 0 unless assigned afterwards.
        /// </summary>
        public byte addr;//控制发送标志及指令字

        /// <summary>
        /// Copied into revPntBack when the worker sends the task.
        /// </summary>
        public byte PktCnt;//操作编号

        /// <summary>
        /// Longest wait in milliseconds for _whRev after each send of this task.
        /// </summary>
        public int sleepTime;//超时时间

        /// <summary>
        /// Pause in milliseconds after the first 64-byte piece of a long payload; sleepTime3 is the
        /// pause after each later piece. Both stay 0 under the first two constructors, so the
        /// pieces go out back to back.
        /// </summary>
        public int sleepTime2;
        public int sleepTime3;

        /// <summary>
        /// When true, the worker sends the task a second time unless revPntBack was reset to -1
        /// during the first wait.
        /// </summary>
        public bool isSendAgain;//是否重发

        /// <summary>
        /// Bytes written to the device; a payload longer than 64 bytes is split into 64-byte
        /// pieces.
        /// </summary>
        public byte[] data;//发送数据

        /// <summary>
        /// Optional second write, sent 10 ms after data; null skips it.
        /// </summary>
        public byte[] dataMonitor;//发射机监控数据

        /// <summary>
        /// Copied into revPressBack when the task is sent.
        /// </summary>
        public BackPress backInterface;

        //构造函数
        public Data_Return(byte PktCnt1, int sleepTime1, bool isSendAgain1, byte[] data1, byte[] dataMonitor1)
        {
            // Leaves backInterface null, so revPressBack is cleared when this task is sent.
            this.PktCnt = PktCnt1;
            this.sleepTime = sleepTime1;
            this.isSendAgain = isSendAgain1;
            this.data = data1;
            this.dataMonitor = dataMonitor1;
        }

        //构造函数
        public Data_Return(BackPress backData, byte PktCnt1, int sleepTime1, bool isSendAgain1, byte[] data1, byte[] dataMonitor1)
        {
            this.backInterface = backData;
            this.PktCnt = PktCnt1;
            this.sleepTime = sleepTime1;
            this.isSendAgain = isSendAgain1;
            this.data = data1;
            this.dataMonitor = dataMonitor1;
        }

        //构造函数
        public Data_Return(BackPress backData, byte PktCnt1, int resleepTime1, int resleepTime2, int resleepTime3, bool isSendAgain1, byte[] data1, byte[] dataMonitor1)
        {
            this.backInterface = backData;
            this.PktCnt = PktCnt1;
            this.sleepTime = resleepTime1;
            this.sleepTime2 = resleepTime2;
            this.sleepTime3 = resleepTime3;
            this.isSendAgain = isSendAgain1;
            this.data = data1;
            this.dataMonitor = dataMonitor1;
        }

    }

    /// <summary>
    /// RS485头 8个字节 
    /// </summary>
    class RS485Heard_Struct
    {

        public static byte[] SendUnicastData(byte cmd, byte ack, UInt16 pktCnt, UInt16 pktId, byte[] sendData)
        {
            // Fills a packet_t header with the command, ack, packet count, packet id and payload
            // length, marshals it with StructToBytes, and returns the header bytes followed by the
            // payload.
            packet_t packet = new packet_t();
            packet.type = cmd;
            packet.nck = ack;
            packet.pkts = pktCnt;
            packet.pid = pktId;
            // The recorded length covers the payload only, not the header.
            packet.dlen = (UInt16)sendData.Length;

            return PublicFuntion_Common.MergerByteArray(PublicFuntion_Common.StructToBytes(packet, Marshal.SizeOf(packet)), sendData);
        }

        /// <summary>
        /// 截取数据，按64字节为一包
        /// </summary>
        /// <param name="sendData"></param>
        public static System.Collections.Generic.List<byte[]> SplitData(byte[] sendData, int len)
        {
            System.Collections.Generic.List<byte[]> arrayBuff = new System.Collections.Generic.List<byte[]> { };

            // Number of full pieces; e.g. 150 bytes with len 64 give two full pieces plus a
            // remainder of 22.
            int arrayLen = sendData.Length / len;
            if (arrayLen > 0)
            {
                for (int i = 0; i < arrayLen; i++)
                {
                    byte[] buffScan = new byte[len];
                    for (int k = 0; k < len; k++)
                    {
                        buffScan[k] = sendData[(i * len) + k];
                    }
                    arrayBuff.Add(buffScan);
                }
                if (sendData.Length % len > 0)
                {
                    byte[] buffScan = new byte[sendData.Length % len];
                    for (int k = 0; k < sendData.Length % len; k++)
                    {
                        buffScan[k] = sendData[(arrayLen * len) + k];
                    }
                    arrayBuff.Add(buffScan);
                }
            }
            else
            {
                // Data shorter than len comes back as the same array inside the list, not a copy.
                arrayBuff.Add(sendData);
            }
            return arrayBuff;
        }

    }

    /// <summary>
    /// 数据发送帮助类
    /// </summary>
    public class SendMessageHelper
    {

        /// <summary>
        /// 是否打开监控模块
        /// </summary>
        public static bool isOpenMonitor = true;
        
        /// <summary>
        /// Checked before each 64-byte piece is written; once it is false, the remaining pieces of
        /// the current task are skipped. The worker sets it back to true for every new task.
        /// </summary>
        public static bool forStop = true;

        /// <summary>
        /// 是否是演示模式
        /// </summary>
        public static bool isDemo = false;

        /// <summary>
        /// Static queue shared by all instances; EnqueueTask, EnqueueTask2 and the timer thread add
        /// to it, and only the worker removes from it, each while holding a lock on the queue.
        /// </summary>
        static System.Collections.Generic.Queue<Data_Return> _tasks = new System.Collections.Generic.Queue<Data_Return>();

        static object _lockerSend = new object();

        /// <summary>
        /// 数据返回
        /// </summary>
        public static int revPntBack = -1;
        /// <summary>
        /// Set to the backInterface of the task being sent, and public so other code can read it.
        /// </summary>
        public static BackPress revPressBack = null;
        
        private System.Threading.Thread _worker;//线程
        private System.Threading.Thread _monitor;//监控任务线程
        private System.Threading.Thread _timingPress;//定时压栈任务线程
        /// <summary>
        /// While true, the worker and timer threads keep looping; Dispose clears it.
        /// </summary>
        public bool isKillThread = true;//是否允许线程结束
        MainWindow main;

        /// <summary>
        /// Wakes the worker when a task is queued or Dispose runs; it is auto-reset, so each Set
        /// releases one wait.
        /// </summary>
        static System.Threading.EventWaitHandle _wh = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Public and static so other code can set it when a reply arrives. The worker waits on it
        /// for up to sleepTime after each send, and a Set made before that wait is kept until the
        /// next wait consumes it.
        /// </summary>
        public static System.Threading.EventWaitHandle _whRev = new System.Threading.AutoResetEvent(false);

        public static Int32[] buffPackNum = new int[32];

        /// <summary>
        /// 构造函数
        /// </summary>
        public SendMessageHelper(MainWindow mainWindow)
        {
            // Only stores the window; no thread runs until Start.
            this.main = mainWindow;
        }

        /// <summary>
        /// 开始线程，监控线程
        /// </summary>
        public void Start()
        {
            _worker = new System.Threading.Thread(Work);
            _worker.Start();
            _monitor = new System.Threading.Thread(MonitorFun);
            _monitor.Start();
            // Dispose joins _worker and this timer thread, which leaves its loop within about
            // 150 ms once isKillThread is false.
            _timingPress = new System.Threading.Thread(TimingPressFun);
            _timingPress.Start();
        }

        /// <summary>
        /// 监控任务
        /// </summary>
        private void MonitorFun()
        {
           
        }

        /// <summary>
        /// 发送单独的操作数据函数
        /// </summary>
        private void Work()
        {

            // Each pass takes the lock, then either sends one task or, with an empty queue, blocks
            // on _wh until EnqueueTask, the timer thread or Dispose signals.
            while (isKillThread)
            {
                Data_Return task = null;
                lock (_lockerSend)
                {
                    if (_tasks.Count > 0)
                    {
                        revPntBack = -1;
                        if (!revPntBack.Equals(-1))
                            continue;
                        lock (_tasks) task = _tasks.Dequeue();
                        if (task == null)
                            continue;
                        // forStop is set back to true so that a stop aimed at an earlier task does
                        // not cut this one short.
                        forStop = true;
                        // Records the task's packet count and callback for the duration of the
                        // send and the wait.
                        revPntBack = task.PktCnt;
                        revPressBack = task.backInterface;
                        // A payload over 64 bytes goes out in 64-byte pieces, e.g. 150 bytes as
                        // 64, 64 and 22, with sleepTime2 after the first piece and sleepTime3
                        // after each later one. Shorter payloads go in one write.
                        if (task.data.Length > 64)
                        {
                            System.Collections.Generic.List<byte[]> datas = RS485Heard_Struct.SplitData(task.data, 64);
                            for (int j = 0; j < datas.Count; j++)
                            {
                                if (forStop.Equals(true))
                                {
                                    MainWindow.usbHID.WriteUSBHID(datas[j]);

                                    if(j == 0)
                                        System.Threading.Thread.Sleep(task.sleepTime2);
                                    else
                                        System.Threading.Thread.Sleep(task.sleepTime3);
                                }
                            }

                        }
                        else
                        {
                           MainWindow.usbHID.WriteUSBHID(task.data);
                        }
                      
                        // The monitor data follows 10 ms after the payload.
                        if (task.dataMonitor != null)
                        {
                            System.Threading.Thread.Sleep(10);
                            MainWindow.usbHID.WriteUSBHID(task.dataMonitor);
                        }                       

                        // Waits until _whRev is set or sleepTime milliseconds pass, whichever
                        // comes first; a timeout is not treated as an error.
                        _whRev.WaitOne(task.sleepTime);
                        if (task.isSendAgain)
                        {
                            // If revPntBack was reset to -1 during the wait, the task counts as
                            // answered and is not resent. Otherwise the payload and monitor data
                            // are written once more with the same timing and waited on again.
                            if (revPntBack.Equals(-1))
                                continue;
                            revPntBack = -1;
                            int buffcnt = MainWindow.ReceivedBuff.Count;
                            if (task.data.Length > 64)
                            {
                                System.Collections.Generic.List<byte[]> datas = RS485Heard_Struct.SplitData(task.data, 64);
                                for (int j = 0; j < datas.Count; j++)
                                {
                                    if (forStop.Equals(true))
                                    {
                                        MainWindow.usbHID.WriteUSBHID(datas[j]);

                                        if (j == 0)
                                            System.Threading.Thread.Sleep(task.sleepTime2);
                                        else
                                            System.Threading.Thread.Sleep(task.sleepTime3);
                                    }
                                }

                            }
                            else
                            {
                                MainWindow.usbHID.WriteUSBHID(task.data);
                            }

                            
                            if (task.dataMonitor != null)
                            {
                                System.Threading.Thread.Sleep(10);
                                MainWindow.usbHID.WriteUSBHID(task.dataMonitor);
                            }

                            _whRev.WaitOne(task.sleepTime);

                        }
                        else
                        {
                            if (MainWindow.ReceivedBuff.Count > 0)
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // Blocks while holding _lockerSend; the enqueue methods do not take this
                        // lock, so they can still add tasks and set _wh.
                        _wh.WaitOne();//没有数据，则阻塞
                    }
                }
            }
        }

        /// <summary>
        /// 定时压栈任务，每隔一段时间，不断发送指令包
        /// </summary>
        private void TimingPressFun() {
            // Remembers which object was queued last, so the same Data_Return is queued only once
            // however long it stays in one.
            Data_Return lastTask = null;
            while (isKillThread)
            {
                if (timedTask != null)
                {
                    // This Equals is reference equality, because Data_Return does not override it;
                    // a new object with identical contents is queued again.
                    if (!timedTask.Equals(lastTask)) {
                        lock (_tasks) _tasks.Enqueue(timedTask);
                        _wh.Set();
                        lastTask = timedTask;
                    }
                }
                // Polls every 150 ms, so if EnqueueTask3 is called twice within that time only the
                // later task is sent.
                System.Threading.Thread.Sleep(150);
            }
        }

        /// <summary>
        /// Latest task handed over by EnqueueTask3 and picked up by the timer thread.
        /// </summary>
        Data_Return timedTask = null;

        /// <summary>
        /// 压入发送队列
        /// </summary>
        /// <param name="task">任务</param>
        public void EnqueueTask(Data_Return task)
        {

            // In demo mode nothing is queued, so nothing is written to the device.
            if (isDemo)
                return;

            lock (_tasks) _tasks.Enqueue(task);
            _wh.Set();
        }

        public void EnqueueTask2(Data_Return task)
        {
            if (isDemo)
                return;
            // Drops the task when two or more are already waiting, so repeated calls cannot build
            // a backlog.
            if (_tasks.Count < 2)
            {
                lock (_tasks) _tasks.Enqueue(task);
                _wh.Set();
            }
        }

        public void EnqueueTask3(Data_Return task)
        {
            //交给定时压栈线程发送
            if (isDemo)
                return;
            // Only replaces the pending task; the timer thread queues it on its next pass.
            timedTask = task;
        }

        public void Dispose()
        {
            // Clearing the flag ends both loops. Setting _wh wakes a worker blocked on an empty
            // queue so Join can return, and the handle is closed only after both threads that set
            // it have exited.
            isKillThread = false;
            _wh.Set();
            _worker.Join();
            _timingPress.Join();
            _wh.Close();
        }
    }

    public class report : EventArgs
    {

        /// <summary>
        /// Report ID and buffer passed to event handlers; the buffer is kept by reference, not
        /// copied.
        /// </summary>
        public readonly byte reportID;
        public readonly byte[] reportBuff;

        public report(byte id, byte[] arrayBuff)
        {
            this.reportID = id;
            this.reportBuff = arrayBuff;
        }
    }


}

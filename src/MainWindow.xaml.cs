/*
 * Runs a firmware upgrade for a USB HID device from a WPF window. The constructor opens any device
 * whose path contains the vid/pid string, starts a SendMessageHelper send queue and subscribes to
 * incoming reports and device removal. Each report is handled on the UI thread: a packet_t header
 * is read, multi-packet messages are gathered in ReceivedBuff until the last packet, and the
 * result is dispatched by type to ack or firmware-info handling. Choosing a .bin file checks its
 * header magics and MD5 and splits it into pages. Start sends page 0, each 0xa0 ack sends the next
 * page, and an 8-second timer resets the upgrade if an ack does not arrive in time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using KA_Upgrade.DLL_Common;
using System.Threading;
using System.Windows.Input;
using System.Security.Cryptography;
using KA_System.ParaWindowsOrder;
namespace KA_Upgrade
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window,BackPress
    {
        /// <summary>
        /// False while InitSystemInfo rewrites the device labels, true once they are filled.
        /// </summary>
        public bool isInit = false;
        /// <summary>
        /// Payload slices of a multi-packet message in arrival order; an empty list means no
        /// message is being gathered, and it is cleared after each reassembly.
        /// </summary>
        public static List<byte[]> ReceivedBuff = new List<byte[]>();
        public static USBHID usbHID = null;
        public static SendMessageHelper sendFun = null;
        /// <summary>
        /// Last firmware info reported by the device (type 0xa1); SelectFile_Button_Click reads its
        /// mode.
        /// </summary>
        public static fw_info_t fw;
        public static packet_t headerData;
        /// <summary>
        /// Firmware image cut into chunks that each fit one report beside a packet_t header;
        /// CurrentNum indexes into it.
        /// </summary>
        List<byte[]> datapage = new List<byte[]>();
        public byte[] firmware_data;
        /// <summary>
        /// Number of pages acknowledged so far, which is also the index of the next page to send.
        /// </summary>
        public int CurrentNum = 0;
        System.Timers.Timer timer;
       
        public MainWindow()
        {
            InitializeComponent();
            this.Closing += MainWindow_Closing;
            usbHID = new USBHID();
            foreach (var item in usbHID.GetDeviceList())
            {
                if (item.Contains("vid_a9b9&pid_8899"))
                {
                    if (usbHID.OpenUSBHid(item))
                    {
                        // The initial connection sets this false, while the reconnect loop waits
                        // for it to become true.
                        SendMessageHelper.isOpenMonitor = false;
                        Write_Log("Log: Device connection success！");
                    }
                }
            }
            sendFun = new SendMessageHelper(this);
            sendFun.Start();
            usbHID.DataReceived += usbHID_DataReceived;
            usbHID.DeviceRemoved += usbHID_DeviceRemoved;//添加设备拔出事件

            // Ack watchdog: 8000 ms, left off until Start_Button_Click and re-armed for every page
            // sent.
            timer = new System.Timers.Timer();
            timer.Interval = 8000;
            timer.Enabled = false;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        #region 发送超时

        public delegate void ShowAckBack(ack_data_t ackdata);
        public delegate void ShowCallback(report myRP);
        private delegate void TimeOutCallback();

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the reset is marshalled onto the
        /// UI thread before it touches the buttons.
        /// </summary>
        public void TimeOutCall()
        {
            TimeOutCallback notifyTimeOut = new TimeOutCallback(TimeOutCloseOcclusionFun);
            this.Dispatcher.Invoke(notifyTimeOut, new object[0]);
        }
        /// <summary>
        /// Puts the window back to its idle state so the user can start again from page 0.
        /// </summary>
        public void TimeOutCloseOcclusionFun()
        {
            Write_Log("Log: Upgrade failed, please upgrade again！");
            timer.Enabled = false;
            CurrentNum = 0;
            Start_Button.IsEnabled = true;
            Select_Button.IsEnabled = true;
        }
       
        /// <summary>
        /// Turning the timer off here as well stops it from firing repeatedly.
        /// </summary>
        public void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TimeOutCall();
            if (timer != null)
            {
                timer.Enabled = false;
            }
        }
        #endregion


        /// <summary>
        /// Asks until the user declines or a matching device opens; each Yes replaces usbHID,
        /// creates a new SendMessageHelper and re-subscribes both events, even when no device was
        /// found.
        /// </summary>
        private void usbHID_DeviceRemoved(object sender, EventArgs e)
        {
            //用来释放USB资源
            GC.Collect();
            GC.WaitForPendingFinalizers();

            do
            {
                if (MessageBox.Show("Whether equipment connection is disconnected, reconnect the device！", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    usbHID.CloseDevice();
                    usbHID = new USBHID();
                    foreach (var item in usbHID.GetDeviceList())
                    {
                        if (item.Contains("vid_a9b9&pid_8899"))
                        {
                            if (usbHID.OpenUSBHid(item))
                            {
                                SendMessageHelper.isOpenMonitor = true;
                                Write_Log("Log: Device again connection success！");
                                ClearCallFun();
                                System.Threading.Thread.Sleep(2);
                                sendFun.EnqueueTask(MainWindow_Order.Query_Version());
                            }
                        }
                    }
                    sendFun = new SendMessageHelper(this);
                    sendFun.Start();
                    usbHID.DataReceived += usbHID_DataReceived;
                    usbHID.DeviceRemoved += usbHID_DeviceRemoved;
                }
                else
                {
                    break;
                }
            } while (!SendMessageHelper.isOpenMonitor);
        }
        public void ClearCallFun()
        {
            //用来清空设备信息显示
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Label_Model.Content = "Model:";
                Label_CurrentBootVersion.Content = "Boot Version:";
                Label_CurrentMCUVersion.Content = "Mcu Version:";
                Label_CurrentDSPVersion.Content = "Dsp Version:";
            }));
        }
        /// <summary>
        /// Dispatcher.Invoke runs ShowCallFun on the UI thread and blocks this handler until it
        /// returns.
        /// </summary>
        void usbHID_DataReceived(object sender, EventArgs e)
        {
            report rp = (report)e;
            ShowCallback showReceived = new ShowCallback(ShowCallFun);
            this.Dispatcher.Invoke(showReceived, rp);
        }

        /// <summary>
        /// The payload is the dlen bytes after the header. With an empty buffer and pkts 1 it is
        /// processed at once; with pkts 3, pid 0 starts the buffer, pid 1 is added, and pid 2 (pkts
        /// - 1) is added and triggers merging all three slices.
        /// </summary>
        public void ShowCallFun(report myRP)
        {
            headerData = (packet_t)myRP.reportBuff.ByteToStruct(typeof(packet_t));
            // When nck is 1 the device expects a reply naming the packet's type and pid.
            if (headerData.nck == 1)
            {
                sendFun.EnqueueTask(MainWindow_Order.ResponseReceived(headerData.type, headerData.pid));
            }
            if (ReceivedBuff.Count == 0)
            {
                if (headerData.pkts > 1)
                {
                    byte[] temp = myRP.reportBuff.ClipByteArray(Marshal.SizeOf(typeof(packet_t)), headerData.dlen);
                    ReceivedBuff.Add(temp);
                }
                else
                {
                    byte[] temp = myRP.reportBuff.ClipByteArray(Marshal.SizeOf(typeof(packet_t)), headerData.dlen);
                    CmdProcess(headerData, temp);
                }
            }
            else
            {
                byte[] temp = myRP.reportBuff.ClipByteArray(Marshal.SizeOf(typeof(packet_t)), headerData.dlen);
                ReceivedBuff.Add(temp);
                // Completion depends only on pid reaching pkts - 1, not on how many slices were
                // collected.
                if (headerData.pid == (headerData.pkts - 1))
                {
                    byte[] rebuff = new byte[] { };
                    for (int i = 0; i < ReceivedBuff.Count; i++)
                    {
                        rebuff = rebuff.MergerByteArray(ReceivedBuff[i]);
                    }
                    CmdProcess(headerData, rebuff);
                    ReceivedBuff.Clear();
                }
            }
        }

        /// <summary>
        /// Type 0x05 carries an ack, 0xa1 carries firmware info; any other type is ignored.
        /// </summary>
        public void CmdProcess(packet_t pack, byte[] data)
        {
            switch (pack.type)
            {
                case (0x05):
                    ack_data_t myAckData = (ack_data_t)data.ByteToStruct(typeof(ack_data_t));
                    AckProcess(myAckData);
                break;
                case 0xa1:
                    fw = (fw_info_t)data.ByteToStruct(typeof(fw_info_t));
                    InitSystemInfo(fw);
                break;
            }
        }

        /// <summary>
        /// Only acks for type 0xa0 move the upgrade forward. With 10 pages, the first ack makes
        /// CurrentNum 1, shows 10.0 and sends datapage[1]; the tenth ack makes CurrentNum 10, and
        /// since 11 &gt; 10 the upgrade finishes and a reboot is queued.
        /// </summary>
        public void AckProcess(ack_data_t pack)
        {
            if(pack.type == 0xa0)
            {
                CurrentNum++;
                // Percentage is rounded to one decimal by formatting with "f1" and parsing back.
                ProgressBar_Pro.Value = Convert.ToDouble((Convert.ToDouble(CurrentNum) / Convert.ToDouble(datapage.Count) * 100).ToString("f1"));
                if (CurrentNum + 1 <= datapage.Count)//页数，可以向上移位算
                {
                    // Turning the timer off and on again restarts the full 8-second wait for this
                    // page's ack.
                    timer.Enabled = false;
                    sendFun.EnqueueTask(MainWindow_Order.Set_Firmware(datapage[CurrentNum], (ushort)datapage.Count, (ushort)CurrentNum));
                    Write_Log("Log: Send data:" + CurrentNum);
                    timer.Enabled = true;
                }
                else
                {
                    // Resetting CurrentNum and re-enabling both buttons lets another upgrade
                    // begin.
                    timer.Enabled = false;
                    CurrentNum = 0;
                    Start_Button.IsEnabled = true;
                    Select_Button.IsEnabled = true;
                    Write_Log("Log: Upgrade success!");
                    sendFun.EnqueueTask(MainWindow_Order.Set_ReBoot());
                }
            }
        }


        public void InitSystemInfo(fw_info_t f)
        {
            isInit = false;
            Label_Model.Content = "Model:" + f.model.BytesToString();
            Label_CurrentBootVersion.Content = "BOOT Version:" + f.boot.BytesToString();
            Label_CurrentMCUVersion.Content = "MCU Version:" + f.mcu.BytesToString();
            Label_CurrentDSPVersion.Content = "DSP Version:" + f.dsp.BytesToString();
            isInit = true;
        }
        /// <summary>
        /// The labels are filled only once the device answers this query with a 0xa1 packet.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            sendFun.EnqueueTask(MainWindow_Order.Query_Version());
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so it can be called from the timer, receive and removal handlers
        /// as well as the UI thread.
        /// </summary>
        public void Write_Log(string text)
        {
            //用来向textBox写信息
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.Label_Log.AppendText(text + "\n");
            }));
        }

        /// <summary>
        /// Returns the hash as lowercase hex: each byte is padded to two digits, so 0x0a becomes
        /// "0a", and 16 bytes give 32 characters.
        /// </summary>
        public static string Md5Func(byte[] data)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(data, 0, data.Length);
            md5.Clear();
            string output = String.Empty;
            for (int i = 0; i < hash.Length; i++)
            {
                output += Convert.ToString(hash[i], 16).PadLeft(2, '0');
            }
            output = output.PadLeft(32, '0');
            return output;
        }
        //选择文件并处理文件为帧格式文件，这样发起来直接操作即可
        private void SelectFile_Button_Click(object sender, RoutedEventArgs e)
        {
            // Start stays disabled until a selected file passes every check.
            Start_Button.IsEnabled = false;
            //清除数据，这样用作多次升级的方法|不要用用来清除达到单次升级的方法
            if (datapage.Count > 0)
            {
                datapage.Clear();
            }
            Label_File_Path.Content = "";
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\AKSPresectFile";
            openFileDialog.Filter = "固件(*.bin)|*.bin|所有文件(*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Label_File_Path.Content = openFileDialog.SafeFileName;
                firmware_data = PublicFuntion_Common.FileToByte(openFileDialog.FileName);
                // A null result from ByteToStruct is treated as a format mismatch.
                object head = firmware_data.ByteToStruct(typeof(hdr_t));
                if (head == null)
                {
                    Write_Log("Log: The selected file format does not match!");
                    return;
                }
                hdr_t myhead = (hdr_t)head;
                // A file with ftype 2 is refused while the device reports mode 2.
                if (myhead.head.ftype == 2)
                { //如果是系统
                    if (fw.mode == 2)
                    {
                        MessageBox.Show("SYSTEM UPGRADE, SWITCH TO BOOT UPGRADE MODE PLEASE!");
                        return;
                    }
                }
                // The MD5 covers everything after the first 16 bytes and must match the header's
                // md5 written as lowercase hex without spaces; magic1 must be 0xFF88AA99 and
                // magic2 its complement 0x00775566, and ftype must be below 3.
                string dataMd5 = Md5Func(firmware_data.ClipByteArray(16, firmware_data.Length - 16));
                string headMd5 = PublicFuntion_Common.byteToHexStr(myhead.md5, 16).ToLower().Replace(" ", "");
                uint magic_xor = ~myhead.head.magic1;
                if (headMd5.Equals(dataMd5) && myhead.head.magic1.Equals(0xFF88AA99) && myhead.head.magic2.Equals(magic_xor)&& myhead.head.ftype <3)
                {
                    // Chunk size is 64 minus the header size, so each chunk plus its packet_t
                    // header fills 64 bytes.
                    datapage = RS485Heard_Struct.SplitData(firmware_data, 64 - Marshal.SizeOf(typeof(packet_t)));
                    Start_Button.IsEnabled = true;
                }
                else
                {
                    Write_Log("Log: The selected file format does not match!");
                    Select_Button.IsEnabled = true;
                }
            }
        }

        //开始升级
        private void Start_Button_Click(object sender, RoutedEventArgs e)
        {
            // Only page 0 is sent here; later pages are sent from AckProcess as each ack arrives.
            if (datapage.Count > 0)
            {
                Start_Button.IsEnabled = false;
                Select_Button.IsEnabled = false;
                ProgressBar_Pro.Value = 0;
                CurrentNum = 0;
                // Every page carries the total page count and its own index.
                sendFun.EnqueueTask(MainWindow_Order.Set_Firmware(datapage[0], (ushort)datapage.Count, (ushort)CurrentNum));
                timer.Enabled = true;
            }
        }
        /// <summary>
        /// Select_Button is disabled only while an upgrade runs, so that case asks before quitting;
        /// declining cancels the close.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if(!Select_Button.IsEnabled)
            {
                if (System.Windows.MessageBox.Show("BREAK THE UPGRADING, SYSTEM WILL BE DESTROYED!", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    //用来释放串口资源，退出进程
                    System.Diagnostics.Process cur = System.Diagnostics.Process.GetCurrentProcess();
                    System.Diagnostics.Process[] AllProcess = System.Diagnostics.Process.GetProcessesByName(cur.ProcessName);
                    // Of all processes sharing this name, only the one with the current Id is
                    // killed.
                    foreach (System.Diagnostics.Process p in AllProcess)
                    {
                        if (p.Id == cur.Id)
                        {
                            p.Kill();
                        }
                    }
                    Environment.Exit(0);
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                //用来释放串口资源，退出进程
                System.Diagnostics.Process cur = System.Diagnostics.Process.GetCurrentProcess();
                System.Diagnostics.Process[] AllProcess = System.Diagnostics.Process.GetProcessesByName(cur.ProcessName);
                foreach (System.Diagnostics.Process p in AllProcess)
                {
                    if (p.Id == cur.Id)
                    {
                        p.Kill();
                    }
                }
                Environment.Exit(0);
            }
           
        }

        //拖动窗口
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}

/*
 * The HID link to the device, through HidSharp. A background thread reads the input reports and
 * raises DataReceived for each; when reading fails because the device went away it raises
 * DeviceRemoved once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using HidSharp;

namespace KA_Upgrade.DLL_Common
{
    public class USBHID
    {
        public event EventHandler DataReceived;
        public event EventHandler DeviceRemoved;

        HidStream stream = null;

        /// <summary>
        /// 获取所有HID设备路径
        /// </summary>
        public List<string> GetDeviceList()
        {
            List<string> paths = new List<string>();
            foreach (HidDevice item in DeviceList.Local.GetHidDevices())
            {
                paths.Add(item.DevicePath);
            }
            return paths;
        }

        /// <summary>
        /// 打开设备并开始读取
        /// </summary>
        public bool OpenUSBHid(string path)
        {
            foreach (HidDevice item in DeviceList.Local.GetHidDevices())
            {
                HidStream opened;
                if (item.DevicePath == path && item.TryOpen(out opened))
                {
                    opened.ReadTimeout = Timeout.Infinite;
                    stream = opened;
                    Thread reader = new Thread(ReadFun);
                    reader.IsBackground = true;
                    reader.Start(opened);
                    return true;
                }
            }
            return false;
        }

        private void ReadFun(object state)
        {
            HidStream reading = (HidStream)state;
            byte[] buff = new byte[reading.Device.GetMaxInputReportLength()];
            while (true)
            {
                int len;
                try
                {
                    len = reading.Read(buff, 0, buff.Length);
                }
                catch (Exception)
                {
                    // A stream closed by CloseDevice ends quietly; any other failure means the device went away.
                    if (stream == reading && DeviceRemoved != null)
                    {
                        DeviceRemoved(this, EventArgs.Empty);
                    }
                    return;
                }
                if (len > 0 && DataReceived != null)
                {
                    DataReceived(this, new report(buff[0], buff.ClipByteArray(1, len - 1)));
                }
            }
        }

        /// <summary>
        /// 写一个输出报告：报告ID在前，补齐到设备的报告长度
        /// </summary>
        public void WriteUSBHID(byte[] data)
        {
            HidStream writing = stream;
            if (writing == null)
            {
                return;
            }
            byte[] buff = new byte[writing.Device.GetMaxOutputReportLength()];
            Array.Copy(data, 0, buff, 1, Math.Min(data.Length, buff.Length - 1));
            writing.Write(buff);
        }

        /// <summary>
        /// 关闭设备，不等待读取线程
        /// </summary>
        public void CloseDevice()
        {
            HidStream closing = stream;
            stream = null;
            if (closing != null)
            {
                closing.Close();
            }
        }
    }
}

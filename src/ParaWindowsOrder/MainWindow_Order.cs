/*
 * The commands MainWindow sends, each a Data_Return task holding a packet_t header and its
 * payload. None asks for a resend, and each waits only briefly, so the upgrade is paced by the
 * device's acks.
 */
using System;
using System.Runtime.InteropServices;
using KA_Upgrade.DLL_Common;

namespace KA_System.ParaWindowsOrder
{
    public static class MainWindow_Order
    {
        const int waitTime = 10;

        /// <summary>
        /// 查询版本，设备以0xa1和fw_info_t应答
        /// </summary>
        public static Data_Return Query_Version()
        {
            return new Data_Return(1, waitTime, false, RS485Heard_Struct.SendUnicastData(0xa1, 0, 1, 0, new byte[0]), null);
        }

        /// <summary>
        /// 发送一页固件，设备以0x05应答
        /// </summary>
        public static Data_Return Set_Firmware(byte[] page, UInt16 count, UInt16 index)
        {
            return new Data_Return(1, waitTime, false, RS485Heard_Struct.SendUnicastData(0xa0, 1, count, index, page), null);
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        public static Data_Return Set_ReBoot()
        {
            return new Data_Return(1, waitTime, false, RS485Heard_Struct.SendUnicastData(0xa2, 0, 1, 0, new byte[0]), null);
        }

        /// <summary>
        /// 应答设备要求应答的包
        /// </summary>
        public static Data_Return ResponseReceived(byte type, UInt16 pid)
        {
            ack_data_t ack = new ack_data_t();
            ack.type = type;
            byte[] data = PublicFuntion_Common.StructToBytes(ack, Marshal.SizeOf(ack));
            return new Data_Return(1, waitTime, false, RS485Heard_Struct.SendUnicastData(0x05, 0, 1, pid, data), null);
        }
    }
}

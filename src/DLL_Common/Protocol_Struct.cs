/*
 * The frames exchanged with the device. Every report starts with the 8-byte packet_t header and
 * its payload follows: ack_data_t for an ack (type 0x05), fw_info_t for the device information
 * (type 0xa1). hdr_t is the head of a firmware file. All are packed so that ByteToStruct and
 * StructToBytes read and write them byte for byte.
 */
using System;
using System.Runtime.InteropServices;

namespace KA_Upgrade.DLL_Common
{
    /// <summary>
    /// 数据返回接口
    /// </summary>
    public interface BackPress
    {
    }

    /// <summary>
    /// 包头 8个字节
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct packet_t
    {
        public byte type;//指令
        public byte nck;//是否需要应答
        public UInt16 pkts;//总包数
        public UInt16 pid;//包序号
        public UInt16 dlen;//数据长度
    }

    /// <summary>
    /// 应答数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ack_data_t
    {
        public byte type;//被应答的指令
    }

    /// <summary>
    /// 设备信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct fw_info_t
    {
        public byte mode;//2: 系统运行中
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] model;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] boot;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] mcu;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] dsp;
    }

    /// <summary>
    /// 固件文件头
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct hdr_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] md5;//文件16字节之后的MD5
        public head_t head;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct head_t
    {
        public UInt32 magic1;//0xFF88AA99
        public UInt32 magic2;//~magic1
        public UInt32 ftype;//小于3, 2: 系统
    }
}

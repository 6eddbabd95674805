/*
 * Builds frames the way the device and MainWindow_Order do and reads them back: the version query
 * and its two-report reply, a firmware file checked by header and MD5 and cut into pages, the page
 * and reboot commands with their ack, and SplitData on long and short payloads. Headers are read
 * with ByteToStruct and payloads located by dlen after the 8-byte header.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using KA_System.ParaWindowsOrder;
using KA_Upgrade.DLL_Common;
using Xunit;

namespace KA_Upgrade.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Zero-pads text to a 16-byte version field as fw_info_t expects; text over 16 UTF-8 bytes
        /// makes CopyTo throw.
        /// </summary>
        static byte[] Text16(string text)
        {
            byte[] field = new byte[16];
            Encoding.UTF8.GetBytes(text).CopyTo(field, 0);
            return field;
        }

        [Fact]
        public void DeviceInfoIsAskedForAndItsReplyReadsAsVersions()
        {
            Data_Return query = MainWindow_Order.Query_Version();
            // Type 0xa1, no ack asked, one packet, id 0 and no payload, with the 16-bit fields low
            // byte first.
            Assert.Equal(new byte[] { 0xa1, 0, 1, 0, 0, 0, 0, 0 }, query.data);
            Assert.False(query.isSendAgain);

            // One mode byte and four 16-byte fields make the 65 bytes of fw_info_t.
            byte[] info = new byte[] { 2 }.MergerByteArray(Text16("KA-1")).MergerByteArray(Text16("B1.0"))
                .MergerByteArray(Text16("M2.1")).MergerByteArray(Text16("D3.2"));
            // The 65-byte reply comes in two reports that are joined before it is read.
            byte[] first = RS485Heard_Struct.SendUnicastData(0xa1, 0, 2, 0, info.ClipByteArray(0, 56));
            byte[] second = RS485Heard_Struct.SendUnicastData(0xa1, 1, 2, 1, info.ClipByteArray(56, 9));
            byte[] joined = new byte[0];
            foreach (byte[] report in new[] { first, second })
            {
                packet_t header = (packet_t)report.ByteToStruct(typeof(packet_t));
                // Only dlen bytes after each header are kept, so 56 and 9 join back into 65.
                joined = joined.MergerByteArray(report.ClipByteArray(Marshal.SizeOf(typeof(packet_t)), header.dlen));
            }
            fw_info_t fw = (fw_info_t)joined.ByteToStruct(typeof(fw_info_t));
            Assert.Equal(2, fw.mode);
            Assert.Equal("KA-1", fw.model.BytesToString());
            Assert.Equal("B1.0", fw.boot.BytesToString());
            Assert.Equal("M2.1", fw.mcu.BytesToString());
            Assert.Equal("D3.2", fw.dsp.BytesToString());

            // The second report asked for an ack; the answer names its type and id.
            packet_t asked = (packet_t)second.ByteToStruct(typeof(packet_t));
            Assert.Equal(1, asked.nck);
            Data_Return answer = MainWindow_Order.ResponseReceived(asked.type, asked.pid);
            // Header 0x05 with pid 1 and dlen 1, then the one-byte payload naming 0xa1.
            Assert.Equal(new byte[] { 0x05, 0, 1, 0, 1, 0, 1, 0, 0xa1 }, answer.data);
        }

        [Fact]
        public void FirmwareFileIsCheckedAndCutIntoPages()
        {
            // 16 bytes of MD5, the 12-byte head_t, then 100 body bytes: 128 in all.
            byte[] file = new byte[16 + 12 + 100];
            BitConverter.GetBytes(0xFF88AA99).CopyTo(file, 16);
            BitConverter.GetBytes(~0xFF88AA99).CopyTo(file, 20);
            BitConverter.GetBytes(2u).CopyTo(file, 24);
            for (int i = 28; i < file.Length; i++)
            {
                file[i] = (byte)i;
            }
            using (MD5 md5 = MD5.Create())
            {
                // The hash covers everything after byte 16, so it is written last, once head and
                // body are in place.
                md5.ComputeHash(file, 16, file.Length - 16).CopyTo(file, 0);
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            byte[] read = PublicFuntion_Common.FileToByte(path);
            File.Delete(path);

            hdr_t hdr = (hdr_t)read.ByteToStruct(typeof(hdr_t));
            // BitConverter gives uppercase pairs joined by dashes; turning those into spaces and
            // adding one at the end matches byteToHexStr.
            string expected = BitConverter.ToString(MD5.Create().ComputeHash(read.ClipByteArray(16, read.Length - 16))).Replace("-", " ") + " ";
            Assert.Equal(expected, PublicFuntion_Common.byteToHexStr(hdr.md5, 16));
            Assert.Equal(0xFF88AA99, hdr.head.magic1);
            Assert.Equal(~hdr.head.magic1, hdr.head.magic2);
            Assert.Equal(2u, hdr.head.ftype);

            // Each page leaves room for the 8-byte header in a 64-byte report, and the whole file,
            // header included, is paged: 128 bytes give 56, 56 and 16.
            var pages = RS485Heard_Struct.SplitData(read, 64 - Marshal.SizeOf(typeof(packet_t)));
            Assert.Equal(new[] { 56, 56, 16 }, pages.ConvertAll(p => p.Length));
            Assert.Equal(read.ClipByteArray(112, 16), pages[2]);
        }

        [Fact]
        public void FirmwarePagesFillOneReportAndAreAcknowledged()
        {
            byte[] page = new byte[56];
            page[55] = 0x7f;
            Data_Return task = MainWindow_Order.Set_Firmware(page, 300, 2);
            // An 8-byte header and a 56-byte page fill the 64 bytes exactly, the page's last byte
            // landing at index 63.
            Assert.Equal(64, task.data.Length);
            Assert.False(task.isSendAgain);
            packet_t header = (packet_t)task.data.ByteToStruct(typeof(packet_t));
            Assert.Equal(0xa0, header.type);
            Assert.Equal(1, header.nck);
            Assert.Equal(300, header.pkts);
            Assert.Equal(2, header.pid);
            Assert.Equal(56, header.dlen);
            Assert.Equal(0x7f, task.data[63]);

            byte[] ack = RS485Heard_Struct.SendUnicastData(0x05, 0, 1, 0, new byte[] { 0xa0 });
            packet_t ackHeader = (packet_t)ack.ByteToStruct(typeof(packet_t));
            ack_data_t ackData = (ack_data_t)ack.ClipByteArray(8, ackHeader.dlen).ByteToStruct(typeof(ack_data_t));
            Assert.Equal(0xa0, ackData.type);

            Assert.Equal(new byte[] { 0xa2, 0, 1, 0, 0, 0, 0, 0 }, MainWindow_Order.Set_ReBoot().data);
        }

        [Fact]
        public void LongPayloadsGoOutIn64BytePieces()
        {
            byte[] data = new byte[150];
            data[149] = 9;
            var pieces = RS485Heard_Struct.SplitData(data, 64);
            Assert.Equal(new[] { 64, 64, 22 }, pieces.ConvertAll(p => p.Length));
            Assert.Equal(9, pieces[2][21]);

            byte[] shortData = new byte[10];
            // Data no longer than the piece size comes back as the same array, not a copy.
            Assert.Same(shortData, RS485Heard_Struct.SplitData(shortData, 64)[0]);
        }
    }
}

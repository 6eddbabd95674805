/*
 * Pins down the edge behaviour of the PublicFuntion_Common helpers: the sum check, slicing and
 * struct reading on short input, byte reinterpretation, text and hex conversion, and the
 * logarithmic frequency axis.
 */
using System;
using KA_Upgrade.DLL_Common;
using Xunit;

namespace KA_Upgrade.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SumCheckComparesTheLowByteFirstTrailer()
        {
            // 1+2+3 is 6, stored after the body low byte first as 6,0; likewise 0xff+0xff is
            // 0x1fe, stored as 0xfe,0x01.
            Assert.True(PublicFuntion_Common.byteArraySumCheck(new byte[] { 1, 2, 3, 6, 0 }));
            Assert.True(PublicFuntion_Common.byteArraySumCheck(new byte[] { 0xff, 0xff, 0xfe, 0x01 }));
            // The same sum stored high byte first fails, and so does an empty body with a zero
            // trailer.
            Assert.False(PublicFuntion_Common.byteArraySumCheck(new byte[] { 1, 2, 3, 0, 6 }));
            Assert.False(PublicFuntion_Common.byteArraySumCheck(new byte[] { 0, 0 }));
        }

        [Fact]
        public void SlicingOutOfRangeGivesZerosAndShortInputGivesNoStruct()
        {
            byte[] data = { 1, 2, 3, 4 };
            Assert.Equal(new byte[] { 2, 3 }, data.ClipByteArray(1, 2));
            // A range running past the end gives zeros of the asked length, not a partial copy,
            // even when it starts inside the array at index 3.
            Assert.Equal(new byte[5], data.ClipByteArray(0, 5));
            Assert.Equal(new byte[2], data.ClipByteArray(4, 2));
            Assert.Equal(new byte[2], data.ClipByteArray(3, 2));
            // Four bytes are fewer than the 8-byte packet_t, so null comes back.
            Assert.Null(data.ByteToStruct(typeof(packet_t)));
            Assert.Equal(new short[] { 2, 3 }, PublicFuntion_Common.ClipShortArray(new short[] { 1, 2, 3 }, 1, 2));
            Assert.Equal(new short[4], PublicFuntion_Common.ClipShortArray(new short[] { 1, 2, 3 }, 0, 4));
            Assert.Equal(new ushort[] { 3 }, PublicFuntion_Common.ClipUshortArray(new ushort[] { 1, 2, 3 }, 2, 1));
        }

        [Fact]
        public void BytesAreReinterpretedInMachineOrderDroppingTheRest()
        {
            byte[] data = { 1, 0, 0xff, 0xff, 7 };
            // Pairs are read low byte first and the odd trailing 7 is dropped; 0xff,0xff is -1 as
            // short.
            Assert.Equal(new short[] { 1, -1 }, PublicFuntion_Common.ByteArrayToShortArray(data));
            Assert.Equal(new ushort[] { 1, 0xffff }, PublicFuntion_Common.ByteArrayToUshortArray(data));
            // 0xffff0001 read as a signed int is -65535.
            Assert.Equal(new[] { -65535 }, PublicFuntion_Common.ByteArrayToIntArray(data));
            Assert.Equal(new uint[] { 0xffff0001 }, PublicFuntion_Common.ByteArrayToUintArray(data));
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, PublicFuntion_Common.GetIdByte(0x01020304));
            Assert.Equal("4.3.2.1", PublicFuntion_Common.Int2IP(0x01020304));
        }

        [Fact]
        public void TextAndHexConversions()
        {
            Assert.Equal("0A FF ", PublicFuntion_Common.byteToHexStr(new byte[] { 0x0a, 0xff, 1 }, 2));
            Assert.Equal("A B ", PublicFuntion_Common.byteToCharStr(new byte[] { 0, 0x41, 0x42 }, 1, 2));
            // Values are written in decimal back to back: 1 and 23 give 123.
            Assert.Equal("123", PublicFuntion_Common.byteToStringByPassword(new byte[] { 1, 23, 4 }, 2));
            Assert.Equal(new byte[] { 0x0a, 0x1f }, PublicFuntion_Common.StrToHex3Bytes(" 0A 1f "));
            Assert.Throws<FormatException>(() => PublicFuntion_Common.StrToHex3Bytes("0G"));
            // The non-ASCII é becomes 0x3f, a question mark, and the rest of the 22 bytes are
            // zeros.
            byte[] ascii = PublicFuntion_Common.StrToHex2Bytes("Hé");
            Assert.Equal(22, ascii.Length);
            Assert.Equal(new byte[] { 0x48, 0x3f, 0 }, ascii.ClipByteArray(0, 3));
            byte[] field = PublicFuntion_Common.StrToByte20("中" + new string('x', 30));
            Assert.Equal(20, field.Length);
            // Cut to 20 bytes, the Chinese character takes three of them, leaving room for 17 x's.
            Assert.Equal("中" + new string('x', 17), field.BytesToString());
            Assert.Equal(25, PublicFuntion_Common.StrToByte25("ab").Length);
            Assert.Equal("Hi", new byte[] { 0x48, 0x69, 0, 0x41 }.BytesToString());
            Assert.True(PublicFuntion_Common.ByteCompare(new byte[] { 1, 2 }, new byte[] { 1, 2, 3 }));
            Assert.False(PublicFuntion_Common.ByteCompare(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.True(PublicFuntion_Common.WordsIScn("abc中"));
            Assert.False(PublicFuntion_Common.WordsIScn("abc"));
        }

        [Fact]
        public void FrequencyAxisIsLogarithmicAndRoundTrips()
        {
            // 200 Hz lies one decade into the three from 20 to 20000, a third of 300 is 100, and
            // the asserted 120 is 20 more; CalcFreq6 takes the position without those 20, hence
            // pos - 20 below.
            Assert.Equal(120, PublicFuntion_Common.CalcXPos6(20, 20000, 200, 300), 9);
            Assert.Equal(200, PublicFuntion_Common.CalcFreq6(100, 20, 20000, 300), 9);
            double pos = PublicFuntion_Common.CalcXPos6(20, 20000, 1000, 19980);
            Assert.Equal(1000, PublicFuntion_Common.CalcFreq6(pos - 20, 20, 20000, 19980), 9);
        }
    }
}

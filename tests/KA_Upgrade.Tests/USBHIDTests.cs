/*
 * Without a matching device, opening fails and a write or close on the unopened link returns
 * without error.
 */
using KA_Upgrade.DLL_Common;
using Xunit;

namespace KA_Upgrade.Tests
{
    public class USBHIDTests
    {
        [Fact]
        public void WithoutTheDeviceNothingOpensAndWritesAreDropped()
        {
            USBHID hid = new USBHID();
            Assert.DoesNotContain("/no/such/hid", hid.GetDeviceList());
            Assert.False(hid.OpenUSBHid("/no/such/hid"));
            hid.WriteUSBHID(new byte[] { 0xa1, 0, 1, 0, 0, 0, 0, 0 });
            hid.CloseDevice();
        }
    }
}

/*
 * Checks three helpers of HIDCommonClass, each on a fresh instance: turning a byte buffer into
 * text two bytes per character, appending each report to _showCmdList as decimal text, and reading
 * one bit by a one-based index.
 */
using Common;
using Xunit;

namespace Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ByteTOWore_ReadsTwoByteCharactersAndDropsZeroPairs()
        {
            var hid = new HIDCommonClass();
            // A zero pair inside the name is dropped, not taken as the end; an odd last byte is ignored.
            Assert.Equal("A宏B", hid.ByteTOWore(new byte[] { 0x00, 0x41, 0x5b, 0x8f, 0x00, 0x00, 0x00, 0x42, 0x43 }));
            Assert.Equal("", hid.ByteTOWore(new byte[30]));
        }

        [Fact]
        public void toConvertList_AddsEachReportAsDecimalText()
        {
            var hid = new HIDCommonClass();
            hid.toConvertList(new byte[] { 0, 7, 3 });
            hid.toConvertList(new byte[] { 255, 16 });
            // Each call adds one entry, and every byte is followed by a space.
            Assert.Equal("0 7 3 ", hid._showCmdList[0].ToString());
            Assert.Equal("255 16 ", hid._showCmdList[1].ToString());
        }

        [Fact]
        public void GetBitValue_IsOneBasedWithIndexZeroAsOneAndAboveEightZero()
        {
            var hid = new HIDCommonClass();
            // 0x06 is binary 110, so index 1 reads the lowest bit and indexes 2 and 3 read the
            // next two.
            Assert.Equal(0, hid.GetBitValue(0x06, 1));
            Assert.Equal(1, hid.GetBitValue(0x06, 2));
            Assert.Equal(1, hid.GetBitValue(0x06, 3));
            Assert.Equal(1, hid.GetBitValue(0x05, 0));
            Assert.Equal(0, hid.GetBitValue(0xff, 9));
        }
    }
}

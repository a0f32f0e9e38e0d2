/*
 * Checks that SerialClass writes each byte as two uppercase hex digits and a space, and that
 * StringToByte reverses this. Opening a missing port returns false, and GetBytes then gives −1.
 */
using Xunit;

namespace LansaLia.Tests
{
    public class SerialTests
    {
        [Fact]
        public void HexRoundTripAndMissingPort()
        {
            byte[] bytes = { 0x00, 0x0A, 0xFF };
            Assert.Equal("00 0A FF ", SerialClass.ByteToString(bytes));
            Assert.Equal(bytes, SerialClass.StringToByte(SerialClass.ByteToString(bytes)));

            var port = new SerialClass();
            Assert.False(port.Open("/dev/ttyLansaLiaMissing", 9600));
            Assert.Equal(-1, port.GetBytes());
        }
    }
}

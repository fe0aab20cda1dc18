/*
 * Checks the conversions in Function against worked values: fixed-width text prices, binary prices
 * whose width follows the digit count, two-leg spread product IDs, and base-36 numbers.
 */
using System.Text;
using com.solnobex.BI;
using Xunit;

namespace Tests
{
    public class FunctionTests
    {
        [Fact]
        public void TextPricesKeepFixedWidthsAndDropTheSign()
        {
            // With 3 integer and 2 decimal digits, "01250" reads as 012.50; setPrice writes 12.5
            // back into the same five digits and drops the sign, so -12.5 gives the same text.
            Assert.Equal(12.50m, Function.getPrice(3, 2, "01250"));
            Assert.Equal("01250", Function.setPrice(3, 2, 12.5m));
            Assert.Equal("01250", Function.setPrice(3, 2, -12.5m));
            Assert.Equal("01200", Function.setPrice(3, 2, 12m));
            Assert.Equal(Encoding.ASCII.GetBytes("01250"), Function.setPriceByte(3, 2, -12.5m));
        }

        [Fact]
        public void BinaryPricesRoundTripAtTheWidthTheirDigitsChoose()
        {
            // 12.5 at 2 decimals is the integer 1250, 0x04E2, written big-endian; 5 digits give 4
            // bytes, 4 digits give 2 and 10 digits give 8.
            byte[] price = Function.getPriceCOMP("", 3, 2, 12.5m);
            Assert.Equal(new byte[] { 0, 0, 0x04, 0xe2 }, price);
            Assert.Equal("12.50", Function.setPriceCOMP("", 3, 2, price));
            // setPriceCOMP reverses the array it reads in place, so price now holds the bytes in
            // little-endian order.
            Assert.Equal(new byte[] { 0xe2, 0x04, 0, 0 }, price);

            Assert.Equal("-12.50", Function.setPriceCOMP("-", 3, 2, Function.getPriceCOMP("-", 3, 2, -12.5m)));
            Assert.Equal(8, Function.getPriceCOMP("", 8, 2, 12m).Length);
            Assert.Equal(new byte[] { 0x04, 0xb0 }, Function.getPriceCOMP("", 2, 2, 12m));
            Assert.Equal("0.05", Function.setPriceCOMP("", 3, 2, Function.getPriceCOMP("", 3, 2, 0.05m)));
            Assert.Equal("-0.05", Function.setPriceCOMP("-", 3, 2, Function.getPriceCOMP("-", 3, 2, -0.05m)));
            Assert.Equal("0.00", Function.setPriceCOMP("", 3, 2, Function.getPriceCOMP("", 3, 2, 0m)));
            // A 2-byte array where 10 digits call for 8 bytes reads as "0".
            Assert.Equal("0", Function.setPriceCOMP("", 8, 2, new byte[] { 1, 2 }));
        }

        [Fact]
        public void SpreadsSplitIntoTheirTwoLegs()
        {
            // Kind "1" gives "0" (no split) and "4" gives "/"; with "3", the kind comes from the
            // ID's separator, and the second leg replaces the end of the first leg with the part
            // after the separator.
            Assert.Equal("0", Function.getMultipleKind("1", "TXFL6"));
            Assert.Equal("/", Function.getMultipleKind("4", "TXFL6"));
            Assert.Equal(new[] { "ABC12", "ABC34" }, Function.getMultipleProductID(Function.getMultipleKind("3", "ABC12/34"), "ABC12/34"));
            Assert.Equal(new[] { "TXO12345AB", "TXO12345CD" }, Function.getMultipleProductID(Function.getMultipleKind("3", "TXO12345AB:CD"), "TXO12345AB:CD"));
            Assert.Equal(new[] { "TXO12345AB", "TXO12345CD" }, Function.getMultipleProductID(Function.getMultipleKind("3", "TXO12345AB-CD"), "TXO12345AB-CD"));
            Assert.Equal(new[] { "", "" }, Function.getMultipleProductID("0", "TXFL6"));
        }

        [Fact]
        public void Base36Numbers()
        {
            // 71 = 1·36 + 35, the digits 1 and Z; zero gives an empty string, leading zeros are
            // accepted on reading, and lower-case "1z" reads as 0.
            Assert.Equal("1Z", Function.Int2String(71));
            Assert.Equal("", Function.Int2String(0));
            Assert.Equal(71, Function.String2Int("001Z"));
            Assert.Equal(0, Function.String2Int("1z"));
        }
    }
}

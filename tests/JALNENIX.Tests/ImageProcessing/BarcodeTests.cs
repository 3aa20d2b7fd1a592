/*
 * Checks Barcode.Encode, which turns a value into an array of bar modules for the named symbology
 * and returns the encoded text through its out parameter. The tests write the modules as 1s and
 * 0s, compare them with known patterns and widths, and expect null for values a symbology cannot
 * carry.
 */
using System.Linq;
using JALNENIX.Services.ImageProcessing;
using Xunit;

namespace JALNENIX.Tests.ImageProcessing
{
    public class BarcodeTests
    {
        private static string Bits(bool[] modules)
        {
            return new string(modules.Select(x => x ? '1' : '0').ToArray());
        }

        [Fact]
        public void Upc11_adds_the_check_digit_and_encodes_95_modules()
        {
            var modules = Barcode.Encode("Upc11", "03600029145", out var text);

            // The check digit is 2: odd positions 0+6+0+2+1+5 = 14, times 3 is 42, plus even
            // positions 3+0+0+9+4 = 16 gives 58, and 60 - 58 = 2.
            Assert.Equal("036000291452", text);
            // 95 modules: guard 101, six left digits of 7, centre 01010, six right digits of 7,
            // guard 101.
            Assert.Equal("101" + "0001101" + "0111101" + "0101111" + "0001101" + "0001101" + "0001101" + "01010"
                         + "1101100" + "1110100" + "1100110" + "1011100" + "1001110" + "1101100" + "101", Bits(modules));
        }

        [Fact]
        public void Ean13_left_half_takes_the_parity_of_the_first_digit()
        {
            var modules = Barcode.Encode("Ean13", "400638133393", out var text);

            // Weights 1 and 3 from the left give a sum of 89, so the check digit is 1.
            Assert.Equal("4006381333931", text);
            // First digit 4: L G L L G G.
            Assert.Equal("101" + "0001101" + "0100111" + "0101111" + "0111101" + "0001001" + "0110011" + "01010",
                Bits(modules).Substring(0, 50));
            Assert.Equal(95, modules.Length);
        }

        [Fact]
        public void Code128_ends_with_the_check_symbol_and_stop()
        {
            // Start B 104 + 1 x 'H' (40) + 2 x 'i' (73) = 290; 290 mod 103 = 84.
            var modules = Barcode.Encode("Code128", "Hi", out _);

            Assert.Equal(57, modules.Length);
            // Substring(33) skips start, 'H' and 'i' (3 x 11) and leaves the check symbol 84 and
            // the 13-module stop.
            Assert.Equal("10011110100" + "1100011101011", Bits(modules).Substring(33));
            // Every symbol is 11 modules wide, the stop 13.
            Assert.Equal(11 * 97 + 13, Barcode.Encode("Code128", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~", out _).Length);
        }

        [Fact]
        public void Code39_is_framed_by_stars()
        {
            var modules = Barcode.Encode("Code39", "a1", out _);

            Assert.Equal(4 * 15 + 3, modules.Length);
            Assert.Equal("100010111011101", Bits(modules).Substring(0, 15));
            // The last 15 modules, from 63 - 15 = 48, repeat the opening star.
            Assert.Equal("100010111011101", Bits(modules).Substring(48));
            // Every character is 15 modules wide plus a gap.
            Assert.Equal(45 * 16 - 1, Barcode.Encode("Code39", "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%", out _).Length);
        }

        [Theory]
        [InlineData("Upc11", "1234567890")]
        [InlineData("Upc11", "1234567890A")]
        [InlineData("Ean13", "12345678901")]
        [InlineData("Code39", "AB*C")]
        [InlineData("Code39", "A@B")]
        [InlineData("Code128", "caf\u00e9")]
        [InlineData("None", "123")]
        public void Value_that_cannot_be_encoded_gives_null(string type, string value)
        {
            Assert.Null(Barcode.Encode(type, value, out _));
        }
    }
}

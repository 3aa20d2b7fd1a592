using System.Collections.Generic;
using System.Linq;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// Encodes a barcode value into modules (true = bar), one module being the narrowest bar or
    /// space; quiet zones are left to the drawing. Types are the BarcodeType names of the settings.
    /// </summary>
    public static class Barcode
    {
        // UPC/EAN left-hand odd-parity (L) digit codes; R codes are their complement, G codes the
        // reversed R codes.
        private static readonly string[] LCodes =
        {
            "0001101", "0011001", "0010011", "0111101", "0100011",
            "0110001", "0101111", "0111011", "0110111", "0001011"
        };

        // Parity of the six left-hand digits of EAN-13, chosen by the first digit.
        private static readonly string[] EanParity =
        {
            "LLLLLL", "LLGLGG", "LLGGLG", "LLGGGL", "LGLLGG",
            "LGGLLG", "LGGGLL", "LGLGLG", "LGLGGL", "LGGLGL"
        };

        private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";

        // Code 39: five bars and four spaces per character, 1 = wide.
        private static readonly string[] Code39Codes =
        {
            "000110100", "100100001", "001100001", "101100000", "000110001",
            "100110000", "001110000", "000100101", "100100100", "001100100",
            "100001001", "001001001", "101001000", "000011001", "100011000",
            "001011000", "000001101", "100001100", "001001100", "000011100",
            "100000011", "001000011", "101000010", "000010011", "100010010",
            "001010010", "000000111", "100000110", "001000110", "000010110",
            "110000001", "011000001", "111000000", "010010001", "110010000",
            "011010000", "010000101", "110000100", "011000100", "010101000",
            "010100010", "010001010", "000101010", "010010100"
        };

        // Code 128 bar and space widths of symbols 0 to 106 (103-105 start A/B/C, 106 stop).
        private static readonly string[] Code128Widths =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112"
        };

        /// <summary>
        /// The modules of <paramref name="value"/> as barcode type <paramref name="barcodeType"/>
        /// (Upc11, Ean13, Code39, Code128) and the text printed under it; null for None, an
        /// unknown type or a value the type cannot encode.
        /// </summary>
        public static bool[] Encode(string barcodeType, string value, out string text)
        {
            text = value;
            if (string.IsNullOrEmpty(value))
                return null;

            switch (barcodeType)
            {
                case "Upc11":
                    // UPC-A is EAN-13 with a leading 0 that is not printed.
                    if (value.Length != 11 || !IsDigits(value))
                        return null;
                    text = value + CheckDigit(value);
                    return EncodeEan("0" + text);
                case "Ean13":
                    if (value.Length != 12 || !IsDigits(value))
                        return null;
                    text = value + CheckDigit(value);
                    return EncodeEan(text);
                case "Code39":
                    return EncodeCode39(value);
                case "Code128":
                    return EncodeCode128(value);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The UPC/EAN check digit of a digit string: 3 × the digits in odd places from the
        /// right plus the others, up to the next multiple of 10.
        /// </summary>
        private static int CheckDigit(string digits)
        {
            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? 3 * digit : digit;
            }

            return (10 - sum % 10) % 10;
        }

        private static bool IsDigits(string value)
        {
            return value.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// 13 digits into the 95 modules of EAN-13 (guards, six left digits with the parity of
        /// the first, centre guard, six right digits).
        /// </summary>
        private static bool[] EncodeEan(string digits)
        {
            var bits = "101";
            var parity = EanParity[digits[0] - '0'];
            for (var i = 1; i <= 6; i++)
            {
                var l = LCodes[digits[i] - '0'];
                bits += parity[i - 1] == 'L' ? l : new string(Complement(l).Reverse().ToArray());
            }

            bits += "01010";
            for (var i = 7; i <= 12; i++)
                bits += Complement(LCodes[digits[i] - '0']);
            bits += "101";
            return bits.Select(c => c == '1').ToArray();
        }

        private static string Complement(string bits)
        {
            return new string(bits.Select(c => c == '1' ? '0' : '1').ToArray());
        }

        /// <summary>
        /// Code 39 with * start and stop, wide elements three modules, one narrow space between
        /// characters. Lower case is printed as upper case; * and other characters cannot be
        /// encoded.
        /// </summary>
        private static bool[] EncodeCode39(string value)
        {
            var upper = value.ToUpperInvariant();
            if (upper.Any(c => c == '*' || Code39Chars.IndexOf(c) < 0))
                return null;

            var modules = new List<bool>();
            foreach (var c in "*" + upper + "*")
            {
                if (modules.Count > 0)
                    modules.Add(false);
                var code = Code39Codes[Code39Chars.IndexOf(c)];
                for (var i = 0; i < code.Length; i++)
                    modules.AddRange(Enumerable.Repeat(i % 2 == 0, code[i] == '1' ? 3 : 1));
            }

            return modules.ToArray();
        }

        /// <summary>
        /// Code 128 code set B (printable ASCII 32-126): start B, the characters, the check symbol
        /// (104 + the sum of position × value, modulo 103) and stop.
        /// </summary>
        private static bool[] EncodeCode128(string value)
        {
            if (value.Any(c => c < 32 || c > 126))
                return null;

            var symbols = new List<int> { 104 };
            symbols.AddRange(value.Select(c => c - 32));
            var sum = 104;
            for (var i = 1; i < symbols.Count; i++)
                sum += i * symbols[i];
            symbols.Add(sum % 103);
            symbols.Add(106);

            var modules = new List<bool>();
            foreach (var symbol in symbols)
            {
                var widths = Code128Widths[symbol];
                for (var i = 0; i < widths.Length; i++)
                    modules.AddRange(Enumerable.Repeat(i % 2 == 0, widths[i] - '0'));
            }

            return modules.ToArray();
        }
    }
}

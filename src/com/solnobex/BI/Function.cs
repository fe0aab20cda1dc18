/*
 * Static helpers that translate product codes and prices between the text and binary forms used
 * elsewhere in the program. getMultipleKind reads a product kind and code and returns a separator
 * marker, and that marker ("0", "/", ":" or "-") is exactly what getMultipleProductID switches on
 * to cut one combined code into two single codes. getPrice, setPrice and setPriceByte move a
 * decimal to and from a fixed-width digit string with h integer digits and t implied fraction
 * digits. getPriceCOMP and setPriceCOMP move the same scaled value to and from a big-endian binary
 * integer whose size follows h + t, and Int2String and String2Int convert between a long and
 * base-36 text. The class keeps no state, so the methods can be called in any order.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace com.solnobex.BI
{
    public class Function
    {
        /// <summary>
        /// 得到特殊代碼個數標記
        /// </summary>
        /// <param name="ProductKind">是否為組合型的</param>
        /// <param name="ProductId">商品代碼</param>
        /// <returns>個數字</returns>
        public static string getMultipleKind(string ProductKind, string ProductId)
        {
            string MultipleKind = "0";
            // ProductId must not be null, because Trim is called on it before any case is chosen.
            int ProductIdLength = ProductId.Trim().Length;

            // Kind "3" picks the first of "/", ":" and "-" found in the code, checked in that
            // order, so a code holding both "/" and "-" reports "/". Kind "4" is always "/"
            // without looking at the code, and every other kind keeps "0".
            switch (ProductKind)
            {
                case "3": if (ProductId.Contains("/"))
                    {
                        MultipleKind = "/";
                    }
                    else if (ProductId.Contains(":"))
                    {
                        MultipleKind = ":";
                    }
                    else if (ProductId.Contains("-"))
                    {
                        MultipleKind = "-";
                    }
                    else
                    {
                        MultipleKind = "0";
                    }
                    break;
                case "4":
                    MultipleKind = "/";
                    break;
            }

            return MultipleKind;
        }

        /// <summary>
        /// 分解ProductIdA與ProductIdB
        /// </summary>
        /// <param name="MultipleKind">是否為組合型的</param>
        /// <param name="ProductId">商品代碼</param>
        /// <returns>A,B</returns>
        public static string[] getMultipleProductID(string MultipleKind, string ProductId)
        {
            // ret starts as two nulls. Only the "0" case sets empty strings, so an unknown marker,
            // or a "/" or ":" code whose trimmed length has no branch below, comes back as two
            // nulls rather than two empty strings.
            string[] ret = new string[2];
            // Branches test the trimmed length, but the Substring offsets below count from the
            // start of the untrimmed ProductId.
            int ProductIdLength = ProductId.Trim().Length;

            switch (MultipleKind)
            {
                case "0":
                    // 不是組合的回傳不分解
                    ret[0] = "";
                    ret[1] = "";
                    break;
                case "/":
                    // Length 8 has one three-character prefix shared by both codes, with a
                    // two-character part on each side of the separator at index 5, e.g. "ABC12/34"
                    // gives "ABC12" and "ABC34".
                    if (ProductIdLength == 8)
                    /*8*/
                    {
                        string productIdA = ProductId.Substring(0, 3);
                        string productIdB = ProductId.Substring(0, 3);
                        string yearA = ProductId.Substring(3, 2);
                        string yearB = ProductId.Substring(6, 2);

                        ret[0] = productIdA + yearA;
                        ret[1] = productIdB + yearB;
                    }
                    else if (ProductIdLength == 11)
                    /*11*/
                    {
                        string productIdA = ProductId.Substring(0, 3);
                        string productIdB = ProductId.Substring(6, 3);
                        string yearA = ProductId.Substring(3, 2);
                        string yearB = ProductId.Substring(9, 2);

                        ret[0] = productIdA + yearA;
                        ret[1] = productIdB + yearB;
                    }
                    else if (ProductIdLength == 16)
                    /*16*/
                    {
                        // With the separator at index 10, the five-character batch after the first
                        // prefix is shared and the second side brings its own prefix, e.g.
                        // "ABC1234512/DEF34" gives "ABC1234512" and "DEF1234534".
                        if (ProductId.Substring(10, 1) == "/")
                        {
                            string productIdA = ProductId.Substring(0, 3);
                            string productIdB = ProductId.Substring(11, 3);
                            string batchA = ProductId.Substring(3, 5);
                            string batchB = ProductId.Substring(3, 5);
                            string yearA = ProductId.Substring(8, 2);
                            string yearB = ProductId.Substring(14, 2);

                            ret[0] = productIdA + batchA + yearA;
                            ret[1] = productIdB + batchB + yearB;
                        }
                        else
                        {
                            // Otherwise the separator is taken to be at index 8, and the prefix
                            // and the last two characters are shared while each side has its own
                            // batch, e.g. "ABC12345/6789034" gives "ABC1234534" and "ABC6789034".
                            string productIdA = ProductId.Substring(0, 3);
                            string productIdB = ProductId.Substring(0, 3);
                            string batchA = ProductId.Substring(3, 5);
                            string batchB = ProductId.Substring(9, 5);
                            string yearA = ProductId.Substring(14, 2);
                            string yearB = ProductId.Substring(14, 2);

                            ret[0] = productIdA + batchA + yearA;
                            ret[1] = productIdB + batchB + yearB;
                        }
                    }
                    else if (ProductIdLength == 13)
                    /*13*/
                    {
                        // Length 13 shares prefix and batch and differs only in the last two
                        // characters, e.g. "ABC1234512/34" gives "ABC1234512" and "ABC1234534".
                        string productIdA = ProductId.Substring(0, 3);
                        string productIdB = ProductId.Substring(0, 3);
                        string batchA = ProductId.Substring(3, 5);
                        string batchB = ProductId.Substring(3, 5);
                        string yearA = ProductId.Substring(8, 2);
                        string yearB = ProductId.Substring(11, 2);

                        ret[0] = productIdA + batchA + yearA;
                        ret[1] = productIdB + batchB + yearB;
                    }
                    break;
                case ":":
                    // Same 13-character layout as the "/" case, with ":" at index 10.
                    if (ProductIdLength == 13)
                    /*13*/
                    {
                        string productIdA = ProductId.Substring(0, 3);
                        string productIdB = ProductId.Substring(0, 3);
                        string batchA = ProductId.Substring(3, 5);
                        string batchB = ProductId.Substring(3, 5);
                        string yearA = ProductId.Substring(8, 2);
                        string yearB = ProductId.Substring(11, 2);

                        ret[0] = productIdA + batchA + yearA;
                        ret[1] = productIdB + batchB + yearB;
                    }
                    else if (ProductIdLength == 18)
                    /*18*/
                    {
                        // Length 18 shares only the prefix, e.g. "ABC1234512:6789034" gives
                        // "ABC1234512" and "ABC6789034", with ":" at index 10.
                        string productIdA = ProductId.Substring(0, 3);
                        string productIdB = ProductId.Substring(0, 3);
                        string batchA = ProductId.Substring(3, 5);
                        string batchB = ProductId.Substring(11, 5);
                        string yearA = ProductId.Substring(8, 2);
                        string yearB = ProductId.Substring(16, 2);

                        ret[0] = productIdA + batchA + yearA;
                        ret[1] = productIdB + batchB + yearB;
                    }
                    break;
                case "-":
                    {
                        // No length check here: the 13-character layout is applied directly, so
                        // characters past index 12 are ignored and a code shorter than 13 makes
                        // Substring throw ArgumentOutOfRangeException.
                        string productIdA = ProductId.Substring(0, 3);
                        string productIdB = ProductId.Substring(0, 3);
                        string batchA = ProductId.Substring(3, 5);
                        string batchB = ProductId.Substring(3, 5);
                        string yearA = ProductId.Substring(8, 2);
                        string yearB = ProductId.Substring(11, 2);

                        ret[0] = productIdA + batchA + yearA;
                        ret[1] = productIdB + batchB + yearB;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reads the first h characters as the integer part and the next t as the fraction, e.g.
        /// h=3, t=2, "01250" becomes "012.50" and parses to 12.50. Characters past h + t are
        /// ignored, and a shorter string makes Substring throw.
        /// </summary>
        public static decimal getPrice(int h, int t, string OrderPrice)
        {
            return decimal.Parse(OrderPrice.Substring(0, h) + "." + OrderPrice.Substring(h, t));
        }

        /// <summary>
        /// Produces the same digits as setPrice, encoded as ASCII bytes.
        /// </summary>
        public static byte[] setPriceByte(int h, int t, decimal OrderPrice)
        {
            string[] Price;
            // The sign is dropped, so -12.5 and 12.5 give the same digits.
            if (OrderPrice < 0)
            {
                OrderPrice = OrderPrice * -1;
            }
            // The integer part is left-padded with zeros to h and the fraction right-padded with
            // zeros to t. For example, 12.5 with h=3, t=2 gives "012" + "50" = "01250", which
            // getPrice(3, 2, ...) reads back as 12.50. Padding only adds characters, so a part
            // longer than h or t is kept whole and the result grows.
            Price = OrderPrice.ToString().Split('.');
            if (Price.Length > 1)
            {
                return Encoding.ASCII.GetBytes(Price[0].PadLeft(h, '0') + Price[1].PadRight(t, '0'));
            }
            else
            {
                // A whole number has no fraction part, so "0" padded to t stands in for it: 12
                // with h=3, t=2 gives "01200".
                return Encoding.ASCII.GetBytes(Price[0].PadLeft(h, '0') + "0".PadRight(t, '0'));
            }
        }

        /// <summary>
        /// Text form of setPriceByte's result, following the same absolute-value and padding rules.
        /// </summary>
        public static string setPrice(int h, int t, decimal OrderPrice)
        {
            string[] Price;
            if (OrderPrice < 0)
            {
                OrderPrice = OrderPrice * -1;
            }
            Price = OrderPrice.ToString().Split('.');
            if (Price.Length > 1)
            {
                return Price[0].PadLeft(h, '0') + Price[1].PadRight(t, '0');
            }
            else
            {
                return Price[0].PadLeft(h, '0') + "0".PadRight(t, '0');
            }
        }

        /// <summary>
        /// Scales Price by 10^t into an integer and returns it as big-endian bytes. The integer is
        /// 8 bytes when h + t exceeds 9, 4 bytes for 5 to 9 and 2 bytes for 4 or fewer. An empty
        /// Sign selects the unsigned type and any other value the signed one.
        /// </summary>
        public static byte[] getPriceCOMP(string Sign, int h, int t, decimal Price)
        {
            int TotCount;
            string[] ret;
            string SourcePrice;
            byte[] retBytes = null;

            // Unsigned parses reject a '-', so negative prices need a non-empty Sign. For example,
            // -12.5 with h=3, t=2 and a signed Sign gives "-1250", which becomes FF FF FB 1E.
            TotCount = h + t;
            SourcePrice = Price.ToString();
            ret = SourcePrice.Split('.');

            #region 雙整數
            SourcePrice = "0";
            if (ret.Length > 1)
            {
                // The integer part is padded with spaces, not zeros, and the integer Parse methods
                // accept leading white space by default. So 12.5 with h=3, t=2 gives " 1250",
                // which parses to 1250, a 4-byte value that becomes 00 00 04 E2.
                SourcePrice = ret[0].PadLeft(h, ' ') + ret[1].PadRight(t, '0');

                #region 數值資料類型
                if (TotCount > 9)
                {
                    if (Sign == "")
                    {
                        retBytes = BitConverter.GetBytes(ulong.Parse(SourcePrice));
                    }
                    else
                    {
                        retBytes = BitConverter.GetBytes(long.Parse(SourcePrice));
                    }
                    // BitConverter uses host byte order, so reversing on little-endian hosts puts
                    // the most significant byte first on every host.
                    if (BitConverter.IsLittleEndian) Array.Reverse(retBytes);
                }
                else if (TotCount <= 9 && TotCount > 4)
                {
                    if (Sign == "")
                    {
                        retBytes = BitConverter.GetBytes(uint.Parse(SourcePrice));
                    }
                    else
                    {
                        retBytes = BitConverter.GetBytes(int.Parse(SourcePrice));
                    }
                    if (BitConverter.IsLittleEndian) Array.Reverse(retBytes); 
                }
                else
                {
                    if (Sign == "")
                    {
                        retBytes = BitConverter.GetBytes(ushort.Parse(SourcePrice));
                    }
                    else
                    {
                        retBytes = BitConverter.GetBytes(short.Parse(SourcePrice));
                    }
                    if (BitConverter.IsLittleEndian) Array.Reverse(retBytes);
                }
                #endregion

                return retBytes;
            }
            else
            {

                // A whole number gets t zeros appended, so 12 with h=3, t=2 gives " 1200", which
                // parses to 1200.
                SourcePrice = ret[0].PadLeft(h, ' ') + "".PadRight(t, '0');

                #region 數值資料類型
                if (TotCount > 9)
                {
                    if (Sign == "")
                    {
                        retBytes = BitConverter.GetBytes(ulong.Parse(SourcePrice));
                    }
                    else
                    {
                        retBytes = BitConverter.GetBytes(long.Parse(SourcePrice));
                    }
                    if (BitConverter.IsLittleEndian) Array.Reverse(retBytes);
                }
                else if (TotCount <= 9 && TotCount > 4)
                {
                    if (Sign == "")
                    {
                        retBytes = BitConverter.GetBytes(uint.Parse(SourcePrice));
                    }
                    else
                    {
                        retBytes = BitConverter.GetBytes(int.Parse(SourcePrice));
                    }
                    if (BitConverter.IsLittleEndian) Array.Reverse(retBytes);
                }
                else
                {
                    if (Sign == "")
                    {
                        retBytes = BitConverter.GetBytes(ushort.Parse(SourcePrice));
                    }
                    else
                    {
                        retBytes = BitConverter.GetBytes(short.Parse(SourcePrice));
                    }
                    if (BitConverter.IsLittleEndian) Array.Reverse(retBytes);
                }
                #endregion

                return retBytes;
            }
            #endregion
        }

        /// <summary>
        /// Inverse of getPriceCOMP: it reads a big-endian integer of the width h + t implies and
        /// returns it as decimal text with t fraction digits. On little-endian hosts Array.Reverse
        /// changes the caller's array in place, so Price holds host-order bytes after the call.
        /// </summary>
        public static string setPriceCOMP(string Sign, int h, int t, byte[] Price)
        {
            try
            {
                int TotCount;
                string sPrice;

                TotCount = h + t;
                if (BitConverter.IsLittleEndian) Array.Reverse(Price);
                sPrice = "";

                // The width rule matches getPriceCOMP, and values are read from offset 0, so Price
                // should hold exactly 8, 4 or 2 bytes.
                if (TotCount > 9)
                {
                    #region 數值資料類型
                    if (t > 0)
                    {
                        if (Sign == "")
                        {
                            sPrice = BitConverter.ToUInt64(Price, 0).ToString();
                        }
                        else
                        {
                            sPrice = BitConverter.ToInt64(Price, 0).ToString();
                        }
                        // Digits are zero-padded to h + t with any '-' kept in front, then the
                        // point goes before the last t digits. For example, 1250 with h=3, t=2
                        // gives "01250" and then "012.50", and -1250 gives "-012.50".
                        sPrice = sPrice.StartsWith("-") ? "-" + sPrice.Substring(1).PadLeft(TotCount, '0') : sPrice.PadLeft(TotCount, '0');
                        sPrice = sPrice.Substring(0, sPrice.Length - t) + "." + sPrice.Substring(sPrice.Length - t, t);
                    }
                    else
                    {
                        // With t of 0 the integer text is returned without padding or a point.
                        if (Sign == "")
                        {
                            sPrice = BitConverter.ToUInt64(Price, 0).ToString();
                        }
                        else
                        {
                            sPrice = BitConverter.ToInt64(Price, 0).ToString();
                        }
                    }
                    #endregion
                }
                else if (TotCount <= 9 && TotCount > 4)
                {
                    #region 數值資料類型
                    if (t > 0)
                    {
                        if (Sign == "")
                        {
                            sPrice = BitConverter.ToUInt32(Price, 0).ToString();
                        }
                        else
                        {
                            sPrice = BitConverter.ToInt32(Price, 0).ToString();
                        }
                        sPrice = sPrice.StartsWith("-") ? "-" + sPrice.Substring(1).PadLeft(TotCount, '0') : sPrice.PadLeft(TotCount, '0');
                        sPrice = sPrice.Substring(0, sPrice.Length - t) + "." + sPrice.Substring(sPrice.Length - t, t);
                    }
                    else
                    {
                        if (Sign == "")
                        {
                            sPrice = BitConverter.ToUInt32(Price, 0).ToString();
                        }
                        else
                        {
                            sPrice = BitConverter.ToInt32(Price, 0).ToString();
                        }
                    }
                    #endregion
                }
                else
                {
                    #region 數值資料類型
                    if (t > 0)
                    {
                        if (Sign == "")
                        {
                            sPrice = BitConverter.ToUInt16(Price, 0).ToString();
                        }
                        else
                        {
                            sPrice = BitConverter.ToInt16(Price, 0).ToString();
                        }
                        sPrice = sPrice.StartsWith("-") ? "-" + sPrice.Substring(1).PadLeft(TotCount, '0') : sPrice.PadLeft(TotCount, '0');
                        sPrice = sPrice.Substring(0, sPrice.Length - t) + "." + sPrice.Substring(sPrice.Length - t, t);
                    }
                    else
                    {
                        if (Sign == "")
                        {
                            sPrice = BitConverter.ToUInt16(Price, 0).ToString();
                        }
                        else
                        {
                            sPrice = BitConverter.ToInt16(Price, 0).ToString();
                        }
                    }
                    #endregion
                }

                // Leading zeros are trimmed after padding, keeping the sign and one digit before
                // the point, e.g. h=3, t=2, value 5 gives "000.05" then "0.05", and -5 gives "-0.05".
                return Regex.Replace(sPrice, "^(-?)0+(?=[0-9])", "$1");
            }
            catch (Exception)
            {
                // Any exception, such as an array too short for the chosen width, yields "0", and
                // Price may already be reversed by then.
                return "0";
            }
        }

        /// <summary>
        /// Builds base-36 text by repeated division, putting each remainder's digit in front. For
        /// example, 71 gives remainder 35 ("Z") and then 1 ("1"), so the result is "1Z". Zero
        /// returns an empty string because the loop never runs, and a negative value gives a
        /// negative remainder that Substring rejects.
        /// </summary>
        public static string Int2String(long intValue)
        {
            string strValue = string.Empty;
            string BaseSource = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            while (intValue != 0)
            {
                int oneIndex = (int)(intValue % BaseSource.Length);
                strValue = BaseSource.Substring(oneIndex, 1) + strValue;
                intValue /= BaseSource.Length;
            }
            return strValue;
        }

        /// <summary>
        /// Inverse of Int2String: String2Int("1Z") is 1*36 + 35 = 71.
        /// </summary>
        public static long String2Int(string strValue)
        {
            long intValue = 0;
            // Only uppercase letters and digits are accepted; any other character, including a
            // lowercase letter, returns 0. An empty string passes the check and sums to 0.
            Regex r = new Regex(@"[^A-Z0-9]");
            if (!r.IsMatch(strValue))
            {
                intValue = 0;
                string BaseSource = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                int index;
                // Leading zeros are cut off. If every character is "0" the loop never breaks, the
                // string stays as it is and the sum below is 0.
                for (index = 0; index < strValue.Length; index++)
                {
                    if (strValue.Substring(index, 1) != "0")
                    {
                        strValue = strValue.Substring(index, strValue.Length - index);
                        break;
                    }
                }
                for (index = 0; index < strValue.Length; index++)
                {
                    // Each digit's index in BaseSource is weighted by 36 raised to its distance
                    // from the last character. Math.Pow computes the power as a double, which is
                    // then cast to long.
                    int oneIndex = BaseSource.IndexOf(strValue.Substring(index, 1));
                    long baseInt = (strValue.Length - 1) - index;
                    baseInt = (long)Math.Pow(BaseSource.Length, baseInt);
                    intValue += oneIndex * baseInt;
                }
                return intValue;
            }
            else
            {
                return 0;
            }
        }
    }
}

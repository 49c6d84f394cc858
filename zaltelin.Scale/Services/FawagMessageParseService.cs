/*
 * Decodes the 10-byte frames a scale returns into WeightResult. ReadWeight rejects frames that
 * fail IsValid and reports 'N' and 'U' in byte 7 as overweight and underweight. Otherwise it
 * builds the weight from six digit bytes, a decimal-position byte and a status byte. Any exception
 * during parsing returns IsSucced false with the raw bytes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace zaltelin.Scale.Services
{
    internal class FawagMessageParseService : IMessageParserService
    {
        public WeightResult ReadWeight(byte[] msg)
        {
            try
            {
                if (!IsValid(msg))
                {
                    return new WeightResult
                    {
                        IsSucced = false,
                        RawMessage = ByteArrayToString(msg)
                    };
                }

                // Overweight and underweight results carry no Weight, so CheckResult never accepts
                // them.
                if (msg[7] == 'N')
                {
                    return new WeightResult
                    {
                        IsSucced = true,
                        Overweight = true,
                        RawMessage = ByteArrayToString(msg)
                    };
                }
                else if (msg[7] == 'U')
                {
                    return new WeightResult
                    {
                        IsSucced = true,
                        Underweight = true,
                        RawMessage = ByteArrayToString(msg)
                    };
                }

                // Bytes 1 to 6 are the digits, least significant first. Byte 7 is the number of
                // decimal places and byte 8 holds the status bits.
                byte[] arrWeight = (from b in msg.Skip(1).Take(6) select b).ToArray();
                char fpDigit = Convert.ToChar(msg[7]);
                byte status = msg[8];
                // BitArray index 0 is the lowest bit, so status 0x21 sets Zero and Stable.
                BitArray bits = new BitArray(new[] { status });

                string strWeight = "";
                // Walks the digits backwards and puts a comma after the one at index fpDigit.
                // Digits '5','4','3','2','1','0' with fpDigit '3' give "012,345", which parses as
                // 12.345. A non-digit in byte 7 makes int.Parse throw, and the frame fails.
                for (int i = arrWeight.Count() - 1; i >= 0; i--)
                {
                    if (i == int.Parse(fpDigit.ToString()))
                    {
                        strWeight += Convert.ToChar(arrWeight[i]).ToString() + ",";
                    }
                    else
                    {
                        strWeight += Convert.ToChar(arrWeight[i]).ToString();
                    }
                }

                var result = new WeightResult
                {
                    IsSucced = true,
                    RawMessage = ByteArrayToString(msg),
                    Zero = bits[0],
                    Net = bits[2],
                    Bt = bits[3],
                    Minus = bits[4],
                    Stable = bits[5]
                };

                // The pl-PL culture reads the comma as the decimal separator, and the Minus bit
                // negates the value.
                if (decimal.TryParse(strWeight, NumberStyles.Number, CultureInfo.GetCultureInfo("pl-PL"), out decimal dec))
                {
                    result.Weight = result.Minus ? dec * -1 : dec;
                }

                return result;
            }
            catch
            {
                return new WeightResult
                {
                    IsSucced = false,
                    RawMessage = ByteArrayToString(msg)
                };
            }
        }

        public bool IsValid(byte[] msg)
        {
            // The frame must be 10 bytes with 0x02 first and 0x03 last. The middle bytes are not
            // checked here.
            if (msg.Length != 10)
            {
                return false;
            }

            if (msg[0] != 0x02)
            {
                return false;
            }

            if (msg[9] != 0x03)
            {
                return false;
            }

            return true;
        }

        public string ParseUnknownMessage(byte[] msg)
        {
            return $"Nieznane {msg.Length} bajtów '{ByteArrayToString(msg)}'";
        }

        private string ByteArrayToString(byte[] ba)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(ba.Length * 5);
            foreach (byte b in ba)
                sb.AppendFormat("0x{0:x2} ", b);
            return sb.ToString();
        }
    }
}

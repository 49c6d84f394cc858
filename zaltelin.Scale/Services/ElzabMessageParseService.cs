/*
 * Recognises two reply layouts and decodes them into WeightResult. ReadWeight tries the 11-byte
 * extended frame first, then the basic frame. Anything else, or any exception while parsing,
 * yields IsSucced false with the raw bytes as hex. IsValid accepts the same two layouts, so
 * callers check it before parsing.
 */
using System;
using System.Globalization;
using System.Linq;

namespace zaltelin.Scale.Services
{
    internal class ElzabMessageParseService : IMessageParserService
    {
        public WeightResult ReadWeight(byte[] msg)
        {
            try
            {
                if (IsValidElzabExtended(msg))
                {
                    // Bytes 2 to 8 hold the weight text with spaces removed, so '  1.250' becomes
                    // "1.250" and parses as 1.250.
                    string strWeight = string.Concat((from byte b in msg.Skip(2).Take(7).ToArray()
                                                      where b != ' '
                                                      select Convert.ToChar(b)).ToArray());

                    // Byte 1 equal to 'S' marks a stable reading. Zero is set only for the exact
                    // text 0.000.
                    bool stable = msg[1] == 'S';
                    bool isZero = strWeight == "0.000";


                    WeightResult result = new WeightResult
                    {
                        IsSucced = true,
                        RawMessage = ByteArrayToString(msg),
                        Stable = stable,
                        Zero = isZero
                    };

                    CultureInfo invariantCulture = new CultureInfo("en-US");
                    // The en-US culture makes the dot the decimal separator. A failed parse leaves
                    // Weight null, which CheckResult rejects.
                    if (decimal.TryParse(strWeight,
                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite,
                        invariantCulture,
                        out decimal dec))
                    {
                        result.Weight = dec;
                    }

                    // An all-space field gives an empty string, which TryParse rejects, so it is
                    // read as 0.
                    if (string.IsNullOrEmpty(strWeight))
                    {
                        result.Weight = 0m;
                    }

                    return result;
                }
                else if (IsValidElzabBasic(msg))
                {
                    // Bytes 0 to 7 hold the sign and the weight: '-  0.500' becomes "-0.500",
                    // which gives Weight -0.5 and Minus true.
                    string strWeight = string.Concat((from byte b in msg.Take(8).ToArray()
                                                      where b != ' '
                                                      select Convert.ToChar(b)).ToArray());

                    // The basic frame has no stability byte, so every basic reading counts as
                    // stable. Zero is never set here.
                    bool stable = true;


                    WeightResult result = new WeightResult
                    {
                        IsSucced = true,
                        RawMessage = ByteArrayToString(msg),
                        Stable = stable
                    };

                    CultureInfo invariantCulture = new CultureInfo("en-US");
                    if (decimal.TryParse(strWeight,
                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite,
                        invariantCulture,
                        out decimal dec))
                    {
                        result.Weight = dec;
                    }

                    // A null Weight compares false, so an unparsed frame is not marked as minus.
                    result.Minus = result.Weight < 0;

                    return result;
                }

                WeightResult badResult = new WeightResult
                {
                    IsSucced = false,
                    RawMessage = ByteArrayToString(msg)
                };

                return badResult;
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

        private bool IsValidElzabExtended(byte[] msg)
        {
            // Extended frame: 11 bytes, starting with 0x1B and ending with 0x0D 0x0A.
            if (msg.Length != 11) return false;
            if (msg[0] != 0x1B) return false;
            if (msg[9] != 0x0D) return false;
            if (msg[10] != 0x0A) return false;

            return true;
        }

        private bool IsValidElzabBasic(byte[] msg)
        {
            // Basic frame: 10 bytes ending with CR LF, or 11 bytes with a trailing 0x00. Byte 0
            // must be a space or a minus sign.
            if (msg.Length == 10 || (msg.Length == 11 && msg[10] == 0x00))
            {
                if (msg[0] == ' ' || msg[0] == '-')
                {
                    if (msg[8] == '\r')
                    {
                        if (msg[9] == '\n')
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool IsValid(byte[] msg)
        {
            return IsValidElzabExtended(msg) || IsValidElzabBasic(msg);
        }

        public string ParseUnknownMessage(byte[] msg)
        {
            return $"Nieznane {msg.Length} bajtów '{ByteArrayToString(msg)}'";
        }

        private string ByteArrayToString(byte[] ba)
        {
            // Each byte becomes "0x", two lowercase hex digits and a space, which is five
            // characters and explains the capacity. For example, {0x1B, 0x0D} gives "0x1b 0x0d ".
            System.Text.StringBuilder sb = new System.Text.StringBuilder(ba.Length * 5);
            foreach (byte b in ba)
                sb.AppendFormat("0x{0:x2} ", b);
            return sb.ToString();
        }
    }
}

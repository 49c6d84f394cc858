/*
 * Decodes printer reply frames. Control characters are rewritten to their names (STX, ETX, FS, GS,
 * RS), and an @ marker is inserted before the last seven characters, the four-character checksum
 * plus "ETX", so the regex can tell the payload apart. Each method then matches one pattern from
 * ConstRegex. Group 2 holds the error code, and any non-empty value becomes an
 * ElzabResponseException carrying the ElzabError description. The methods differ in the pattern
 * they use and in what they return: a single field, a list of status fields, or the Match itself.
 */
using zaltelin.Fiscalization.ElzabSTX.Exceptions;
using zaltelin.Fiscalization.ElzabSTX.Extensions;
using zaltelin.Fiscalization.ElzabSTX.Utils;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace zaltelin.Fiscalization.ElzabSTX.Services
{
    public class ResponseParser
    {
        public string ParseResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                // Null or empty input returns this literal text rather than null or an exception.
                return "Empty response";
            }
            var im = response
                .Replace(ConstFlags.STX_STR, "STX")
                .Replace(ConstFlags.ETX_STR, "ETX")
                .Replace(ConstFlags.FS_STR, "FS")
                .Replace(ConstFlags.GS_STR, "GS")
                .Replace(ConstFlags.RS_STR, "RS");

            // A response shorter than seven characters makes Insert throw
            // ArgumentOutOfRangeException.
            im = im.Insert(im.Length - 7, "@");

            Match m = ConstRegex.Response.Match(im);

            if (!m.Success)
            {
                return null;
            }

            if (m.Groups.Count == 4)
            {
                return null;
            }

            if (m.Groups[2].Value != string.Empty)
            {
                var code = int.Parse(m.Groups[2].Value);
                var message = ((Enums.ElzabError)code).GetDescription();
                throw new ElzabResponseException(code, message);
            }

            // Group 3 is the field after GS, ending at the @ marker.
            return m.Groups[3].Value;
        }

        public string ParseOpenCloseResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return "Empty response";
            }

            var im = response
                .Replace(ConstFlags.STX_STR, "STX")
                .Replace(ConstFlags.ETX_STR, "ETX")
                .Replace(ConstFlags.FS_STR, "FS")
                .Replace(ConstFlags.GS_STR, "GS")
                .Replace(ConstFlags.RS_STR, "RS");

            im = im.Insert(im.Length - 7, "@");

            Match m = ConstRegex.OpenCloseResponse.Match(im);

            if (!m.Success || m.Groups.Count == 1)
            {
                // A reply that does not fit the pattern throws instead of returning null.
                throw new UnknownResponseFrameException("Otrzymano niepoprawną ramkę odpowiedzi");
            }

            if (!m.Success || m.Groups.Count == 3)
            {
                return null;
            }

            if (m.Groups[2].Value != string.Empty)
            {
                var code = int.Parse(m.Groups[2].Value);
                var message = ((Enums.ElzabError)code).GetDescription();
                throw new ElzabResponseException(code, message);
            }

            // In OpenCloseResponse, group 3 is the four-character checksum captured before ETX.
            return m.Groups[3].Value;
        }

        /// <summary>
        /// Parse response of status command
        /// </summary>
        /// <param name="response"></param>
        /// <returns>List with [ Numer_Kasy
        ///                      Numer_Wersji_Oprogramowania
        ///                      Data_i_Czas
        ///                      Stan_Rejestracji
        ///                      Poprawnosc_ROM
        ///                      Poprawnosc_RAM ]
        ///          or null if response was empty</returns>
        /// <exception cref="UnknownResponseFrameException"></exception>
        public List<string> ParseMainStatusResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                // Unlike the other methods, empty input returns null here.
                return null;
            }

            var im = response
                .Replace(ConstFlags.STX_STR, "STX")
                .Replace(ConstFlags.ETX_STR, "ETX")
                .Replace(ConstFlags.FS_STR, "FS")
                .Replace(ConstFlags.GS_STR, "GS")
                .Replace(ConstFlags.RS_STR, "RS");

            im = im.Insert(im.Length - 7, "@");

            Match m = ConstRegex.MainStatus.Match(im);

            if (!m.Success || m.Groups.Count == 1)
            {
                throw new UnknownResponseFrameException("Otrzymano niepoprawną ramkę odpowiedzi");
            }

            if (!m.Success || m.Groups.Count < 9)
            {
                return null;
            }

            if (m.Groups[2].Value != string.Empty)
            {
                var code = int.Parse(m.Groups[2].Value);
                var message = ((Enums.ElzabError)code).GetDescription();
                throw new ElzabResponseException(code, message);
            }

            var list = new List<string>();
            // Groups 3 to 8 are the six eight-digit hex fields after the SA1 to SA6 markers, added
            // in the order listed in the summary.
            for (int i = 3; i <= 8; i++)
            {
                list.Add(m.Groups[i].Value);
            }

            return list;
        }

        /// <summary>
        /// Parse response of VAT rates list command
        /// </summary>
        /// <exception cref="UnknownResponseFrameException"></exception>
        public Match ParseVatRatesListResponse(string response)
        {
            var im = response
                .Replace(ConstFlags.STX_STR, "STX")
                .Replace(ConstFlags.ETX_STR, "ETX")
                .Replace(ConstFlags.FS_STR, "FS")
                .Replace(ConstFlags.GS_STR, "GS")
                .Replace(ConstFlags.RS_STR, "RS");

            im = im.Insert(im.Length - 7, "@");
            //Zamieniamy wartości dla stawek 22% oraz 23% zwracane przez drukarkę na 100% i 101%
            im = im.Replace("=", "100,00");
            // These substitutions run before matching so that the rate groups, which accept only
            // digits and commas, can match. They apply to the whole string, checksum included.
            im = im.Replace("?", "101,00");

            // Groups 3 to 9 hold the rates labelled A to G as comma-separated digit strings, and
            // callers read them from the returned Match.
            Match m = ConstRegex.CashRegisterInformation.Match(im);

            if (!m.Success || m.Groups.Count == 1)
            {
                throw new UnknownResponseFrameException("Otrzymano niepoprawną ramkę odpowiedzi");
            }

            if (!m.Success || m.Groups.Count < 11)
            {
                return null;
            }

            if (m.Groups[2].Value != string.Empty)
            {
                var code = int.Parse(m.Groups[2].Value);
                var message = ((Enums.ElzabError)code).GetDescription();
                throw new ElzabResponseException(code, message);
            }

            return m;
        }
    }
}

/*
 * Helpers for a partial AutoMapper profile that turn Adyen terminal receipt data and PolCard
 * string fields into fiscalization values: amounts, card expiry, currency, date and time,
 * transaction result, authorization method and card reader type. Adyen values are found by key
 * among the receipt output texts through GetVal, which the auth code, masked card number,
 * authorization method and reader type mappers all call. None of these helpers throws on bad
 * input: each falls back to a neutral value such as 0, null, an empty string, DateTime.MinValue,
 * TimeSpan.Zero, Unknown or None. The methods keep no state, so they can be called in any order.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.Adyen.Models.TerminalDataModels;
using zaltelin.Payments.PolCard;
using zaltelin.Payments.PolCard.Enums;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles;

public partial class TerminalPaymentMapProfile : Profile
{
    private string MapAuthCode(AdyenTerminalData src)
    {
        // Read first so it can be returned unchanged whenever neither BLIK check matches; it may
        // be null if the key is absent.
        var authCode = GetVal(src, "authCode");

        // Sprawdzamy, czy to płatność BLIK
        var cardType = GetVal(src, "cardType");
        var paymentMethod = GetVal(src, "paymentMethod");

        // A match on either the card type or the payment method is enough, and the case of the
        // text is ignored.
        if (string.Equals(cardType, "BLIK", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(paymentMethod, "blik", StringComparison.OrdinalIgnoreCase))
        {
            // For BLIK the receipt's auth code is ignored and the fixed text "0" is returned
            // instead.
            return "0";
        }
        
        return authCode;
    }

    private string MapMaskedCardNumber(AdyenTerminalData src)
    {
        // Adyen pole "pan" już od razu wystawia zamaskowaną wartość 
        var pan = GetVal(src, "pan");
        
        // A missing or empty pan becomes a single space, not null or an empty string.
        return string.IsNullOrEmpty(pan) ? " " : pan;
    }

    /// <summary>
    /// Looks through the output texts of every receipt in order and returns the value of the first
    /// one whose key matches exactly. A null receipt list, or no match, gives null; a receipt with
    /// no output content or no texts counts as empty.
    /// </summary>
    private string? GetVal(AdyenTerminalData src, string key)
        => src.PaymentReceipts?
            .SelectMany(r => r.OutputContent?.OutputTexts ?? new List<PaymentReceipt.PaymentOutputText>())
            .FirstOrDefault(t => t.TextKey == key)?.TextValue;

    /// <summary>
    /// Keeps only digits, commas and dots, then scales by 100. For example, "1.234,56 PLN" becomes
    /// "1.234,56", then "1234,56" once the dots are dropped, then "1234.56", which returns 123456.
    /// </summary>
    private decimal ParseAdyenAmount(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return 0;

        var cleaned = new string(input
            .Where(c => char.IsDigit(c) || c == ',' || c == '.')
            .ToArray());

        // When both separators are present, dots are taken as thousands separators and removed, so
        // the comma is left as the decimal point.
        if (cleaned.Contains(",") && cleaned.Contains("."))
            cleaned = cleaned.Replace(".", "");

        cleaned = cleaned.Replace(',', '.');

        // If parsing fails, result stays 0, so the method returns 0.
        decimal.TryParse(cleaned,
            System.Globalization.NumberStyles.Any, 
            System.Globalization.CultureInfo.InvariantCulture, 
            out var result);

        return result * 100;
    }

    private zaltelin.Fiscalization.Abstractions.Models.YearMonth? CreateYearMonth(string month, string year)
    {
        // Both parts must parse as integers, or null is returned; note that the constructor takes
        // the year first.
        if (int.TryParse(month, out var m) && int.TryParse(year, out var y))
        {
            return new zaltelin.Fiscalization.Abstractions.Models.YearMonth(y, m);
        }
        return null;
    }

    private string ExtractCurrency(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        // Keeps only the letters, so "12,50 PLN" gives "PLN".
        return new string(input.Where(char.IsLetter).ToArray());
    }

    private DateTime ParseAdyenDate(string? input)
    {
        // The text must match the two-digit day, two-digit month and four-digit year pattern
        // exactly, with dots between them.
        if (DateTime.TryParseExact(input, "dd.MM.yyyy", null, 
            System.Globalization.DateTimeStyles.None, 
            out var result))
        {
            return result;
        }
        return DateTime.MinValue; 
    }

    /// <summary>
    /// Uses the current culture's TimeSpan parsing, so "14:30:05" gives 14 h 30 min 5 s; null or
    /// bad text gives TimeSpan.Zero.
    /// </summary>
    private TimeSpan ParseAdyenTime(string? input)
    {
        if (TimeSpan.TryParse(input, out var result))
        {
            return result;
        }
        return TimeSpan.Zero;
    }

    private static TransactionResult MapAdyenResult(zaltelin.Payments.Adyen.Enums.AdyenResultType source)
    {
        // Only Success and Failure get a definite outcome; any other value maps to Unknown.
        return source switch
        {
            zaltelin.Payments.Adyen.Enums.AdyenResultType.Success     => TransactionResult.Approved,
            zaltelin.Payments.Adyen.Enums.AdyenResultType.Failure     => TransactionResult.Declined,
            _                                            => TransactionResult.Unknown
        };
    }

    /// <summary>
    /// Returns the amount in major units, unlike ParseAdyenAmount, which scales up by 100.
    /// </summary>
    private static decimal ParsePolCardAmount(string? amount)
    {
        if (string.IsNullOrWhiteSpace(amount))
            return 0;

        // Dane z PolCard są w groszach (bez separatora dziesiętnego)
        // Np. "1000" = 10.00 PLN, "2222" = 22.22 PLN
        // Jednak w niektórych polach może być już w formacie z separatorem
        
        // Sprawdzamy czy ma separator dziesiętny
        if (amount.Contains('.') || amount.Contains(','))
        {
            // Format już z separatorem - używamy bezpośrednio
            if (decimal.TryParse(amount, System.Globalization.NumberStyles.Any, 
                System.Globalization.CultureInfo.InvariantCulture, out var result1))
                return result1;
            // Reached only if the invariant-culture parse fails; the current culture is tried
            // next, and 0 is returned if that fails too.
            if (decimal.TryParse(amount, System.Globalization.NumberStyles.Any, 
                System.Globalization.CultureInfo.CurrentCulture, out var result2))
                return result2;
            return 0;
        }
        
        // Format w groszach (integer)
        if (decimal.TryParse(amount, System.Globalization.NumberStyles.Integer, 
            System.Globalization.CultureInfo.InvariantCulture, out var grosze))
            return grosze / 100;
        
        // Text with no separator is read as a whole number of minor units and divided by 100, so
        // "2222" gives 22.22; unparsable text gives 0.
        if (decimal.TryParse(amount, System.Globalization.NumberStyles.Integer, 
            System.Globalization.CultureInfo.CurrentCulture, out var grosze2))
            return grosze2 / 100;
        
        return 0;
    }

    private static zaltelin.Fiscalization.Abstractions.Models.YearMonth? ParsePolCardYearMonth(string? expiryDate)
    {
        // Only exactly four characters are accepted; for example "0930" gives month 9 and year
        // 2030, because the last two digits are added to 2000.
        if (string.IsNullOrWhiteSpace(expiryDate) || expiryDate.Length != 4)
            return null;

        // Format: MMYY (np. "0930")
        if (int.TryParse(expiryDate[..2], out var month) && int.TryParse(expiryDate[2..], out var year))
        {
            // Zakładamy lata 2000-2099
            return new zaltelin.Fiscalization.Abstractions.Models.YearMonth(2000 + year, month);
        }

        return null;
    }

    /// <summary>
    /// Only PIN and Signature can come out of this method; every other path, including the BLIK
    /// check, returns None.
    /// </summary>
    private AuthorizationMethod MapAuthorizationMethod(AdyenTerminalData src)
    {
        // Pobierz informację o weryfikacji z danych terminala
        var cvmRes = GetVal(src, "cvmRes");
        
        // Mapowanie metod CVM (Cardholder Verification Method)
        if (!string.IsNullOrWhiteSpace(cvmRes))
        {
            // Checked in order, PIN first, so a value that contains both "pin" and a signature
            // keyword maps to PIN.
            var cvmLower = cvmRes.ToLower();
            
            // PIN - karta EMV z PIN-em
            if (cvmLower.Contains("pin"))
                return AuthorizationMethod.PIN;
            
            // Signature - tradycyjny podpis
            if (cvmLower.Contains("podpis") || cvmLower.Contains("signature"))
                return AuthorizationMethod.Signature;
            
            // No verification - bezestykowa do limitu
            if (cvmLower.Contains("brak") || cvmLower.Contains("none") || cvmLower.Contains("no cvm"))
                return AuthorizationMethod.None;
        }

        // Fallback - sprawdź metodę płatności
        var cardType = GetVal(src, "cardType");
        var paymentMethod = GetVal(src, "paymentMethod");
        
        // BLIK zazwyczaj nie wymaga dodatkowego potwierdzenia
        if (string.Equals(cardType, "BLIK", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(paymentMethod, "blik", StringComparison.OrdinalIgnoreCase))
        {
            return AuthorizationMethod.None;
        }

        // Domyślnie bezestykowa = nie wymaga weryfikacji
        return AuthorizationMethod.None;
    }

    private CardReaderType MapReaderType(AdyenTerminalData src)
    {
        // Pobierz tryb wprowadzenia karty z danych terminala
        var posEntryMode = GetVal(src, "posEntryMode");
        
        if (!string.IsNullOrWhiteSpace(posEntryMode))
        {
            // The first keyword group that matches decides the result, in this order: contactless,
            // chip, swipe, barcode. Matching is by substring on the lower-cased text.
            var entryModeLower = posEntryMode.ToLower();
            
            // Zbliżeniowa (tap-to-pay)
            if (entryModeLower.Contains("zbliżeniowa") || 
                entryModeLower.Contains("contactless") || 
                entryModeLower.Contains("nfc"))
            {
                return zaltelin.Fiscalization.Abstractions.Enums.CardReaderType.Contactless;
            }
            
            // Chip (EMV) - z kontaktem do terminala
            if (entryModeLower.Contains("chip") || entryModeLower.Contains("icc"))
            {
                return zaltelin.Fiscalization.Abstractions.Enums.CardReaderType.Chip;
            }
            
            // Pasek magnetyczny - legacy
            if (entryModeLower.Contains("pasek") || entryModeLower.Contains("swipe") || entryModeLower.Contains("msr"))
            {
                return zaltelin.Fiscalization.Abstractions.Enums.CardReaderType.Swipe;
            }
            
            // Kod kreskowy
            if (entryModeLower.Contains("kod kreskowy") || entryModeLower.Contains("barcode"))
            {
                return zaltelin.Fiscalization.Abstractions.Enums.CardReaderType.Barcode;
            }
        }

        // Fallback na Unknown jeśli nie można określić
        return zaltelin.Fiscalization.Abstractions.Enums.CardReaderType.Unknown;
    }
}

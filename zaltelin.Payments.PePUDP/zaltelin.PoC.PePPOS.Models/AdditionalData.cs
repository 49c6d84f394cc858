/*
 * Holds one flat record of card and chip transaction fields and turns it into a single
 * comma-separated line. Nothing here parses, checks or converts the values, so formats, ranges and
 * missing data depend entirely on whatever fills the object. PepTerminalData embeds this text in
 * brackets when its AdditionalData is set.
 */
using zaltelin.Payments.PePUDP.Enums;
using System;

namespace zaltelin.PoC.PePPOS.Models
{
    public class AdditionalData
    {
        public int LP
        { get; set; }

        public string Tid
        { get; set; }

        /// <summary>
        /// Unset, this is DateTime.MinValue, and ToString prints it with the current culture's date
        /// format.
        /// </summary>
        public DateTime TransactionDate
        { get; set; }

        /// <summary>
        /// A raw int, unlike the TransactionType enum elsewhere, so ToString prints the bare
        /// number, such as 48, never a member name.
        /// </summary>
        public int TransactionType
        { get; set; }

        public int TransactionVerificationResult
        { get; set; }

        public long UnpredictableNumber
        { get; set; }

        /// <summary>
        /// Enum-typed: prints a member name such as Poland, or the bare number when nothing
        /// matches, so an unset field prints 0.
        /// </summary>
        public Country TerminalCountryCode
        { get; set; }

        /// <summary>
        /// Same rule as the country code: an unset value prints 0, since no currency member is
        /// zero.
        /// </summary>
        public Currency TransactionCurrencyCode
        { get; set; }

        public int ApplicationInterchangeProfile
        { get; set; }

        public int ApplicationTransactionCounter
        { get; set; }

        /// <summary>
        /// Decimal amounts print through the current culture, so 12.50 may appear as 12,50 under a
        /// culture using a comma separator.
        /// </summary>
        public decimal AmountAuthorized
        { get; set; }

        public decimal AmountOther
        { get; set; }

        public string CardholderVerificationMethod
        { get; set; }

        public string CryptogramInformationData
        { get; set; }

        public string ApplicationCryptogram
        { get; set; }

        public string IssuerApplicationData
        { get; set; }

        public string IssuerActionCodeDefault
        { get; set; }

        public string IssuerActionCodeDenial
        { get; set; }

        public string IssuerActionCodeOnline
        { get; set; }

        public string TerminalActionCodeDefault
        { get; set; }

        public string TerminalActionCodeDenial
        { get; set; }

        public string TerminalActionCodeOnline
        { get; set; }

        public string TransactionStatusInformation
        { get; set; }

        public string ApplicationIdentifier
        { get; set; }

        public string ApplicationLabel
        { get; set; }

        public decimal AvailableOfflineSpendAmount
        { get; set; }

        public string SignatureRequestFlag
        { get; set; }

        /// <summary>
        /// Printed as stored; this class applies no masking of its own.
        /// </summary>
        public string MaskedCardNumber
        { get; set; }

        public string BLIKRefNumber
        { get; set; }

        public string BLIKCodeType
        { get; set; }


        /// <summary>
        /// Chains plain concatenation in declaration order; a null string property adds only its
        /// label, so a missing Tid yields ", Tid ," with nothing between. Interpolated parts format
        /// numbers and dates with the current culture.
        /// </summary>
        public override string ToString()
        {
            return    $"LP {this.LP}" 
                    + ", Tid " + this.Tid
                    + $", TransactionDate {this.TransactionDate}"
                    + $", TransactionType {this.TransactionType}"
                    + $", TransactionVerificationResult {this.TransactionVerificationResult}"
                    + $", UnpredictableNumber {this.UnpredictableNumber}"
                    + $", TerminalCountryCode {this.TerminalCountryCode}"
                    + $", TransactionCurrencyCode {this.TransactionCurrencyCode}"
                    + $", ApplicationInterchangeProfile {this.ApplicationInterchangeProfile}"
                    + $", ApplicationTransactionCounter {this.ApplicationTransactionCounter}"
                    + $", AmountAuthorized {this.AmountAuthorized}"
                    + $", AmountOther {this.AmountOther}"
                    + ", CardholderVerificationMethod " + CardholderVerificationMethod
                    + ", CryptogramInformationData " + CryptogramInformationData
                    + ", ApplicationCryptogram " + ApplicationCryptogram
                    + ", IssuerApplicationData " + IssuerApplicationData
                    + ", IssuerActionCodeDefault " + IssuerActionCodeDefault
                    + ", IssuerActionCodeDenial " + IssuerActionCodeDenial
                    + ", IssuerActionCodeOnline " + IssuerActionCodeOnline
                    + ", TerminalActionCodeDefault " + TerminalActionCodeDefault
                    + ", TerminalActionCodeDenial " + TerminalActionCodeDenial
                    + ", TerminalActionCodeOnline " + TerminalActionCodeOnline
                    + ", TransactionStatusInformation " + TransactionStatusInformation
                    + ", ApplicationIdentifier " + ApplicationIdentifier
                    + ", ApplicationLabel " + ApplicationLabel
                    + $", AvailableOfflineSpendAmount {this.AvailableOfflineSpendAmount}"
                    + ", SignatureRequestFlag " + SignatureRequestFlag
                    + ", MaskedCardNumber " + MaskedCardNumber
                    + ", BLIKRefNumber " + BLIKRefNumber
                    + ", BLIKCodeType " + BLIKCodeType;
        }

    }
}

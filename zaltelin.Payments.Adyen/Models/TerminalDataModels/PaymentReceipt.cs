/*
 * One receipt from the terminal: its content, its document qualifier, and its print and signature
 * flags. The content can be a predefined reference, text lines, XHTML bytes or a barcode, with
 * OutputFormat naming the format. Nothing here limits how many of these are filled.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PaymentReceipt
{
    public PaymentOutputContent OutputContent;
    public AdyenDocumentQualifierType DocumentQualifier;
    public bool? integratedPrintFlag;
    public bool? RequiredSignatureFlag;

    public class PaymentOutputContent
    {
        public PaymentPredefinedContent PredefinedContent;
        public List<PaymentOutputText> OutputTexts;
        /// <summary>
        /// Raw bytes rather than a string, so callers must decode them before display.
        /// </summary>
        public byte[] OutputXHTML;
        public PaymentOutputBarcode OutputBarcode;
        public AdyenOutputFormatType OutputFormat;

        public class PaymentOutputBarcode
        {
            /// <summary>
            /// Nullable, so a barcode with no type reads as null rather than as the enum's first
            /// value.
            /// </summary>
            public AdyenBarcodeType? BarcodeType;
            public string BarcodeValue;
        }
    }

    public class PaymentPredefinedContent
    {
        public string ReferenceID;
        public string Language;
    }

    /// <summary>
    /// One text line. The style enums are non-nullable and start at their zero values, so read each
    /// one with its ...Specified flag.
    /// </summary>
    public class PaymentOutputText
    {
        public int? CharacterSet;
        public string Font;
        public int? StartRow;
        public int? StartColumn;
        public AdyenColorType Color;
        public bool? ColorSpecified;
        public AdyenCharacterWidthType CharacterWidth;
        public bool? CharacterWidthSpecified;
        public AdyenCharacterHeightType CharacterHeight;
        public bool? CharacterHeightSpecified;
        public AdyenCharacterStyleType CharacterStyle;
        public bool? CharacterStyleSpecified;
        public AdyenAlignmentType Alignment;
        public bool? AlignmentSpecified;
        /// <summary>
        /// Every new instance starts with this set to true, while the other nullable fields here
        /// start as null.
        /// </summary>
        public bool? EndOfLineFlag = true;
        public string Text;
        public string TextName;
        public string TextValue;
        public string TextKey;
    }
}

 /*
  * Gathers the data of one terminal exchange: header fields for operation, job, phase and
  * completion status, plus optional nested records for dialogs, progress, completion, report
  * header and extra card data. Only nested records that are non-null appear in ToString, so the
  * printed line shows which parts were filled.
  */
 using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.PePUDP.Enums;

namespace zaltelin.PoC.PePPOS.Models
{
    public class PepTerminalData : ITerminalData
    {

        public OperationType OperationType
        { get; set; }

        public JobIdentifier JobIdentifier
        { get; set; }

        public TransactionPhase TransactionPhase
        { get; set; }

        public TransactionCompletionStatus TransactionCompletionType
        { get; set; }

        public string TID
        { get; set; }

        /// <summary>
        /// Nothing here compares CheckSum with CalculatedCheckSum or derives IsValid from them;
        /// whoever fills the object must set all three.
        /// </summary>
        public byte CheckSum
        { get; set; }

        public byte CalculatedCheckSum
        { get; set; }

        public bool IsValid
        { get; set; }

        public CashierDialog CashierDialogData
        { get; set; }

        public CashierDialogResult CashierDialogResultData
        { get; set; }

        public ProgressInformation ProgressInformationData
        { get; set; }

        public TransactionCompletion TransactionCompletionData
        { get; set; }

        /// <summary>
        /// Shares the TransactionCompletion type with TransactionCompletionData, so both hold the
        /// same set of fields.
        /// </summary>
        public TransactionCompletion RaportData
        { get; set; }

        public RaportHeader RaportHeaderData
        { get; set; }

        public AdditionalData AdditionalData
        { get; set; }


        /// <summary>
        /// Always prints the six header fields, then appends each nested record in square brackets
        /// only when it is non-null, in a fixed order. For example, with only
        /// CashierDialogResultData set, the text ends with ", CashierDialogResultData [DialogId
        /// ..., DialogType ..., CashierChoice ...]". Unset enum headers print 0, since none of
        /// their members is zero.
        /// </summary>
        public override string ToString()
        {
            string result = $"Operacja {OperationType}" +
                            $", JobIdentifier {JobIdentifier}" +
                            $", TransactionPhase {TransactionPhase}" +
                            $", TransactionCompletionType {TransactionCompletionType}" +
                            ", TID " + TID +
                            $", IsValid {IsValid}";

            if (this.CashierDialogData != null)
            {
                result += $", CashierDialogData [{this.CashierDialogData}]";
            }
            if (CashierDialogResultData != null)
            {
                result += $", CashierDialogResultData [{this.CashierDialogResultData}]";
            }
            if (ProgressInformationData != null)
            {
                result += $", ProgressInformationData [{this.ProgressInformationData}]";
            }
            if (TransactionCompletionData != null)
            {
                result += $", TransactionCompletionData [{this.TransactionCompletionData}]";
            }
            if (RaportHeaderData != null)
            {
                result += $", RaportHeaderData [{this.RaportHeaderData}]";
            }
            if (AdditionalData != null)
            {
                result += $", AdditionalData [{this.AdditionalData}]";
            }

            return result;
        }
    }
}

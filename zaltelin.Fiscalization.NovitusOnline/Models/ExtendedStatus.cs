/*
 * Holds the printer's extended status: the last error, print and receipt counters, and a flag byte
 * array whose bits are exposed as named boolean states. Setting Flags rebuilds the BitArray. Every
 * state reads false unless the array has exactly 32 bits, that is four bytes.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace zaltelin.Fiscalization.NovitusOnline.Models;

public class ExtendedStatus
{
    private byte[] flags;
    private BitArray bits;

    public int LastError { get; set; }
    public int LastPrintNumber { get; set; }
    public int LastReceiptNumber { get; set; }

    public byte[] Flags
    {
        get
        {
            return flags;
        }
        set
        {
            flags = value;
            // BitArray numbers bits from the least significant bit of each byte. So bits[0] is the
            // low bit of the first byte, bits[7] its high bit, and bits[31] the high bit of the
            // fourth byte.
            bits = new BitArray(value);
        }
    }

    public bool ProcessingCommandsDisabled => bits.Count == 32 && bits[7];
    public bool DailyReportInProgress => bits.Count == 32 && bits[6];
    public bool SynchronousElectronicJournalVerificationInProgress => bits.Count == 32 && bits[5];
    public bool AwaitingUserInteraction => bits.Count == 32 && bits[4];
    public bool PrinterInMenu => bits.Count == 32 && bits[3];
    public bool PaperOut => bits.Count == 32 && bits[2];
    public bool PrintingMechanismError => bits.Count == 32 && bits[1];
    public bool PrinterCoverOpen => bits.Count == 32 && bits[0];
    public bool LastCommandFailed => bits.Count == 32 && bits[15];
    public bool TransactionModeActive => bits.Count == 32 && bits[23];
    public bool AdditionalReceiptLinesMode => bits.Count == 32 && bits[22];
    public bool PrintingInProgress => bits.Count == 32 && bits[31];
    public bool PaperRunningLow => bits.Count == 32 && bits[30];
}

/*
 * Contract for building terminal request strings and for framing them into bytes. PrepareContent's
 * optional arguments add tags only when they are non-null. PrepareMifareCardRead defaults to
 * sector 10, KeyA and a twelve-F key.
 */
using zaltelin.Payments.PePUDP.Enums;
using zaltelin.Payments.PePUDP.Exceptions;

namespace zaltelin.Payments.PePUDP.Services
{
    public interface IPepTransactionContentService
    {
        byte[] PrepareMessage(string data);
        string PrepareContent(TransactionType transactionType, decimal value, string transactionGuid = null, int? operatorCode = null, string paymentTitle = null, int? STANNumber = null, string POSData = null);
        string PrepareTest();
        string PrepareMifareCardRead(int sector = 10, MifareKey mifareKey = MifareKey.KeyA, string sectorKey = "FFFFFFFFFFFF");
        string PrepareTransactionCancel();
    }
}

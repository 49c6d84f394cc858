using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using zaltelin.Payments.eService.Services;

using zaltelin.Payments.eService;
using zaltelin.Payments.eService.Enums;
using zaltelin.Payments.eService.Exceptions;

namespace zaltelin.Payments.eService.Services
{
    public class EServiceTransactionContentService : IEServiceTransactionContentService
    {
        readonly ASCIIEncoding encoding;

        public EServiceTransactionContentService()
        {
            encoding = new ASCIIEncoding();
        }


        #region Public methods

        /// <summary>
        /// Frames a command string as STX, the ASCII payload, ETX and a one-byte XOR checksum. An
        /// empty string yields STX, ETX and a checksum of 3.
        /// </summary>
        public byte[] PrepareMessage(string data)
        {
            // ASCIIEncoding turns any character above 0x7F into '?', so Polish letters are sent
            // and checksummed as '?'. A null string throws ArgumentNullException.
            byte[] encodedData = encoding.GetBytes(data);

            List<byte> allBytesList = new List<byte>();
            allBytesList.Add(ConstFlags.STX);
            allBytesList.AddRange(encodedData);
            allBytesList.Add(ConstFlags.ETX);
            // The checksum starts from 3, not 0, and XORs only the data bytes; STX and ETX are not
            // folded in. For data "12" (0x31, 0x32), 3 ^ 0x31 ^ 0x32 = 0x00, so the frame is STX
            // '1' '2' ETX 0x00.
            BitArray bits = new BitArray(new byte[] {3});

            for (int i = 0; i < encodedData.Length; i++)
            {
                // Xor changes the bits in place and returns the same instance, so the result
                // accumulates across bytes.
                bits = bits.Xor(new BitArray(new byte[] { encodedData[i] }));
            }

            // A BitArray built from one byte always has 8 bits, so the length check in
            // convertToByte holds here.
            allBytesList.Add(convertToByte(bits));

            return allBytesList.ToArray();
        }

        #endregion


        #region Commands

        /// <summary>
        /// Rozpoczyna transakcję na terminalu EFT
        /// </summary>
        /// <param name="command">Wysyłana komenda <see cref="JobIdentifier.TransactionBeginning"/></param>
        /// <param name="type">Typ transakcji <see cref="TransactionType"/></param>
        /// <param name="value">Kwota transakcji</param>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <param name="transactionTitle">Listę pól wymaganych podczas transakcji. Parametr opcjonalny, jeżeli `null` na terminalu zostanie zakonfigurowana domyślne pola</param>
        /// <returns>Dane zapisane do wysłania na terminal EFT</returns>
        public string PrepareTransaction(JobIdentifier command, TransactionType type, decimal value, string cashRegisterNumber = "1", string transactionTitle = null)
        {
            // Every command starts with its numeric JobIdentifier value, then FS, then the
            // register number.
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)command).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);

            // Type, amount and title are sent only for TransactionBeginning. Other commands get
            // just the command number and register number.
            if (command == JobIdentifier.TransactionBeginning)
            {
                stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
                stringBuilder.Append(((int)type).ToString());

                if (hasMoreThanNDecimals(value, 2))
                {
                    throw new PaymentAmmountException("Wartość nie może mieć więcej niż 2 miejsca po przecinku!");
                }

                // The decimal check above guarantees value * 100 is whole, so nothing is rounded;
                // 12.34 becomes 1234. Amounts beyond int range throw OverflowException here,
                // before the length check.
                var valueAfterCorrection = Convert.ToInt32(value * 100);

                var valueString = valueAfterCorrection.ToString();

                // Eight characters allow up to 99999999, i.e. 999 999,99 zł. The length includes a
                // minus sign when present.
                if (valueString.Length > 8)
                {
                    throw new PaymentAmmountException("Maksymalna wartość obsługiwana przez terminal to 999 999,99 zł");
                }

                stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
                stringBuilder.Append(valueString);

                // An empty title is treated like null, and both its separator and field are left
                // out.
                if (!string.IsNullOrEmpty(transactionTitle))
                {
                    stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
                    stringBuilder.Append(transactionTitle);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Pobiera dane transakcji z transakcyjnego dziennika terminala EFT
        /// </summary>
        /// <param name="desiredTransactionIndex">Numer odczytywanej transakcji. Może mieć dowolną wartość większą od 1, powinien nie przekraczać liczby zapisanych w urządzeniu transakcji.</param>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns>Dane zapisane do wysłania na terminal EFT</returns>
        public string LastTransactionData(string desiredTransactionIndex = "1", string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.LastTransactionDataRead).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            // The index string is appended verbatim, with no validation.
            stringBuilder.Append(desiredTransactionIndex);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Odczytanie statusu terminala EFT
        /// </summary>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string TerminalStatusRead(string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.StatusRead).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Konveruje tablicę bitów na pojedynczy bajt
        /// </summary>
        /// <param name="bits">Tablica bitów do konwersji</param>
        /// <returns>Bajt z przekonwertowanych danych</returns>
        private byte convertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            // CopyTo puts bit 0 into the lowest bit, so this returns the byte the bits were built
            // from.
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// Sprawdza czy dane zawiera wartość po przecinku
        /// </summary>
        /// <param name="d">Wartość do sprawdzenia</param>
        /// <param name="n">Liczba miejsc po przecinku</param>
        /// <returns></returns>
        private bool hasMoreThanNDecimals(decimal d, int n)
        {
            // Math.Pow(10, 2) casts to exactly 100. 1.005 gives 100.5 with remainder 0.5, so it is
            // rejected. 1.500 gives 150.000 with remainder 0, so trailing zeros pass.
            return !((d * (decimal)(Math.Pow(10, n))) % 1 == 0);
        }

        /// <summary>
        /// Pobiera livewiev byczy z terminala EFT
        /// </summary>
        /// <param name="transactoionIndex">Index transakcji</param>
        /// <param name="cashRegisterNumber">Numer logiczny urządzenia EFT</param>
        /// <returns>Dane zapisane do wysłania na terminal EFT</returns>
        public string ReadBatchData(int transactoionIndex = 1, string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.TransactionAnalysisDetails).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(transactoionIndex.ToString());

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Wysłanie komendy zakończenia transakcji, gdy terminal działa w trybie ręcznego zatwierdzania
        /// </summary>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string TransactionEnd(string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.TransactionEnd).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Odczytanie sumarycznego raportu z bieżącego dnia
        /// </summary>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string BatchSummary(string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.SummaryReport).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            // This is a fixed trailing field that callers cannot change.
            // TransactionReportAnalysisGenerate sends the same value.
            stringBuilder.Append("00");

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Odczytanie statusu terminala EFT oraz zamknięcie bieżącego dnia w terminalu.
        /// </summary>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string Reconciliation(string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.Reconciliation).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(31.ToString());

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Odczytanie informacji dotyczącej statusu generacji transakcji znajdującej się aktualnie w buforze.
        /// </summary>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string TransactionReportAnalysisGenerate(string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.TransactionReport).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append("00");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Odczytanie informacji dotyczącej transakcji z listy wygenerowanych.
        /// </summary>
        /// <param name="transactoionIndex">Index transakcji</param>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string TransactionReportCardsetsTransactions(int transactoionIndex = 1, string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.TransactionAnalysis).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(transactoionIndex.ToString());

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Odczytanie informacji dotyczącej ilości wygenerowanych transakcji.
        /// </summary>
        /// <param name="cashRegisterNumber">Numer logiczny kasy</param>
        /// <returns></returns>
        public string TransactionReportTotalSummary(string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.TransactionAnalysisSummary).ToString());

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Sprawdza czy podpis został zweryfikowany
        /// </summary>
        /// <param name="sequencePromptNumber">Ostatni sequence prompr number z komendy odpowiadzialnej za tryb z podpisem</param>
        /// <param name="isSignWeryfied">Czy uzytkownik zweryfikował podpis</param>
        /// <param name="cashRegisterNumber">Numer kasy rózny od 9</param>
        /// <returns></returns>
        public string DataInput(int sequencePromptNumber, bool isSignWeryfied, string cashRegisterNumber = "1")
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(((int)JobIdentifier.DataInput).ToString());
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
            stringBuilder.Append(cashRegisterNumber);
            stringBuilder.Append(Convert.ToChar(ConstFlags.FS));

            // Both branches send the prompt number and a separator; only the final two-character
            // marker differs.
            if (isSignWeryfied)
            {
                stringBuilder.Append(sequencePromptNumber.ToString());
                stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
                // "\\n" is a backslash followed by 'n', two characters, not a newline. The same
                // holds for "\\e" below.
                stringBuilder.Append("\\n");
            }
            else
            {
                stringBuilder.Append(sequencePromptNumber.ToString());
                stringBuilder.Append(Convert.ToChar(ConstFlags.FS));
                stringBuilder.Append("\\e");
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}

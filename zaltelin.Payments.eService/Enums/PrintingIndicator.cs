namespace zaltelin.Payments.eService.Enums
{
    /// <summary>
    /// Wskaźnik wydruku (pole 23 danych transakcji): 0 - terminal nie drukuje potwierdzenia, drukuje je kasa
    /// </summary>
    public enum PrintingIndicator
    {
        /// <summary>
        /// The parser stores field 23 as a plain int, and an empty field gives 0.
        /// </summary>
        NotPrintableTransaction = 0
    }
}

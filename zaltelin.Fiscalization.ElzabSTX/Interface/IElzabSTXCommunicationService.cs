namespace zaltelin.Fiscalization.ElzabSTX.Interface
{
    /// <summary>Kanał komunikacji z drukarką Elzab (protokół STX).</summary>
    public interface IElzabSTXCommunicationService : IDisposable
    {
        bool IsConnected { get; }

        /// <summary>
        /// Returns the printer's response frame as text. Null or empty is treated by callers as no
        /// response.
        /// </summary>
        string SendData(byte[] data);
    }
}

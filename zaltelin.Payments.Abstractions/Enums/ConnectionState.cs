namespace zaltelin.Payments.Abstractions.Enums
{
    public enum ConnectionState
    {
        /// <summary>
        /// Aliases share values, so a switch cannot have separate cases for Closed and
        /// Disconnected, and ToString may print either name.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
        // nazwy stanów z różnych wersji sterowników: te same stany, te same wartości
        Closed = Disconnected, Idle = Disconnected,
        Initialising = Connecting, Initializing = Connecting,
        Open = Connected, Completed = Connected
    }
}

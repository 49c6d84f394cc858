namespace zaltelin.Payments.Abstractions.Enums
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}

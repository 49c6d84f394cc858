namespace zaltelin.Payments.Abstractions.Interfaces
{
    /// <summary>Dane zwrócone przez terminal (każdy sterownik ma własny model)</summary>
    public interface ITerminalData { }
}

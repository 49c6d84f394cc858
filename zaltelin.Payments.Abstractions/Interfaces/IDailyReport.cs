namespace zaltelin.Payments.Abstractions.Interfaces
{
    /// <summary>Raport dobowy terminala (każdy sterownik ma własny model)</summary>
    public interface IDailyReport { }
}

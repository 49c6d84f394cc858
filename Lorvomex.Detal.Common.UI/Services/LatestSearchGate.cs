/*
 * Keeps only the most recent search alive. Each Begin cancels the token handed out by the previous
 * Begin and raises a sequence number. A LatestSearchScope then checks whether its number is still
 * the latest and its token not canceled. After Dispose, every scope reports it is not current.
 */
namespace Lorvomex.Detal.Common.UI.Services;

public sealed class LatestSearchGate : IDisposable
{
    private readonly object syncRoot = new();
    private CancellationTokenSource currentCancellationTokenSource = new();

    private int currentSequence;
    private bool isDisposed;

    public LatestSearchScope Begin()
    {
        lock (syncRoot)
        {
            if (isDisposed)
            {
                // After disposal the scope has no gate and an already-canceled token, so its
                // IsCurrent is false.
                return new LatestSearchScope(null, 0, new CancellationToken(true));
            }

            currentSequence++;
            // Canceling before replacing the source signals the older search to stop. Disposing it
            // frees the old source, since only the new one is kept.
            currentCancellationTokenSource.Cancel();
            currentCancellationTokenSource.Dispose();
            currentCancellationTokenSource = new CancellationTokenSource();

            return new LatestSearchScope(this, currentSequence, currentCancellationTokenSource.Token);
        }
    }

    public bool IsCurrent(int sequence)
    {
        lock (syncRoot)
        {
            return !isDisposed && sequence == currentSequence;
        }
    }

    public void Dispose()
    {
        lock (syncRoot)
        {
            if (isDisposed)
                return;

            isDisposed = true;
            currentCancellationTokenSource.Cancel();
            currentCancellationTokenSource.Dispose();
        }
    }
}

public readonly struct LatestSearchScope(LatestSearchGate? gate, int sequence, CancellationToken token)
{
    public CancellationToken Token { get; } = token;
    /// <summary>
    /// Needs all three checks. The scope still belongs to a gate, no later Begin has run, and its
    /// token has not been canceled.
    /// </summary>
    public bool IsCurrent => gate is not null && gate.IsCurrent(sequence) && !Token.IsCancellationRequested;
}

namespace Lorvomex.Detal.Common.UI;

/// <summary>IProgress, który zgłasza postęp od razu w wątku wywołującym (bez SynchronizationContext, jak Progress&lt;T&gt;).</summary>
public class SynchronousProgress<T> : IProgress<T>
{
    public event EventHandler<T>? ProgressChanged;

    /// <summary>
    /// Handlers run inline. An exception thrown by a handler reaches the caller of Report.
    /// </summary>
    public void Report(T value) => ProgressChanged?.Invoke(this, value);
}

namespace zaltelin.Fiscalization.NovitusOnline.Interface;

/// <summary>Kanał komunikacji z drukarką Novitus.</summary>
public interface INovitusCommunicationsService : IDisposable
{
    bool IsConnected { get; }

    /// <summary>
    /// Sends one prepared frame and returns the reply text, or null.
    /// </summary>
    string SendData(byte[] data);
}

// Stands in for Brimeto.Ssi.Interfaces (Brimeto sensor SDK): states shared by the features.
namespace Brimeto.Ssi.Interfaces
{
    /// <summary>Streaming state of a feature. The drivers spell some states differently; both spellings are the same value.</summary>
    public enum StreamingState
    {
        Stopped,
        Requested,
        Streaming,
        StopRequested,
        NotStreaming = Stopped,
        Starting = Requested,
        Started = Streaming,
        Stopping = StopRequested,
    }

    public enum Parity
    {
    }
}

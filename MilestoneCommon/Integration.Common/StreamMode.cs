namespace Integration.Common
{
    /// <summary>
    /// What a video viewer is showing: the live stream (where it starts) or recorded footage.
    /// </summary>
    public enum StreamMode
    {
        /// <summary>
        /// First value and so the default, which is why a new viewer starts in live mode.
        /// </summary>
        StreamLive,
        StreamPlayback
    }
}

using Obrotec.Device.Discovery;

namespace RalroTia.SwdCamera.Models
{
    /// <summary>
    /// Pair of the stream state and the geometry.
    /// </summary>
    public class StreamInfo
    {
        /// <summary>
        /// Width and height are kept only for a started stream; any other state forces both to 0,
        /// whatever was passed.
        /// </summary>
        public StreamInfo(StreamState state, uint width, uint height)
        {
            State = state;
            // A stopped stream built with 1920 by 1080 still reports width 0.
            Width = state == StreamState.Started ? width : 0;
            Height = state == StreamState.Started ? height : 0;
        }

        /// <summary>
        /// Indicates whether the video and audio streams are stopped or started.
        /// </summary>
        public StreamState State { get; private set; }

        /// <summary>
        /// Current video stream width. Returned 0 in case of stopped stream.
        /// <remarks>
        /// When the video stream is on, no matter that the audio only stream is set this parameter shows
        /// actual video stream resolution.
        /// </remarks>
        /// </summary>
        public uint Width { get; private set; }

        /// <summary>
        /// Current video stream height. Returned 0 in case of stopped stream.
        /// <remarks>
        /// When the video stream is on, no matter that the audio only stream is set this parameter shows
        /// actual video stream resolution.
        /// </remarks>
        /// </summary>
        public uint Height { get; private set; }

        public override string ToString()
        {
            // Geometry is left out of the text for a non-started stream since it is always 0
            // there.
            if (State != StreamState.Started)
                return $"{State}";
            return $"{State} (width={Width}, height={Height})";
        }
    }
}

using System;
using RtspClientSharp.RawFrames;

namespace RalroTia.Models;
/// <summary>
/// Information about video frames.
/// </summary>
public class VideoFrame(RawFrame rawFrame, uint width, uint height)
{
    private readonly RawFrame _rawFrame = rawFrame;

    /// <summary>
    /// The width property.
    /// </summary>
    public uint Width { get; private set; } = width;

    /// <summary>
    /// The height property.
    /// </summary>
    public uint Height { get; private set; } = height;

    /// <summary>
    /// Get the frame buffer as a byte array. Please use fast/synchronous APIs.
    /// </summary>
    public byte[] CurrentSegment()
    {
        var segment = _rawFrame.FrameSegment;
        // A segment with no backing array yields an empty array rather than null.
        if (segment.Array == null)
        {
            return Array.Empty<byte>();
        }
        // A segment spanning the whole backing array is returned without copying, so callers share
        // the frame's buffer and must not hold or modify it.
        if (segment.Offset == 0 && segment.Count == segment.Array.Length)
        {
            return segment.Array;
        }
        // Otherwise only the segment's bytes are copied, e.g. offset 16 and count 100 give a new
        // 100-byte array.
        var copy = new byte[segment.Count];
        Array.Copy(segment.Array, segment.Offset, copy, 0, segment.Count);
        return copy;
    }
}

/*
 * Contract for loading JPEG frame files by name pattern from a folder and returning them as byte
 * segments by source type and size.
 */
using System;
using System.Threading.Tasks;
using RalroTia.Models;

namespace RalroTia.VideoStreaming;

public interface IJpegVideoFrameLoader
{
    ArraySegment<byte>[] GetFrames(JpegFileSourceType fileSourceType, uint width, uint height);

    Task Load(string framePath, string filePattern = "main_*.jpg");
}

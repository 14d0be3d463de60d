using RalroTia.Models;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace RalroTia.VideoStreaming;

/// <summary>
/// Loads JPEG image files from a folder to be used as video frames.
/// </summary>
/// <remarks>
/// The video frame images must have 0.1 MB file size maximum.
/// The following file name pattern is recommended for test frames:
/// <c>main_{width}x{height}_{frame}.jpg</c>
/// </remarks>
public class JpegVideoFrameLoader : IJpegVideoFrameLoader
{
    /// <summary>
    /// Files larger than 102,400 bytes (100 * 1024) are skipped at load time, so a 100 KB frame
    /// passes and one byte more does not.
    /// </summary>
    public const int MaxFrameFileSize = 100 * 1024; // 0.1 MB
    /// <summary>
    /// Caps how many files one Load call reads into memory; files beyond this count are counted as
    /// discarded in the load warning.
    /// </summary>
    public const int MaxFramesToLoad = 1024;

    private readonly ILogger<JpegVideoFrameLoader> _logger;

    // Dictionary item value is ArraySegment<byte> (and not byte[]) because on IJpegVideoFrameLoader.GetFrames()
    // we select the Value from KeyValuePair<string, ArraySegment<byte>> - not Value.Array which would be byte[].
    private readonly Dictionary<string, ArraySegment<byte>> _frameData;
    /// <summary>
    /// _load is set before reading starts and _loaded only after all files are read, so GetFrames
    /// returns nothing while a load is still in progress or after it threw midway.
    /// </summary>
    private bool _load, _loaded;

    public JpegVideoFrameLoader(ILogger<JpegVideoFrameLoader>? logger = null)
    {
        _logger = logger ?? LogFactory.CreateLogger<JpegVideoFrameLoader>();
        _frameData = [];
    }

    /// <summary>
    /// Gets all available video frames as an array of images in JPEG frame.
    /// </summary>
    /// <remarks>
    /// The returned images are based on matching width and height, and optionally the fileSourceType.
    /// If the specified dimension frame files are not present, the <c>main</c> files will be returned.
    /// </remarks>
    /// <param name="fileSourceType">JPEG file source type: <c>main</c>, <c>spec1</c> or <c>spec2</c></param>
    /// <param name="width">Specific video frame width</param>
    /// <param name="height">Specific video frame height</param>
    /// <returns>All JPEG video frames of the specified frame size and within the MaxFrameFileSize file size limit</returns>
    public ArraySegment<byte>[] GetFrames(JpegFileSourceType fileSourceType, uint width, uint height)
    {
        // An empty result here means either Load has not finished or no file matched the size and
        // count limits.
        if (!_loaded || _frameData.Count == 0)
        {
            _logger.LogWarning("No JPEG video frames were found. Frame loading not complete?");
            return [];
        }

        // This pattern should be used and expected from production JPEG video files (if these are ever to be supported)
        string defaultPattern = $"main_{width}x{height}_";

        // However, pre-drivers 9.0.0 used a different file name pattern, so let's check for those first
        string filePattern = defaultPattern;
        // Any source type other than main inserts its lowercase enum name after "main_", e.g.
        // spec1 at 640x480 gives "main_spec1_640x480_".
        if (fileSourceType != JpegFileSourceType.main)
        {
            string filePatternFileSourceType = fileSourceType.ToString().ToLowerInvariant();
            filePattern = $"main_{filePatternFileSourceType}_{width}x{height}_";
        }

        // Keys are bare file names, so the prefix match ignores the folder and compares
        // case-sensitively.
        var resultList = _frameData
            .Where(f => f.Key.StartsWith(filePattern, StringComparison.Ordinal))
            .ToList();

        // Fallback 1: Except 'spec' file source types, fallback to default 'main' frame files?
        if (resultList.Count == 0)
        {
            _logger.LogWarning("No JPEG video frames with pattern '{FilePattern}' were found.", filePattern + "*.jpg");

            // The fallback uses the main pattern; for the main type this repeats the same query
            // and still returns an empty array when nothing matches.
            resultList = _frameData
                .Where(f => f.Key.StartsWith(defaultPattern, StringComparison.Ordinal))
                .ToList();
        }

        // Ordinal-free default ordering of file names decides frame order, so frame numbers need
        // equal digit counts (e.g. 002 before 010) to play in sequence.
        return [.. resultList.OrderBy(f => f.Key).Select(f => f.Value)];
    }

    /// <summary>
    /// Loads JPEG files from a path to be used as video frames.
    /// </summary>
    /// <remarks>
    /// Frame images above the MaxFrameFileSize - by default 0.1MB - are discarded.
    /// Only MaxFramesToLoad number of files are loaded (by default max 1024) - the rest are discarded.
    /// </remarks>
    /// <param name="framePath">Directory where the frame files are located</param>
    public async Task Load(string framePath, string filePattern = "main_*.jpg")
    {
        _logger.LogDebug("Loading JPEG video frames using pattern '{FilePattern}'.", filePattern);

        // Throws if framePath does not exist; this happens before _load is set, so a retry remains
        // possible.
        var frameFilePaths = Directory.GetFiles(framePath, filePattern);
        // Lazy query: the file sizes are read only when allowedFrameFiles is enumerated inside the
        // load loop.
        var frameFiles = frameFilePaths
            .Select(f => new FileInfo(f))
            .Where(f => f.Length <= MaxFrameFileSize);

        // Try (fail safe) to not fill memory with too many files/frames
        var allowedFrameFiles = frameFiles.Take(MaxFramesToLoad);

        // A second call throws even if the first found no files, so the frame set cannot be
        // reloaded on the same instance.
        if (!_load)
        {
            _load = true;
            _frameData.Clear();

            foreach (var frameFile in allowedFrameFiles)
            {
                byte[] frameImageBytes = await File.ReadAllBytesAsync(frameFile.FullName);
                // File names within one directory are unique, so Add does not meet duplicate keys.
                _frameData.Add(frameFile.Name, frameImageBytes);
            }

            _loaded = true;
        }
        else
        {
            throw new InvalidOperationException("Load should only be called once.");
        }

        int frameDataSizeInBytes = _frameData.Sum(f => f.Value.Count);
        _logger.LogInformation("Loaded {FileCount} JPEG video frames with a total size of {FileSize} KB.", _frameData.Count, Math.Round(frameDataSizeInBytes / 1024.0));

        // Counts both oversized files and files beyond MaxFramesToLoad, e.g. 1,030 matches with 4
        // oversized gives 1,026 under the cap, 1,024 loaded, 6 discarded.
        var discardedCount = frameFilePaths.Length - _frameData.Count;
        if (discardedCount > 0)
        {
            _logger.LogWarning("{DiscardedCount} of {TotalCount} JPEG video frames were discarded during load.", discardedCount, frameFilePaths.Length);
        }
    }
}

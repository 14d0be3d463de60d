using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CydaRix.WindowsMtrService.Domain.Obrotec;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// REST surface for Obrotec camera operations, keyed by the camera's
/// <c>serialNumber</c> (see <see cref="ObrotecDeviceInfo"/>).
/// </summary>
/// <remarks>
/// All endpoints require an authorized caller.
/// </remarks>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ObrotecController : ControllerBase
{
    private readonly IObrotecService _obrotecService;
    private readonly ILogger<ObrotecController> _logger;

    public ObrotecController(IObrotecService obrotecService, ILogger<ObrotecController> logger)
    {
        _obrotecService = obrotecService;
        _logger = logger;
    }

    /// <summary>Lists every Obrotec-managed UVC device currently attached.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<ObrotecDeviceInfo>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ListDevices(CancellationToken ct)
    {
        // An empty list returns 200 with an empty array, not 404.
        IReadOnlyList<ObrotecDeviceInfo> devices = await _obrotecService.ListDevicesAsync(ct);
        return Ok(devices);
    }

    /// <summary>
    /// Returns the device snapshot for the given Obrotec camera
    /// serial. <c>400</c> on a malformed serial, <c>404</c> when the
    /// serial is not found.
    /// </summary>
    [HttpGet("{serial}")]
    [ProducesResponseType(typeof(ObrotecDeviceInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetDeviceInfo(string serial, CancellationToken ct)
    {
        // The normalized serial replaces the route value, so lookups, log messages and responses
        // all use the normalized form.
        if (!RequireSerial(serial, out serial, out var error))
        {
            return error!;
        }

        var info = await _obrotecService.GetDeviceInfoAsync(serial, ct);
        return info is null ? NotFoundForSerial(serial) : Ok(info);
    }

    /// <summary>
    /// Reads the camera's stream status. <c>404</c> on an
    /// unknown serial, <c>502</c> if the camera rejected or did not respond.
    /// </summary>
    [HttpGet("{serial}/stream-status")]
    [ProducesResponseType(typeof(ObrotecStreamStatus), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<IActionResult> GetStreamStatus(string serial, CancellationToken ct)
    {
        if (!RequireSerial(serial, out serial, out var error))
        {
            return error!;
        }

        try
        {
            var status = await _obrotecService.GetStreamStatusAsync(serial, ct);
            return status is null ? NotFoundForSerial(serial) : Ok(status);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning(ex,
                "GetStreamStatus failed for Obrotec serial {Serial}",
                ObrotecService.SanitizeForLog(serial));
            // The detail field passes the exception message straight through to the caller.
            return StatusCode(StatusCodes.Status502BadGateway, new
            {
                error = $"Stream status of camera '{ObrotecService.SanitizeForLog(serial)}' failed",
                detail = ex.Message
            });
        }
    }

    /// <summary>
    /// Tells a single Obrotec camera (by serial) to reboot. <c>404</c> when
    /// the serial is not present; <c>502</c> when the camera rejected the
    /// request; <c>200</c> when the camera accepted the reboot.
    /// </summary>
    [HttpPost("{serial}/reboot")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<IActionResult> Reboot(string serial, CancellationToken ct)
    {
        if (!RequireSerial(serial, out serial, out var error))
        {
            return error!;
        }

        // The serial is checked for presence before the reboot command is sent, so an unknown
        // camera gets 404 and no reboot is attempted.
        var info = await _obrotecService.GetDeviceInfoAsync(serial, ct);
        if (info is null)
        {
            return NotFoundForSerial(serial);
        }

        var result = await _obrotecService.RebootAsync(serial, ct);
        // A camera that disappears between the lookup and the reboot is still reported as 404, not
        // as a 502 failure.
        if (!result.Connected)
        {
            return NotFoundForSerial(serial);
        }

        if (!result.Succeeded)
        {
            return StatusCode(StatusCodes.Status502BadGateway, new
            {
                error = $"Reboot of camera '{ObrotecService.SanitizeForLog(serial)}' failed",
                detail = result.Detail
            });
        }

        return Ok(new { serial, action = "reboot", success = true });
    }

    /// <summary>
    /// Downloads a single Obrotec camera's diagnostic log by serial.
    /// <c>404</c> when the serial is unknown; <c>502</c> when the
    /// camera request failed; otherwise <c>200</c> with the log result.
    /// </summary>
    [HttpGet("{serial}/log")]
    [ProducesResponseType(typeof(ObrotecLogResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<IActionResult> GetLog(string serial, CancellationToken ct)
    {
        if (!RequireSerial(serial, out serial, out var error))
        {
            return error!;
        }

        try
        {
            var log = await _obrotecService.GetLogAsync(serial, ct);
            // A null log means the camera is not connected. A failed download surfaces as the
            // exception handled below.
            return log is null ? NotFoundForSerial(serial) : Ok(log);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning(ex,
                "GetLog failed for Obrotec serial {Serial}",
                ObrotecService.SanitizeForLog(serial));
            return StatusCode(StatusCodes.Status502BadGateway, new
            {
                error = $"GetLog of camera '{ObrotecService.SanitizeForLog(serial)}' failed",
                detail = ex.Message
            });
        }
    }

    /// <summary>
    /// Any serial that TryNormalize rejects gets the same "serial is required" message, whether it
    /// is empty or just malformed.
    /// </summary>
    private bool RequireSerial(string serial, out string normalized, out IActionResult? error)
    {
        if (!Domain.UsbControl.UsbDeviceIdentity.TryNormalize(serial, out normalized))
        {
            error = BadRequest(new { error = "serial is required" });
            return false;
        }

        error = null;
        return true;
    }

    private NotFoundObjectResult NotFoundForSerial(string serial)
    {
        _logger.LogInformation(
            "Obrotec camera with serial {Serial} is not connected",
            ObrotecService.SanitizeForLog(serial));
        // The serial is sanitized in both the log entry and the response body because it comes
        // from the request path.
        return NotFound(new { error = $"No connected Obrotec camera with serial '{ObrotecService.SanitizeForLog(serial)}'" });
    }
}

using System.Runtime.Versioning;
using CydaRix.WindowsMtrService.Domain.SystemCommands;
using CydaRix.WindowsMtrService.Domain.UsbDetection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// `SupportedOSPlatform` makes the platform analyzer flag calls to this controller from code that
/// is not restricted to Windows. The service calls behind it need Windows.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
[SupportedOSPlatform("windows")]
public class SystemCommandsController : ControllerBase
{
    private readonly SystemCommandsService _systemCommandsService;
    private readonly IUsbDetectionService _usbDetectionService;
    private readonly ILogger<SystemCommandsController> _logger;

    public SystemCommandsController(
        SystemCommandsService systemCommandsService,
        IUsbDetectionService usbDetectionService,
        ILogger<SystemCommandsController> logger)
    {
        _systemCommandsService = systemCommandsService;
        _usbDetectionService = usbDetectionService;
        _logger = logger;
    }

    /// <summary>
    /// Reboots the Windows system.
    /// WARNING: This command requires Windows administrator privileges.
    /// </summary>
    /// <param name="delaySeconds">Optional delay in seconds before rebooting (default: 0)</param>
    /// <returns>Result of reboot initiation</returns>
    [HttpPost("reboot")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public IActionResult RebootSystem([FromQuery] int delaySeconds = 0)
    {
        try
        {
            // Rejected before any service call, so a negative delay never reaches the reboot
            // logic. Zero means reboot immediately.
            if (delaySeconds < 0)
            {
                return BadRequest(new { error = "Delay seconds must be non-negative" });
            }

            var success = _systemCommandsService.RebootSystem(delaySeconds);

            // A false result has no exception behind it, so the 500 response below carries no
            // `details` field, unlike the catch block.
            if (success)
            {
                // Success means only that the reboot was started. The process may be terminated
                // shortly after this response is sent.
                return Ok(new
                {
                    message = $"System reboot initiated successfully. System will reboot in {delaySeconds} seconds.",
                    delaySeconds
                });
            }
            else
            {
                return StatusCode(500, new { error = "Failed to initiate system reboot" });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initiating system reboot");
            return StatusCode(500, new { error = "Failed to initiate system reboot", details = ex.Message });
        }
    }

    /// <summary>
    /// Lists all running applications visible in the taskbar.
    /// This includes windows with titles that are actively running on the system.
    /// </summary>
    /// <returns>List of running applications</returns>
    [HttpGet("applications")]
    [ProducesResponseType(typeof(List<RunningApplication>), 200)]
    [ProducesResponseType(500)]
    public IActionResult ListRunningApplications()
    {
        try
        {
            var applications = _systemCommandsService.ListRunningApplications();
            return Ok(applications);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing running applications");
            return StatusCode(500, new { error = "Failed to list running applications", details = ex.Message });
        }
    }

    /// <summary>
    /// Kills the process(es) associated with a specific application.
    /// </summary>
    /// <param name="processName">Name of the process (with or without .exe)</param>
    /// <param name="force">Force terminate without closing main window</param>
    /// <returns>Number of processes terminated</returns>
    [HttpDelete("applications/{processName}")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public IActionResult KillApplication(string processName, [FromQuery] bool force = false)
    {
        try
        {
            // Whitespace-only names are rejected here before the service is called. The service
            // accepts the name with or without `.exe`.
            if (string.IsNullOrWhiteSpace(processName))
            {
                return BadRequest(new { error = "Process name is required" });
            }

            // `force` is passed straight through; its effect on how processes are ended is decided
            // by the service.
            var killedCount = _systemCommandsService.KillApplication(processName, force);

            // A count of zero means no matching process, which is reported as 404, not as a
            // failure. The service decides what counts as a match.
            if (killedCount > 0)
            {
                return Ok(new
                {
                    message = $"Successfully killed {killedCount} process(es) with name: {processName}",
                    processName,
                    killedCount,
                    forced = force
                });
            }
            else
            {
                // This 404 also covers the case where processes existed but none were killed,
                // because only the count is visible here.
                return NotFound(new { error = $"No processes found with name: {processName}" });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error killing application: {ProcessName}", processName);
            return StatusCode(500, new { error = "Failed to kill application", details = ex.Message });
        }
    }

    /// <summary>
    /// Restarts the Windows Audio service.
    /// WARNING: This command requires Windows administrator privileges.
    /// This will cause a temporary interruption to audio playback.
    /// </summary>
    /// <returns>Result of the restart operation</returns>
    [HttpPost("audio/restart")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(500)]
    public IActionResult RestartAudioService()
    {
        try
        {
            // Audio playback is interrupted while the service restarts. A false result is reported
            // as 500 without exception details.
            var success = _systemCommandsService.RestartAudioService();

            if (success)
            {
                return Ok(new { message = "Windows Audio service restarted successfully" });
            }
            else
            {
                return StatusCode(500, new { error = "Failed to restart Windows Audio service" });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error restarting Windows Audio service");
            return StatusCode(500, new { error = "Failed to restart Windows Audio service", details = ex.Message });
        }
    }

    /// <summary>
    /// Gets a list of all connected USB devices.
    /// Returns detailed information for each device including device class, type, and removable status.
    /// </summary>
    /// <returns>List of connected USB devices</returns>
    /// <response code="200">Returns the list of USB devices</response>
    /// <response code="500">Failed to retrieve USB devices</response>
    [HttpGet("usb/devices")]
    [ProducesResponseType(typeof(List<UsbDevice>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public IActionResult GetConnectedUsbDevices()
    {
        try
        {
            // Each USB endpoint returns the service's list unchanged. An empty list is still a 200
            // response, not a 404.
            var devices = _usbDetectionService.GetConnectedUsbDevices();
            return Ok(devices);
        }
        catch (Exception ex)
        {
            // Every catch-all in this controller returns the exception message in `details` along
            // with a fixed `error` text.
            _logger.LogError(ex, "Error retrieving USB devices");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to retrieve USB devices", details = ex.Message });
        }
    }

    /// <summary>
    /// Gets a list of all USB hubs.
    /// </summary>
    /// <returns>List of USB hubs</returns>
    /// <response code="200">Returns the list of USB hubs</response>
    /// <response code="500">Failed to retrieve USB hubs</response>
    [HttpGet("usb/hubs")]
    [ProducesResponseType(typeof(List<UsbDevice>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public IActionResult GetUsbHubs()
    {
        try
        {
            var hubs = _usbDetectionService.GetUsbHubs();
            return Ok(hubs);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving USB hubs");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to retrieve USB hubs", details = ex.Message });
        }
    }

    /// <summary>
    /// Gets a list of all USB controllers.
    /// </summary>
    /// <returns>List of USB controllers</returns>
    /// <response code="200">Returns the list of USB controllers</response>
    /// <response code="500">Failed to retrieve USB controllers</response>
    [HttpGet("usb/controllers")]
    [ProducesResponseType(typeof(List<UsbDevice>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public IActionResult GetUsbControllers()
    {
        try
        {
            var controllers = _usbDetectionService.GetUsbControllers();
            return Ok(controllers);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving USB controllers");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Failed to retrieve USB controllers", details = ex.Message });
        }
    }
}

/// <summary>
/// Response model for create-config operation
/// </summary>
public class CreateConfigResponse
{
    /// <summary>Status message</summary>
    public string? Message { get; set; }

    /// <summary>File path where configuration is stored</summary>
    public string? FilePath { get; set; }

    /// <summary>Generated XML configuration</summary>
    public string? Xml { get; set; }

    /// <summary>Error message if operation failed</summary>
    public string? Error { get; set; }

    /// <summary>Additional error details</summary>
    public string? Details { get; set; }
}

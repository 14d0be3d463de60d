using System.Runtime.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CydaRix.WindowsMtrService.Domain.UsbDetection;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Controller for USB device detection and querying
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
[SupportedOSPlatform("windows")]
public class UsbDetectionController : ControllerBase
{
    private readonly IUsbDetectionService _usbDetectionService;
    private readonly ILogger<UsbDetectionController> _logger;

    /// <summary>
    /// Initializes a new instance of UsbDetectionController
    /// </summary>
    public UsbDetectionController(IUsbDetectionService usbDetectionService, ILogger<UsbDetectionController> logger)
    {
        _usbDetectionService = usbDetectionService;
        _logger = logger;
    }

    /// <summary>
    /// Gets all connected USB devices
    /// </summary>
    /// <returns>List of connected USB devices</returns>
    [HttpGet("devices")]
    [ProducesResponseType(typeof(List<UsbDevice>), 200)]
    [ProducesResponseType(500)]
    public IActionResult GetConnectedUsbDevices()
    {
        // Only InvalidOperationException is mapped to a 500 with details; any other exception type
        // escapes to the framework's own error handling.
        try
        {
            var devices = _usbDetectionService.GetConnectedUsbDevices();
            return Ok(devices);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Error retrieving USB devices");
            // The exception message is echoed back in details, so it is visible to any
            // authenticated caller.
            return StatusCode(500, new { error = "Failed to retrieve USB devices", details = ex.Message });
        }
    }

    /// <summary>
    /// Gets USB hubs connected to the system
    /// </summary>
    /// <returns>List of USB hubs</returns>
    [HttpGet("hubs")]
    [ProducesResponseType(typeof(List<UsbDevice>), 200)]
    [ProducesResponseType(500)]
    public IActionResult GetUsbHubs()
    {
        // The hubs endpoint follows the same rule as devices: only InvalidOperationException
        // becomes a handled 500.
        try
        {
            var hubs = _usbDetectionService.GetUsbHubs();
            return Ok(hubs);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Error retrieving USB hubs");
            return StatusCode(500, new { error = "Failed to retrieve USB hubs", details = ex.Message });
        }
    }

    /// <summary>
    /// Gets USB controllers on the system
    /// </summary>
    /// <returns>List of USB controllers</returns>
    [HttpGet("controllers")]
    [ProducesResponseType(typeof(List<UsbDevice>), 200)]
    [ProducesResponseType(500)]
    public IActionResult GetUsbControllers()
    {
        // The controllers endpoint uses the same narrow catch, so other failures are not logged
        // here.
        try
        {
            var controllers = _usbDetectionService.GetUsbControllers();
            return Ok(controllers);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Error retrieving USB controllers");
            return StatusCode(500, new { error = "Failed to retrieve USB controllers", details = ex.Message });
        }
    }
}

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CydaRix.WindowsMtrService.Domain.SystemTelemetry;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Controller for retrieving system telemetry information
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class TelemetryController : ControllerBase
{
    private readonly SystemTelemetryService _telemetryService;
    private readonly ILogger<TelemetryController> _logger;

    /// <summary>
    /// Initializes a new instance of TelemetryController
    /// </summary>
    public TelemetryController(SystemTelemetryService telemetryService, ILogger<TelemetryController> logger)
    {
        _telemetryService = telemetryService;
        _logger = logger;
    }

    /// <summary>
    /// Gets the current system telemetry information
    /// </summary>
    /// <returns>System telemetry including system uptime, processor info, and logged in user</returns>
    [HttpGet]
    [ProducesResponseType(typeof(SystemTelemetryModel), 200)]
    [ProducesResponseType(503)]
    public IActionResult GetTelemetry()
    {
        // Any failure while collecting is reported as 503, meaning telemetry is temporarily
        // unavailable, and no exception detail is returned to the client.
        try
        {
            var telemetry = _telemetryService.CollectTelemetry();
            return Ok(telemetry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting telemetry");
            return StatusCode(503, new { error = "Failed to collect telemetry data" });
        }
    }

    /// <summary>
    /// Gets the current system telemetry information formatted as text
    /// </summary>
    /// <returns>Formatted telemetry data</returns>
    [HttpGet("formatted")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(503)]
    public IActionResult GetTelemetryFormatted()
    {
        try
        {
            var telemetry = _telemetryService.CollectTelemetry();
            // The formatted text comes from the model's ToString, so changing that override
            // changes this response.
            return Ok(telemetry.ToString());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting telemetry");
            return StatusCode(503, new { error = "Failed to collect telemetry data" });
        }
    }
}

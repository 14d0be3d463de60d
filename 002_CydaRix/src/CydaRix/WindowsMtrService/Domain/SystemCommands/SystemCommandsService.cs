using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.SystemCommands {
    /// <summary>
    /// Windows system commands: reboot, taskbar applications, ending processes and restarting the
    /// Windows Audio service
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SystemCommandsService {
        /// <summary>
        /// Windows Audio service name
        /// </summary>
        private const string AudioServiceName = "Audiosrv";

        private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(5);

        private readonly ILogger<SystemCommandsService> _logger;

        public SystemCommandsService(ILogger<SystemCommandsService> logger) {
            _logger = logger;
        }

        /// <summary>
        /// Starts a reboot with <c>shutdown /r /f /t delaySeconds</c>, found by name on the PATH.
        /// True when the command accepted the request (exit code 0).
        /// </summary>
        public bool RebootSystem(int delaySeconds) {
            var startInfo = new ProcessStartInfo("shutdown") {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
            };
            startInfo.ArgumentList.Add("/r");
            startInfo.ArgumentList.Add("/f");
            startInfo.ArgumentList.Add("/t");
            startInfo.ArgumentList.Add(delaySeconds.ToString());

            _logger.LogWarning("Starting system reboot in {DelaySeconds} second(s)", delaySeconds);
            using var process = Process.Start(startInfo)
                ?? throw new InvalidOperationException("The shutdown command could not be started");
            var standardErrorTask = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(CommandTimeout)) {
                _logger.LogError("The shutdown command did not finish within {Timeout}", CommandTimeout);
                return false;
            }

            if (process.ExitCode != 0) {
                _logger.LogError("The shutdown command failed with exit code {ExitCode}: {Error}", process.ExitCode, standardErrorTask.Result.Trim());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applications visible in the taskbar: processes that have a main window with a title
        /// </summary>
        public List<RunningApplication> ListRunningApplications() {
            var applications = new List<RunningApplication>();
            foreach (var process in Process.GetProcesses()) {
                try {
                    if (process.MainWindowHandle == IntPtr.Zero || string.IsNullOrWhiteSpace(process.MainWindowTitle)) {
                        continue;
                    }

                    applications.Add(new RunningApplication {
                        ProcessName = process.ProcessName,
                        ProcessId = process.Id,
                        WindowTitle = process.MainWindowTitle,
                    });
                }
                catch (Exception ex) {
                    // A process can exit or deny access while it is read; it is skipped.
                    _logger.LogDebug(ex, "Skipping process while listing applications");
                }
                finally {
                    process.Dispose();
                }
            }

            return applications.OrderBy(a => a.ProcessName, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Ends every process with the given name (with or without .exe). Without force the main
        /// window is asked to close first and the process is killed only if it does not exit in
        /// time. Returns the number of processes ended.
        /// </summary>
        public int KillApplication(string processName, bool force) {
            var name = processName.Trim();
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) {
                name = name[..^4];
            }

            var killed = 0;
            foreach (var process in Process.GetProcessesByName(name)) {
                try {
                    if (!force && process.MainWindowHandle != IntPtr.Zero && process.CloseMainWindow() && process.WaitForExit(CloseTimeout)) {
                        killed++;
                        continue;
                    }

                    process.Kill();
                    process.WaitForExit(CloseTimeout);
                    killed++;
                }
                catch (Exception ex) {
                    _logger.LogWarning(ex, "Failed to end process {ProcessName} ({ProcessId})", name, process.Id);
                }
                finally {
                    process.Dispose();
                }
            }

            _logger.LogInformation("Ended {Count} process(es) named {ProcessName} (force={Force})", killed, name, force);
            return killed;
        }

        /// <summary>
        /// Stops and starts the Windows Audio service. False when the service could not be
        /// controlled or did not reach the expected state in time.
        /// </summary>
        public bool RestartAudioService() {
            using var service = new ServiceController(AudioServiceName);
            try {
                if (service.Status != ServiceControllerStatus.Stopped) {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                }

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                return true;
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.ServiceProcess.TimeoutException) {
                _logger.LogError(ex, "Failed to restart the {Service} service", AudioServiceName);
                return false;
            }
        }
    }
}

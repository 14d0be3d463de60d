namespace CydaRix.WindowsMtrService.Domain.SystemCommands {
    /// <summary>
    /// An application with a window on the taskbar
    /// </summary>
    public class RunningApplication {
        /// <summary>
        /// Process name without the .exe extension
        /// </summary>
        public string ProcessName { get; set; } = string.Empty;

        /// <summary>
        /// Process id
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Title of the process's main window
        /// </summary>
        public string WindowTitle { get; set; } = string.Empty;
    }
}

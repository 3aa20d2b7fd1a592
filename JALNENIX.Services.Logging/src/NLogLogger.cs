/*
 * Passes each ILoggerFacade call straight to one NLog logger, keeping the level, the exception and
 * the format arguments as they were given.
 */
using System;
using NLog;

namespace JALNENIX.Services.Logging
{
    /// <summary>
    /// Writes through NLog, configured by the NLog.config that App loads before resolving this.
    /// </summary>
    public class NLogLogger : ILoggerFacade
    {
        /// <summary>
        /// Every message goes through this one logger name, so the NLog configuration rules that
        /// match this name decide where each level is written.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("JALNENIX");

        /// <summary>
        /// The message and its arguments are passed to NLog unformatted, and NLog fills in the {0}
        /// placeholders itself.
        /// </summary>
        public void Debug(string message, params object[] args) => _logger.Debug(message, args);
        public void Info(string message, params object[] args) => _logger.Info(message, args);
        public void Warn(string message, params object[] args) => _logger.Warn(message, args);
        public void Warn(Exception exception, string message, params object[] args) => _logger.Warn(exception, message, args);
        public void Error(string message, params object[] args) => _logger.Error(message, args);
        public void Error(Exception exception, string message, params object[] args) => _logger.Error(exception, message, args);
        public void Fatal(string message, params object[] args) => _logger.Fatal(message, args);
        public void Fatal(Exception exception, string message, params object[] args) => _logger.Fatal(exception, message, args);
    }
}

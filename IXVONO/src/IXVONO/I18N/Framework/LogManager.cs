using System;
using IXVONO.I18N.Interfaces;

namespace IXVONO.I18N.Framework
{
    /// <summary>
    /// Hands out the I18N logger. It is used in static initialisers, so it never returns null; the
    /// lines go to NLog and so land in the program's log.
    /// </summary>
    public class LogManager
    {
        public static LogManager Instance { get; } = new LogManager();

        private readonly ILoggerFacade _logger = new NLogFacade(NLog.LogManager.GetLogger("IXVONO.I18N"));

        public ILoggerFacade GetLogger()
        {
            return _logger;
        }

        private class NLogFacade : ILoggerFacade
        {
            private readonly NLog.Logger _logger;

            public NLogFacade(NLog.Logger logger)
            {
                _logger = logger;
            }

            public void Debug(string message) => _logger.Debug(message);
            public void Info(string message) => _logger.Info(message);
            public void Error(Exception exception, string message) => _logger.Error(exception, message);
        }
    }
}

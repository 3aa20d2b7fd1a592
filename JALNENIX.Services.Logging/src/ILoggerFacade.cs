using System;

namespace JALNENIX.Services.Logging
{
    /// <summary>
    /// The program's logger. Messages take format arguments, as in "Application has error {0}".
    /// </summary>
    public interface ILoggerFacade
    {
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Warn(Exception exception, string message, params object[] args);
        void Error(string message, params object[] args);
        void Error(Exception exception, string message, params object[] args);
        void Fatal(string message, params object[] args);
        void Fatal(Exception exception, string message, params object[] args);
    }
}

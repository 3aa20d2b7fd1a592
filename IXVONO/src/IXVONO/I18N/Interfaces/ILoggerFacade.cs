using System;

namespace IXVONO.I18N.Interfaces
{
    /// <summary>
    /// The logging calls the I18N classes make.
    /// </summary>
    public interface ILoggerFacade
    {
        void Debug(string message);
        void Info(string message);
        void Error(Exception exception, string message);
    }
}

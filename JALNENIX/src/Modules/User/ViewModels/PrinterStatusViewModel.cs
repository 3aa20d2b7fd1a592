/*
 * Exposes the user service's printer status model to the view; the property reads through to the
 * service each time, so it always returns the service's current instance.
 */
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.ViewModels
{
    public class PrinterStatusViewModel
    {
        private readonly IUserService _userService;
        public PrinterStatusModel PrinterStatusModelValue => _userService.PrinterStatusModelValue;

        public PrinterStatusViewModel(IUserService userService)
        {
            _userService = userService;
        }
    }
}

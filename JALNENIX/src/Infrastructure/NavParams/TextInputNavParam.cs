/*
 * Carries a text box view model and a boolean result callback through navigation.
 */
using JALNENIX.Modules.User.ViewModels;
using System;

namespace JALNENIX.Infrastructure.NavParams
{
    public class TextInputNavParam
    {
        public Action<bool> ResponseCallback { get; set; }
        public TextBoxControlViewModel ViewModel { get; set; }
    }
}

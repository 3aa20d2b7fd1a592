/*
 * Backs an editable text field whose entry happens in a popup, and validates the text entered
 * there. A mouse-down navigates TextInputView into the popup region, passing this view model and
 * OnConfirmation. The popup writes its text into Message on OK and then calls back; OnConfirmation
 * re-validates and fires TextChangedCallback only on a confirmed response. An empty Message is
 * filled with a localized placeholder, so GetMessage and GetValue compare against it to tell real
 * input from placeholder. Validation uses a numeric range check when both value limits are
 * positive, otherwise a digit-count check when both digit limits are positive, and otherwise no
 * check.
 */
using System;
using System.Linq;
using IXVONO.I18N;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Services.AppLanguages;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class TextBoxControlViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IAppLanguagesService _appLanguagesService;

        private string _title;
        private string _errorMessage;
        private bool _showError;
        private string _message;
        private Action _textChangedCallback;
        private int _decimalLength;
        private double _minValue;
        private double _maxValue;
        private int _minDigits;
        private int _maxDigits;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorMessage = value;
                OnPropertyChanged();
            }
        }

        public bool ShowError
        {
            get => _showError;
            set
            {
                if (_showError == value)
                {
                    return;
                }

                _showError = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                OnPropertyChanged();
            }
        }

        public int DecimalLength
        {
            get => _decimalLength;
            set
            {
                if (_decimalLength == value)
                {
                    return;
                }

                _decimalLength = value;
                OnPropertyChanged();
            }
        }

        public double MinValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value)
                {
                    return;
                }

                _minValue = value;
                OnPropertyChanged();
            }
        }

        public double MaxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value)
                {
                    return;
                }

                _maxValue = value;
                OnPropertyChanged();
            }
        }

        public int MinDigits
        {
            get => _minDigits;
            set
            {
                if (_minDigits == value)
                {
                    return;
                }

                _minDigits = value;
                OnPropertyChanged();
            }
        }

        public int MaxDigits
        {
            get => _maxDigits;
            set
            {
                if (_maxDigits == value)
                {
                    return;
                }

                _maxDigits = value;
                OnPropertyChanged();
            }
        }

        public Action TextChangedCallback
        {
            get => _textChangedCallback;
            set
            {
                if (Equals(_textChangedCallback, value))
                {
                    return;
                }

                _textChangedCallback = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand MouseDownCommand { get; }
        public DelegateCommand LostFocusCommand { get; }

        public TextBoxControlViewModel(IRegionManager regionManager, IAppLanguagesService appLanguagesService)
        {
            _regionManager = regionManager;
            _appLanguagesService = appLanguagesService;

            MouseDownCommand = new DelegateCommand(OnMouseDown);
            LostFocusCommand = new DelegateCommand(OnLostFocus);
        }

        private void OnMouseDown()
        {
            // Passes this view model itself, so the popup reads Title and the limits and writes
            // Message back directly.
            var navParams = new NavigationParameters();
            var textInputNavParam = new TextInputNavParam
            {
                ResponseCallback = OnConfirmation,
                ViewModel = this
            };

            navParams.Add(typeof(TextInputNavParam).ToString(), textInputNavParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.TextInputView, navParams);
        }

        private void OnLostFocus()
        {
            // Leaving the field empty restores the placeholder text.
            InitializeMessage();
        }

        /// <summary>
        /// Only fills a null or empty Message. The placeholder comes from the "Settings" section,
        /// key "TextBoxMessage", in the current app language; the raise below repeats the setter's
        /// notification.
        /// </summary>
        public void InitializeMessage()
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = _appLanguagesService.ViewTextConverter.GetString(
                    "Settings",
                    "TextBoxMessage",
                    _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

                RaisePropertyChanged(nameof(Message));
            }
        }

        private void OnConfirmation(bool response)
        {
            // The placeholder is restored first so a cleared field is never left blank. GetMessage
            // then turns it back into "", and with allowBlank true a blank passes validation.
            InitializeMessage();
            ValidateMessage(true, GetMessage());

            RaisePropertyChanged(nameof(ShowError));
            RaisePropertyChanged(nameof(ErrorMessage));

            if (response)
            {
                // Runs only on OK. Back also reaches here with false, which still re-validates but
                // does not notify.
                TextChangedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Returns "" only when Message matches the placeholder in the current language. A
        /// placeholder set while another language was active does not match and is returned as
        /// typed text.
        /// </summary>
        public string GetMessage()
        {
            var placeHolder = _appLanguagesService.ViewTextConverter.GetString(
                "Settings",
                "TextBoxMessage",
                _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

            return Message == placeHolder
                ? ""
                : Message;
        }

        /// <summary>
        /// Returns -1 for blank or placeholder text when allowBlank is true and 0 when it is false,
        /// -10 for text that does not parse, and otherwise the parsed number, using the current
        /// culture. For example, "12.5" gives 12.5 and "abc" gives -10.
        /// </summary>
        public double GetValue(bool allowBlank)
        {
            double defaultValue = allowBlank ? -1 : 0;

            if (string.IsNullOrEmpty(Message))
            {
                return defaultValue;
            }

            var placeHolder = _appLanguagesService.ViewTextConverter.GetString(
                "Settings",
                "TextBoxMessage",
                _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

            if (Message == placeHolder)
            {
                return defaultValue;
            }

            return double.TryParse(Message, out var number)
                ? number
                : -10;
        }

        /// <summary>
        /// True means an error, as with the other validators. Only the part after the first '.' or
        /// ',' is measured: with DecimalLength 2, "3.141" gives "141", whose length 3 exceeds 2, so
        /// the result is true, while "3.14" gives false. A DecimalLength of 0 or less disables the
        /// check.
        /// </summary>
        public bool ValidateDecimal(string message)
        {
            if (DecimalLength > 0)
            {
                if (message.Contains('.') || message.Contains(','))
                {
                    char[] delimiterChars = {'.', ','};

                    return message.Split(delimiterChars)[1].Length > DecimalLength;
                }
            }

            return false;
        }

        /// <summary>
        /// True means invalid. A blank is invalid only when allowBlank is false, and both bounds
        /// are inclusive: with MinValue 10 and MaxValue 20, "20" passes and "20.5" fails.
        /// </summary>
        private bool ValidateMinMaxValue(bool allowBlank, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return !allowBlank;
            }

            if (!double.TryParse(message, out var value))
            {
                return true;
            }

            if (value < MinValue || value > MaxValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every character must pass char.IsDigit, so signs, separators and spaces fail; the length
        /// bounds are inclusive. With MinDigits 4 and MaxDigits 6, "1234" passes, while "123" and
        /// "12a4" fail.
        /// </summary>
        private bool ValidateMinMaxDigits(bool allowBlank, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return !allowBlank;
            }

            if (!message.All(char.IsDigit) ||
                 message.Length < MinDigits ||
                 message.Length > MaxDigits)
            {
                return true;
            }

            return false;
        }

        public void ValidateMessage(bool allowBlank, string message)
        {
            // Reset first, so a view model with neither pair of limits set always ends with no
            // error.
            ShowError = false;

            // The range check needs both limits above zero, so a range starting at MinValue 0
            // falls through to the digit check instead.
            if (MinValue > 0 && MaxValue > 0)
            {
                ShowError = ValidateMinMaxValue(allowBlank, message);
            }
            else if (MinDigits > 0 && MaxDigits > 0)
            {
                ShowError = ValidateMinMaxDigits(allowBlank, message);
            }

            // ErrorMessage is never changed in this class; it is raised together with ShowError so
            // that bindings refresh both, even when ShowError kept its value.
            RaisePropertyChanged(nameof(ShowError));
            RaisePropertyChanged(nameof(ErrorMessage));
        }
    }
}

/*
 * Holds bindable printer state: name, media, remaining prints, numeric status codes, text, icon
 * and online flag. Every setter compares the new value with the stored one, and only on a
 * difference stores it and raises a change notification; string setters use ordinal comparison.
 * The constructor seeds fixed defaults through the same setters.
 */
using Prism.Mvvm;

namespace JALNENIX.Modules.User.Models
{
	public class PrinterStatusModel : BindableBase
	{
		private string _PrinterName;
		public string PrinterName
		{
			get { return this._PrinterName; }
			set
			{
                // Ordinal comparison is case-sensitive and treats two nulls as equal, so a change
                // in letter case alone still notifies, while setting null over null does not.
                if (string.Equals(this._PrinterName, value, System.StringComparison.Ordinal))
                    return;

                this._PrinterName = value;
				this.OnPropertyChanged(Strings.PrinterName);
			}
		}

		private string _MediaType;
		public string MediaType
		{
			get { return this._MediaType; }
			set
			{
                if (string.Equals(this._MediaType, value, System.StringComparison.Ordinal))
                    return;

                this._MediaType = value;
				this.OnPropertyChanged(Strings.MediaType);
			}
		}

		private int _PrintsRemaining;
		public int PrintsRemaining
		{
			get { return this._PrintsRemaining; }
			set
			{
				if (this._PrintsRemaining == value)
                    return;

                this._PrintsRemaining = value;
				this.OnPropertyChanged(Strings.PrintsRemaining);
			}
		}

		private int _Status;
		public int Status
		{
			get { return this._Status; }
			set
			{
				if (this._Status == value)
                    return;

                this._Status = value;
				this.OnPropertyChanged(Strings.Status);
			}
		}

        private string _StatusText;
        public string StatusText
        {
            get { return this._StatusText; }
            set
            {
                if (string.Equals(this._StatusText, value, System.StringComparison.Ordinal))
                    return;

                this._StatusText = value;
                this.OnPropertyChanged(Strings.StatusText);
            }
        }

        private string _PrinterIcon;
        public string PrinterIcon
        {
            get { return this._PrinterIcon; }
            set
            {
                if (string.Equals(this._PrinterIcon, value, System.StringComparison.Ordinal))
                    return;

                this._PrinterIcon = value;
                this.OnPropertyChanged(Strings.PrinterIcon);
            }
        }

		private int _PrintingStatus;

		public int PrintingStatus
		{
			get
			{
				return _PrintingStatus;
			}
			set
			{
				if (this._PrintingStatus == value)
					return;

				this._PrintingStatus = value;
				OnPropertyChanged(Strings.PrintingStatus);
			}
		}

		private bool _IsOnline;
		public bool IsOnline
		{
			get { return _IsOnline; }
			set
			{
				if (this._IsOnline == value)
					return;

				this._IsOnline = value;
				OnPropertyChanged(Strings.IsOnline);
			}
		}

		public PrinterStatusModel()
		{
			// Defaults go through the setters, so they raise notifications, though no handler can
			// be attached yet during construction.
			LoadDefaults();
		}

		private void LoadDefaults()
		{
            this.PrinterName = "ID PHOTO PRINTER";
            this.MediaType = "ID Photo Media";
            this.PrintsRemaining = 500;
            // The field already starts at 0, so this assignment returns early without a
            // notification; StatusText, PrinterIcon, PrintingStatus and IsOnline keep their null,
            // 0 and false defaults.
            this.Status = 0;
		}
	}
}

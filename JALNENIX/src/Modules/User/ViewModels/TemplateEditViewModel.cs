/*
 * Drives the screen for creating or editing one custom template layout: its name, width, height,
 * the allowed range for the top of the head and for the chin, the layout type (2 or 3) and the
 * unit (inch or millimeter). OnNavigatedTo loads the template passed in and fills seven text box
 * view models, which are reused across visits. Each numeric edit goes through TextChangedCallback,
 * which writes the boxes into the model, redraws the overlay, recomputes the allowed ranges and
 * revalidates. Save, Back, Delete and the timeout event all work against one snapshot,
 * _saveTemplateLayoutModel, and the first three report problems or ask for confirmation through
 * the popup region.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Products;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace JALNENIX.Modules.User.ViewModels
{
    public class TemplateEditViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private ICustomTemplatesService _customTemplatesService;
        private IProductService _productService;
        private IAppLanguagesService _appLanguagesService;
        private IUserService _userService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// True only while OnNavigatedTo fills the boxes and selections. While it is set,
        /// TextChangedCallback, Validate and UpdateMinMaxValue do nothing, so half-loaded values
        /// are neither written into the model nor flagged. It must be cleared before the final
        /// range update and validation at the end of OnNavigatedTo.
        /// </summary>
        private bool _initializing = false;
        /// <summary>
        /// Localized format string, read on each arrival, that every range error message fills with
        /// the minimum as argument 0 and the maximum as argument 1.
        /// </summary>
        private string _errorMinMaxValue;

        /// <summary>
        /// Snapshot of the template as it was on arrival or last saved. Back compares against it,
        /// and discard or timeout copies it back.
        /// </summary>
        private TemplateLayoutModel _saveTemplateLayoutModel;

        /// <summary>
        /// Bound to the view's buttons; each one runs the matching private handler set up in the
        /// constructor.
        /// </summary>
        public DelegateCommand BackCommand { get; }
        public DelegateCommand DeleteCommand { get; }
        public DelegateCommand SaveCommand { get; }

        /// <summary>
        /// One text box view model per editable field. They are built once in the constructor and
        /// reused on every visit, so OnNavigatedTo has to reset their text each time.
        /// </summary>
        TextBoxControlViewModel _textBoxControlViewModelName;
        public TextBoxControlViewModel TextBoxControlViewModelName
        {
            get { return _textBoxControlViewModelName; }
            set
            {
                if (Equals(_textBoxControlViewModelName, value)) return;
                _textBoxControlViewModelName = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelName);
            }
        }

        TextBoxControlViewModel _textBoxControlViewModelWidth;
        public TextBoxControlViewModel TextBoxControlViewModelWidth
        {
            get { return _textBoxControlViewModelWidth; }
            set
            {
                if (Equals(_textBoxControlViewModelWidth, value)) return;
                _textBoxControlViewModelWidth = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelWidth);
            }
        }

        TextBoxControlViewModel _textBoxControlViewModelHeight;
        public TextBoxControlViewModel TextBoxControlViewModelHeight
        {
            get { return _textBoxControlViewModelHeight; }
            set
            {
                if (Equals(_textBoxControlViewModelHeight, value)) return;
                _textBoxControlViewModelHeight = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelHeight);
            }
        }

        TextBoxControlViewModel _textBoxControlViewModelMaxTopHead;
        public TextBoxControlViewModel TextBoxControlViewModelMaxTopHead
        {
            get { return _textBoxControlViewModelMaxTopHead; }
            set
            {
                if (Equals(_textBoxControlViewModelMaxTopHead, value)) return;
                _textBoxControlViewModelMaxTopHead = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelMaxTopHead);
            }
        }

        TextBoxControlViewModel _textBoxControlViewModelMinTopHead;
        public TextBoxControlViewModel TextBoxControlViewModelMinTopHead
        {
            get { return _textBoxControlViewModelMinTopHead; }
            set
            {
                if (Equals(_textBoxControlViewModelMinTopHead, value)) return;
                _textBoxControlViewModelMinTopHead = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelMinTopHead);
            }
        }

        TextBoxControlViewModel _textBoxControlViewModelMinBottomChin;
        public TextBoxControlViewModel TextBoxControlViewModelMinBottomChin
        {
            get { return _textBoxControlViewModelMinBottomChin; }
            set
            {
                if (Equals(_textBoxControlViewModelMinBottomChin, value)) return;
                _textBoxControlViewModelMinBottomChin = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelMinBottomChin);
            }
        }

        TextBoxControlViewModel _textBoxControlViewModelMaxBottomChin;
        public TextBoxControlViewModel TextBoxControlViewModelMaxBottomChin
        {
            get { return _textBoxControlViewModelMaxBottomChin; }
            set
            {
                if (Equals(_textBoxControlViewModelMaxBottomChin, value)) return;
                _textBoxControlViewModelMaxBottomChin = value;
                OnPropertyChanged(PropertyTokens.TextBoxControlViewModelMaxBottomChin);
            }
        }

        /// <summary>
        /// The template being edited. For an existing template this is the instance passed in
        /// navigation, and UpdateValues writes edits straight into it, so the snapshot holds the
        /// only earlier values.
        /// </summary>
        TemplateLayoutModel _currentTemplateLayoutModel;
        public TemplateLayoutModel CurrentTemplateLayoutModel
        {
            get { return _currentTemplateLayoutModel; }
            set
            {
                if (Equals(_currentTemplateLayoutModel, value)) return;
                _currentTemplateLayoutModel = value;
                OnPropertyChanged(PropertyTokens.CurrentTemplateLayoutModel);
            }
        }

        TemplateOverlayViewModel _templateOverlayViewModel;
        public TemplateOverlayViewModel TemplateOverlayViewModel
        {
            get { return _templateOverlayViewModel; }
            set
            {
                if (Equals(_templateOverlayViewModel, value)) return;
                _templateOverlayViewModel = value;
                OnPropertyChanged(PropertyTokens.TemplateOverlayViewModel);
            }
        }

        /// <summary>
        /// True when navigation passed no template. It decides whether the boxes start empty,
        /// whether Save checks for a duplicate name and adds a new entry, and whether Save may
        /// publish a product change.
        /// </summary>
        bool _addNewTemplate;
        public bool AddNewTemplate
        {
            get { return _addNewTemplate; }
            set
            {
                if (_addNewTemplate == value) return;
                _addNewTemplate = value;
                OnPropertyChanged(PropertyTokens.AddNewTemplate);
            }
        }

        /// <summary>
        /// Rebuilt on every arrival, so each visit gets new item instances.
        /// </summary>
        ObservableCollection<ItemModel> _layoutTypes;
        public ObservableCollection<ItemModel> LayoutTypes
        {
            get { return _layoutTypes; }
            set
            {
                if (Equals(LayoutTypes, value)) return;
                _layoutTypes = value;
                OnPropertyChanged(PropertyTokens.LayoutTypes);
            }
        }

        ObservableCollection<ItemModel> _measurementTypes;
        public ObservableCollection<ItemModel> MeasurementTypes
        {
            get { return _measurementTypes; }
            set
            {
                if (Equals(MeasurementTypes, value)) return;
                _measurementTypes = value;
                OnPropertyChanged(PropertyTokens.MeasurementTypes);
            }
        }

        private ItemModel _itemModelLayoutType;
        /// <summary>
        /// Writes the chosen value into the model, then recomputes ranges and validates, because
        /// layout type 2 allows a wider width. A non-null value requires CurrentTemplateLayoutModel
        /// to be set already. During OnNavigatedTo the range update and validation return early.
        /// </summary>
        public ItemModel LayoutTypeSelected
        {
            get { return _itemModelLayoutType; }
            set
            {
                if (Equals(_itemModelLayoutType, value)) return;
                _itemModelLayoutType = value;
                OnPropertyChanged(PropertyTokens.LayoutTypeSelected);
                // A null selection is only stored and raised; the model keeps its earlier layout
                // type.
                if (value != null)
                {
                    CurrentTemplateLayoutModel.LayoutType = _itemModelLayoutType.Value;
                    UpdateMinMaxValue();
                    Validate();
                }
            }
        }

        private ItemModel _itemModelMeasurementType;
        /// <summary>
        /// Stores the unit in the model and recomputes ranges through GetValue. Numbers already
        /// typed are not converted, so switching from inch to millimeter leaves a width of 2 in the
        /// box, which now falls below the 25.4 minimum and is flagged.
        /// </summary>
        public ItemModel MeasurementTypeSelected
        {
            get { return _itemModelMeasurementType; }
            set
            {
                if (Equals(_itemModelMeasurementType, value)) return;
                _itemModelMeasurementType = value;
                OnPropertyChanged(PropertyTokens.MeasurementTypeSelected);
                if (value != null)
                {
                    CurrentTemplateLayoutModel.MeasurementTypeValue = (MeasurementType)_itemModelMeasurementType.Value;
                    UpdateMinMaxValue();
                    Validate();
                }
            }
        }


        /// <summary>
        /// Creates the commands and the seven text boxes once. Later visits reuse them and only
        /// reset their text and titles.
        /// </summary>
        public TemplateEditViewModel(IRegionManager regionManager, ICustomTemplatesService customTemplatesService, IProductService productService, IAppLanguagesService appLanguagesService, IUserService userService, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _customTemplatesService = customTemplatesService;
            _productService = productService;
            _appLanguagesService = appLanguagesService;
            _userService = userService;
            _eventAggregator = eventAggregator;
            DeleteCommand = new DelegateCommand(OnDelete);
            SaveCommand = new DelegateCommand(OnSave);
            BackCommand = new DelegateCommand(OnBack);
            // Every timeout raised while this instance is subscribed copies the snapshot back into
            // the current template.
            eventAggregator.GetEvent<TimeoutEvent>().Subscribe(OnTimeout);
            // The name box has no TextChangedCallback, so typing a name neither redraws nor
            // revalidates; the name reaches the model only when UpdateValues runs from a numeric
            // edit, Back or Save.
            TextBoxControlViewModelName = new TextBoxControlViewModel(_regionManager, _appLanguagesService);
            // Each numeric box reports changes to TextChangedCallback and gets DecimalLength 5.
            TextBoxControlViewModelWidth = new TextBoxControlViewModel(_regionManager, _appLanguagesService) { TextChangedCallback = TextChangedCallback, DecimalLength = 5 };
            TextBoxControlViewModelHeight = new TextBoxControlViewModel(_regionManager, _appLanguagesService) { TextChangedCallback = TextChangedCallback, DecimalLength = 5 };
            TextBoxControlViewModelMaxTopHead = new TextBoxControlViewModel(_regionManager, _appLanguagesService) { TextChangedCallback = TextChangedCallback, DecimalLength = 5 };
            TextBoxControlViewModelMinTopHead = new TextBoxControlViewModel(_regionManager, _appLanguagesService) { TextChangedCallback = TextChangedCallback, DecimalLength = 5 };
            TextBoxControlViewModelMinBottomChin = new TextBoxControlViewModel(_regionManager, _appLanguagesService) { TextChangedCallback = TextChangedCallback, DecimalLength = 5 };
            TextBoxControlViewModelMaxBottomChin = new TextBoxControlViewModel(_regionManager, _appLanguagesService) { TextChangedCallback = TextChangedCallback, DecimalLength = 5 };
            TemplateOverlayViewModel = new TemplateOverlayViewModel();
        }

        /// <summary>
        /// Sets up the screen for one visit, in this order: mode and snapshot, the two choice lists
        /// and their selections, the box texts, the titles, and then one range update and
        /// validation once _initializing is cleared.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _initializing = true;
            _errorMinMaxValue = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "ErrorMessage", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            // Only the first navigation parameter is read. Linq First throws if there are none,
            // and any value that is not a TemplateLayoutNavParam skips the mode setup and keeps
            // the previous CurrentTemplateLayoutModel.
            var item = navigationContext.Parameters.First();
            var navParam = item.Value as TemplateLayoutNavParam;
            if (navParam != null)
            {
                // No template means a new one. The current model and the snapshot are both fresh
                // defaults, so Back asks for confirmation once any field differs from a default
                // model.
                if (navParam.TemplateLayoutModel == null)
                {
                    CurrentTemplateLayoutModel = new TemplateLayoutModel();
                    _saveTemplateLayoutModel = new TemplateLayoutModel();
                    AddNewTemplate = true;
                }
                else
                {
                    // Edits the passed instance directly and keeps a separate copy as the
                    // snapshot.
                    CurrentTemplateLayoutModel = navParam.TemplateLayoutModel;
                    _saveTemplateLayoutModel = new TemplateLayoutModel();
                    _saveTemplateLayoutModel.Copy(CurrentTemplateLayoutModel);
                    AddNewTemplate = false;
                }
                TemplateOverlayViewModel.UpdateTemplate(CurrentTemplateLayoutModel);
                // Raised even though the setters raise on change, because the setters stay silent
                // when the same instance or the same flag arrives again, and the view still has to
                // refresh.
                RaisePropertyChanged(nameof(CurrentTemplateLayoutModel));
                RaisePropertyChanged(nameof(AddNewTemplate));
            }

            // Value 2 raises the width maximum in UpdateMinMaxValue from 1.6 to 2.5 inches.
            LayoutTypes = new ObservableCollection<ItemModel>();
            LayoutTypes.Add(new ItemModel { DisplayText = "2", Value = 2 });
            LayoutTypes.Add(new ItemModel { DisplayText = "3", Value = 3 });

            MeasurementTypes = new ObservableCollection<ItemModel>();
            MeasurementTypes.Add(new ItemModel { DisplayText = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", $"MeasurementType_{MeasurementType.Inch.ToString()}", _appLanguagesService.CurrentAppSupportedLang.CultureInfo), Value = (int)MeasurementType.Inch });
            MeasurementTypes.Add(new ItemModel { DisplayText = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", $"MeasurementType_{MeasurementType.Millimeter.ToString()}", _appLanguagesService.CurrentAppSupportedLang.CultureInfo), Value = (int)MeasurementType.Millimeter });

            // Selects the item that matches the model. If none matches, the selection keeps the
            // item from an earlier visit.
            foreach (var itemModel in LayoutTypes)
            {
                if (itemModel.Value == CurrentTemplateLayoutModel.LayoutType)
                {
                    LayoutTypeSelected = itemModel;
                    break;
                }
            }

            foreach (var itemModel in MeasurementTypes)
            {
                if (itemModel.Value == (int)CurrentTemplateLayoutModel.MeasurementTypeValue)
                {
                    MeasurementTypeSelected = itemModel;
                    break;
                }
            }
            // Existing values are formatted with the current app culture. If the boxes call back
            // while their text is set, _initializing makes TextChangedCallback do nothing.
            if (!AddNewTemplate)
            {
                TextBoxControlViewModelName.Message = CurrentTemplateLayoutModel.Name;
                TextBoxControlViewModelWidth.Message = CurrentTemplateLayoutModel.Width.ToString(_appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                TextBoxControlViewModelHeight.Message = CurrentTemplateLayoutModel.Height.ToString(_appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                TextBoxControlViewModelMaxTopHead.Message = CurrentTemplateLayoutModel.MaxHeadTop.ToString(_appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                TextBoxControlViewModelMinTopHead.Message = CurrentTemplateLayoutModel.MinHeadTop.ToString(_appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                TextBoxControlViewModelMinBottomChin.Message = CurrentTemplateLayoutModel.MinHeadBottom.ToString(_appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                TextBoxControlViewModelMaxBottomChin.Message = CurrentTemplateLayoutModel.MaxHeadBottom.ToString(_appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            }
            else
            {
                // The boxes are reused, so text from a previous visit is cleared here for a new
                // template.
                TextBoxControlViewModelName.Message = null;
                TextBoxControlViewModelWidth.Message = null;
                TextBoxControlViewModelHeight.Message = null;
                TextBoxControlViewModelMaxTopHead.Message = null;
                TextBoxControlViewModelMinTopHead.Message = null;
                TextBoxControlViewModelMinBottomChin.Message = null;
                TextBoxControlViewModelMaxBottomChin.Message = null;
                TextBoxControlViewModelName.InitializeMessage();
                TextBoxControlViewModelWidth.InitializeMessage();
                TextBoxControlViewModelHeight.InitializeMessage();
                TextBoxControlViewModelMaxTopHead.InitializeMessage();
                TextBoxControlViewModelMinTopHead.InitializeMessage();
                TextBoxControlViewModelMinBottomChin.InitializeMessage();
                TextBoxControlViewModelMaxBottomChin.InitializeMessage();
            }
            // Titles are read again on each visit so they follow the current app language.
            TextBoxControlViewModelName.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "Name", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelWidth.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "Width", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelHeight.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "Height", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelMaxTopHead.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "MaxTopHead", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelMinTopHead.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "MinTopHead", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelMinBottomChin.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "MinBottomChin", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelMaxBottomChin.Title = _appLanguagesService.ViewTextConverter.GetString("CustomTemplate", "MaxBottomChin", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

            // Cleared first so the range update and validation below actually run; validation uses
            // the default allowBlank of true, so for the name a blank is not yet flagged.
            _initializing = false;
            UpdateMinMaxValue();
            Validate();
        }


        /// <summary>
        /// Returning true lets Prism reuse this same instance for every navigation to the view,
        /// which is why state is reset in OnNavigatedTo instead of the constructor.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Goes back to the templates list, or asks first if the template differs from the
        /// snapshot. Continue leads to OnConfirmationBack, which restores the snapshot.
        /// </summary>
        private void OnBack()
        {
            // Pulls every box into the model first, because the name box never does this on its
            // own; without it a changed name would not count as a difference.
            UpdateValues();
            if (!_saveTemplateLayoutModel.IsEqual(CurrentTemplateLayoutModel))
            {
                var navParams = new NavigationParameters();
                var confirmationMessageNavParam = new ConfirmationMessageNavParam() { ResponseCallback = OnConfirmationBack, Key = "SaveMessage", PrimaryButton = "Continue", SecondaryButton = "Cancel" };
                navParams.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navParams);
            }
            else
            {
                _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.TemplatesView);
            }
        }



        /// <summary>
        /// Only opens the Yes/No popup; removal happens in OnConfirmationDelete after Yes.
        /// </summary>
        private void OnDelete()
        {
            var navParams = new NavigationParameters();
            var confirmationMessageNavParam = new ConfirmationMessageNavParam() { ResponseCallback = OnConfirmationDelete, Key = "DeleteTemplate", PrimaryButton = "Yes", SecondaryButton = "No" };
            navParams.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navParams);

        }

        /// <summary>
        /// Saving checks in order: validation with blanks not allowed, then for a new template a
        /// name already used as a key. Either failure shows an Ok popup and returns without
        /// touching the model or the snapshot.
        /// </summary>
        private void OnSave()
        {
            // Passing false makes an empty name an error.
            if (!Validate(false))
            {
                var navParams = new NavigationParameters();
                var confirmationMessageNavParam = new ConfirmationMessageNavParam() { ResponseCallback = null, Key = "TemplateError", PrimaryButton = "Ok" };
                navParams.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navParams);
                return;
            }

            // Only new templates are checked, and the lookup uses the typed name as the dictionary
            // key.
            if (AddNewTemplate && _customTemplatesService.TemplateLayoutModels.ContainsKey(TextBoxControlViewModelName.GetMessage()))
            {
                var navParams = new NavigationParameters();
                var confirmationMessageNavParam = new ConfirmationMessageNavParam() { ResponseCallback = null, Key = "TemplateNameError", PrimaryButton = "Ok" };
                navParams.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navParams);
                return;
            }

            // The model is updated only after both checks pass, so a rejected save leaves the
            // model as it was. The saved values become the snapshot that timeout restores.
            UpdateValues();
            _saveTemplateLayoutModel.Copy(CurrentTemplateLayoutModel);
            if (AddNewTemplate)
            {
                _customTemplatesService.TemplateLayoutModels.Add(CurrentTemplateLayoutModel.Name, CurrentTemplateLayoutModel);
            }
            UpdateTemplate();

            // When an edited template is the current product, the product is looked up after
            // UpdateTemplate has run UpdateProducts, and the event is published only if that name
            // exists among the products.
            if (!AddNewTemplate && _userService.CurrentProductModel.Id == CurrentTemplateLayoutModel.Name && _productService.ProductModels.Keys.Contains(CurrentTemplateLayoutModel.Name))
            {

                _eventAggregator.GetEvent<CurrentProductChangedEvent>().Publish(_productService.ProductModels[CurrentTemplateLayoutModel.Name]);

            }
        }


        /// <summary>
        /// Order matters: the model must hold the typed values before the overlay redraws, and
        /// ranges must be recomputed from the new height before Validate checks the boxes against
        /// them.
        /// </summary>
        private void TextChangedCallback()
        {
            if (_initializing == false)
            {
                UpdateValues();
                TemplateOverlayViewModel.UpdateTemplate(CurrentTemplateLayoutModel);
                UpdateMinMaxValue();
                Validate();
            }
        }

        /// <summary>
        /// Validates all seven boxes and returns true only when none of them shows an error.
        /// allowBlank is true for live edits and false on Save. While initializing it returns true
        /// without touching any box.
        /// </summary>
        private bool Validate(bool allowBlank = true)
        {
            if (_initializing)
                return true;

            // The name is checked for blankness only, never for a range.
            TextBoxControlViewModelName.ShowError = allowBlank == false && string.IsNullOrEmpty(TextBoxControlViewModelName.GetMessage());
            TextBoxControlViewModelWidth.ValidateMessage(allowBlank, TextBoxControlViewModelWidth.GetMessage());
            TextBoxControlViewModelHeight.ValidateMessage(allowBlank, TextBoxControlViewModelHeight.GetMessage());
            TextBoxControlViewModelMaxTopHead.ValidateMessage(allowBlank, TextBoxControlViewModelMaxTopHead.GetMessage());
            TextBoxControlViewModelMinTopHead.ValidateMessage(allowBlank, TextBoxControlViewModelMinTopHead.GetMessage());
            TextBoxControlViewModelMinBottomChin.ValidateMessage(allowBlank, TextBoxControlViewModelMinBottomChin.GetMessage());
            TextBoxControlViewModelMaxBottomChin.ValidateMessage(allowBlank, TextBoxControlViewModelMaxBottomChin.GetMessage());

            // Reads the ShowError flags left by the calls above; a single flagged box makes the
            // whole result false.
            return (TextBoxControlViewModelName.ShowError == false && TextBoxControlViewModelWidth.ShowError == false && TextBoxControlViewModelHeight.ShowError == false && TextBoxControlViewModelMaxTopHead.ShowError == false && TextBoxControlViewModelMinTopHead.ShowError == false && TextBoxControlViewModelMaxBottomChin.ShowError == false && TextBoxControlViewModelMinBottomChin.ShowError == false);
        }
        /// <summary>
        /// Sets each numeric box's allowed range and error text. Fixed limits are written in inches
        /// and scaled by GetValue; head and chin limits follow the entered height, which is already
        /// in the chosen unit, so it is not scaled again. Math.Round to 2 places uses .NET's
        /// default midpoint-to-even rounding.
        /// </summary>
        private void UpdateMinMaxValue()
        {
            if (_initializing)
                return;

            // Width range: in inches 1 to 2.5 for layout 2, otherwise 1 to 1.6; in millimeters
            // 25.4 to 63.5, or 25.4 to 40.64.
            double minValue = Math.Round(GetValue(1), 2);
            double maxValue = CurrentTemplateLayoutModel.LayoutType == 2 ? Math.Round(GetValue(2.5), 2) : Math.Round(GetValue(1.6), 2);
            TextBoxControlViewModelWidth.MinValue = minValue;
            TextBoxControlViewModelWidth.MaxValue = maxValue;
            TextBoxControlViewModelWidth.ErrorMessage = string.Format(_errorMinMaxValue, minValue, maxValue);

            // Height range: 1 to 2.8 inches, or 25.4 to 71.12 millimeters.
            minValue = Math.Round(GetValue(1), 2);
            maxValue = Math.Round(GetValue(2.8), 2);
            TextBoxControlViewModelHeight.MinValue = minValue;
            TextBoxControlViewModelHeight.MaxValue = maxValue;
            TextBoxControlViewModelHeight.ErrorMessage = string.Format(_errorMinMaxValue, minValue, maxValue);

            // A negative result is treated as no usable height, and the largest allowed height is
            // used instead. In inches that gives 2.8, so the head top range is 0.05 to 0.7 and the
            // chin range is 1.68 to 2.66.
            var headHeight = TextBoxControlViewModelHeight.GetValue(true);
            if (headHeight < 0)
                headHeight = Math.Round(GetValue(2.8), 2);

            // Both head top boxes share one range: from 0.05 inch (1.27 mm) to a quarter of the
            // height. A height of 2 inches gives 0.05 to 0.5.
            minValue = Math.Round(GetValue(.05), 2);
            maxValue = Math.Round(headHeight * .25, 2);
            TextBoxControlViewModelMaxTopHead.MinValue = minValue;
            TextBoxControlViewModelMaxTopHead.MaxValue = maxValue;
            TextBoxControlViewModelMinTopHead.MinValue = minValue;
            TextBoxControlViewModelMinTopHead.MaxValue = maxValue;

            TextBoxControlViewModelMaxTopHead.ErrorMessage = string.Format(_errorMinMaxValue, minValue, maxValue);
            TextBoxControlViewModelMinTopHead.ErrorMessage = string.Format(_errorMinMaxValue, minValue, maxValue);

            // Both chin boxes share 60 to 95 percent of the height; a height of 2 inches gives 1.2
            // to 1.9.
            minValue = Math.Round(headHeight * .6, 2);
            maxValue = Math.Round(headHeight * .95, 2);
            TextBoxControlViewModelMaxBottomChin.MinValue = minValue;
            TextBoxControlViewModelMaxBottomChin.MaxValue = maxValue;
            TextBoxControlViewModelMinBottomChin.MinValue = minValue;
            TextBoxControlViewModelMinBottomChin.MaxValue = maxValue;
            TextBoxControlViewModelMaxBottomChin.ErrorMessage = string.Format(_errorMinMaxValue, minValue, maxValue);
            TextBoxControlViewModelMinBottomChin.ErrorMessage = string.Format(_errorMinMaxValue, minValue, maxValue);
        }

        /// <summary>
        /// Turns an inch figure into the selected unit: times 25.4 for millimeters, unchanged for
        /// inches or when nothing is selected, so 2.5 becomes 63.5.
        /// </summary>
        private double GetValue(double value)
        {
            return MeasurementTypeSelected?.Value == (int)MeasurementType.Millimeter ? value * 25.4 : value;
        }

        /// <summary>
        /// Copies all seven boxes into the edited model in place. Because that model may be the
        /// stored template, it changes as soon as this runs, before any save.
        /// </summary>
        private void UpdateValues()
        {
            CurrentTemplateLayoutModel.Name = TextBoxControlViewModelName.GetMessage();
            CurrentTemplateLayoutModel.Width = TextBoxControlViewModelWidth.GetValue(false);
            CurrentTemplateLayoutModel.Height = TextBoxControlViewModelHeight.GetValue(false);
            CurrentTemplateLayoutModel.MaxHeadTop = TextBoxControlViewModelMaxTopHead.GetValue(false);
            CurrentTemplateLayoutModel.MinHeadTop = TextBoxControlViewModelMinTopHead.GetValue(false);
            CurrentTemplateLayoutModel.MinHeadBottom = TextBoxControlViewModelMinBottomChin.GetValue(false);
            CurrentTemplateLayoutModel.MaxHeadBottom = TextBoxControlViewModelMaxBottomChin.GetValue(false);
        }

        /// <summary>
        /// Runs only after Yes. It finds the stored entry by its Name value, not by key, removes
        /// it, persists and returns to the list. If nothing matches, as for a new template that was
        /// never saved, it only returns to the list.
        /// </summary>
        private void OnConfirmationDelete(bool value)
        {
            if (value)
            {
                var found = false;
                // The loop stops at the first match, so at most one entry is removed.
                foreach (var key in _customTemplatesService.TemplateLayoutModels.Keys)
                {
                    if (_customTemplatesService.TemplateLayoutModels[key].Name == CurrentTemplateLayoutModel.Name)
                    {
                        _customTemplatesService.TemplateLayoutModels.Remove(key);
                        // When the deleted template was the current product, the first product in
                        // the collection is published as the new current one; Linq First throws if
                        // the collection is empty.
                        if(_userService.CurrentProductModel.Id == CurrentTemplateLayoutModel.Name)
                        {                            
                            _eventAggregator.GetEvent<CurrentProductChangedEvent>().Publish(_productService.ProductModels.Values.First());
                        }
                        UpdateTemplate();
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.TemplatesView);
                }
            }
        }
        /// <summary>
        /// On Continue, the snapshot is copied back into the edited instance so the stored template
        /// loses the unsaved edits, then the list is shown. On Cancel the screen stays with the
        /// edits in the model.
        /// </summary>
        private void OnConfirmationBack(bool value)
        {
            if (value)
            {
                CurrentTemplateLayoutModel.Copy(_saveTemplateLayoutModel);
                _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.TemplatesView);
            }
        }

        /// <summary>
        /// Shared end step of Save and Delete: it persists the templates, rebuilds the product
        /// entries from them, and shows the templates list.
        /// </summary>
        private void UpdateTemplate()
        {
            _customTemplatesService.Save();
            _customTemplatesService.UpdateProducts(_productService.ProductModels);
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.TemplatesView);
        }

        /// <summary>
        /// Discards unsaved edits by copying the snapshot into the edited instance. It does not
        /// navigate, and it does not reset the text boxes or the overlay.
        /// </summary>
        private void OnTimeout()
        {
            CurrentTemplateLayoutModel.Copy(_saveTemplateLayoutModel);
        }
    }
}

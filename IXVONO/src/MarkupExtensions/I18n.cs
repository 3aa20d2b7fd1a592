/*
 * WPF markup extensions that put localized text into XAML properties by looking up a section and
 * key through an abstract converter, in either the selected or the default culture. ProvideValue
 * hands the target a one-way binding to the extension's own Value, so raising
 * PropertyChanged("Value") makes the target re-read the text. Language changes, data-context
 * changes and property changes on an observed host all raise that change. On Unloaded the binding
 * is swapped for a fixed value and the handlers are dropped; on Loaded they are restored. The
 * first class can take its key from a property path, and the second fills a translated format
 * string from several paths.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xaml;
using IXVONO.I18N;
using IXVONO.I18N.Framework;
using IXVONO.I18N.Interfaces;
using IXVONO.I18N.Models;


namespace MarkupExtensions
{
    /// <summary>
    /// Resolves one translation. With KeyIsProperty, the key is the current value of a property
    /// chain read from the data context or the XAML root; otherwise Key's path is used literally.
    /// Subclasses must supply Converter and SupportedLangs, which Value and every event handler
    /// read.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public abstract class I18nBaseExtension : MarkupExtension, INotifyPropertyChanged
    {
        /// <summary>
        /// Lookup and setup errors are logged here instead of being thrown to the XAML parser.
        /// </summary>
        private ILoggerFacade log = LogManager.Instance.GetLogger();
        /// <summary>
        /// Records the culture of the last Value read, so TargetControl_Loaded can tell whether the
        /// language moved while the control was unloaded.
        /// </summary>
        private CultureInfo CurrentCulture;

        //Exposed Parameters
        public virtual bool KeyIsProperty { get; set; } = false;
        /// <summary>
        /// Read only in design mode, where ProvideValue returns it with "[f]" appended.
        /// </summary>
        public string Fallback { get; set; }
        /// <summary>
        /// With KeyIsProperty the dotted path names the chain whose value becomes the key; for
        /// example "Item.Code" reads DataContext.Item.Code.
        /// </summary>
        public PropertyPath Key { get; set; }        
        public string Section { get; set; }
        /// <summary>
        /// Chooses SupportedLangs.Default instead of SupportedLangs.Selected on every read.
        /// </summary>
        public virtual bool UseDefaultLang { get; set; } = false;

        /// <summary>
        /// Read by the bound target. The culture is chosen first, then the key, then the lookup.
        /// Any null among Section, Key or the resolved key, or any exception (logged), yields the
        /// marker string instead of a translation.
        /// </summary>
        public virtual object Value
        {
            get
            {
                try
                {
                    CurrentCulture = UseDefaultLang ? SupportedLangs.Default.CultureInfo : SupportedLangs.Selected.CultureInfo;
                    // When a property was resolved, its value is read fresh on each call, so a
                    // changed view-model value gives a different key without any new setup.
                    var key = _propertyInfo == null ? Key.Path : _propertyInfo.GetValue(_propertyHost)?.ToString();
                    if (Section != null && Key != null && key != null) return Converter.GetString(Section, key, CurrentCulture);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "IXVONO.I18nBaseExtension->Value:" );
                } 
                // Marker for a failed lookup; Section "Menu" and Key "Open" give "Menu=Open[k]".
                return Section + "=" + Key?.Path + "[k]";
            }
        }
        /// <summary>
        /// For a Run this is the Run's parent, because a Run is a content element and not a
        /// FrameworkElement, so its events and data context come from the parent.
        /// </summary>
        protected FrameworkElement TargetControl { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising "Value" makes the one-way bindings created in ProvideValue and
        /// TargetControl_Loaded read Value again.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Returns the design-time fallback, or the extension itself when no target service exists,
        /// or the current text for targets that cannot be tracked, or else a live binding. The
        /// event subscriptions are made before the binding is built.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A new DependencyObject reports the process-wide design-mode flag, so no target
            // element is needed for this test.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // In design mode with an empty Fallback, resolution continues as it does at run
                // time.
                if (!string.IsNullOrEmpty(Fallback)) return Fallback + "[f]";
            }

            try
            {
                var targetService = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
                if (targetService == null) return this;

                // TargetControl is only assigned when found, so a Run without a parent falls
                // through to the next cast.
                if (targetService.TargetObject is Run run) TargetControl = run.Parent as FrameworkElement;
                if (TargetControl == null) TargetControl = targetService.TargetObject as FrameworkElement;     
                // Targets that are neither a FrameworkElement nor a Run inside one get no
                // subscriptions and no binding: a shared template gets this extension back, to be
                // provided again for each element; any other object (a style setter, a Run not yet
                // in its parent) gets the current text.
                if (TargetControl == null) return targetService.TargetObject?.GetType().FullName == "System.Windows.SharedDp" ? this : Value;
                // The property the extension is set on (a TextBlock's text, a tooltip, a Run's text)
                // is the one fixed and bound again when the control unloads and loads.
                _targetRun = targetService.TargetObject as Run;
                // TargetProperty can be a plain CLR property; this is then null, and the Unloaded
                // and Loaded handlers only log.
                _targetProperty = targetService.TargetProperty as DependencyProperty;

                // These handlers let a virtualized container drop and regain its binding.
                TargetControl.Unloaded += TargetControl_Unloaded;
                TargetControl.DataContextChanged += OnDataContextChanged;

                // The language set keeps this extension in its event list until
                // TargetControl_Unloaded removes it.
                SupportedLangs.LanguageChanged += OnLanguageChanged;

                //Setting up PropertyChanged registration if Key is a Property

                if (KeyIsProperty)
                { 
                    // Walks the path one segment at a time. For "Order.Name": at i=0 the host is
                    // the data context and the info is its Order property; at i=1 the host becomes
                    // that Order object and the info its Name property. Only the last host is
                    // observed.
                    string[] parts = Key.Path.Split(".");
                    for (int i = 0; i < parts.Length; i++)
                    {
                        string s = parts[i];
                        if (i > 0)
                        {
                            // If an intermediate value is null, this throws. The outer catch then
                            // logs it and returns the current text instead of a binding.
                            _propertyHost = _propertyInfo.GetValue(_propertyHost);
                            _propertyInfo = _propertyHost.GetType().GetProperty(s);
                            _targetPropertyChanged = _propertyHost as INotifyPropertyChanged;
                        }
                        else if (TargetControl.DataContext == null)
                        {
                            // With no data context, the first segment is resolved on the XAML root
                            // object, such as the Window or UserControl being loaded.
                            _propertyHost = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider).RootObject;
                            _propertyInfo = _propertyHost.GetType().GetProperty(s);
                            // The FrameworkElement cast means a root that is not a
                            // FrameworkElement is never observed, even if it raises
                            // PropertyChanged.
                            _targetPropertyChanged = (_propertyHost as FrameworkElement) as INotifyPropertyChanged;
                            // With the info left null, Value falls back to Key's path as a literal
                            // key.
                            if (_propertyInfo == null)
                            {
                                break; //this is needed because Designer triggers ProvideValue with wrong datacontext
                            }
                        }
                        else
                        {
                            _propertyHost = TargetControl.DataContext;
                            _propertyInfo = TargetControl.DataContext.GetType().GetProperty(s);
                            _targetPropertyChanged = TargetControl.DataContext as INotifyPropertyChanged;
                        }
                    }

                    // Kept in _targetPropertyChanged, so it can be detached on a data-context
                    // change or on unload.
                    if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged += OnTargetPropertyChanged;
                }


                    // The source is the extension itself, so each OnPropertyChanged("Value") call
                    // reaches the target.
                    Binding binding = new Binding("Value")
                    {
                        Source = this,
                        Mode = BindingMode.OneWay
                    };

                    // Providing the binding with the parser's service provider attaches it to the
                    // same object and property that the parser is setting.
                    return binding.ProvideValue(serviceProvider);
                
            }
            catch (Exception ex)
            {
                // Subscriptions made before the failure stay in place, but the target gets only
                // this snapshot instead of a binding.
                log.Error(ex, "I18nBaseExtension: ");
                return Value;
            }
        }

        /// <summary>
        /// Re-resolves the key path against the new context and moves the PropertyChanged
        /// subscription to the new last host, so the old view model no longer refreshes this text,
        /// then refreshes.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A key that is not a property is looked up as written, whatever the context.
            if (!KeyIsProperty) return;
            if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged -= OnTargetPropertyChanged;

            string[] parts = Key.Path.Split(".");
            for (int i = 0; i < parts.Length; i++)
            {
                string s = parts[i];
                if (i > 0)
                {
                    _propertyHost = _propertyInfo.GetValue(_propertyHost);
                    _propertyInfo = _propertyHost.GetType().GetProperty(s);
                    _targetPropertyChanged = _propertyHost as INotifyPropertyChanged;
                }
                else if (e.NewValue == null)
                {
                    // With a null new context the previous host is reused. With no previous host
                    // the method returns before resubscribing or refreshing.
                    if (_propertyHost == null) return;
                    _propertyInfo = _propertyHost.GetType().GetProperty(s);
                    _targetPropertyChanged = (_propertyHost as FrameworkElement) as INotifyPropertyChanged;
                }
                else
                {
                    _propertyHost = e.NewValue;
                    _propertyInfo = e.NewValue.GetType().GetProperty(s);
                    _targetPropertyChanged = e.NewValue as INotifyPropertyChanged;
                }
            }
            
            if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged += OnTargetPropertyChanged;

            // Refreshes even when the resolved key is unchanged, so the target always reflects the
            // new context.
            OnPropertyChanged("Value");
        }
        /// <summary>
        /// Value re-reads the culture itself, so the new language passed in is not needed here.
        /// </summary>
        protected virtual void OnLanguageChanged(SupportedLang lang)
        {
            OnPropertyChanged("Value");
        }
        protected virtual void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This is a suffix match on the path. For "Order.Name", any change named "Name" on the
            // observed object refreshes. A null or empty property name, meaning all properties
            // changed, also matches.
            if (Key != null && (string.IsNullOrEmpty(e.PropertyName) || Key.Path.EndsWith(e.PropertyName)))
            {
                OnPropertyChanged("Value");
            }
        }
        /// <summary>
        /// Swaps the live binding for a fixed value and detaches all handlers, then waits for
        /// Loaded to re-attach them.
        /// </summary>
        protected virtual void TargetControl_Unloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement sen = sender as FrameworkElement;
            // The binding is cleared on the property the extension is set on: the Run's own text
            // in the Run case (sender is then its parent), else that property of sender.
            DependencyObject target = (DependencyObject)_targetRun ?? sen;

            if (_targetProperty != null) {  
                BindingOperations.ClearBinding(target, _targetProperty);
                // The text as of this moment becomes a local value, so a language change while
                // unloaded shows up only after Loaded rebinds.
                target.SetValue(_targetProperty, Value);
            }
            else if (log != null) log.Debug("I18nBaseExtension: Unknown FrameworkElement Type");

            //control is unloaded, but not necessary destroyed (because of Virtualization)
            sen.Loaded += TargetControl_Loaded;
            // Detaching here keeps language and context changes from refreshing a control that is
            // not in the tree.
            sen.Unloaded -= TargetControl_Unloaded;
            sen.DataContextChanged -= OnDataContextChanged;
            // Guards against a subclass whose SupportedLangs is null.
            if (SupportedLangs != null) SupportedLangs.LanguageChanged -= OnLanguageChanged;

            if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged -= OnTargetPropertyChanged;
            //here is the problem. we can't destroy binding to viev model as it my be reused
        }

        /// <summary>
        /// Reverses TargetControl_Unloaded: it rebinds the same property, swaps Loaded back for
        /// Unloaded, and resubscribes to the context and the language set.
        /// </summary>
        private void TargetControl_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement sen = sender as FrameworkElement;

            if (_targetProperty != null)
            {
                Binding binding = new Binding("Value")
                {
                    Source = this,
                    Mode = BindingMode.OneWay,
                };
                // The binding goes on the Run itself when the extension was set on a Run, and
                // otherwise on the loaded element.
                BindingOperations.SetBinding((DependencyObject)_targetRun ?? sen, _targetProperty, binding);
            }
            else if (log != null) log.Debug("I18nBaseExtension: Unknown FrameworkElement Type");

            sen.Loaded -= TargetControl_Loaded;
            sen.Unloaded += TargetControl_Unloaded;
            sen.DataContextChanged += OnDataContextChanged;
            SupportedLangs.LanguageChanged += OnLanguageChanged;

            // A reused container may have been given a new data context while unloaded, so the
            // path is walked again on the current one and its host observed.
            OnDataContextChanged(sen, new DependencyPropertyChangedEventArgs(FrameworkElement.DataContextProperty, null, sen.DataContext));

            // The culture is picked the same way Value picks it, so the two can be compared.
            var culture = UseDefaultLang ? SupportedLangs.Default.CultureInfo : SupportedLangs.Selected.CultureInfo;

            // Refreshes when the culture recorded at the last Value read differs from the current
            // one, or when a host is observed whose values may have changed.
            if (!CurrentCulture.Equals(culture) || _targetPropertyChanged != null) OnPropertyChanged("Value");
        }

        /// <summary>
        /// The object from which _propertyInfo reads the key; after a walk it is the host of the
        /// last path segment.
        /// </summary>
        private object _propertyHost = null;
        /// <summary>
        /// Null means the key is Key's path taken literally.
        /// </summary>
        private PropertyInfo _propertyInfo = null;
        /// <summary>
        /// The single object whose PropertyChanged this extension handles; it is stored so it can
        /// be detached later.
        /// </summary>
        private INotifyPropertyChanged _targetPropertyChanged = null;
        /// <summary>
        /// Set only when the extension sits on a Run, so bindings are placed on the Run and not on
        /// its parent.
        /// </summary>
        private Run _targetRun = null;
        /// <summary>
        /// The property that Unloaded clears and sets, and that Loaded binds again.
        /// </summary>
        private DependencyProperty _targetProperty = null;

        /// <summary>
        /// Supplied by subclasses; Value calls it on every read.
        /// </summary>
        protected abstract I18NConverter Converter { get; set; }
        protected abstract SupportedLangs SupportedLangs { get; set; }
    }


    /// <summary>
    /// Uses a fixed Key whose translation is a composite format string, filled with the values of
    /// the property paths given to the constructor. One _propertyHost and one observed object are
    /// shared across all paths, so only the last path's final host raises refreshes.
    /// </summary>
    public abstract class I18nFormatBaseExtension : MarkupExtension, INotifyPropertyChanged
    {
        /// <summary>
        /// A single logger shared by all instances.
        /// </summary>
        private static readonly ILoggerFacade log = LogManager.Instance.GetLogger();
        private CultureInfo CurrentCulture;

        /// <summary>
        /// Without paths _propertyInfos stays null, so Value returns the translation unformatted.
        /// </summary>
        public I18nFormatBaseExtension() { }

        //Exposed Parameters
        public I18nFormatBaseExtension(PropertyPath[] args)
        {
            // The paths are resolved later, in ProvideValue and on data-context changes.
            _propertyPaths = args;
        }
        public string Fallback { get; set; }
        public string Key { get; set; }
        public string Section { get; set; }
        public virtual bool UseDefaultLang { get; set; } = false;

        /// <summary>
        /// There are three outcomes: the plain translation when no paths were resolved, the
        /// formatted translation when they were, and the marker when Section or Key is null, when
        /// there is no host, or when an exception occurs (logged).
        /// </summary>
        public object Value
        {
            get
            {
                try
                {
                    CurrentCulture = UseDefaultLang ? SupportedLangs.Default.CultureInfo : SupportedLangs.Selected.CultureInfo;
                    // _propertyInfos stays null when there are no paths or ProvideValue returned
                    // before resolving them.
                    if (Section != null && Key != null && _propertyInfos == null) return Converter.GetString(Section, Key, CurrentCulture);
                    if (Section != null && Key != null && _propertyInfos != null && _propertyHost != null)
                    {
                        try
                        {
                            string[] parameters = new string[_propertyInfos.Length];
                            for (int i = 0; i < _propertyInfos.Length; i++)
                                parameters[i] = _propertyInfos[i] == null ? string.Format("{{{0}}}", i) : _propertyInfos[i].GetValue(_propertyHosts[i]).ToString();
                            string translation = Converter.GetString(Section, Key, CurrentCulture);
                            // The string[] is passed as the params array itself, so element i
                            // fills placeholder {i}.
                            return string.Format(translation, parameters);
                        }
                        catch (FormatException)
                        {
                            // For instance, a translation that refers to {2} when only two
                            // parameters exist is returned unformatted.
                            return Converter.GetString(Section, Key, CurrentCulture);
                        }

                    }
                }
                catch (Exception ex) {
                    log.Error(ex, "IXVONO.I18nFormatBaseExtension->Value:");
                }
                // Marker for a failed lookup; Section "Menu" and Key "Open" give "Menu.Open[k]".
                return Section + "." + Key + "[k]";
            }
        }

        protected FrameworkElement TargetControl { get; private set; }



        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Works as I18nBaseExtension.ProvideValue does, but resolves every constructor path, each
        /// against the data context or the XAML root.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                if (!string.IsNullOrEmpty(Fallback)) return Fallback + "[f]";
            }

            try
            {
                var targetService = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
                if (targetService == null) return this;

                if (targetService.TargetObject is Run run) TargetControl = run.Parent as FrameworkElement;
                if (TargetControl == null) TargetControl = targetService.TargetObject as FrameworkElement;     
                // As in the base class, a shared template gets the extension back and other
                // untracked targets get the current text.
                if (TargetControl == null) return targetService.TargetObject?.GetType().FullName == "System.Windows.SharedDp" ? this : Value;
                _targetRun = targetService.TargetObject as Run;
                _targetProperty = targetService.TargetProperty as DependencyProperty;
                
                TargetControl.Unloaded += TargetControl_Unloaded;
                TargetControl.DataContextChanged += OnDataContextChanged;

                SupportedLangs.LanguageChanged += OnLanguageChanged;

                
                //Setting up PropertyChanged registration if Key is a Property
                if (_propertyPaths != null)
                {
                    // There is one info and one host per path, indexed like _propertyPaths.
                    _propertyInfos = new PropertyInfo[_propertyPaths.Length];
                    _propertyHosts = new object[_propertyPaths.Length];
                    for (int j = 0; j < _propertyPaths.Length; j++)
                    { 
                        string[] parts = _propertyPaths[j].Path.Split(".");
                        for (int i = 0; i < parts.Length; i++)
                        {
                            string s = parts[i];
                            if (i > 0)
                            {
                                // _propertyHost is reassigned at i=0 for every path, so it carries
                                // over only within a single path.
                                _propertyHost = _propertyInfos[j].GetValue(_propertyHost);
                                _propertyInfos[j] = _propertyHost.GetType().GetProperty(s);
                                _targetPropertyChanged = _propertyHost as INotifyPropertyChanged;
                            }
                            else if (TargetControl.DataContext == null)
                            {
                                _propertyHost = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider).RootObject;
                                _propertyInfos[j] = _propertyHost.GetType().GetProperty(s);
                                _targetPropertyChanged = (_propertyHost as FrameworkElement) as INotifyPropertyChanged;
                                if (_propertyInfos[j] == null)
                                {
                                    break; //this is needed because Designer triggers ProvideValue with wrong datacontext
                                }
                            }
                            else
                            {
                                _propertyHost = TargetControl.DataContext;
                                _propertyInfos[j] = TargetControl.DataContext.GetType().GetProperty(s);
                                _targetPropertyChanged = TargetControl.DataContext as INotifyPropertyChanged;
                            }
                        }
                        // Each path keeps the host its last segment is read from.
                        _propertyHosts[j] = _propertyHost;
                    }

                    // Only the last path's host is subscribed. With paths "User.Name" and "Count",
                    // changes on the data context are observed, but changes on the User object are
                    // not.
                    if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged += OnTargetPropertyChanged;
                }


                Binding binding = new Binding("Value");
                binding.Source = this;
                binding.Mode = BindingMode.OneWay;

                return binding.ProvideValue(serviceProvider);
                
            }
            catch (Exception ex)
            {
                log.Error(ex, "I18nFormatBaseExtension: ");
                return Value;
            }

        }

        /// <summary>
        /// Re-resolves every path on the new context and stores each final host in _propertyHosts,
        /// then subscribes to the last one and refreshes.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged -= OnTargetPropertyChanged;

            // If the paths were never resolved, nothing is re-walked, resubscribed or refreshed.
            if (_propertyPaths == null || _propertyInfos == null) return;

            for (int j = 0; j < _propertyPaths.Length; j++)
            {
                string[] parts = _propertyPaths[j].Path.Split(".");
                for (int i = 0; i < parts.Length; i++)
                {
                    string s = parts[i];
                    if (i > 0)
                    { 
                        _propertyHost = _propertyInfos[j].GetValue(_propertyHost);
                        _propertyInfos[j] = _propertyHost.GetType().GetProperty(s);
                        _targetPropertyChanged = _propertyHost as INotifyPropertyChanged;
                    }
                    else if (e.NewValue == null)
                    {
                        // The path's previous host is kept. If it has none, this leaves the whole
                        // method, skipping the remaining paths and the resubscription.
                        _propertyHost = _propertyHosts[j];
                        if (_propertyHost == null) return;
                        _propertyInfos[j] = _propertyHost.GetType().GetProperty(s);
                        _targetPropertyChanged = (_propertyHost as FrameworkElement) as INotifyPropertyChanged;
                    }
                    else
                    {
                        _propertyHost = e.NewValue;
                        _propertyInfos[j] = e.NewValue.GetType().GetProperty(s);
                        _targetPropertyChanged = e.NewValue as INotifyPropertyChanged;
                    }
                }
                // Value reads path j's property from this host.
                _propertyHosts[j] = _propertyHost;
            }

            if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged += OnTargetPropertyChanged;

            // The refresh happens even when every path resolves to the same properties, so that
            // new values are shown.
            OnPropertyChanged("Value");
        }
        protected virtual void OnLanguageChanged(SupportedLang lang)
        {
            OnPropertyChanged("Value");
        }
        protected virtual void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any argument path ending with the changed property name triggers a refresh, and so
            // does a null or empty name, meaning all properties changed.
            if (string.IsNullOrEmpty(e.PropertyName) || _propertyPaths.Any(x => x.Path.EndsWith(e.PropertyName)))
                OnPropertyChanged("Value");
        }
        /// <summary>
        /// Replaces the binding with a fixed value and detaches all handlers until
        /// TargetControl_Loaded runs.
        /// </summary>
        protected virtual void TargetControl_Unloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement sen = sender as FrameworkElement;
            // As in I18nBaseExtension, the property the extension is set on is the one fixed.
            DependencyObject target = (DependencyObject)_targetRun ?? sen;

            if (_targetProperty != null) {  
                BindingOperations.ClearBinding(target, _targetProperty);
                target.SetValue(_targetProperty, Value);
            }
            else if (log != null) log.Debug("I18nBaseExtension: Unknown FrameworkElement Type");

            //control is unloaded, but not necessary destroyed (because of Virtualization)
            sen.Loaded += TargetControl_Loaded;
            sen.Unloaded -= TargetControl_Unloaded;
            sen.DataContextChanged -= OnDataContextChanged;
            if (SupportedLangs != null) SupportedLangs.LanguageChanged -= OnLanguageChanged;

            if (_targetPropertyChanged != null) _targetPropertyChanged.PropertyChanged -= OnTargetPropertyChanged;
            //here is the problem. we can't destroy binding to viev model as it my be reused
        }

        /// <summary>
        /// Rebinds, restores the handlers and the language subscription, and re-walks every path on
        /// the current data context.
        /// </summary>
        private void TargetControl_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement sen = sender as FrameworkElement;

            if (_targetProperty != null)
            {
                Binding binding = new Binding("Value");
                binding.Source = this;
                binding.Mode = BindingMode.OneWay;
                BindingOperations.SetBinding((DependencyObject)_targetRun ?? sen, _targetProperty, binding);
            }
            else if (log != null) log.Debug("I18nBaseExtension: Unknown FrameworkElement Type");

            sen.Loaded -= TargetControl_Loaded;
            sen.Unloaded += TargetControl_Unloaded;
            sen.DataContextChanged += OnDataContextChanged;
            // A null SupportedLangs skips only the subscription; the culture read below still uses
            // the property.
            if (SupportedLangs != null) SupportedLangs.LanguageChanged += OnLanguageChanged;

            // A reused container may have been given a new data context while unloaded, so the
            // path is walked again on the current one and its host observed.
            OnDataContextChanged(sen, new DependencyPropertyChangedEventArgs(FrameworkElement.DataContextProperty, null, sen.DataContext));

            var culture = UseDefaultLang ? SupportedLangs.Default.CultureInfo : SupportedLangs.Selected.CultureInfo;
            // Refreshes when the culture of the last Value read differs from the current one, or
            // when a host is observed.
            if (!CurrentCulture.Equals(culture) || _targetPropertyChanged != null) OnPropertyChanged("Value");
        }

        /// <summary>
        /// Fixed at construction; null for the parameterless constructor.
        /// </summary>
        private readonly PropertyPath[] _propertyPaths = null;
        private object _propertyHost = null;
        /// <summary>
        /// The final host of each path, used again when the data context becomes null.
        /// </summary>
        private object[] _propertyHosts = null;
        /// <summary>
        /// An entry is null when a path's first segment was not found on the root object.
        /// </summary>
        private PropertyInfo[] _propertyInfos = null;
        /// <summary>
        /// The single object whose PropertyChanged this extension handles, taken from the last path
        /// resolved.
        /// </summary>
        private INotifyPropertyChanged _targetPropertyChanged = null;
        private Run _targetRun = null;
        private DependencyProperty _targetProperty = null;

        /// <summary>
        /// Supplied by subclasses; Value and every event handler read these properties.
        /// </summary>
        protected abstract I18NConverter Converter { get; set; }
        protected abstract SupportedLangs SupportedLangs { get; set; }
    }
}

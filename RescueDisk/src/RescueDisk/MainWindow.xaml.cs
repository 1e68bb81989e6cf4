/*
 * Hosts one user control at a time in _detailFrame: first the recovery-drive selector, then, once
 * the user confirms a dialog, the progress view for the chosen USB drive. Setup runs only when the
 * OS reports major version 6 with minor version 1 or higher. It reads accent and theme from a skin
 * manager and the language from a culture manager, and subscribes to both so later changes restyle
 * and relocalize the window on the UI thread. The selector's change event stores the chosen drive
 * in m_devSelected and toggles the Create button, and that drive is handed to the progress control
 * when it is first built. Closing disposes both managers and empties the frame.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using RescueDisk.Features;
using Norrano.MultiLanguage;
using System.Windows.Threading;
using System.Windows.Shell;
using System.IO;
using MahApps.Metro.Controls.Dialogs;

namespace RescueDisk
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Constant Strings
        /// <summary>
        /// Resource node names used by btnCreateButton_Click to fetch the localized title, message
        /// and button captions for the confirmation dialog.
        /// </summary>
        private const string STR_NODE_CONFIRM = "Confirm";
        private const string STR_NODE_OK = "Ok";
        private const string STR_NODE_CANCEL = "Cancel";
        private const string STR_NODE_WARNING = "Warning";
        #endregion

        #region Variables
        /// <summary>
        /// Created in InitLanguageResource; LoadUserControl calls GetLanguage and IsSupport on it,
        /// so it must exist before any control is loaded.
        /// </summary>
        private MultiLanguagePath m_cultureMgr;
        /// <summary>
        /// Created once in InitAccentColorChangedEventHandler; its change events drive
        /// HandleAccentColorChanged and HandleGuiAppThemeChanged.
        /// </summary>
        private Norrano.SkinColor.GuiSkinInfo m_themeMgr;
        /// <summary>
        /// Built on first load and reused afterwards; the constructor and HandleAccentColorChanged
        /// call ChangeColor on it directly.
        /// </summary>
        private CreateARecoveryDrive m_createDriveUserControl;
        private ProgressUserControl m_progressUserControl;
        /// <summary>
        /// Last drive reported by the selector, or empty when none is selected; read only when the
        /// progress control is first constructed.
        /// </summary>
        private string m_devSelected;
        #endregion

        #region Public Properties
        /// <summary>
        /// The feature whose control is currently in _detailFrame; LoadUserControl ignores a
        /// request for the same feature, and the Cancel button checks it.
        /// </summary>
        public ThermalConsole.AppFeatures SelectedAppFeature { get; set; }
        /// <summary>
        /// Accent and theme currently applied; ChangeSkin and ChangeAppTheme return early on a
        /// match, so with these Blue/Dark start values a Blue/Dark setting makes no ThemeManager
        /// call.
        /// </summary>
        public Norrano.SkinColor.GuiAccentColors AccentColor { get; set; }
        public Norrano.SkinColor.AppThemeTypes AppTheme { get; set; }
        #endregion

        #region Constructors and Life Cycle Event Handler

        /// <summary>
        /// Builds the window in a fixed order: version check, defaults, handlers, GUI resources,
        /// then the first control.
        /// </summary>
        public MainWindow()
        {
            ////
            /// Check support windows 7 and 8.1 OS
            ////
            if (!isWindows8_1() && !isWindows7())
            {
                ////
                /// Windows Vista , not support !!!
                ////
                MessageBox.Show("Not Supported!");
                // Close and return come before InitializeComponent, so none of the managers or
                // controls are created on an unsupported OS.
                Close();
                return;
            }

           
            InitializeComponent();
            SelectedAppFeature = ThermalConsole.AppFeatures.Unknown;
            AccentColor = Norrano.SkinColor.GuiAccentColors.Blue;
            AppTheme = Norrano.SkinColor.AppThemeTypes.Dark;

            InitEventHandlers();
           
            // hide the window
            ShowInTaskbar = false;
            // initialize GUI resource
            InitGuiResource();
            // Must follow InitGuiResource because LoadUserControl reads m_cultureMgr; ChangeColor
            // on the next line needs the control that this call creates.
            LoadUserControl(ThermalConsole.AppFeatures.CreateDrive);
            m_createDriveUserControl.ChangeColor(AccentColor);
            _headerLogoImage.Visibility = System.Windows.Visibility.Visible;
        }

        private void InitEventHandlers()
        {
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
        }

        private void InitGuiResource()
        {
            Norrano.SkinColor.GuiAccentColors accentColor;
            Norrano.SkinColor.AppThemeTypes appTheme;

            InitAccentColorChangedEventHandler(out accentColor, out appTheme);
            ////
            /// Change icon
            ////
            ChangeWindowIcon(accentColor);

            ////
            /// Change header logo
            ////
            ChangeHeaderLogoImage(accentColor);
            ////
            /// Change theme
            ////
            ChangeSkin(accentColor);
            ChangeAppTheme(appTheme);
            ////
            /// Language changed event handler
            ////
            InitLanguageResource();
        }

        #endregion

        #region Event Handlers

        #region Form Event Handlers

        /// <summary>
        /// The constructor sets ShowInTaskbar to false; the dispatcher queues restoring it at
        /// Normal priority, so it runs after the current Loaded work has finished.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ShowInTaskbar)
            {

                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                         new Action(() =>
                                                         {
                                                             ShowInTaskbar = true;
                                                         }));
            }
        }

        private void MainWindow_Unloaded(object sender, EventArgs e)
        { 
        }

        /// <summary>
        /// Disposes each manager that was created; clearing the frame detaches whichever control it
        /// still hosts.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (null != m_cultureMgr)
            {
                m_cultureMgr.Dispose();
            }

            if (null != m_themeMgr)
            {
                m_themeMgr.Dispose();
            }
            if (_detailFrame.Children.Count > 0)
            {
                _detailFrame.Children.Clear();
            }
        }

        #endregion

        #region Localization Related EventHandler

        /// <summary>
        /// Reads the current language from m_cultureMgr and passes it on; an empty language leaves
        /// the hosted control untouched.
        /// </summary>
        private void HandleLanguageChanged4DisplayFeatureFrame()
        {
            MultiLanguagePath culture = new MultiLanguagePath();
            string languageAbbreviation;
            m_cultureMgr.GetLanguage(out languageAbbreviation);
            if (string.IsNullOrEmpty(languageAbbreviation))
            {
                return;
            }
            HandleLanguageChanged4DisplayFeatureFrame(languageAbbreviation);
        }

        /// <summary>
        /// Sets the flow direction of the first hosted UserControl to match the language. It
        /// returns without change when the frame is empty, the language is empty or unsupported, or
        /// the child is not a UserControl; for example, a right-to-left language gives RightToLeft.
        /// </summary>
        private void HandleLanguageChanged4DisplayFeatureFrame(string languageAbbreviation)
        {
            if (_detailFrame.Children.Count == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(languageAbbreviation))
            {
                return;
            }
            MultiLanguagePath _multiLangPath = new MultiLanguagePath();
            if (!_multiLangPath.IsSupport(languageAbbreviation))
            {
                // not support language
                return;
            }

            ///
            /// flowdirection
            ///
            System.Windows.Controls.UserControl childControl = _detailFrame.Children[0] as System.Windows.Controls.UserControl;
            if (null == childControl)
            {
                return;
            }
            FlowDirection userInterfaceFlowDirection = System.Windows.FlowDirection.LeftToRight;
            userInterfaceFlowDirection = _multiLangPath.IsFlowDirectionRightToLeft(languageAbbreviation)
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight;

            // Assigns only on a real change, so an unchanged language triggers no layout pass.
            if (childControl.FlowDirection != userInterfaceFlowDirection)
            {
                childControl.FlowDirection = userInterfaceFlowDirection;
            }
        }

        #endregion

        #region Button Event -- Cancel , Create

        /// <summary>
        /// While the progress control reports work in progress, Cancel asks it to stop and closes
        /// the window after six seconds through dispatcherTimer_Tick; in every other case it closes
        /// at once.
        /// </summary>
        private void btnCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAppFeature == ThermalConsole.AppFeatures.ProgressBarRobot && m_progressUserControl.GetIsStillWorking())
            {
                m_progressUserControl.CancelFromMainWindow(sender, e);
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Interval = TimeSpan.FromSeconds(6);
                dispatcherTimer.Tick += dispatcherTimer_Tick;
                dispatcherTimer.Start();
            }
            else
            {
                this.Close();
            }
        }


        /// <summary>
        /// Builds a localized OK/Cancel warning dialog; only OK hides the logo, disables Create and
        /// swaps in the progress control.
        /// </summary>
        private async void btnCreateButton_Click(object sender, RoutedEventArgs e)
        {
            MultiLanguageResource resourceMgr = new MultiLanguageResource(this);
            string confirmText = string.Empty;
            string okText = string.Empty;
            string cancelText = string.Empty;
            string warningText = string.Empty;
            resourceMgr.GetString(MessageType.CONFIRM, STR_NODE_CONFIRM, out confirmText);
            resourceMgr.GetString(MessageType.BUTTON, STR_NODE_CANCEL, out cancelText);
            resourceMgr.GetString(MessageType.BUTTON, STR_NODE_OK, out okText);
            resourceMgr.GetString(MessageType.WARNING, STR_NODE_WARNING, out warningText);

            var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings()
            {
                AffirmativeButtonText = okText,
                NegativeButtonText = cancelText,
                ColorScheme = MetroDialogColorScheme.Accented

            };

            // Awaiting the Metro dialog keeps the UI thread responsive; the result is Affirmative
            // only when the OK button was pressed.
            var result = await this.ShowMessageAsync(warningText,
                confirmText,
                MessageDialogStyle.AffirmativeAndNegative, mySettings);
            if (result == MessageDialogResult.Affirmative)
            {
                this._headerLogoImage.Visibility = System.Windows.Visibility.Collapsed;
                this._btnCreateButton.IsEnabled = false; // disable Create-button after creation is activated
                LoadUserControl(ThermalConsole.AppFeatures.ProgressBarRobot);
            }
        }

        #endregion

        #region BackgroundWorker (BackgroundWorker -- ProgressChanged、DoWork、RunWorkerCompleted)
        /// <summary>
        /// Switches the window's dialog color scheme to Inverted for dialogs shown later.
        /// </summary>
        private async void ShowProgressDialog(object sender, Norrano.ControlHelper.BusyIndicatorChangedEventArgs e)
        {
            MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Inverted;
        }

        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
        }

        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
        }

        #endregion

        #endregion

        #region User Control Loading

        /// <summary>
        /// Switches the hosted control to newAppFeature. Unknown or the already selected feature is
        /// ignored. The flow direction defaults to LeftToRight and turns RightToLeft only for a
        /// supported right-to-left language.
        /// </summary>
        private void LoadUserControl(ThermalConsole.AppFeatures newAppFeature)
        {
            if (ThermalConsole.AppFeatures.Unknown == newAppFeature)
            {
                return;
            }
            if (newAppFeature == SelectedAppFeature)
            {
                return;
            }
            MultiLanguagePath culture = new MultiLanguagePath();
            string languageAbbreviation = string.Empty;

            // get user interface flow direction
            FlowDirection userInterfaceFlowDirection = System.Windows.FlowDirection.LeftToRight;
            try
            {
                m_cultureMgr.GetLanguage(out languageAbbreviation);
                if (m_cultureMgr.IsSupport(languageAbbreviation))
                {
                    // The right-to-left check uses a separate MultiLanguagePath instance, while
                    // support is checked on m_cultureMgr.
                    if (culture.IsFlowDirectionRightToLeft(languageAbbreviation))
                    {
                        userInterfaceFlowDirection = System.Windows.FlowDirection.RightToLeft;
                    }
                    else
                    {
                        userInterfaceFlowDirection = System.Windows.FlowDirection.LeftToRight;
                    }
                }

                switch (newAppFeature)
                {
                    case ThermalConsole.AppFeatures.CreateDrive:
                        LoadCreateARecoveryDriveUserControl(userInterfaceFlowDirection);
                        break;
                    case ThermalConsole.AppFeatures.ProgressBarRobot:
                        LoadProgressUserControl(userInterfaceFlowDirection);
                        break;
                    default:
                        break;
                }
                // Reached only when no exception was thrown, so a failed load leaves
                // SelectedAppFeature at its old value and a later retry is not skipped.
                SelectedAppFeature = newAppFeature;
            }
            catch (Exception exceptionOccurred)
            {
                // Any exception from the culture manager or the loaders is logged here and not
                // rethrown.
                Norrano.Diagnostics.DebugConsole.WriteLine(exceptionOccurred, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Creates the selector once, sets its flow direction and makes it the only child of the
        /// frame; if anything throws, the frame is left empty.
        /// </summary>
        private void LoadCreateARecoveryDriveUserControl(FlowDirection userInterfaceFlowDirection)
        {
            try
            {
                if (m_createDriveUserControl == null)
                {
                    m_createDriveUserControl = new CreateARecoveryDrive();
                    m_createDriveUserControl.Loaded += m_createDriveUserControl_Loaded;
                }
                if (m_createDriveUserControl.FlowDirection != userInterfaceFlowDirection)
                {
                    m_createDriveUserControl.FlowDirection = userInterfaceFlowDirection;
                }
                if (_detailFrame.Children.Count > 0)
                {
                    _detailFrame.Children.Clear();
                }
                _detailFrame.Children.Add(m_createDriveUserControl);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                _detailFrame.Children.Clear();
            }
        }

        /// <summary>
        /// Unhooks itself after the first Loaded, so the selection handler is attached only once
        /// even if the control is loaded into the frame again.
        /// </summary>
        private void m_createDriveUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as CreateARecoveryDrive).Loaded -= m_createDriveUserControl_Loaded;

            m_createDriveUserControl.OnUserControlSelectedChange += new UsbSelectedChangeEventHandler(OnGetupUsbSelectedAtBackground);
        }

        /// <summary>
        /// The progress control receives m_devSelected only when it is constructed; later loads
        /// reuse the same instance with that drive.
        /// </summary>
        private void LoadProgressUserControl(FlowDirection userInterfaceFlowDirection)
        {
            try
            {
                if (m_progressUserControl == null)
                {
                    m_progressUserControl = new ProgressUserControl(m_devSelected);
                    m_progressUserControl.Loaded += m_progressUserControl_Loaded;
                }
                if (m_progressUserControl.FlowDirection != userInterfaceFlowDirection)
                {
                    m_progressUserControl.FlowDirection = userInterfaceFlowDirection;
                }
                if (_detailFrame.Children.Count > 0)
                {
                    _detailFrame.Children.Clear();
                }
                _detailFrame.Children.Add(m_progressUserControl);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                _detailFrame.Children.Clear();
            }
        }
        /// <summary>
        /// Only unhooks itself; nothing else runs on the first load.
        /// </summary>
        private void m_progressUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ProgressUserControl).Loaded -= m_progressUserControl_Loaded;
        }

        #endregion

        #region Get USB Device Info

        /// <summary>
        /// An empty drive string disables Create and clears m_devSelected; any other value enables
        /// Create and stores it for the progress control.
        /// </summary>
        private void OnGetupUsbSelectedAtBackground(object sender, UsbSelectedChangeEventArgs e)
        {
            string usbSelectedDrive = e.GetUsbSelectedDrive;
            if (string.IsNullOrEmpty(usbSelectedDrive))
            {
                this._btnCreateButton.IsEnabled = false;
                m_devSelected = string.Empty;
                return;
            }

            this._btnCreateButton.IsEnabled = true;
            m_devSelected = usbSelectedDrive;
        }

        #endregion

        #region GUI Resource Manager

        #region Accent and Theme

        /// <summary>
        /// Returns Blue/Dark unless the skin manager supplies values. The manager is created and
        /// subscribed only once; any failure falls back to Blue/Dark after logging.
        /// </summary>
        private void InitAccentColorChangedEventHandler(out Norrano.SkinColor.GuiAccentColors pAccentColor, out Norrano.SkinColor.AppThemeTypes pAppTheme)
        {
            pAccentColor = Norrano.SkinColor.GuiAccentColors.Blue;
            pAppTheme = Norrano.SkinColor.AppThemeTypes.Dark;
            try
            {
                if (null == m_themeMgr)
                {
                    m_themeMgr = new Norrano.SkinColor.GuiSkinInfo();
                    m_themeMgr.GuiAccentColorChanged += HandleAccentColorChanged;
                    m_themeMgr.GuiAppThemeChanged += HandleGuiAppThemeChanged;
                }
                m_themeMgr.GetColor(out pAccentColor);
                m_themeMgr.GetAppTheme(out pAppTheme);
            }
            catch (Exception exceptionOccurred)
            {
                Norrano.Diagnostics.DebugConsole.WriteLine(exceptionOccurred, System.Diagnostics.EventLogEntryType.Error);
                pAccentColor = Norrano.SkinColor.GuiAccentColors.Blue;
                pAppTheme = Norrano.SkinColor.AppThemeTypes.Dark;
            }
        }

        /// <summary>
        /// Applies the Blue accent and the Blue window icon.
        /// </summary>
        private void ChangeSkin()
        {
            ChangeSkin(Norrano.SkinColor.GuiAccentColors.Blue);
            ChangeWindowIcon(Norrano.SkinColor.GuiAccentColors.Blue);
        }

        /// <summary>
        /// Maps the accent enum to a MahApps accent name and applies it while keeping the current
        /// base theme. Values other than Green, Orange and Red map to Blue. For example, Green
        /// looks up "Green", applies that accent and sets AccentColor to Green. Any exception is
        /// written to the console and leaves AccentColor unchanged.
        /// </summary>
        private void ChangeSkin(Norrano.SkinColor.GuiAccentColors newAccentColor)
        {
            if (AccentColor == newAccentColor)
            {
                return;
            }
            string specifiedColor;
            Norrano.SkinColor.GuiAccentColors updatedAccentColor = newAccentColor;
            switch (newAccentColor)
            {
                case Norrano.SkinColor.GuiAccentColors.Green:
                    specifiedColor = "Green";
                    break;
                case Norrano.SkinColor.GuiAccentColors.Orange:
                    specifiedColor = "Orange";
                    break;
                case Norrano.SkinColor.GuiAccentColors.Red:
                    specifiedColor = "Red";
                    break;
                case Norrano.SkinColor.GuiAccentColors.Blue:
                default:
                    specifiedColor = "Blue";
                    updatedAccentColor = Norrano.SkinColor.GuiAccentColors.Blue;
                    break;
            }
            try
            {
                MahApps.Metro.Accent accentObj = null;
                foreach (var accent in MahApps.Metro.ThemeManager.Accents)
                {
                    // Case-insensitive match against the accents registered with ThemeManager.
                    if (string.Compare(accent.Name, specifiedColor, true) == 0)
                    {
                        accentObj = accent;
                        break;
                    }
                }
                string lastAccentName = AccentColor.ToString();
                string newAccentName = accentObj.Name;
                // A second guard compares the current enum name with the found accent name, so
                // "blue" and Blue count as the same.
                if (string.Compare(lastAccentName, newAccentName, true) == 0)
                {
                    return;
                }
                // DetectAppStyle returns the current theme and accent pair; passing Item1 back
                // keeps the theme and swaps only the accent.
                var defaultConfigureValue = MahApps.Metro.ThemeManager.DetectAppStyle(App.Current);
                
                var newSourceUri = MahApps.Metro.ThemeManager.GetAccent(specifiedColor);
                MahApps.Metro.ThemeManager.ChangeAppStyle(App.Current, newSourceUri, defaultConfigureValue.Item1);
                AccentColor = updatedAccentColor;
            }
            catch (Exception exceptionOccurred)
            {
                Console.WriteLine(exceptionOccurred);
            }
        }

        /// <summary>
        /// Builds the icon's pack URI from the enum name, e.g. Orange gives Images/Orange/app.ico;
        /// any other value uses the Blue icon.
        /// </summary>
        private void ChangeWindowIcon(Norrano.SkinColor.GuiAccentColors newAccentColor)
        {
            Uri uriSource;
            string specifiedColor;

            switch (newAccentColor)
            {
                case Norrano.SkinColor.GuiAccentColors.Blue:
                case Norrano.SkinColor.GuiAccentColors.Green:
                case Norrano.SkinColor.GuiAccentColors.Orange:
                case Norrano.SkinColor.GuiAccentColors.Red:
                    specifiedColor = string.Format("pack://application:,,,/RescueDisk;component/Images/{0}/app.ico", newAccentColor.ToString());
                    uriSource = new Uri(specifiedColor, UriKind.RelativeOrAbsolute);
                    break;
                default:
                    uriSource = new Uri("pack://application:,,,/RescueDisk;component/Images/Blue/app.ico", UriKind.RelativeOrAbsolute);
                    break;
            }
            base.Icon = BitmapFrame.Create(uriSource);
        }

        /// <summary>
        /// Same mapping as ChangeWindowIcon but for header_logo.png shown in _headerLogoImage.
        /// </summary>
        private void ChangeHeaderLogoImage(Norrano.SkinColor.GuiAccentColors accentColor)
        {
            Uri uriSource;
            string specifiedColor;

            switch (accentColor)
            {
                case Norrano.SkinColor.GuiAccentColors.Blue:
                case Norrano.SkinColor.GuiAccentColors.Green:
                case Norrano.SkinColor.GuiAccentColors.Orange:
                case Norrano.SkinColor.GuiAccentColors.Red:
                    specifiedColor = string.Format("pack://application:,,,/RescueDisk;component/Images/{0}/header_logo.png", accentColor.ToString());
                    uriSource = new Uri(specifiedColor, UriKind.RelativeOrAbsolute);
                    break;
                default:
                    uriSource = new Uri("pack://application:,,,/RescueDisk;component/Images/Blue/header_logo.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            _headerLogoImage.Source = BitmapFrame.Create(uriSource);
        }

        /// <summary>
        /// Applies a base theme named "Base" plus the enum name, e.g. Dark gives "BaseDark",
        /// keeping the current accent (Item2). AppTheme is updated before the ThemeManager calls,
        /// so it records the new value even if they throw.
        /// </summary>
        private void ChangeAppTheme(Norrano.SkinColor.AppThemeTypes newAppTheme)
        {
            if (AppTheme == newAppTheme)
            {
                return;
            }
            try
            {
                string strAppTheme = newAppTheme.ToString();
                if (string.IsNullOrEmpty(strAppTheme))
                {
                    return;
                }
                AppTheme = newAppTheme;
                var defaultConfigureValue = MahApps.Metro.ThemeManager.DetectAppStyle(App.Current);
                
                var appTheme = MahApps.Metro.ThemeManager.GetAppTheme("Base" + strAppTheme);
                MahApps.Metro.ThemeManager.ChangeAppStyle(App.Current, defaultConfigureValue.Item2, appTheme);
            }
            catch (Exception exceptionOccurred)
            {
                Console.WriteLine(exceptionOccurred);
            }
        }

        /// <summary>
        /// The skin manager may raise this off the UI thread, so the skin, icon and logo updates
        /// run through Dispatcher.Invoke. Each call blocks until the UI thread has run it, in this
        /// order. ChangeColor on the selector is called directly, not through the dispatcher.
        /// </summary>
        private void HandleAccentColorChanged(object sender, Norrano.SkinColor.GuiAccentColorChangedEventArgs e)
        {
            Norrano.SkinColor.GuiAccentColors accentColor = Norrano.SkinColor.GuiAccentColors.Blue;
            try
            {
                accentColor = e.AccentColor;
                if (AccentColor == accentColor)
                {
                    return;
                }
                Dispatcher.Invoke(new OnChangeSkinColor(this.ChangeSkin), accentColor);
                Dispatcher.Invoke(new OnChangeSkinColor(this.ChangeWindowIcon), accentColor);
                Dispatcher.Invoke(new OnChangeSkinColor(this.ChangeHeaderLogoImage), accentColor);
                m_createDriveUserControl.ChangeColor(accentColor);
            }
            catch (Exception exceptionOccurred)
            {
                Norrano.Diagnostics.DebugConsole.WriteLine(exceptionOccurred, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Marshals a theme change to the UI thread; a theme equal to the current one is skipped
        /// before dispatching.
        /// </summary>
        private void HandleGuiAppThemeChanged(object sender, Norrano.SkinColor.GuiAppThemeChangedEventArgs e)
        {
            Norrano.SkinColor.AppThemeTypes appTheme = Norrano.SkinColor.AppThemeTypes.Dark;
            try
            {
                appTheme = e.AppTheme;
                if (AppTheme == appTheme)
                {
                    return;
                }
                Dispatcher.Invoke(new OnChangeAppTheme(this.ChangeAppTheme), appTheme);
            }
            catch (Exception exceptionOccurred)
            {
                Norrano.Diagnostics.DebugConsole.WriteLine(exceptionOccurred, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Typed delegates let Dispatcher.Invoke pass the color or theme argument to the matching
        /// method.
        /// </summary>
        private delegate void OnChangeSkinColor(Norrano.SkinColor.GuiAccentColors newAccentColor);

        private delegate void OnChangeAppTheme(Norrano.SkinColor.AppThemeTypes newAppTheme);
        #endregion

        #region Language Resource

        /// <summary>
        /// Creates the culture manager once and subscribes to its change event. When the language
        /// is "eng" (any case), it skips loading resources, so the text defined in XAML stays as it
        /// is.
        /// </summary>
        private void InitLanguageResource()
        {
            string strLanguage = string.Empty;
            if (null == m_cultureMgr)
            {
                m_cultureMgr = new MultiLanguagePath();
                m_cultureMgr.MultiLanguageChanged += HandleMultiLanguageChanged;
            }
            m_cultureMgr.GetLanguage(out strLanguage);
            if (string.Compare(strLanguage, "eng", true) == 0)
            {
                return;
            }
            LoadLanguageResource();
        }

        /// <summary>
        /// Loads the window's strings from the language resource file for the language read from a
        /// fresh MultiLanguagePath.
        /// </summary>
        private void LoadLanguageResource()
        {
            string resourcePath = String.Empty;
            string xmlLanguageName = string.Empty;

            MultiLanguagePath culture = new MultiLanguagePath();
            MultiLanguageResource resourceMgr = new MultiLanguageResource(this, "Multilanguage", "_xmlLanguage", "Languages", "RescueDisk.xml");
            culture.GetLanguage(out xmlLanguageName);
            resourceMgr.LoadResource(xmlLanguageName, true);
        }

        /// <summary>
        /// Queues the reload on the UI dispatcher: strings first, then the hosted control's flow
        /// direction. The try only guards the queueing, not the queued work.
        /// </summary>
        private void HandleMultiLanguageChanged(object sender, MultiLanguageChangedEventArg e)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                         new Action(() =>
                                                         {
                                                             LoadLanguageResource();
                                                             HandleLanguageChanged4DisplayFeatureFrame();
                                                         }));
            }
            catch (Exception exceptionOccurred)
            {
                Norrano.Diagnostics.DebugConsole.WriteLine(exceptionOccurred, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        #endregion

        #endregion

        #region Misc

        /// <summary>
        /// Fires once the cancel delay has passed and closes the window.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// True for version 6.2 and above within major 6, e.g. 6.3 gives true; major 10 gives
        /// false.
        /// </summary>
        private bool isWindows8_1()
        {
            bool _isWindow8_1 = false;
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)
            {
                _isWindow8_1 = true;
            }
            return _isWindow8_1;
        }
  
        /// <summary>
        /// True only for version 6.1.
        /// </summary>
        private bool isWindows7()
        {
            bool _isWindow7 = false;
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                _isWindow7 = true;
            }
            return _isWindow7;
        }
       
        #endregion Misc
    }
}

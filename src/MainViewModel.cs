/*
 * Drives a WiX Burn bootstrapper setup window, turning engine events into bindable view flags for
 * install, update, uninstall, downgrade and failure screens. At construction it reads the previous
 * version and folder from the registry and seeds engine variables. Commands call Engine.Plan;
 * OnPlanComplete then calls Apply. ApplyBegin picks the install, update or uninstall mode from
 * whichever view was showing, and that mode steers the progress text, the plugin handling in
 * ExecuteProgress and the result view in OnApplyComplete. Static fields share the registry values,
 * the cached installer path and the plugin-removal state with the close and done commands.
 */
using SetupLib.Mvvm;
using SetupLib.Tools;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetupLib {
    /// <summary>
    /// View model bound to the setup window; SetProperty from the base class raises change
    /// notification, and CanExecute from it gates every command below.
    /// </summary>
    public class MainViewModel : BaseCommand {

        /// <summary>
        /// Engine wrapper given to the constructor; all its event handlers are attached there, and
        /// engine variables are read and written through it.
        /// </summary>
        public BootstrapperApplication Bootstrapper {
            get;
            private set;
        }

        private MainWindow _mainWindow;

        /// <summary>
        /// Serves both as the package id compared in the detect and execute events and as the
        /// executable file name joined to a folder in StartExecute.
        /// </summary>
        private const string IdentityApp = "Identity.exe";
        /// <summary>
        /// Raised by UninstallExecute with false when the app process is still running; that path
        /// does not call Plan itself.
        /// </summary>
        public delegate void ShowUpdateTipWindows(bool installOrUpdate);
        public ShowUpdateTipWindows OnShowUpdateTipWindows;

        private bool _IsLicenseChecked;

        private bool _IsTapWindowsChecked;

        /// <summary>
        /// True when the registry shows no Tap-Windows install; it seeds both the checkbox state
        /// and the InstallTapWindows engine variable.
        /// </summary>
        private bool _ShowTapWindowCheckView;

        /// <summary>
        /// Drops "(x86)" from the Program Files path and trims, then appends a fixed vendor
        /// subfolder. Example: "C:\Program Files (x86)" loses "(x86)" and the trailing space is
        /// trimmed, leaving "C:\Program Files"; a path without "(x86)" stays whole.
        /// </summary>
        private string _InstallFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").Trim() + "\\Drateto Labs\\UI\\";

        private bool _IsInstallEnabled;

        private bool _IsUninstallEnabled;

        private bool _IsUpdateEnabled;

        private bool _ShowInstallView;

        private bool _ShowInstallingOrUninstallingView;

        private bool _ShowUninstallView;

        private bool _ShowInstallResultView;

        private bool _ShowUninstallResultView;

        private bool _ShowDowngradeAlertView;

        /// <summary>
        /// Overall percentage from the last ExecuteProgress event.
        /// </summary>
        private int _Progress;

        private string _ProgressText = "";

        /// <summary>
        /// Bundle version from the UIDVersion engine variable; it is parsed as a Version in the
        /// constructor and shown in PropVersion and PropUpdateVersionTitle.
        /// </summary>
        private string _Version = "";

        private bool _ShowUpdateView;

        /// <summary>
        /// Previous install folder and version from the registry; together they decide whether an
        /// absent package is offered as an update.
        /// </summary>
        private static string _lastInstallationFolder = "";

        private static string _lastVersion = "";

        /// <summary>
        /// Full path of this bundle in the Package Cache, passed to the plugin update and stored in
        /// UNINSTALLFOLDER.
        /// </summary>
        private static string _installer = "";

        /// <summary>
        /// Read on every ExecuteProgress event, so a cancel takes effect at the engine's next
        /// progress report.
        /// </summary>
        private bool _CancelInstall;

        private bool _ShowUninstallFailedView;

        private bool _ShowInstallFailedView;

        private string _FailedReason = "";

        /// <summary>
        /// Set from the result of the plugin uninstall call; the rollback in ExecuteProgress and in
        /// CloseWindowExecute clears it first, so at most one rollback follows each successful
        /// removal.
        /// </summary>
        private static bool _hasUninstallSsoPlugin = false;

        /// <summary>
        /// Ensures the plugin uninstall is requested at most once per process, however many
        /// progress events pass 80%.
        /// </summary>
        private static bool _firedUninstallSsoPlugin = false;

        /// <summary>
        /// Process name checked and killed before uninstall or update, and the executable base name
        /// looked for in the previous folder.
        /// </summary>
        private static string LastAppName = "Identity";

        /// <summary>
        /// Registry values are read before the version comparison, which needs _lastVersion; engine
        /// variables are set only after all handlers are attached.
        /// </summary>
        public MainViewModel(BootstrapperApplication bootstrapper) {
            _lastInstallationFolder = RegistryHelper.GetLastInstallationByReadingRegistry();
            _lastVersion = RegistryHelper.GetLastVersionByReadingRegistry();


            Bootstrapper = bootstrapper;
            Bootstrapper.ApplyComplete += OnApplyComplete;
            Bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
            Bootstrapper.PlanComplete += OnPlanComplete;
            Bootstrapper.ApplyBegin += Bootstrapper_ApplyBegin;
            Bootstrapper.Progress += OnProgress;
            Bootstrapper.ExecuteProgress += Bootstrapper_ExecuteProgress;
            Bootstrapper.ExecutePackageBegin += Bootstrapper_ExecutePackageBegin;
            Bootstrapper.ExecuteBegin += Bootstrapper_ExecuteBegin;
            Bootstrapper.ExecuteComplete += Bootstrapper_ExecuteComplete;
            Bootstrapper.DetectUpdate += Bootstrapper_DetectUpdate;
            Bootstrapper.DetectUpdateBegin += Bootstrapper_DetectUpdateBegin;
            Bootstrapper.DetectUpdateComplete += Bootstrapper_DetectUpdateComplete;
            Bootstrapper.Error += Bootstrapper_Error;
            Bootstrapper.Elevate += Bootstrapper_Elevate;
            _Version = Bootstrapper.Engine.StringVariables["UIDVersion"];
            // new Version throws if either the registry value or UIDVersion is not a valid version
            // string. Example: previous 2.0 and bundle 1.5 means a downgrade, so the dispatcher is
            // told to shut down.
            if (!string.IsNullOrEmpty(_lastVersion)) {
                var lastVersion = new Version(_lastVersion);
                var currentVersion = new Version(_Version);
                if (currentVersion < lastVersion) {
                    SetupInstaller.BootstrapperDispatcher.InvokeShutdown();
                }
                // Installs older than this fixed version ran under the process name "UI", so that
                // name is used to find, kill and locate the old executable.
                if (lastVersion < new Version("0.59.3.68")) {
                    LastAppName = "UI";
                }
            }
            _ShowTapWindowCheckView = !RegistryHelper.HasInstalledTapWindows();
            Bootstrapper.Engine.StringVariables["InstallTapWindows"] = _ShowTapWindowCheckView ? "1" : "0";
            // "1" asks the bundle to install the runtime, which happens only when the registry
            // check finds none.
            Bootstrapper.Engine.StringVariables["InstallVCRedist"] = RegistryHelper.HasInstalledVCRedist15to19x64() ? "0" : "1";
            _IsTapWindowsChecked = _ShowTapWindowCheckView;
            // Seeds the target folder with the previous install folder; the update and
            // folder-picker paths may overwrite it later.
            Bootstrapper.Engine.StringVariables["UIDINSTALLFOLDER"] = _lastInstallationFolder;
            // Example: with provider key K, the path becomes the common application data folder,
            // then Package Cache\K\UISetup.exe.
            _installer = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Package Cache\\" + Bootstrapper.Engine.StringVariables["WixBundleProviderKey"] + "\\UISetup.exe";
            Bootstrapper.Engine.StringVariables["UNINSTALLFOLDER"] = _installer;
        }

        /// <summary>
        /// This handler and those that follow up to ExecuteBegin only write to the engine log and
        /// change no state.
        /// </summary>
        private void Bootstrapper_Elevate(object sender, ElevateEventArgs e) {
            Log("Bootstrapper_Elevate: " + e.Result.ToString() + " " + e.ToString());
        }

        private void Bootstrapper_Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e) {
            Log("Bootstrapper_Error:  type:" + e.ErrorType.ToString() + ", Error: " + e.ErrorMessage + " " + e.Result.ToString());
        }

        private void Bootstrapper_DetectUpdate(object sender, DetectUpdateEventArgs e) {
            Log("Bootstrapper_DetectUpdate");
        }
        private void Bootstrapper_DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e) {
            Log("Bootstrapper_DetectUpdateBegin");
        }

        private void Bootstrapper_DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e) {
            Log("Bootstrapper_DetectUpdateComplete");
        }


        private void Bootstrapper_ExecuteComplete(object sender, ExecuteCompleteEventArgs e) {
            Log("Bootstrapper_ExecuteComplete: " + e.Status.ToString());
        }

        private void Bootstrapper_ExecuteBegin(object sender, ExecuteBeginEventArgs e) {
            Log("Bootstrapper_ExecuteBegin");
        }

        /// <summary>
        /// Every message goes to the engine log at Verbose level with a fixed prefix, so these
        /// entries can be picked out of the bundle log.
        /// </summary>
        private void Log(string msg) {
            Bootstrapper.Engine.Log(LogLevel.Verbose, "Identity - " + msg);
        }

        /// <summary>
        /// Mode flags set in ApplyBegin choose the text. Install and update show the same text for
        /// both packages, and other package ids leave the text as it was. Uninstall shows its text
        /// for every package.
        /// </summary>
        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e) {
            if (PropNeedShowInstallResult || PropNeedShowUpdateResult) {
                if (e.PackageId == IdentityApp) {
                    PropProgressText = GetString("us_installing");
                } else if (e.PackageId == "TapWindows.exe") {
                    PropProgressText = GetString("us_installing");
                }
            } else if (PropNeedShowUninstallResult) {
                PropProgressText = GetString("us_uninstalling");
            }
            Log("Bootstrapper_ExecutePackageBegin: " + e.PackageId);
        }

        /// <summary>
        /// ApplyBegin sets exactly one of these three to true; ExecutePackageBegin, ExecuteProgress
        /// and OnApplyComplete branch on them.
        /// </summary>
        private bool _needShowUninstallResult = false;
        private bool _needShowInstallResult = false;
        private bool _needShowUpdateResult = false;
        public bool PropNeedShowUpdateResult {
            get {
                return this._needShowUpdateResult;
            }
            set {
                this.SetProperty(ref this._needShowUpdateResult, value, "PropNeedShowUpdateResult");
            }
        }
        public bool PropNeedShowInstallResult {
            get {
                return this._needShowInstallResult;
            }
            set {
                this.SetProperty(ref this._needShowInstallResult, value, "PropNeedShowInstallResult");
            }
        }
        public bool PropNeedShowUninstallResult {
            get {
                return this._needShowUninstallResult;
            }
            set {
                this.SetProperty(ref this._needShowUninstallResult, value, "PropNeedShowUninstallResult");
            }
        }

        /// <summary>
        /// Copies the engine's overall percentage to the bound progress value, then handles the
        /// one-time plugin removal and cancel.
        /// </summary>
        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e) {
            Log("Bootstrapper_ExecuteProgress: " + e.OverallPercentage.ToString() + ", result = " + e.Result.ToString());
            PropProgress = e.OverallPercentage;
            // During uninstall the plugin is removed once, on the first report above 80%. Example:
            // reports of 79, 81 and 90 call UninstallSsoPlugin only at 81, and its result decides
            // whether a later cancel rolls it back.
            if (_needShowUninstallResult && !_firedUninstallSsoPlugin && e.OverallPercentage > 80) {
                _firedUninstallSsoPlugin = true;
                _hasUninstallSsoPlugin = PipeHelper.UninstallSsoPlugin();
            }
            // Cancel is reported back through the event result. The plugin rollback runs once,
            // and only when the plugin was removed, as on close.
            if (PropCancelInstall) {
                e.Result = Result.Cancel;
                if (_hasUninstallSsoPlugin) {
                    _hasUninstallSsoPlugin = false;
                    PipeHelper.UninstallRollbackSsoPlugin();
                }
            }

        }

        /// <summary>
        /// The guard makes only the first ApplyBegin pick a mode. The checks run install, then
        /// uninstall, then update, and the chosen view is hidden while the progress view shows.
        /// </summary>
        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e) {
            Log("Bootstrapper_ApplyBegin");
            if (!PropShowInstallingOrUninstallingView) {
                PropShowInstallingOrUninstallingView = true;
                if (PropShowInstallView) {
                    PropShowInstallView = false;
                    PropProgressText = GetString("us_installing");
                    PropNeedShowUninstallResult = false;
                    PropNeedShowUpdateResult = false;
                    PropNeedShowInstallResult = true;
                } else if (PropShowUninstallView) {
                    // The running app is killed before the uninstall proceeds.
                    if (Processor.IsUidRunning(LastAppName)) {
                        PipeHelper.KillProcess(LastAppName);
                    }
                    PropShowUninstallView = false;
                    PropProgressText = GetString("us_uninstalling");
                    PropNeedShowUninstallResult = true;
                    PropNeedShowUpdateResult = false;
                    PropNeedShowInstallResult = false;
                } else if (PropShowUpdateView) {
                    PropShowUpdateView = false;
                    PropProgressText = GetString("us_updating");
                    PropNeedShowUninstallResult = false;
                    PropNeedShowUpdateResult = true;
                    PropNeedShowInstallResult = false;
                }
            }
        }

        private void OnProgress(object sender, ProgressEventArgs e) {
            Log("OnProgress");
        }

        /// <summary>
        /// A negative HRESULT status leaves the window as it is; otherwise Apply starts with no
        /// parent window handle and the execute events follow.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e) {
            Log("OnPlanComplete");
            if (e.Status >= 0) {
                Bootstrapper.Engine.Apply(IntPtr.Zero);

            }

        }

        /// <summary>
        /// Only the main package and the Tap-Windows package matter here. The main package's
        /// detected state picks the first view, and Tap-Windows may trigger removal of an old
        /// version.
        /// </summary>
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e) {
            Log("OnDetectPackageComplete: " + e.PackageId + ", " + e.State.ToString());
            if (e.PackageId == IdentityApp) {
                if (e.State == PackageState.Absent) {
                    // Absent package but a remembered version and folder in the registry is
                    // treated as an update of the earlier install.
                    if (!string.IsNullOrWhiteSpace(_lastVersion) && !string.IsNullOrWhiteSpace(_lastInstallationFolder)) {

                        // Any command line containing "InstallType" skips the prompt: buttons stay
                        // disabled, the install view is flagged so ApplyBegin picks install mode,
                        // and the update is planned at once.
                        if (Bootstrapper.Command.CommandLine != null && Bootstrapper.Command.CommandLine.Contains("InstallType")) {
                            Log("OnDetectPackageComplete: Install directly");
                            PropIsUpdateEnabled = false;
                            PropShowInstallView = true;
                            PropIsInstallEnabled = false;
                            DoUpdateInstall();
                        } else {
                            Log("OnDetectPackageComplete: show update");
                            PropIsUpdateEnabled = true;
                            PropShowUpdateView = true;
                        }
                    } else {
                        PropShowInstallView = true;
                    }
                } else if (e.State == PackageState.Present) {
                    PropIsUninstallEnabled = true;
                    PropShowUninstallView = true;
                }else if(e.State == PackageState.Obsolete) {
                    PropShowDowngradeAlertView = true;
                }
            }
            // An installed Tap-Windows older than the fixed minimum version has its uninstaller
            // run silently with /S. No version found, or one at or above the minimum, leaves it
            // untouched.
            if (e.PackageId == "TapWindows.exe") {
                Log("OnDetectPackageComplete: "+e.PackageId + ", " + e.State.ToString());
                var tapWindows = RegistryHelper.GetCurrentTapWindows();
                var greatTapWindowsVersion = new Version("9.24.2");
                if(tapWindows.version == null) {
                    return;
                }
                if(tapWindows.version >= greatTapWindowsVersion) {
                    return;
                }
                Log("Uninstall older Tap-Windows");
                Processor.Start(new System.Diagnostics.ProcessStartInfo(tapWindows.uninstallString, "/S"));
            }

        }

        /// <summary>
        /// Status 0 disables all action buttons, hides the progress view and shows the result view
        /// for the mode chosen in ApplyBegin.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e) {
            Log("OnApplyComplete: " + e.Status.ToString() + " " + e.Result.ToString() + " " + PropShowInstallingOrUninstallingView.ToString());
            if (e.Status == 0) {
                PropIsInstallEnabled = false;
                PropIsUninstallEnabled = false;
                PropIsUpdateEnabled = false;
                PropShowInstallingOrUninstallingView = false;
                if (_needShowInstallResult || _needShowUpdateResult) {
                    // After install or update the plugin is refreshed using the cached bundle
                    // path, and old log files under AppDataFolder are removed before the result
                    // view appears.
                    var installTask = PipeHelper.UpdateSsoPlugin(_installer);
                    Log("update plugin success: " + (installTask == null ? null : installTask.ToString()));

                    FileHelper.RemoveOldLogFile(Bootstrapper.Engine.StringVariables["AppDataFolder"]);
                    PropShowInstallResultView = true;
                } else if (_needShowUninstallResult) {
                    // Cleanup of app data, registry and service logs runs in the background. The
                    // result view is shown without waiting for it; Done waits for it.
                    _uninstallCleanup = Task.Run(() => {
                        FileHelper.DeleteUidAppDataFolder(Bootstrapper.Engine.StringVariables["AppDataFolder"]);
                        RegistryHelper.DeleteReg();
                        FileHelper.DeleteServiceLog(_lastInstallationFolder);
                    });
                    PropShowUninstallResultView = true;
                }

            } else if (PropShowInstallingOrUninstallingView) {
                PropShowInstallingOrUninstallingView = false;
                if (PropNeedShowInstallResult || PropNeedShowUpdateResult) {
                    PropShowInstallFailedView = true;
                    PropShowUninstallFailedView = false;
                    PropFailedReason = GetString("us_canceled_install");
                } else if (PropNeedShowUninstallResult) {
                    PropShowUninstallFailedView = true;
                    PropFailedReason = GetString("us_canceled_uninstall");
                }
            }
        }

        public bool PropIsTapWindowsChecked {
            get { return _IsTapWindowsChecked; }
            set {
                SetProperty(ref _IsTapWindowsChecked, value, "PropIsTapWindowsChecked");
            }
        }

        public bool PropShowTapWindowsCheckView {
            get { return _ShowTapWindowCheckView; }
            set {
                SetProperty(ref _ShowTapWindowCheckView, value, "PropShowTapWindowsCheckView");
            }
        }

        public string PropFailedReason {
            get { return _FailedReason; }
            set {
                SetProperty(ref _FailedReason, value, "PropFailedReason");
            }
        }

        public bool PropShowUninstallFailedView {
            get { return _ShowUninstallFailedView; }
            set {
                SetProperty(ref _ShowUninstallFailedView, value, "PropShowUninstallFailedView");
            }
        }

        public bool PropShowInstallFailedView {
            get { return _ShowInstallFailedView; }
            set {
                SetProperty(ref _ShowInstallFailedView, value, "PropShowInstallFailedView");
            }
        }

        /// <summary>
        /// Set by the bound view; the engine sees it through the Result set in the next
        /// ExecuteProgress event.
        /// </summary>
        public bool PropCancelInstall {
            get { return _CancelInstall; }
            set {
                SetProperty(ref _CancelInstall, value, "PropCancelInstall");
            }
        }

        public bool PropShowUpdateView {
            get { return _ShowUpdateView; }
            set {
                SetProperty(ref _ShowUpdateView, value, "PropShowUpdateView");
            }
        }

        /// <summary>
        /// Read-only and recomputed on every read from a resource format string with the version as
        /// its argument. It needs SetWindow first, because GetString returns null without a window
        /// and String.Format throws on a null format.
        /// </summary>
        public string PropUpdateVersionTitle {
            get {
                return String.Format(GetString("us_available_version_to_install"), _Version);
            }

        }
        public bool PropShowUninstallResultView {
            get { return _ShowUninstallResultView; }
            set {
                SetProperty(ref _ShowUninstallResultView, value, "PropShowUninstallResultView");
            }
        }

        public bool PropShowInstallResultView {
            get { return _ShowInstallResultView; }
            set {
                SetProperty(ref _ShowInstallResultView, value, "PropShowInstallResultView");
            }
        }

        public string PropProgressText {
            get { return _ProgressText; }
            set {
                SetProperty(ref _ProgressText, value, "PropProgressText");
            }
        }

        public bool PropIsLicenseChecked {
            get { return _IsLicenseChecked; }
            set { SetProperty(ref _IsLicenseChecked, value, "PropIsLicenseChecked"); }
        }

        public int PropProgress {
            get { return _Progress; }
            set { SetProperty(ref _Progress, value, "PropProgress"); }
        }
        public bool PropShowDowngradeAlertView {
            get { return _ShowDowngradeAlertView; }
            set { SetProperty(ref _ShowDowngradeAlertView, value, "PropShowDowngradeAlertView"); }
        }
        public bool PropShowInstallingOrUninstallingView {
            get { return _ShowInstallingOrUninstallingView; }
            set { SetProperty(ref _ShowInstallingOrUninstallingView, value, "PropShowInstallingOrUninstallingView"); }
        }

        public bool PropShowInstallView {
            get { return _ShowInstallView; }
            set { SetProperty(ref _ShowInstallView, value, "PropShowInstallView"); }
        }

        public bool PropShowUninstallView {
            get { return _ShowUninstallView; }
            set { SetProperty(ref _ShowUninstallView, value, "PropShowUninstallView"); }
        }

        public bool PropIsUpdateEnabled {
            get { return _IsUpdateEnabled; }
            set {
                SetProperty(ref _IsUpdateEnabled, value, "PropIsUpdateEnabled");
            }
        }

        public bool PropIsUninstallEnabled {
            get { return _IsUninstallEnabled; }
            set {
                SetProperty(ref _IsUninstallEnabled, value, "PropIsUninstallEnabled");
            }
        }

        public bool PropIsInstallEnabled {
            get { return _IsInstallEnabled; }
            set {
                SetProperty(ref _IsInstallEnabled, value, "PropIsInstallEnabled");
            }
        }

        /// <summary>
        /// Shown in the view only; the engine's UIDINSTALLFOLDER variable is set separately by the
        /// folder picker and DoUpdateInstall.
        /// </summary>
        public string PropInstallFolder {
            get { return _InstallFolder; }
            set {
                SetProperty(ref _InstallFolder, value, "PropInstallFolder");
            }
        }

        /// <summary>
        /// The getter wraps the raw version in a fixed label and parentheses, while the setter
        /// stores the raw value. Example: "1.2" reads back as "Identity (1.2)".
        /// </summary>
        public string PropVersion {
            get { return "Identity (" + _Version + ")"; }
            set { SetProperty(ref _Version, value, "PropVersion"); }
        }

        private void MinimizedWindowExecute(MainWindow window) {
            if (null != window) {
                window.WindowState = WindowState.Minimized;
            }
        }
        /// <summary>
        /// Each read of a command property builds a new RelayCommand that takes the window as its
        /// parameter.
        /// </summary>
        public ICommand CmmdMiniWindow => new RelayCommand<MainWindow>(MinimizedWindowExecute, CanExecute);

        /// <summary>
        /// A plugin removed during uninstall is rolled back before shutting down, so closing
        /// mid-way restores it. The dispatcher shutdown is then requested and the window closed.
        /// </summary>
        private void CloseWindowExecute(MainWindow window) {
            if (_hasUninstallSsoPlugin) {
                _hasUninstallSsoPlugin = false;
                PipeHelper.UninstallRollbackSsoPlugin();
            }
            SetupInstaller.BootstrapperDispatcher.InvokeShutdown();
            window?.Close();
        }
        public ICommand CmmdCloseWindow => new RelayCommand<MainWindow>(CloseWindowExecute, CanExecute);

        /// <summary>
        /// Background cleanup started after a successful uninstall; null until then.
        /// </summary>
        private Task _uninstallCleanup;

        /// <summary>
        /// Waits for the background cleanup before deleting the Res subfolder and then the install
        /// folder itself, so the folder is not removed while cleanup still works inside it.
        /// </summary>
        private void UninstallDoneExecute(MainWindow window) {
            _uninstallCleanup?.Wait();
            FileHelper.DeleteDir(Path.Combine(_lastInstallationFolder, "Res"));
            FileHelper.DeleteDir(_lastInstallationFolder);
            SetupInstaller.BootstrapperDispatcher.InvokeShutdown();
            window?.Close();
        }

        public ICommand CmmdUninstallDone => new RelayCommand<MainWindow>(UninstallDoneExecute, CanExecute);

        /// <summary>
        /// Disabling the button blocks a second Plan call; OnPlanComplete then starts Apply.
        /// </summary>
        private void InstallExecute(MainWindow mainWindow) {
            PropIsInstallEnabled = false;
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }
        public ICommand CmmdInstall => new RelayCommand<MainWindow>(InstallExecute, CanExecute);

        /// <summary>
        /// Runs on a thread-pool thread, so the property change and the delegate call are raised
        /// off the UI thread.
        /// </summary>
        private void UninstallExecute(MainWindow mainWindow) {
            Task.Run(() => {
                PropIsUninstallEnabled = false;
                if (Processor.IsUidRunning(LastAppName)) {
                    OnShowUpdateTipWindows?.Invoke(false);
                } else {
                    DoUninstall();
                }
            });
        }
        public void DoUninstall() {
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }
        public ICommand CmmdUninstall => new RelayCommand<MainWindow>(UninstallExecute, CanExecute);

        /// <summary>
        /// The dialog starts at the drive root, and "UI" is appended to the chosen folder. Example:
        /// choosing D:\Apps sets D:\Apps\UI as both the shown folder and the engine's target
        /// folder.
        /// </summary>
        private void SelectInstallFolderExecute() {
            using var dialog = new System.Windows.Forms.FolderBrowserDialog {
                SelectedPath = @"C:\"
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                PropInstallFolder = Path.Combine(dialog.SelectedPath, "UI");
                if (dialog.SelectedPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))) {
                    Bootstrapper.Engine.StringVariables["UIDINSTALLFOLDER"] = PropInstallFolder;
                } else {
                    Bootstrapper.Engine.StringVariables["UIDINSTALLFOLDER"] = PropInstallFolder;
                }
            }
        }

        public ICommand CmmdSelectInstallFolder => new RelayCommand(SelectInstallFolderExecute, CanExecute);

        /// <summary>
        /// Prefers the folder now in the registry. Without one, it uses a fixed vendor path when
        /// the shown folder equals Program Files exactly, and otherwise the engine's target folder.
        /// Example: registry D:\X starts D:\X\Identity.exe.
        /// </summary>
        private void StartExecute(MainWindow window) {
            var uiPath = RegistryHelper.GetLastInstallationByReadingRegistry();
            string path = Path.Combine(uiPath ?? "", IdentityApp);
            if (string.IsNullOrWhiteSpace(uiPath)) {
                if (PropInstallFolder.Equals(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))) {
                    path = Path.Combine(PropInstallFolder, @"Drateto Labs\UI\Identity.exe");
                } else {
                    path = Path.Combine(Bootstrapper.Engine.StringVariables["UIDINSTALLFOLDER"], IdentityApp);
                }
            }
            Processor.Start(path);
            window?.Close();
        }
        public ICommand CmmdStart => new RelayCommand<MainWindow>(StartExecute, CanExecute);

        /// <summary>
        /// The parameter must be a boxed bool, or the cast throws. It updates the checkbox state
        /// and the engine variable that decides whether Tap-Windows is installed.
        /// </summary>
        private void SelectTapWindowsExecute(object isChecked) {
            PropIsTapWindowsChecked = (bool)isChecked;
            Bootstrapper.Engine.StringVariables["InstallTapWindows"] = (bool)isChecked ? "1" : "0";

        }

        public ICommand CmmdSelectTapWindows => new RelayCommand<object>(SelectTapWindowsExecute, CanExecute);

        /// <summary>
        /// The license checkbox gates the Install button directly through PropIsInstallEnabled.
        /// </summary>
        private void CheckLicenseExecute(object isChecked) {
            PropIsInstallEnabled = (bool)isChecked;
        }
        public ICommand CmmdCheckLicense => new RelayCommand<object>(CheckLicenseExecute, CanExecute);

        /// <summary>
        /// Opens one of two fixed policy documents, chosen by whether the IsAlpha engine variable
        /// equals "1".
        /// </summary>
        private void ReadLicenseExecute() {
            Processor.Start(Bootstrapper.Engine.StringVariables["IsAlpha"] == "1" ? "https://login.vendor.example/static/alpha_program_privacy_policy.pdf" : "https://login-dev.vendor.example/static/alpha_program_privacy_policy.pdf");
        }

        public ICommand CmmdReadLicense => new RelayCommand(ReadLicenseExecute, CanExecute);

        private void UpdateExecute() {
            PropIsUpdateEnabled = false;
            DoUpdateInstall();
        }
        /// <summary>
        /// Kills the running app first. The previous folder is kept as the target only when its
        /// executable is still there. Example: old folder C:\A containing UI.exe with LastAppName
        /// "UI" keeps C:\A; otherwise UIDINSTALLFOLDER keeps its current value. Then an install is
        /// planned.
        /// </summary>
        public void DoUpdateInstall() {
            Log("update install " + LastAppName);
            if (Processor.IsUidRunning(LastAppName)) {
                PipeHelper.KillProcess(LastAppName);
            }
            if (!string.IsNullOrWhiteSpace(_lastInstallationFolder) && System.IO.File.Exists(Path.Combine(_lastInstallationFolder, LastAppName + ".exe"))) {
                Bootstrapper.Engine.StringVariables["UIDINSTALLFOLDER"] = _lastInstallationFolder;
                PropInstallFolder = _lastInstallationFolder;
            }
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }
        public ICommand CmmdUpdate => new RelayCommand(UpdateExecute, CanExecute);

        /// <summary>
        /// Only closes the window; unlike the close command it requests no dispatcher shutdown.
        /// </summary>
        private void UpdateLaterExecute(MainWindow mainWindow) {
            mainWindow?.Close();
        }

        public ICommand CmmdUpdateLater => new RelayCommand<MainWindow>(UpdateLaterExecute, CanExecute);

        /// <summary>
        /// Must be called before any localized text is needed, since GetString reads resources
        /// through this window.
        /// </summary>
        public void SetWindow(MainWindow window) {
            _mainWindow = window;
        }

        /// <summary>
        /// Returns null when no window has been set yet.
        /// </summary>
        private string GetString(string key) {
            return _mainWindow?.GetString(key);
        }
    }


}

/*
 * Drives the setup window for a WiX Burn bundle. The constructor reads the previous install folder
 * and version from the registry, sets engine string variables and subscribes to engine events.
 * OnDetectPackageComplete uses the Identity package state to raise one view flag: install, update,
 * uninstall or downgrade alert. A user command then calls Engine.Plan, and OnPlanComplete calls
 * Apply when planning succeeds. ApplyBegin swaps the chosen view for the progress view and records
 * which result to show, and OnApplyComplete reads those records to pick the success or failure
 * view.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupLib;
using SetupLib.Mvvm;
using SetupLib.Tools;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace SetupLib
{
    /// <summary>
    /// View model for MainWindow; SetProperty and CanExecute come from BaseCommand, and each
    /// command property builds a new RelayCommand on every read.
    /// </summary>
    public class MainViewModel : BaseCommand
    {
        /// <summary>
        /// Invoked only by UninstallExecute, with false, when a process named Identity is running;
        /// in that case uninstall is not planned there.
        /// </summary>
        public delegate void ShowUpdateTipWindows(bool installOrUpdate);
        public ShowUpdateTipWindows OnShowUpdateTipWindows;
        /// <summary>
        /// Read only by GetString; until SetWindow is called it stays null and every localized
        /// string comes back null.
        /// </summary>
        private MainWindow _mainWindow = null;

        #region bootstrapper

        /// <summary>
        /// Set once in the constructor; each engine event handler below is attached to it there.
        /// </summary>
        public SetupInstaller Bootstrapper { get; private set; } = null;
        #endregion

        #region Properties

        private bool _IsLicenseChecked = false;
        private bool _IsInstallEnabled = false;
        private bool _IsUninstallEnabled = false;
        private bool _IsUpdateEnabled = false;

        private bool _ShowInstallView = false;
        private bool _ShowInstallingOrUninstallingView = false;
        private bool _ShowUninstallView = false;
        private bool _ShowInstallResultView = false;
        private bool _ShowUninstallResultView = false;
        private bool _ShowDowngradeAlertView = false;

        private int _Progress = 0;
        private bool _ShowUpdateView = false;
        private bool _CancelInstall = false;
        private bool _ShowUninstallFailedView = false;
        private bool _ShowInstallFailedView = false;

        /// <summary>
        /// Starts as the product's default path; the folder picker and DoUpdateInstall replace it.
        /// </summary>
        private string _InstallFolder = Product.ProductInfo.InstallPath;
        private string _ProgressText = "";
        private string _Version = "";
        private string _FailedReason = "";
        /// <summary>
        /// Static, so every instance shares these three fields and each constructor overwrites
        /// them.
        /// </summary>
        private static string _lastInstallationFolder = "";
        private static string _lastVersion = "";
        /// <summary>
        /// Full path of the cached bundle executable, built in the constructor and passed to the
        /// engine as UNINSTALLFOLDER.
        /// </summary>
        private static string _installer = "";
        /// <summary>
        /// Tell OnApplyComplete which result view to show; every branch of ApplyBegin leaves
        /// exactly one of them true.
        /// </summary>
        private bool _needShowUninstallResult = false;
        private bool _needShowInstallResult = false;
        private bool _needShowUpdateResult = false;
        /// <summary>
        /// Compared with engine package ids and also joined to install folders as the executable to
        /// launch.
        /// </summary>
        private static string IdentityApp = "Identity.exe";
        /// <summary>
        /// Background cleanup started after a successful uninstall; CmmdUninstallDone waits on it
        /// before deleting the install folder.
        /// </summary>
        private Task _uninstallCleanup;
        

        #endregion

        /// <summary>
        /// Registry values are read first because the downgrade check and INSTALLFOLDER below
        /// depend on them.
        /// </summary>
        public MainViewModel(SetupInstaller bootstrapper) : base()
        {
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

            // The engine's UIDVersion variable becomes _Version, shown through PropVersion and
            // PropUpdateVersionTitle and compared below with the registered version.
            var version = Bootstrapper.Engine.StringVariables["UIDVersion"];
            _Version = version;

            Log("last install folder is: " + _lastInstallationFolder);
            // A registered version newer than this one shuts the dispatcher down, e.g. 2.1.0
            // registered and 2.0.5 here gives 2.0.5 < 2.1.0. System.Version throws on text it
            // cannot parse.
            if (!string.IsNullOrEmpty(_lastVersion))
            {
                System.Version vi = new System.Version(_lastVersion);
                System.Version v0 = new System.Version(_Version);
                if (v0 < vi)
                {
                    SetupInstaller.BootstrapperDispatcher.InvokeShutdown();
                }
            }

            // InstallVCRedist is set to "0" when the x64 Visual C++ 2015 to 2019 runtime is found,
            // and to "1" otherwise.
            if (RegistryHelper.HasInstalledVCRedist15to19x64())
            {
                Bootstrapper.Engine.StringVariables["InstallVCRedist"] = "0";
            }
            else
            {
                Bootstrapper.Engine.StringVariables["InstallVCRedist"] = "1";
            }

            // May be empty on a first install; SelectInstallFolderExecute and DoUpdateInstall
            // write INSTALLFOLDER again later.
            Bootstrapper.Engine.StringVariables["INSTALLFOLDER"] = _lastInstallationFolder;
            var appdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Built from the common application data folder, the Package Cache subfolder and the
            // bundle's provider key.
            _installer = appdataFolder + "\\Package Cache\\" + Bootstrapper.Engine.StringVariables["WixBundleProviderKey"] + "\\Identity.SetupBoot.exe";
            Bootstrapper.Engine.StringVariables["UNINSTALLFOLDER"] = _installer;
        }

        /// <summary>
        /// Only logs. The handlers down to ExecuteBegin do the same and never assign e.Result, so
        /// the engine keeps its default answers.
        /// </summary>
        private void Bootstrapper_Elevate(object sender, ElevateEventArgs e)
        {
            Log("Bootstrapper_Elevate: " + e.Result.ToString() + " " + e.ToString());
        }

        private void Bootstrapper_Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            Log("Bootstrapper_Error:  type:" + e.ErrorType.ToString() +", Error: " + e.ErrorMessage + " " + e.Result.ToString());
        }

        private void Bootstrapper_DetectUpdate(object sender, DetectUpdateEventArgs e)
        {
            Log("Bootstrapper_DetectUpdate");
        }

        private void Bootstrapper_DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
        {
            Log("Bootstrapper_DetectUpdateBegin");
        }

        private void Bootstrapper_DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
            Log("Bootstrapper_DetectUpdateComplete");
        }

        private void Bootstrapper_ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            Log("Bootstrapper_ExecuteComplete: " + e.Status.ToString());
        }

        private void Bootstrapper_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            Log("Bootstrapper_ExecuteBegin");
        }

        /// <summary>
        /// Writes at Verbose level with the "Identity - " prefix; the null checks make it a no-op
        /// when Bootstrapper or its Engine is null.
        /// </summary>
        private void Log(string msg)
        {
            Bootstrapper?.Engine?.Log(LogLevel.Verbose, "Identity - " + msg);
        }

        /// <summary>
        /// During install or update, the text changes only when the Identity package starts; during
        /// uninstall, any package start sets the uninstalling text.
        /// </summary>
        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            if (PropNeedShowInstallResult || PropNeedShowUpdateResult)
            {
                if (e.PackageId == IdentityApp)
                {
                    PropProgressText = GetString("exe.installing");
                }
            }
            else if (PropNeedShowUninstallResult)
            {
                PropProgressText = GetString("exe.uninstalling");
            }

            Log("Bootstrapper_ExecutePackageBegin: " + e.PackageId);
        }

        /// <summary>
        /// OverallPercentage feeds PropProgress. Once PropCancelInstall is true, every later
        /// progress callback answers Result.Cancel to ask the engine to stop.
        /// </summary>
        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            Log("Bootstrapper_ExecuteProgress: " + e.OverallPercentage.ToString() + ", result = " + e.Result.ToString());
            PropProgress = e.OverallPercentage;

            if (PropCancelInstall)
            {
                e.Result = Result.Cancel;
            }
        }

        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            Log("Bootstrapper_ApplyBegin");

            // A repeated ApplyBegin returns here, so the result flags recorded the first time stay
            // as they are.
            if (PropShowInstallingOrUninstallingView)
            {
                return;
            }
            PropShowInstallingOrUninstallingView = true;

            // The view visible when apply starts decides the mode: its flag is cleared, the
            // matching progress text is set and one result flag is raised.
            if (PropShowInstallView)
            {
                PropShowInstallView = false;
                PropProgressText = GetString("exe.installing");
                PropNeedShowUninstallResult = false;
                PropNeedShowUpdateResult = false;
                PropNeedShowInstallResult = true;
            }
            else if (PropShowUninstallView)
            {
                PropShowUninstallView = false;
                PropProgressText = GetString("exe.uninstalling");
                PropNeedShowUninstallResult = true;
                PropNeedShowUpdateResult = false;
                PropNeedShowInstallResult = false;
            }
            else if (PropShowUpdateView)
            {
                PropShowUpdateView = false;
                PropProgressText = GetString("exe.updating");
                PropNeedShowUninstallResult = false;
                PropNeedShowUpdateResult = true;
                PropNeedShowInstallResult = false;
            }
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            Log("OnProgress");
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            Log("OnPlanComplete");
            // Status is an HRESULT, so any nonnegative value starts Apply with no parent window
            // handle; a failed plan is only logged.
            if (e.Status >= 0)
            {
                Bootstrapper.Engine.Apply(IntPtr.Zero);
            }
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            Log("OnDetectPackageComplete: " + e.PackageId + ", " + e.State.ToString());
            // Only the Identity package's state changes the UI; other packages are just logged.
            if (e.PackageId == IdentityApp)
            {
                if (e.State == PackageState.Absent)
                {
                    // Absent with no registered version or folder is a first install, so only the
                    // install view is raised.
                    if (string.IsNullOrWhiteSpace(_lastVersion) || string.IsNullOrWhiteSpace(_lastInstallationFolder))
                    {
                        PropShowInstallView = true;
                    }
                    else
                    {
                        // Absent with registry data means an earlier install; a command line
                        // containing "InstallType" starts the update at once. PropShowInstallView
                        // is raised first so ApplyBegin takes its install branch; otherwise the
                        // update view waits for CmmdUpdate.
                        if (Bootstrapper.Command.CommandLine != null && Bootstrapper.Command.CommandLine.Contains("InstallType"))
                        {
                            Log("OnDetectPackageComplete: Install directly");
                            PropIsUpdateEnabled = false;
                            PropShowInstallView = true;
                            PropIsInstallEnabled = false;
                            DoUpdateInstall();
                        }
                        else
                        {
                            Log("OnDetectPackageComplete: show update");
                            PropIsUpdateEnabled = true;
                            PropShowUpdateView = true;
                        }
                    }
                }
                else if (e.State == PackageState.Present)
                {
                    PropIsUninstallEnabled = true;
                    PropShowUninstallView = true;
                }
                else if (e.State == PackageState.Obsolete)
                {
                    PropShowDowngradeAlertView = true;
                }
            }
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Log("OnApplyComplete: " + e.Status.ToString() + " " + e.Result.ToString() + " " + PropShowInstallingOrUninstallingView.ToString());
            // Only a status of exactly 0 counts as success; every other value goes to the failure
            // branch.
            if (e.Status == 0)
            {
                // Disables all three action buttons, so nothing can be planned again from this
                // window.
                PropIsInstallEnabled = false;
                PropIsUninstallEnabled = false;
                PropIsUpdateEnabled = false;

                PropShowInstallingOrUninstallingView = false;

                // Install and update share the install result view.
                if (_needShowInstallResult || _needShowUpdateResult)
                {
                    PropShowInstallResultView = true;
                }
                else if (_needShowUninstallResult)
                {
                    // Cleanup of app data, registry and service logs runs in the background, so
                    // the uninstall result view can appear before it finishes; Done waits for it.
                    _uninstallCleanup = Task.Run(() =>
                    {
                        FileHelper.DeleteUidAppDataFolder(Bootstrapper.Engine.StringVariables["LocalAppDataFolder"]);
                        FileHelper.DeleteOldUidAppDataFolder(Bootstrapper.Engine.StringVariables["AppDataFolder"]);
                        RegistryHelper.DeleteReg();
                        FileHelper.DeleteServiceLog(_lastInstallationFolder);
                    });

                    PropShowUninstallResultView = true;
                }
            }
            else
            {
                // Failure views appear only if ApplyBegin showed the progress view; for any
                // nonzero status the reason text is the localized canceled message.
                if (PropShowInstallingOrUninstallingView)
                {
                    PropShowInstallingOrUninstallingView = false;

                    if (PropNeedShowInstallResult || PropNeedShowUpdateResult)
                    {
                        PropShowInstallFailedView = true;
                        PropShowUninstallFailedView = false;
                        PropFailedReason = GetString("exe.install.canceled");
                    }
                    else if (PropNeedShowUninstallResult)
                    {
                        PropShowUninstallFailedView = true;
                        PropFailedReason = GetString("exe.uninstall.canceled");
                    }
                }
            }
        }

        #region Binding Properties

        /// <summary>
        /// Each setter passes its own property name to SetProperty, so a rename must change that
        /// string too.
        /// </summary>
        public bool PropNeedShowUpdateResult
        {
            get { return _needShowUpdateResult; }
            set { SetProperty(ref _needShowUpdateResult, value, "PropNeedShowUpdateResult"); }
        }

        public bool PropNeedShowInstallResult
        {
            get { return _needShowInstallResult; }
            set { SetProperty(ref _needShowInstallResult, value, "PropNeedShowInstallResult"); }
        }

        public bool PropNeedShowUninstallResult
        {
            get { return _needShowUninstallResult; }
            set { SetProperty(ref _needShowUninstallResult, value, "PropNeedShowUninstallResult"); }
        }

        public string PropFailedReason
        {
            get { return this._FailedReason; }
            set { SetProperty(ref _FailedReason, value, "PropFailedReason"); }
        }

        public bool PropShowUninstallFailedView
        {
            get { return this._ShowUninstallFailedView; }
            set { SetProperty(ref _ShowUninstallFailedView, value, "PropShowUninstallFailedView"); }
        }

        public bool PropShowInstallFailedView
        {
            get { return this._ShowInstallFailedView; }
            set { SetProperty(ref _ShowInstallFailedView, value, "PropShowInstallFailedView"); }
        }

        public bool PropCancelInstall
        {
            get { return this._CancelInstall; }
            set { SetProperty(ref _CancelInstall, value, "PropCancelInstall"); }
        }

        public bool PropShowUpdateView
        {
            get { return this._ShowUpdateView; }
            set { SetProperty(ref _ShowUpdateView, value, "PropShowUpdateView"); }
        }

        /// <summary>
        /// Computed on every read from the localized exe.new_version pattern with _Version filled
        /// in.
        /// </summary>
        public string PropUpdateVersionTitle
        {
            get
            {
                return string.Format(GetString("exe.new_version"), _Version);
            }
        }

        public bool PropShowUninstallResultView
        {
            get { return this._ShowUninstallResultView; }
            set { SetProperty(ref _ShowUninstallResultView, value, "PropShowUninstallResultView"); }
        }

        public bool PropShowInstallResultView
        {
            get { return this._ShowInstallResultView; }
            set { SetProperty(ref _ShowInstallResultView, value, "PropShowInstallResultView"); }
        }

        public string PropProgressText
        {
            get { return this._ProgressText; }
            set { SetProperty(ref _ProgressText, value, "PropProgressText"); }
        }

        public bool PropIsLicenseChecked
        {
            get { return this._IsLicenseChecked; }
            set { SetProperty(ref _IsLicenseChecked, value, "PropIsLicenseChecked"); }
        }

        /// <summary>
        /// Holds the OverallPercentage last reported by ExecuteProgress.
        /// </summary>
        public int PropProgress
        {
            get { return this._Progress; }
            set
            {
                SetProperty(ref _Progress, value, "PropProgress");
            }
        }

        public bool PropShowDowngradeAlertView
        {
            get { return this._ShowDowngradeAlertView; }
            set { SetProperty(ref _ShowDowngradeAlertView, value, "PropShowDowngradeAlertView"); }
        }

        public bool PropShowInstallingOrUninstallingView
        {
            get { return this._ShowInstallingOrUninstallingView; }
            set { SetProperty(ref _ShowInstallingOrUninstallingView, value, "PropShowInstallingOrUninstallingView"); }
        }

        public bool PropShowInstallView
        {
            get { return this._ShowInstallView; }
            set { SetProperty(ref _ShowInstallView, value, "PropShowInstallView"); }
        }

        public bool PropShowUninstallView
        {
            get { return this._ShowUninstallView; }
            set { SetProperty(ref _ShowUninstallView, value, "PropShowUninstallView"); }
        }

        public bool PropIsUpdateEnabled
        {
            get { return this._IsUpdateEnabled; }
            set { SetProperty(ref _IsUpdateEnabled, value, "PropIsUpdateEnabled"); }
        }

        public bool PropIsUninstallEnabled
        {
            get { return this._IsUninstallEnabled; }
            set { SetProperty(ref _IsUninstallEnabled, value, "PropIsUninstallEnabled"); }
        }

        public bool PropIsInstallEnabled
        {
            get { return this._IsInstallEnabled; }
            set { SetProperty(ref _IsInstallEnabled, value, "PropIsInstallEnabled"); }
        }

        public string PropInstallFolder
        {
            get { return this._InstallFolder; }
            set { SetProperty(ref _InstallFolder, value, "PropInstallFolder"); }
        }

        /// <summary>
        /// The getter wraps the stored value, so setting "1.2.3" reads back as "Identity (1.2.3)".
        /// </summary>
        public string PropVersion
        {
            get { return "Identity (" + this._Version + ")"; }
            set { SetProperty(ref _Version, value, "PropVersion"); }
        }

        #endregion

        #region Command

        private void MinimizedWindowExecute(MainWindow window)
        {
            // A null window parameter makes the command do nothing.
            if (window == null) return;

            window.WindowState = WindowState.Minimized;
        }

        public ICommand CmmdMiniWindow
        {
            get
            {
                return new RelayCommand<MainWindow>(MinimizedWindowExecute, CanExecute);
            }
        }

        private void CloseWindowExecute(MainWindow window)
        {
            // The bootstrapper dispatcher is shut down before the window closes; the window may be
            // null.
            SetupInstaller.BootstrapperDispatcher.InvokeShutdown();
            window?.Close();
        }

        public ICommand CmmdCloseWindow
        {
            get
            {
                return new RelayCommand<MainWindow>(CloseWindowExecute, CanExecute);
            }
        }

        public ICommand CmmdUninstallDone
        {
            get
            {
                return new RelayCommand<MainWindow>((window) => {
                    // Blocks until the background cleanup from OnApplyComplete ends, so the folder
                    // deletion below does not overlap it; a failed task rethrows here as an
                    // AggregateException.
                    _uninstallCleanup?.Wait();
                    // Falls back to PropInstallFolder when no folder was registered, and deletes
                    // Res before its parent folder.
                    var folder = _lastInstallationFolder;
                    if (string.IsNullOrEmpty(folder))
                    {
                        folder = PropInstallFolder;
                    }
                    
                    FileHelper.DeleteDir(System.IO.Path.Combine(folder, "Res"));
                    FileHelper.DeleteDir(folder);

                    SetupInstaller.BootstrapperDispatcher.InvokeShutdown();
                    window?.Close();
                    
                }, CanExecute);
            }
        }

        /// <summary>
        /// Turns the install button off, then plans; OnPlanComplete continues with Apply.
        /// </summary>
        private void InstallExecute(MainWindow mainWindow)
        {
            PropIsInstallEnabled = false;
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        public ICommand CmmdInstall
        {
            get
            {
                return new RelayCommand<MainWindow>(InstallExecute, CanExecute);
            }
        }

        private void UninstallExecute(MainWindow mainWindow)
        {
            // The process check and planning run on a thread-pool thread, so
            // OnShowUpdateTipWindows handlers are invoked off the UI thread.
            Task.Run(() => {
                PropIsUninstallEnabled = false;
                if (Processor.IsUidRunning("Identity"))
                {
                    OnShowUpdateTipWindows?.Invoke(false);
                } else
                {
                    DoUninstall();
                }
            });
        }

        /// <summary>
        /// Public way to plan an uninstall; OnPlanComplete then applies it.
        /// </summary>
        public void DoUninstall()
        {
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        public ICommand CmmdUninstall
        {
            get
            {
                return new RelayCommand<MainWindow>(UninstallExecute, CanExecute);
            }
        }

        private void SelectInstallFolderExecute()
        {
            // The dialog opens at Program Files, and any result other than OK leaves the folder
            // unchanged.
            using var dlg = new FolderBrowserDialog();
            dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var result = dlg.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The product folder name is always appended, so choosing C:\Apps yields
            // C:\Apps\BrariRia Identity Standard.
            PropInstallFolder = System.IO.Path.Combine(dlg.SelectedPath, "BrariRia Identity Standard");
            // The engine variable is updated along with the bound property so that planning uses
            // the chosen path.
            this.Bootstrapper.Engine.StringVariables["INSTALLFOLDER"] = PropInstallFolder;
            Log("select install folder: " + PropInstallFolder);
        }

        public ICommand CmmdSelectInstallFolder
        {
            get
            {
                return new RelayCommand(SelectInstallFolderExecute, CanExecute);
            }
        }

        private void StartExecute(MainWindow window)
        {
            // Reads the registry at click time instead of using _lastInstallationFolder. An empty
            // value falls back to PropInstallFolder, and Identity.exe is started from that folder
            // before the window closes.
            var folder = RegistryHelper.GetLastInstallationByReadingRegistry();
            if (string.IsNullOrEmpty(folder))
            {
                folder = PropInstallFolder;
            }
            string app = System.IO.Path.Combine(folder, IdentityApp);
            Log("launch app: " + app);
            Processor.Start(app);
            window?.Close();
        }

        public ICommand CmmdStart
        {
            get
            {
                return new RelayCommand<MainWindow>(StartExecute, CanExecute);
            }
        }

        private void CheckLicenseExecute(object isChecked)
        {
            // The binding must pass a boxed bool; checking the box enables install and unchecking
            // disables it.
            PropIsInstallEnabled = (bool)isChecked;
        }

        public ICommand CmmdCheckLicense
        {
            get
            {
                return new RelayCommand<object>(CheckLicenseExecute, CanExecute);
            }
        }

        private void ReadLicenseExecute()
        {
            // Opens the license document address through Processor.Start.
            Processor.Start("https://login.example/static/alpha_program_privacy_policy.pdf");
        }

        public ICommand CmmdReadLicense
        {
            get
            {
                return new RelayCommand(ReadLicenseExecute, CanExecute);
            }
        }

        private void UpdateExecute()
        {
            // Turns the update button off, then follows the same path as the command-line update
            // in OnDetectPackageComplete.
            PropIsUpdateEnabled = false;
            DoUpdateInstall();
        }

        public void DoUpdateInstall()
        {
            Log("update install Identity");

            // Any running Identity process is killed before planning.
            if (Processor.IsUidRunning("Identity"))
            {
                PipeHelper.KillProcess("Identity");
            }

            // The previous folder is reused only if it is not blank and Identity.exe exists there,
            // e.g. D:\App with D:\App\Identity.exe sets INSTALLFOLDER to D:\App; otherwise
            // INSTALLFOLDER keeps its current value.
            var fullname = Path.Combine(_lastInstallationFolder, "Identity.exe");
            if (!string.IsNullOrWhiteSpace(_lastInstallationFolder) && File.Exists(fullname))
            {
                Bootstrapper.Engine.StringVariables["INSTALLFOLDER"] = _lastInstallationFolder;
                PropInstallFolder = _lastInstallationFolder;
            }

            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        public ICommand CmmdUpdate
        {
            get
            {
                return new RelayCommand(UpdateExecute, CanExecute);
            }
        }

        private void UpdateLaterExecute(MainWindow mainWindow)
        {
            // Closes the window without planning anything; a null window does nothing.
            mainWindow?.Close();
        }

        public ICommand CmmdUpdateLater
        {
            get
            {
                return new RelayCommand<MainWindow>(UpdateLaterExecute, CanExecute);
            }
        }

        public void SetWindow(MainWindow window)
        {
            // Should run before any localized text is read, because GetString gets every string
            // from this window.
            _mainWindow = window;
        }

        private string GetString(string key)
        {
            // Returns null when no window has been set.
            return _mainWindow?.GetString(key);
        }
        #endregion
    }

}

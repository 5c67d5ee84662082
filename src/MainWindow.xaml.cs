/*
 * Code-behind for the setup's main window. The top area drags the window while the left button is
 * held, and closing the window during an install or uninstall sets a cancel flag on the view
 * model. Once loaded, the window subscribes to the view model's OnShowUpdateTipWindows event,
 * whose bool argument selects update (true) or uninstall (false). For each event it shows a
 * MessageDialog on the UI thread that asks the user to close the running app. The positive button
 * starts the chosen action, and any close re-enables its button. Texts come from WPF resources
 * through GetString.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace SetupLib
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            TopArea.MouseMove += (sender, e) =>
            {
                // DragMove throws unless the left mouse button is down, so mouse moves without a
                // press are ignored.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The cast throws unless DataContext is a MainViewModel by the time the window closes.
            var dataModel = (MainViewModel)DataContext;
            // The close itself goes ahead (e.Cancel is never set); only PropCancelInstall is
            // raised, for the view model to act on.
            if (dataModel.PropShowInstallingOrUninstallingView)
            {
                dataModel.PropCancelInstall = true;
            }
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var model = (MainViewModel)DataContext;
            // TryFindResource returns null when no WindowStyle resource exists, which leaves the
            // window with no explicit style.
            SetValue(StyleProperty, TryFindResource("WindowStyle"));

            model.OnShowUpdateTipWindows += (requestAction) =>
            {
                // The event may be raised off the UI thread. Dispatcher.Invoke runs the dialog
                // code on the window's thread and returns only after that code finishes.
                this.Dispatcher.Invoke(() =>
                {
                    var dataModel = new MessageDialogModel(new DialogParameter
                    {
                        Type = DialogParameter.DialogType.ExitApp,
                        Title = GetString("us_app_is_running"),
                        Message = GetString("us_close_app_to_continue"),
                        PositiveBtnText = GetString("us_close_continue"),
                        NegativeBtnText = GetString("us_cancel"),
                    });

                    var messageWindow = new MessageDialog
                    {
                        DataContext = dataModel,
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    messageWindow.OnPositiveButtonClicked += () =>
                    {
                        if (requestAction)
                        {
                            model.DoUpdateInstall();
                        }
                        else
                        {
                            model.DoUninstall();
                        }
                    };
                    // Closed fires however the dialog ends, including the close command. After a
                    // positive click it runs after OnPositiveButtonClicked, because the model
                    // invokes the callback before closing.
                    messageWindow.Closed += (s, ge) =>
                    {
                        if (requestAction)
                        {
                            model.PropIsUpdateEnabled = true;
                        }
                        else
                        {
                            model.PropIsUninstallEnabled = true;
                        }
                    };
                    DialogHelper.ShowDialog(messageWindow);
                });
            };
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        public string GetString(string key)
        {
            // Returns null when the key is missing or the resource is not a string.
            return TryFindResource(key) as string;
        }
    }
}

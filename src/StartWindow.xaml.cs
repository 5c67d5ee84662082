/*
 * Code-behind for the installer's main window. On construction it merges a language string
 * dictionary for non-English cultures. On load it applies the window style and subscribes to the
 * model's request to show the app-running dialog. When confirmed, that dialog starts the update or
 * uninstall on the MainViewModel held in DataContext, and it re-enables the matching button when
 * it closes. Closing the window during the install or uninstall view flags cancellation on the
 * model, and the title-area handlers drag, minimize and close the window.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO.Pipes;

namespace SetupLib
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            LoadLanguageResource();
        }

        /// <summary>
        /// Cultures whose two-letter name is "en" keep the default strings. Others get a dictionary
        /// at the component path plus the LanguageHelper segment plus strings.xaml. As the last
        /// merged dictionary, it wins lookups for the keys it defines. Any failure, such as a
        /// missing file, is logged and the defaults stay.
        /// </summary>
        private void LoadLanguageResource()
        {
            CultureInfo info = System.Globalization.CultureInfo.CurrentCulture;
            SetupInstaller.Log("current culture: " + info.TwoLetterISOLanguageName);

            if (!string.Equals("en", info.TwoLetterISOLanguageName, StringComparison.CurrentCultureIgnoreCase))
            {
                string getLanguageFileName = "/SetupLib;component/Resources/strings/";
                var mergedDictionaries = this.Resources.MergedDictionaries;

                try
                {
                    getLanguageFileName += LanguageHelper.GetLanguage(info);
                    getLanguageFileName += "strings.xaml";

                    mergedDictionaries.Add(new ResourceDictionary
                    {
                        Source = new Uri(getLanguageFileName, UriKind.Relative),

                    });
                }
                catch (Exception e)
                {
                    SetupInstaller.Log("exception: " + e.GetType()?.Name + ", " + e.Message);
                }
            }
        }

       

        protected override void OnClosing(CancelEventArgs e)
        {
            // Expects DataContext to hold the MainViewModel. The close itself is not cancelled;
            // only the model's cancel flag is set.
            MainViewModel model = (MainViewModel)this.DataContext;
            if (model.PropShowInstallingOrUninstallingView)
            {
                model.PropCancelInstall = true;
            }

            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainViewModel model = (MainViewModel)this.DataContext;
            // Applied at load, after the language dictionary was merged; a missing WindowStyle
            // resource gives null, which clears the style.
            this.SetValue(FrameworkElement.StyleProperty, TryFindResource("WindowStyle"));
            model.OnShowUpdateTipWindows += (bool installOrUpdate) =>
            {
                // The model may raise this from another thread; Invoke runs the dialog setup on
                // the window's thread and blocks the caller until it returns.
                this.Dispatcher.Invoke(() =>
                {
                    // A string missing from the resources comes back null, which hides the
                    // matching button.
                    MessageDialogModel parameter = new MessageDialogModel(new DialogParameter()
                    {
                        Type = DialogParameter.DialogType.ExitApp,
                        Title = GetString("exe.app_running"),
                        Message = GetString("exe.close_continue.msg"),
                        PositiveBtnText = GetString("exe.close_continue.btn"),
                        NegativeBtnText = GetString("exe.btn.cancel")
                    });

                    MessageDialog dialog = new MessageDialog
                    {
                        DataContext = parameter,
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };

                    // Runs from the positive command after the kill request and before the dialog
                    // closes.
                    dialog.OnPositiveButtonClicked += () =>
                    {
                        if (installOrUpdate)
                        {
                            model.DoUpdateInstall();
                        }
                        else
                        {
                            model.DoUninstall();
                        }
                    };

                    // Closed fires however the dialog closes, so the button is re-enabled after
                    // cancel and after confirm alike.
                    dialog.Closed += (object s, EventArgs ge) =>
                    {
                        if (installOrUpdate)
                        {
                            model.PropIsUpdateEnabled = true;
                        }
                        else
                        {
                            model.PropIsUninstallEnabled = true;
                        }
                    };

                    DialogHelper.ShowDialog(dialog);
                });
            };
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Returns null when the key is missing or the resource is not a string.
        /// </summary>
        public string GetString(string key)
        {
            return TryFindResource(key) as string;
        }

        private void uTopArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!(sender is DependencyObject source))
            {
                return;
            }

            Window window = Window.GetWindow(source);
            // DragMove throws unless the left button is down, so it only runs while the button is
            // pressed.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                window.DragMove();
            }
        }

        private void btnMiniWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is DependencyObject source))
            {
                return;
            }

            Window window = Window.GetWindow(source);
            window.WindowState = WindowState.Minimized;
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is DependencyObject source))
            {
                return;
            }

            Window window = Window.GetWindow(source);
            // Close goes through OnClosing, so closing mid-install sets the cancel flag.
            window.Close();
        }


    }
}

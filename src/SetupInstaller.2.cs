using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupLib.Mvvm;
using System.Windows;
using System.Windows.Threading;

namespace SetupLib
{
    /// <summary>
    /// Burn entry point. Run stays on this thread until the window closes or the silent path
    /// returns.
    /// </summary>
    public class SetupInstaller : BootstrapperApplication
    {
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching Setup");
            // Set first so that Log works from here on. Before this, Log does nothing.
            Instance = this;
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            var model = new MainViewModel(this);

            model.Bootstrapper.Engine.Detect();

            var window = new MainWindow
            {
                DataContext = model,
            };
            model.SetWindow(window);

            // Ends Dispatcher.Run so that Engine.Quit is reached.
            window.Closed += (sender, e) =>
            {
                BootstrapperDispatcher.InvokeShutdown();
            };

            if (Command.Display == Display.Full || Command.Display == Display.Passive)
            {
                window.Show();
                Dispatcher.Run();
            }
            else
            {
                // Without a full or passive display, no window is shown and only an uninstall plan
                // is requested.
                Engine.Plan(LaunchAction.Uninstall);
            }

            // The exit code is always 0.
            Engine.Quit(0);
        }

        public static SetupInstaller Instance { get; private set; }

        public static void Log(string msg)
        {
            Instance?.Engine?.Log(LogLevel.Verbose, msg);
        }
    }
}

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

            int status = 0;
            if (Command.Display == Display.Full || Command.Display == Display.Passive)
            {
                window.Show();
                Dispatcher.Run();
            }
            else if (!BootstrapperDispatcher.HasShutdownStarted)
            {
                // Without a full or passive display, no window is shown and only an uninstall plan
                // is requested, unless the model already shut down. The plan and MainViewModel's
                // apply run on the engine's thread, so Quit waits for their end.
                PlanComplete += (sender, e) => { if (e.Status < 0) { status = e.Status; BootstrapperDispatcher.InvokeShutdown(); } };
                ApplyComplete += (sender, e) => { status = e.Status; BootstrapperDispatcher.InvokeShutdown(); };
                Engine.Plan(LaunchAction.Uninstall);
                Dispatcher.Run();
            }

            // The exit code is 0, or the status of a silent plan or apply that failed.
            Engine.Quit(status);
        }

        public static SetupInstaller Instance { get; private set; }

        public static void Log(string msg)
        {
            Instance?.Engine?.Log(LogLevel.Verbose, msg);
        }
    }
}

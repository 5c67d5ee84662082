using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupLib;
using System.Windows.Threading;

[assembly: BootstrapperApplication(typeof(SetupInstaller))]

namespace SetupLib
{
    public class SetupInstaller : BootstrapperApplication
    {
        public static Dispatcher BootstrapperDispatcher { get; private set; }
       
        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching Setup");

            // Captured on the thread that runs Run, so other code can marshal UI work back to it.
            BootstrapperDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            var model = new MainViewModel(this);
            model.Bootstrapper.Engine.Detect();

            MainWindow window = new MainWindow
            {
                DataContext = model
            };
            model.SetWindow(window);
            // Shutting the dispatcher down makes Dispatcher.Run return, so Engine.Quit runs once
            // the window closes.
            window.Closed += (sender, e) =>
            {
                 BootstrapperDispatcher.InvokeShutdown();
            };

            // Without a Full or Passive display, no window is shown and an uninstall plan is
            // requested directly, unless the model already shut down (an older bundle). The plan
            // and MainViewModel's apply run on the engine's thread, so Quit waits for their end
            // and hands on their status.
            int status = 0;
            if (Command.Display == Display.Full || Command.Display == Display.Passive)
            {
                window.Show();
                System.Windows.Threading.Dispatcher.Run();
            }
            else if (!BootstrapperDispatcher.HasShutdownStarted)
            {
                PlanComplete += (sender, e) => { if (e.Status < 0) { status = e.Status; BootstrapperDispatcher.InvokeShutdown(); } };
                ApplyComplete += (sender, e) => { status = e.Status; BootstrapperDispatcher.InvokeShutdown(); };
                Engine.Plan(LaunchAction.Uninstall);
                System.Windows.Threading.Dispatcher.Run();
            }

            this.Engine.Quit(status);
        }
    }
}

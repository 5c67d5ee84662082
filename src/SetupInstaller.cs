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
            // requested directly.
            if (Command.Display == Display.Full || Command.Display == Display.Passive)
            {
                window.Show();
                System.Windows.Threading.Dispatcher.Run();
            }
            else
            {
                Engine.Plan(LaunchAction.Uninstall);
            }

            this.Engine.Quit(0);
        }
    }
}

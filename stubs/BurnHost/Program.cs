// Stands in for Burn's host (native Windows code, not rebuilt): loads SetupLib through
// BootstrapperApplicationFactory in an AppDomain of its own, configured by the
// BootstrapperCore.config beside SetupLib.dll, starts it and runs the engine until Quit.
//
// BurnHost.exe [--installed] [--silent] [--version 1.0.0.0] [command line...]
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BurnHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new List<string>(args);
            bool installed = options.Remove("--installed");
            bool silent = options.Remove("--silent");
            string version = "1.0.0.0";
            int at = options.IndexOf("--version");
            if (at >= 0 && at + 1 < options.Count)
            {
                version = options[at + 1];
                options.RemoveRange(at, 2);
            }

            var engine = new StandInEngine(installed ? PackageState.Present : PackageState.Absent);
            engine.SetVariable("UIDVersion", version);
            engine.SetVariable("WixBundleProviderKey", "{00000000-0000-0000-0000-000000000000}");
            engine.SetVariable("AppDataFolder", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            engine.SetVariable("IsAlpha", "0");

            var command = CreateCommand(silent ? Display.None : Display.Full, string.Join(" ", options));
            engine.Application = CreateApplication(AppDomain.CurrentDomain.BaseDirectory, engine, command);
            engine.Application.OnStartup();
            engine.Run();
            // The application's thread may still run; Quit ends the whole program, as in Burn.
            Environment.Exit(engine.ExitCode);
            return engine.ExitCode;
        }

        /// <summary>
        /// Creates the bootstrapper application that baFolder's BootstrapperCore.config names.
        /// </summary>
        public static IBootstrapperApplication CreateApplication(string baFolder, IBootstrapperEngine engine, Command command)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = baFolder,
                ConfigurationFile = Path.Combine(baFolder, "BootstrapperCore.config"),
            };
            var domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
            var factory = (IBootstrapperApplicationFactory)domain.CreateInstanceAndUnwrap(
                typeof(BootstrapperApplicationFactory).Assembly.FullName, typeof(BootstrapperApplicationFactory).FullName);
            return factory.Create(engine, ref command);
        }

        /// <summary>
        /// Command has no public constructor: Burn fills it from native code.
        /// </summary>
        public static Command CreateCommand(Display display, string commandLine)
        {
            object command = new Command();
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, display);
            typeof(Command).GetField("wzCommandLine", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, commandLine);
            return (Command)command;
        }
    }
}

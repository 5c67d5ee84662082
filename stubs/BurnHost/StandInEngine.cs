// Stands in for the Burn engine (native Windows code, not rebuilt): keeps the bundle's string
// variables, logs to standard output and runs Detect, Plan and Apply on its own thread, calling
// the bootstrapper application back as Burn does for the packages that the setup knows.
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BurnHost
{
    public class StandInEngine : MarshalByRefObject, IBootstrapperEngine
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        // HRESULT_FROM_WIN32(ERROR_INSTALL_USEREXIT): the status of a cancelled apply.
        private const int E_USEREXIT = unchecked((int)0x80070642);

        private static readonly string[] Packages = { "Identity.exe", "TapWindows.exe" };

        private readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        private readonly BlockingCollection<Action> requests = new BlockingCollection<Action>();
        private readonly PackageState identityState;
        private bool quit;

        public StandInEngine(PackageState identityState)
        {
            this.identityState = identityState;
        }

        public IBootstrapperApplication Application { get; set; }

        public int ExitCode { get; private set; }

        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// The engine thread: runs the requests of the application in turn until Quit's.
        /// </summary>
        public void Run()
        {
            while (!quit)
            {
                requests.Take()();
            }
        }

        public void SetVariable(string name, string value)
        {
            lock (variables)
            {
                variables[name] = value;
            }
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            lock (variables)
            {
                if (!variables.TryGetValue(wzVariable, out var value))
                {
                    return E_NOTFOUND;
                }
                // The caller's buffer holds pcchValue characters, the terminating null included.
                if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
                {
                    pcchValue = value.Length + 1;
                    return E_MOREDATA;
                }
                Marshal.Copy(value.ToCharArray(), 0, wzValue, value.Length);
                Marshal.WriteInt16(wzValue, value.Length * 2, 0);
                pcchValue = value.Length;
                return 0;
            }
        }

        /// <summary>
        /// A null value unsets the variable.
        /// </summary>
        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            lock (variables)
            {
                if (wzValue == IntPtr.Zero)
                {
                    variables.Remove(wzVariable);
                }
                else
                {
                    variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
                }
            }
        }

        public void Log(LogLevel level, string wzMessage)
        {
            Console.WriteLine("[" + level + "] " + wzMessage);
        }

        /// <summary>
        /// Unlike Burn, which detects what is on the machine, this stub reports fixed results: the
        /// first package with the state given to the constructor, the second always Absent, and
        /// status 0 for both.
        /// </summary>
        public void Detect(IntPtr hwndParent)
        {
            requests.Add(() =>
            {
                Application.OnDetectBegin(identityState == PackageState.Present, Packages.Length);
                Application.OnDetectPackageComplete(Packages[0], 0, identityState);
                Application.OnDetectPackageComplete(Packages[1], 0, PackageState.Absent);
                Application.OnDetectComplete(0);
            });
        }

        /// <summary>
        /// Plan here only logs the action and raises OnPlanBegin and OnPlanComplete, while Burn
        /// also calls the application back for each package it plans.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            requests.Add(() =>
            {
                Log(LogLevel.Standard, "Plan " + action);
                Application.OnPlanBegin(Packages.Length);
                Application.OnPlanComplete(0);
            });
        }

        /// <summary>
        /// Apply here installs nothing and skips Burn's cache phase: each package reports five
        /// progress steps of 20, overall running 10 to 100 over both, and a Cancel answer stops
        /// with E_USEREXIT.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            requests.Add(() =>
            {
                int status = 0;
                Application.OnApplyBegin();
                Application.OnExecuteBegin(Packages.Length);
                for (int i = 0; i < Packages.Length && status == 0; i++)
                {
                    Application.OnExecutePackageBegin(Packages[i], true);
                    for (int progress = 20; progress <= 100 && status == 0; progress += 20)
                    {
                        int overall = (i * 100 + progress) / Packages.Length;
                        if (Application.OnExecuteProgress(Packages[i], progress, overall) == Result.Cancel)
                        {
                            status = E_USEREXIT;
                        }
                    }
                    Application.OnExecutePackageComplete(Packages[i], status, ApplyRestart.None, 0);
                }
                Application.OnExecuteComplete(status);
                Application.OnApplyComplete(status, ApplyRestart.None);
            });
        }

        public void Quit(int dwExitCode)
        {
            requests.Add(() =>
            {
                ExitCode = dwExitCode;
                quit = true;
            });
        }

        // What the setup never reaches does nothing.
        public void CloseSplashScreen() { }
        public int Elevate(IntPtr hwndParent) => 0;
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => 0;
        /// <summary>
        /// Every condition comes back false here, whereas Burn evaluates it.
        /// </summary>
        public void EvaluateCondition(string wzCondition, out bool pf) { pf = false; }
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => 0;
        public void GetPackageCount(out int pcPackages) { pcPackages = Packages.Length; }
        public int GetVariableNumeric(string wzVariable, out long pllValue) { pllValue = 0; return E_NOTFOUND; }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { pqwValue = 0; return E_NOTFOUND; }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { pnResult = 0; }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { pnResult = 0; }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { }
        /// <summary>
        /// Numeric and version variables are dropped here; Burn stores them.
        /// </summary>
        public void SetVariableNumeric(string wzVariable, long llValue) { }
        public void SetVariableVersion(string wzVariable, long qwValue) { }
    }
}

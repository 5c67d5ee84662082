/*
 * Builds the bootstrapper application the way BurnHost does, from the BootstrapperCore.config in
 * the test's base folder, and checks the factory returns a SetupInstaller.
 */
using BurnHost;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using Xunit;

namespace SetupLib.Tests
{
    public class BootstrapperTests
    {
        [Fact]
        public void FactoryCreatesSetupInstallerFromTheShippedConfig()
        {
            var application = Program.CreateApplication(AppDomain.CurrentDomain.BaseDirectory, new StandInEngine(PackageState.Absent), Program.CreateCommand(Display.Full, ""));
            Assert.IsType<SetupInstaller>(application);
        }
    }
}

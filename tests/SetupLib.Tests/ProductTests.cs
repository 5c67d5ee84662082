using System;
using System.IO;
using Xunit;

namespace SetupLib.Tests
{
    public class ProductTests
    {
        [Fact]
        public void InstallPathKeepsAProgramFilesFolderWithoutX86Whole()
        {
            // Here, as in a 64-bit process, Program Files has no "(x86)" to drop.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "BrariRia Identity Standard"), Product.ProductInfo.InstallPath);
        }
    }
}

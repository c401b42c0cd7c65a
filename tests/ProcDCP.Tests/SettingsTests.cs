/*
 * Tests ConfigManager.ROM against the ConfigManager.xml copied beside the tests, and how its
 * settings change CalculateCRC for a file of odd length. ROM is one shared instance, so each test
 * re-reads the file first.
 */
using System;
using System.IO;
using CPDev.ConfigManager;
using Xunit;

// Tests that rewrite the settings file must not run beside tests that read it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcDCP.Tests
{
    public class SettingsTests
    {
        static readonly string settingsFile = Path.Combine(AppContext.BaseDirectory, "ConfigManager.xml");

        [Fact]
        public void ShippedSettingsAreRead()
        {
            ConfigManager.ROM.InitializeConfigManager();

            Assert.Equal("CPDEV", ConfigManager.ROM.gCPDevRootConst);
            // The shipped file sets INSTALL Behaviour to 0, and a missing attribute falls back to
            // the default given.
            Assert.Equal(0, ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 5));
            Assert.Equal(5, ConfigManager.ROM.ReadConfigInt("INSTALL.Missing", 5));
        }

        [Fact]
        public void OddFileIsPaddedOnlyUnderBehaviour2AndPalRoot()
        {
            byte[] bytes = { 1, 2, 3 };
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, bytes);
            string shipped = File.ReadAllText(settingsFile);
            try
            {
                ConfigManager.ROM.InitializeConfigManager();
                Assert.Equal(CRCUtils.CalculateMemoryCRC(bytes, 0, 3), CRCUtils.CalculateCRC(file));

                File.WriteAllText(settingsFile, "<CONFIG Root=\"PALDEV\"><INSTALL Behaviour=\"2\" /></CONFIG>");
                ConfigManager.ROM.InitializeConfigManager();
                // With Root PALDEV and Behaviour 2, the three-byte file is checked as if one zero
                // byte were appended; with the shipped settings it isn't.
                Assert.Equal(CRCUtils.CalculateMemoryCRC(new byte[] { 1, 2, 3, 0 }, 0, 4), CRCUtils.CalculateCRC(file));
            }
            finally
            {
                // Writing back and re-reading the shipped settings keeps the shared instance
                // correct for the tests that follow.
                File.WriteAllText(settingsFile, shipped);
                ConfigManager.ROM.InitializeConfigManager();
                File.Delete(file);
            }
        }
    }
}

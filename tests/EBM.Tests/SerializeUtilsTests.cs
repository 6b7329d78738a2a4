/*
 * Checks that a setting saved by SerializeUtils is read back with its changed values by a fresh
 * start of the program.
 */
using Core.Proxy;
using System;
using System.IO;
using Xunit;

namespace EBM.Tests
{
    public class SerializeUtilsTests
    {
        [Fact]
        public void SavedSettingIsReadAtTheNextStart()
        {
            // With no file, Get builds a new ElectronicBalanceSetting, so 9600 and a null Type are
            // its defaults.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElectronicBalanceSetting.xml"));
            var setting = SerializeUtils.Get<ElectronicBalanceSetting>();
            Assert.Equal(9600, setting.BaudRate);
            Assert.Null(setting.Type);

            setting.PortName = "COM3";
            setting.Type = 4;
            SerializeUtils.Save<ElectronicBalanceSetting>();

            // A new AppDomain is a fresh start of the program.
            var domain = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The new domain starts with an empty static cache, so Get there reads the file.
                // The values come back through domain data.
                domain.DoCallBack(ReadSetting);
                Assert.Equal("COM3", domain.GetData("PortName"));
                Assert.Equal(4, domain.GetData("Type"));
                // BaudRate was never changed, yet it still round-trips as 9600.
                Assert.Equal(9600, domain.GetData("BaudRate"));
            }
            finally
            {
                // Unloading inside finally frees the domain even when an assertion fails.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the other domain. SetData stores plain values there that GetData can read
        /// from outside.
        /// </summary>
        private static void ReadSetting()
        {
            var setting = SerializeUtils.Get<ElectronicBalanceSetting>();
            AppDomain.CurrentDomain.SetData("PortName", setting.PortName);
            AppDomain.CurrentDomain.SetData("Type", setting.Type);
            AppDomain.CurrentDomain.SetData("BaudRate", setting.BaudRate);
        }
    }
}

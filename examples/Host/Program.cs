using Core;
using Core.Proxy;
using EBM;
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;

namespace Host
{
    /// <summary>
    /// Example host: edits the server setting, then loads every adapter beside it through MEF and
    /// prints what each one sends.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The adapter's own close question ends the process, not the last window closing.
            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var hostSettingWindow = new HostSettingWindow { Setting = SerializeUtils.Get<HostSetting>() };
            if (hostSettingWindow.ShowDialog() == true)
            {
                SerializeUtils.Save<HostSetting>();
            }
            using (var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory))
            using (var container = new CompositionContainer(catalog))
            {
                foreach (var scanWeight in container.GetExportedValues<ScanWeight>())
                {
                    Console.WriteLine(scanWeight.Name);
                    scanWeight.Start(data => Console.WriteLine($"{data.Weight} kg, image {data.Image?.Length ?? 0} chars"));
                }
                app.Run();
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Torritix.FeatureEnhancementPack.SmartSettings.ViewModels;
using Torritix.FeatureEnhancementPack.SmartSettings.Views;
using TorritixSmartSettingsExtLib;

namespace Torritix.FeatureEnhancementPack.SmartSettings
{
    /// <summary>
    /// The start: opens the editor of the mode named by the first argument, else of the first mode,
    /// in a window that closes, and so ends the program, when the editor goes back.
    /// </summary>
    public partial class App : Application
    {
        public static App Instance { get { return (App)Current; } }

        /// <summary>Set while a load or save worker is busy.</summary>
        public bool IsWorking { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var modes = ModeInfo.LoadAll();
            var mode = modes.FirstOrDefault(_ => e.Args.Length > 0 &&
                String.Equals(_.ModeSetting.SettingType.ToString(), e.Args[0], StringComparison.OrdinalIgnoreCase)) ?? modes.First();

            // An empty resource id means the save succeeded: nothing is shown.
            var viewModel = new EditModeSettingsViewModel(mode, (s, a) =>
            {
                if (!String.IsNullOrEmpty(a.Data)) MessageBox.Show(TryFindResource(a.Data) as string);
            });

            var window = new Window
            {
                Title = viewModel.HeaderText,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new EditModeSettingsView { DataContext = viewModel }
            };
            viewModel.TransitionBack += (s, a) => window.Close();
            window.Show();
        }

        /// <summary>Writes to the Windows event log; a failure of the logging itself is swallowed.</summary>
        public static void TryWriteLogText(string text, Exception error, string id, EventLogEntryType type)
        {
            try
            {
                EventLog.WriteEntry("Torritix Smart Settings", String.Format("{0}: {1}{2}{3}", id, text, Environment.NewLine, error), type);
            }
            catch (Exception)
            {
            }
        }
    }
}

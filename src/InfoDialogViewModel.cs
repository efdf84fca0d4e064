using System.Windows;

namespace Torritix.FeatureEnhancementPack.Common.Windows
{
    /// <summary>The texts of an information dialog, and the call that shows one modally.</summary>
    public class InfoDialogViewModel
    {
        public string Header { get; private set; }
        public string MainText { get; private set; }
        public string SubText { get; private set; }

        /// <summary>
        /// Shows the dialog over the main window and returns when it closes. It may be called from
        /// any thread: the dialog is shown on the application's dispatcher.
        /// </summary>
        public static void Show(string name, string header, string mainText, string subText)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new InfoDialog
                {
                    Name = name,
                    Owner = Application.Current.MainWindow,
                    DataContext = new InfoDialogViewModel { Header = header, MainText = mainText, SubText = subText }
                };
                dialog.ShowDialog();
            });
        }
    }
}

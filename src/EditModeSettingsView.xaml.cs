/*
 * Code-behind of the mode settings editor view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Torritix.FeatureEnhancementPack.SmartSettings.Views
{
    public partial class EditModeSettingsView : UserControl
    {
        public EditModeSettingsView()
        {
            InitializeComponent();
        }
    }
}

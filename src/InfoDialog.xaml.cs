/*
 * Code-behind of the information dialog window; it only loads its XAML.
 */
using System.Windows;

namespace Torritix.FeatureEnhancementPack.Common.Windows
{
    public partial class InfoDialog : Window
    {
        public InfoDialog()
        {
            InitializeComponent();
        }
    }
}

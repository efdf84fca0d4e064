using Torritix.FeatureEnhancementPack.Common.Domain;
using TorritixSmartSettingsExtLib;

namespace Torritix.FeatureEnhancementPack.SmartSettings.Domain
{
    /// <summary>One setting of a mode as the view lists it; IsChecked is its desired value.</summary>
    public class ModeSetting : NotifyPropertyChangedBase
    {
        bool _isChecked;

        public string DisplayName { get; set; }
        public bool IsChecked { get { return _isChecked; } set { SetProperty(ref _isChecked, value); } }
        public bool IsEnabled { get; set; }
        public SettingTypeCodes SettingType { get; set; }
        public string InfoText { get; set; }
        public bool IsConflicted { get; set; }
    }
}

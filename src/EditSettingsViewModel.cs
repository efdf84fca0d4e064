/*
 * Subclasses supply the three abstract handlers, which the commands built in the constructor call
 * on every press, since those commands never refuse. The view's buttons are governed only through
 * IsRestoreEnabled and IsSaveEnabled. Each property setter raises PropertyChanged only when the
 * value really changes. Listed settings report checkbox changes back to enable saving, and
 * RaiseTransitionBack ends the screen, which App answers by closing its window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Torritix.FeatureEnhancementPack.Common.Domain;
using Torritix.FeatureEnhancementPack.Common.Framework.Domain;
using Torritix.FeatureEnhancementPack.SmartSettings.Domain;
using TorritixSmartSettingsExtLib;

namespace Torritix.FeatureEnhancementPack.SmartSettings.ViewModels
{
    /// <summary>
    /// Base of the screens that edit settings: the texts and states that the view shows, the
    /// listed settings, and the view's restore, save and cancel buttons.
    /// </summary>
    public abstract class EditSettingsViewModel : NotifyPropertyChangedBase
    {
        SettingTypeCodes _smartSettingMode;
        string _headerText, _noteText, _messageText;
        bool _isMessageVisible, _isRestoreEnabled, _isSaveEnabled;

        /// <summary>
        /// The commands are created once here, so subclasses change behaviour by overriding the On
        /// methods rather than by replacing the commands; Settings starts empty and is filled by
        /// the subclass.
        /// </summary>
        protected EditSettingsViewModel()
        {
            Settings = new ObservableCollection<ModeSetting>();
            RestoreRecommendedSettingsCommand = new RelayCommand(OnRestoreRecommendedSettings);
            SaveCommand = new RelayCommand(OnSave);
            CancelCommand = new RelayCommand(OnCancel);
        }

        /// <summary>Raised when the screen is done and the program goes back.</summary>
        public event EventHandler TransitionBack;

        public SettingTypeCodes SmartSettingMode { get { return _smartSettingMode; } set { SetProperty(ref _smartSettingMode, value); } }
        public string HeaderText { get { return _headerText; } set { SetProperty(ref _headerText, value); } }
        public string NoteText { get { return _noteText; } set { SetProperty(ref _noteText, value); } }
        public string MessageText { get { return _messageText; } set { SetProperty(ref _messageText, value); } }
        public bool IsMessageVisible { get { return _isMessageVisible; } set { SetProperty(ref _isMessageVisible, value); } }
        public bool IsRestoreEnabled { get { return _isRestoreEnabled; } set { SetProperty(ref _isRestoreEnabled, value); } }
        public bool IsSaveEnabled { get { return _isSaveEnabled; } set { SetProperty(ref _isSaveEnabled, value); } }

        public ObservableCollection<ModeSetting> Settings { get; private set; }

        public ICommand RestoreRecommendedSettingsCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        /// <summary>Lists a setting; a later change of its IsChecked enables save.</summary>
        protected void AddModeSetting(ObservableCollection<ModeSetting> collection, string displayName, bool isChecked, bool isEnabled,
            SettingTypeCodes settingType, string infoText, bool isConflicted)
        {
            // The item goes into whichever collection is passed, which need not be Settings.
            var item = new ModeSetting
            {
                DisplayName = displayName,
                IsChecked = isChecked,
                IsEnabled = isEnabled,
                SettingType = settingType,
                InfoText = infoText,
                IsConflicted = isConflicted
            };
            // Subscribing after the initializer means the starting IsChecked value does not enable
            // save; only a later change does, and nothing here sets IsSaveEnabled back to false.
            item.PropertyChanged += (s, e) => { if (e.PropertyName == "IsChecked") IsSaveEnabled = true; };
            collection.Add(item);
        }

        protected abstract void OnRestoreRecommendedSettings();
        protected abstract void OnSave();
        protected abstract void OnCancel();

        protected void RaiseTransitionBack()
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null reference.
            var handler = TransitionBack;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}

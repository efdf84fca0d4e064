/*
 * View model for editing the settings of one mode. The constructor picks a header and note from
 * string resources. After a 128 ms dispatcher timer it starts a background LoadWorker thread,
 * which fills the Settings list through the UI dispatcher. Saving is deferred the same way.
 * SaveWorker turns the mode off, writes each setting, turns the mode on again, reports a resource
 * id through the callback and navigates back. App.Instance.IsWorking is the shared flag that makes
 * restore, save and cancel beep or abort, and _worker holds the most recently started thread so
 * cancel can tell a load from a save.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Torritix.FeatureEnhancementPack.Common.Framework.Domain;
using Torritix.FeatureEnhancementPack.SmartSettings.Domain;
using Torritix.FeatureEnhancementPack.SmartSettings.Views;
using Torritix.FeatureEnhancementPack.Common.Domain;
using Torritix.FeatureEnhancementPack.Common.Windows;
using TorritixSmartSettingsExtLib;


namespace Torritix.FeatureEnhancementPack.SmartSettings.ViewModels
{
    /// <summary>
    /// Members not declared here, such as Settings, AddModeSetting, HeaderText and the button
    /// flags, come from EditSettingsViewModel.
    /// </summary>
    internal class EditModeSettingsViewModel : EditSettingsViewModel
    {
        /// <summary>
        /// The mode read by both workers and by restore; its Settings are matched to list entries
        /// by SettingType.
        /// </summary>
        TorritixSmartSettingsExtLib.ModeInfo _modeInfo = null;
        /// <summary>
        /// May be null, in which case SendErrorMessage drops the resource id.
        /// </summary>
        EventHandler<EventArgs<String>> _sendErrorMessage = null;
        /// <summary>
        /// Replaced by each load or save start; OnCancel checks its Name to decide whether it may
        /// abort it.
        /// </summary>
        Thread _worker = null;

        public EditModeSettingsViewModel(ModeInfo mode, EventHandler<EventArgs<String>> errorMessageCallback)
        {
            _modeInfo = mode;
            _sendErrorMessage = errorMessageCallback;

            // The mode's setting type builds the resource keys: a type X looks up "localX" for the
            // header and "localXNote" for the note.
            SmartSettingMode = mode.ModeSetting.SettingType;

            string strHeader = Application.Current.TryFindResource(String.Format("local{0}", SmartSettingMode)) as String;
            // Falls back to the enum name when no string resource exists.
            if (String.IsNullOrEmpty(strHeader)) strHeader = mode.ModeSetting.SettingType.ToString();
            HeaderText = strHeader;

            string strNote = Application.Current.TryFindResource(String.Format("local{0}Note", SmartSettingMode)) as String;
            // NoteText is only set when a resource is found; otherwise it keeps whatever value it
            // already has.
            if (!String.IsNullOrEmpty(strNote)) NoteText = strNote;

            // Loading starts from a later dispatcher tick, so the constructor returns before any
            // worker exists.
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(128);
            timer.Tick += (a, e) =>
            {
                // Disabling the timer in its own handler makes it fire only once.
                timer.IsEnabled = false;

                _worker = new Thread(LoadWorker);                
                // The apartment can only be requested before Start, so it is set here.
                _worker.TrySetApartmentState(ApartmentState.STA);
                _worker.Priority = ThreadPriority.Lowest;
                _worker.Name = "LoadWorker";
                // WorkerParams is constructed on the UI thread, so its field captures the UI
                // dispatcher.
                _worker.Start(new WorkerParams());
            };
            timer.Start();
        }

        private class WorkerParams
        {
            /// <summary>
            /// The initializer runs on the constructing thread; workers use this dispatcher to
            /// marshal every UI change back.
            /// </summary>
            public Dispatcher Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void LoadWorker(object workerParams)
        {
            // Any argument other than WorkerParams ends the worker without doing anything.
            var args = workerParams as WorkerParams;
            if (args == null) return;

            // Only the ThreadAbortException raised by OnCancel is caught; OnCancel then resets
            // IsWorking itself, because the final Invoke below is never reached.
            try
            {
                bool policyLocked = false;
                bool smartSettingConflicted = false;
                // Conflicts only matter when the mode itself is desired on.
                bool desiredValue = _modeInfo.ModeSetting.DesiredValue;

                // While IsWorking is true, restore and save only beep and OnCancel can abort this
                // worker.
                args.Dispatcher.Invoke(delegate
                {
                    App.Instance.IsWorking = true;
                });

                // With no settings the loop is skipped and only the closing steps run.
                if (_modeInfo.SettingsCount > 0)
                {
                    foreach (SettingInfo setting in _modeInfo.Settings)
                    {

                        if (setting.IsAvailable)
                        {
                            string strDisplay = Application.Current.TryFindResource(String.Format("local{0}", setting.SettingType)) as string;
                            string strInfo = Application.Current.TryFindResource(String.Format("local{0}InfoText", setting.SettingType)) as string;
                            if (String.IsNullOrEmpty(strDisplay)) strDisplay = setting.SettingType.ToString();

                            // A setting whose desired value is fixed by policy is added disabled,
                            // because the enabled argument is !settingLocked, and it also triggers
                            // the policy notice.
                            bool settingLocked = setting.PoliciesApplied.HasFlag(SettingPolicyTypeCodes.SettingDesiredValue);
                            if (settingLocked) policyLocked = true;
                            // Invoke blocks until the entry is added, so Settings keeps the order
                            // of _modeInfo.Settings.
                            args.Dispatcher.Invoke(() => AddModeSetting(Settings, strDisplay, setting.DesiredValue, !settingLocked, setting.SettingType, strInfo, setting.IsConflicted));

                            if (desiredValue)
                            {
                                if (setting.IsConflicted) smartSettingConflicted = true;
                            }
                        }
                        else
                        {
                            // Unavailable settings are never listed; they count toward the policy
                            // notice only if a policy made them unavailable.
                            if (setting.PoliciesApplied.HasFlag(SettingPolicyTypeCodes.SettingNotAvailable)) policyLocked = true;
                        }
                    }
                }

                // At most one policy notice per load, however many settings are locked.
                if (policyLocked)
                {
                    InfoDialogViewModel.Show("ShowPolicyInfo",
                        Application.Current.Resources["localInfoPolicyHeader"].ToString(), 
                        Application.Current.Resources["localInfoPolicyMainText"].ToString(), 
                        Application.Current.Resources["localInfoPolicySubText"].ToString());
                }

                // Example: the mode is desired on and one available setting is conflicted, so the
                // configuration message shows; with the mode desired off, conflicts are ignored.
                if (desiredValue && smartSettingConflicted)
                {
                    args.Dispatcher.Invoke(delegate
                    {
                        MessageText = Application.Current.TryFindResource("localSmartSettingErrorConfiguration") as String;
                        IsMessageVisible = true;
                    });
                }

                // Restore is enabled only after the whole list has been built.
                args.Dispatcher.Invoke(delegate
                {
                    App.Instance.IsWorking = false;
                    IsRestoreEnabled = true;
                });
            }
            catch (ThreadAbortException)
            { // nothing to do
            }
        }

        protected override void OnRestoreRecommendedSettings()
        {
            // Restore is refused while any worker is running.
            if (App.Instance.IsWorking)
            {
                System.Media.SystemSounds.Beep.Play();
            }
            else
            {
                if (_modeInfo.SettingsCount == 0) return;

                foreach (SettingInfo setting in _modeInfo.Settings)
                {
                    // Settings without a list entry, such as unavailable ones, are skipped.
                    ModeSetting item = Settings.FirstOrDefault(_ => _.SettingType == setting.SettingType);
                    if (item != null)
                    {
                        // Policy-controlled settings keep their current check state; the others
                        // reset to DefaultValue. Only the check boxes change, and nothing is saved
                        // until OnSave.
                        if (setting.PoliciesApplied.HasFlag(SettingPolicyTypeCodes.SettingDesiredValue) ||
                            setting.PoliciesApplied.HasFlag(SettingPolicyTypeCodes.SettingNotAvailable))
                        {
                            continue;
                        }

                        item.IsChecked = setting.DefaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// The save worker is deferred through a timer, like the load worker. Pressing save again
        /// before or while that worker runs only beeps, because IsWorking is set before the timer
        /// starts.
        /// </summary>
        protected override void OnSave()
        {
            if (App.Instance.IsWorking)
            {
                System.Media.SystemSounds.Beep.Play();
            }
            else
            {
                // Returns before IsWorking is set, so with no settings save does nothing and the
                // view stays open.
                if (_modeInfo.SettingsCount == 0) return;

                App.Instance.IsWorking = true;
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(128);
                timer.Tick += (se, ev) =>
                {
                    timer.IsEnabled = false;

                    _worker = new Thread(SaveWorker);                
                    _worker.TrySetApartmentState(ApartmentState.STA);
                    _worker.Priority = ThreadPriority.Lowest;
                    _worker.Name = "SaveWorker";
                    _worker.Start(new WorkerParams());
                };
                timer.Start();                
            }
        }

        private void SaveWorker(object workerParams)
        {
            var args = workerParams as WorkerParams;
            if (args == null) return;

            // Each failure overwrites both msg and error, so only the last failure is reported and
            // logged.
            var msg = string.Empty;
            Exception error = null;

            // OnSave has already set IsWorking; this sets it again through the dispatcher.
            args.Dispatcher.Invoke(delegate
            {
                App.Instance.IsWorking = true;                
            });            

            bool desiredValue = _modeInfo.ModeSetting.DesiredValue;

            // switch old mode first
            if (desiredValue)
            {
                try
                {
                    // A failed TurnOff is recorded, but the settings are still saved and TurnOn is
                    // still attempted.
                    _modeInfo.TurnOff();
                }
                catch (COMException ex)
                {
                    error = ex;

                    // This specific COM error code selects the configuration message; every other
                    // failure gets the generic one.
                    if (ex.ErrorCode == -1610608637)
                    {
                        msg = "localSmartSettingErrorConfiguration";
                    }
                    else
                    {
                        msg = "localSmartSettingError";
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                    msg = "localSmartSettingError";
                }
            }

            // Entries missing from the list, such as those that were not available, are still
            // saved with their unchanged desired value. A failing entry is recorded like a failed
            // switch, and the others are still saved.
            foreach (SettingInfo setting in _modeInfo.Settings)
            {
                var item = Settings.FirstOrDefault(_ => _.SettingType == setting.SettingType);
                try
                {
                    if (item != null)
                    {
                        // The check box state is copied into the setting just before its Save.
                        setting.DesiredValue = item.IsChecked;
                    }

                    setting.Save();
                }
                catch (Exception ex)
                {
                    error = ex;
                    msg = "localSmartSettingError";
                }
            }

            // Save is disabled once saving has run, even if a step failed.
            IsSaveEnabled = false;
                    
            // then switch new mode
            if (desiredValue)
            {
                try
                {
                    // Runs after every setting has been saved; failures are handled exactly as for
                    // TurnOff.
                    _modeInfo.TurnOn();
                }
                catch (COMException ex)
                {
                    error = ex;

                    if (ex.ErrorCode == -1610608637)
                    {
                        msg = "localSmartSettingErrorConfiguration";
                    }
                    else
                    {
                        msg = "localSmartSettingError";
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                    msg = "localSmartSettingError";
                }
            }           

            args.Dispatcher.Invoke(delegate
            {
                // The callback is invoked after every save, whether or not a step failed; logging
                // happens only when an exception was caught.
                SendErrorMessage(msg);
                if (error != null) App.TryWriteLogText(msg, error, "GUI-EMSVM1", EventLogEntryType.Error);
                App.Instance.IsWorking = false;
                // The view navigates back after saving regardless of errors.
                this.RaiseTransitionBack();
            });
        }

        protected override void OnCancel()
        {
            if (App.Instance.IsWorking)
            {
                // Only a load worker is stopped; while a save is running, cancel only beeps.
                if (_worker != null && _worker.Name == "LoadWorker")
                {
                    // Abort raises ThreadAbortException inside LoadWorker, which swallows it.
                    // IsWorking is therefore reset here.
                    if (_worker.IsAlive) _worker.Abort();
                    App.Instance.IsWorking = false;
                    this.RaiseTransitionBack();
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                }
            }
            else
            {
                this.RaiseTransitionBack();
            }
        }

        private void Sleep(int min, int max, string msgDebug = null)
        {
            // Blocks the calling thread for a random time from min up to, but not including, max
            // milliseconds; for example, (100, 200) sleeps between 100 and 199 ms.
            Random rnd = new Random();
            int millisecond = rnd.Next(min, max);
            Thread.Sleep(millisecond);
        }      

        private void SendErrorMessage(string resourceid)
        {
            // With no callback registered, the resource id is simply dropped.
            if (_sendErrorMessage != null) _sendErrorMessage(this, new EventArgs<string> { Data = resourceid });
        }
    }
}

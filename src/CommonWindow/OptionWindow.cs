/*
 * Settings window that edits the shared option object in place and applies each change
 * immediately. OnStart binds the back button, sliders and toggles to handlers, then pushes the
 * stored values into the controls through SetSliderHandle. Each handler writes its value into
 * option and applies it (audio volumes, frame rate, vsync, flick distance, or On/Off visuals).
 * OnClose saves the option data, closes the window and invokes the callback from SetCloseEvent, so
 * that method should be called before the window can close.
 */
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

namespace CommonWindow
{
    class OptionWindow : UI.Window
    {
        /// <summary>
        /// Same object returned by GetOptionData, mutated directly by every handler; nothing is
        /// written back until OnClose calls SaveOptionData.
        /// </summary>
        Entity.Option option;
        Action onClose;
        OptionScript optionScript;

        /// <summary>
        /// True only while SetSliderHandle assigns slider values, so the voice slider handler skips
        /// its sample voice for programmatic changes.
        /// </summary>
        bool nowInitialize;
        public OptionWindow()
        {
        }

        public override string GetWindowName()
        {
            return "OptionWindow";
        }

        /// <summary>
        /// OnClose invokes this callback without a null check, so it must be set before the user
        /// can close the window.
        /// </summary>
        public void SetCloseEvent(Action onClose)
        {
            this.onClose = onClose;
        }

        protected override void OnStart()
        {
            // Every handler below reads its controls from this component, so it must be fetched
            // before any listener can fire.
            optionScript = GetWindowComponent<OptionScript>();
            SetButtonEvent("TopBar/Panel/BackButton", () => {
                OnClose();
            },false);
            // Routes the platform back button to OnClose; OnClose unregisters it with false before
            // closing.
            BaseScene.GetBaseScene().SetBackButtonCallback(OnClose, true);

            option = MyApplication.Instance.GetOptionData();
            // Event Setting
            optionScript.BgmSlider.onValueChanged.RemoveAllListeners();
            optionScript.SeSlider.onValueChanged.RemoveAllListeners();
            optionScript.VoiceSlider.onValueChanged.RemoveAllListeners();
            optionScript.ScreenSaverSlider.onValueChanged.RemoveAllListeners();
            optionScript.PerformanceSlider.onValueChanged.RemoveAllListeners();

            // Listeners are attached before initial values are assigned, so the assignments below
            // can fire them whenever they change a control's current value.
            optionScript.BgmSlider.onValueChanged.AddListener(OnChangedBgmVolume);
            optionScript.SeSlider.onValueChanged.AddListener(OnChangedSeVolume);
            optionScript.VoiceSlider.onValueChanged.AddListener(OnChangedVoiceVolume);
            optionScript.ScreenSaverSlider.onValueChanged.AddListener(OnChangedScreenSaverVolume);
            optionScript.PerformanceSlider.onValueChanged.AddListener(OnChangedPerformanceVolume);
            optionScript.SleepSlider.onValueChanged.AddListener(OnChangedSleepVolume);

            // Each toggle handler follows the same steps: play the toggle sound, store the new
            // state in option, then redraw the On/Off children.
            optionScript.AlertRankOver.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableAlertRankOver = isOn;
                DrawAlertTogle(optionScript.AlertRankOver,option.EnableAlertRankOver);
            });
            optionScript.AlertLevelOver.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableAlertLevelOver = isOn;
                DrawAlertTogle(optionScript.AlertLevelOver,option.EnableAlertLevelOver);
            });
            optionScript.AlertAct.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableNoticeActFull = isOn;
                DrawAlertTogle(optionScript.AlertAct,option.EnableNoticeActFull);
            });
            optionScript.AlertFriend.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableNoticeFromFriend = isOn;
                DrawAlertTogle(optionScript.AlertFriend,option.EnableNoticeFromFriend);
            });
            optionScript.AlertOfficial.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableNoticeFromOfficial = isOn;
                DrawAlertTogle(optionScript.AlertOfficial,option.EnableNoticeFromOfficial);
            });


            optionScript.ScreenSaverButton.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableScreenSaver = isOn;
                DrawAlertTogle(optionScript.ScreenSaverButton,option.EnableScreenSaver);
            });
            optionScript.SleepButton.onValueChanged.AddListener((isOn) => {
                PlaySeTag("OptionToggle");
                option.EnableSleep = isOn;
                DrawAlertTogle(optionScript.SleepButton,option.EnableSleep);
            });

            // Initial Value
            optionScript.AlertRankOver.isOn = option.EnableAlertRankOver;
            optionScript.AlertLevelOver.isOn = option.EnableAlertLevelOver;
            optionScript.AlertAct.isOn = option.EnableNoticeActFull;
            optionScript.AlertFriend.isOn = option.EnableNoticeFromFriend;
            optionScript.AlertOfficial.isOn = option.EnableNoticeFromOfficial;
            optionScript.ScreenSaverButton.isOn = option.EnableScreenSaver;
            optionScript.SleepButton.isOn = option.EnableSleep;
            // Drawn explicitly because assigning isOn fires onValueChanged only when the value
            // actually changes, so an unchanged toggle would otherwise keep stale visuals.
            DrawAlertTogle(optionScript.AlertRankOver,option.EnableAlertRankOver);
            DrawAlertTogle(optionScript.AlertLevelOver,option.EnableAlertLevelOver);
            DrawAlertTogle(optionScript.AlertAct,option.EnableNoticeActFull);
            DrawAlertTogle(optionScript.AlertFriend,option.EnableNoticeFromFriend);
            DrawAlertTogle(optionScript.AlertOfficial,option.EnableNoticeFromOfficial);
            DrawAlertTogle(optionScript.ScreenSaverButton,option.EnableScreenSaver);
            DrawAlertTogle(optionScript.SleepButton,option.EnableSleep);

            SetSliderHandle();
        }

        /// <summary>
        /// Shows the toggle's "On" child and hides "Off" when alert is true, and the reverse when
        /// false; both children must exist under the toggle.
        /// </summary>
        void DrawAlertTogle(Toggle togle,bool alert){
            var on = togle.transform.FindChild("On");
            var off = togle.transform.FindChild("Off");
            on.gameObject.SetActive(alert);
            off.gameObject.SetActive(!alert);
        }

        private void OnClose()
        {
            // Order matters: unregister the back callback, save the edited options, close, and
            // only then notify the caller.
            PlaySeTag("Cancel");
            BaseScene.GetBaseScene().SetBackButtonCallback(OnClose, false);
            MyApplication.Instance.SaveOptionData();
            Close();

            onClose();
        }

        void OnChangedBgmVolume(float value)
        {
            BgmManager.Instance.MasterVolume = value;
            option.BgmVolume = value;
            Debug.Log(string.Format("★value:{0}",value));
            Debug.Log(string.Format("Volume:{0}", option.BgmVolume));
            Debug.Log(string.Format("MasterVolume:{0}", BgmManager.Instance.MasterVolume));
        }

        void OnChangedSeVolume(float value)
        {
            SeManager.Instance.MasterVolume = value;
            option.SeVolume = value;
        }

        void OnChangedVoiceVolume(float value)
        {
            VoiceManager.Instance.MasterVolume = value;
            option.VoiceVolume = value;

            // Previews the new volume with a random character voice, but only if no voice is
            // already playing and the change came from the user, not from initialization.
            if (!isVoicePlaying() && !nowInitialize) 
            {
                PlayVoiceRandomChr("sys_title",1, true, true);
            }
        }

        public void SetSliderHandle()
        {            
            nowInitialize = true;

            optionScript.BgmSlider.value = option.BgmVolume;
            optionScript.SeSlider.value = option.SeVolume;
            optionScript.VoiceSlider.value = option.VoiceVolume;
            // Values below 60 are raised to 60 for the slider, e.g. a stored 30 is shown as 60.
            optionScript.ScreenSaverSlider.value = Math.Max(60,option.ScreenSaverTimeSec);
            optionScript.PerformanceSlider.value = option.PerformanceValue;
            optionScript.SleepSlider.value = option.SleepTimeSec;

            // Called directly so the texts, frame rate and flick distance are applied even when
            // the slider assignments above fired no event; they read option after those
            // assignments, which listeners may already have updated.
            OnChangedScreenSaverVolume(option.ScreenSaverTimeSec);
            OnChangedPerformanceVolume(option.PerformanceValue);
            OnChangedSleepVolume(option.SleepTimeSec);
            nowInitialize = false;
        }


        void OnChangedScreenSaverVolume(float value)
        {
            option.ScreenSaverTimeSec = value;
            int sec = (int)option.ScreenSaverTimeSec;
            // Splits whole seconds into minutes and seconds, e.g. 125 gives "2分5秒"; the fraction
            // is truncated by the int cast.
            optionScript.ScreenSaverText.text = string.Format("{0}分{1}秒",sec / 60,sec % 60);
        }
        void OnChangedSleepVolume(float value)
        {
            option.SleepTimeSec = value;
            int sec = (int)option.SleepTimeSec;
            optionScript.SleepText.text = string.Format("{0}分{1}秒",sec / 60,sec % 60);
        }

        void OnChangedPerformanceVolume(float value)
        {
            option.PerformanceValue = value;
            int iPerformance = (int)option.PerformanceValue;
            optionScript.PerformanceText.text = string.Format ("{0}fps.", iPerformance);
            // Sets Unity's target frame rate, and vsync is on only at exactly 60 fps. At any other
            // value it is off, because Unity ignores targetFrameRate while vSyncCount is nonzero.
            Application.targetFrameRate = iPerformance;

            if(iPerformance == 60){
                QualitySettings.vSyncCount = 1;
            }else{
                QualitySettings.vSyncCount = 0;
            }

            // Flick distance scales with frame rate using integer division, e.g. 30 fps gives 15
            // and 45 fps gives 22.
            Constants.Instance.flickDistance = iPerformance/2;
        }
    }
}

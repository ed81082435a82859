/*
 * Holds the user's sound, notification, screen saver, sleep and frame-rate settings. OptionOperate
 * stores one Option under a fixed name: LoadState reads it and applies SetDefaultData when nothing
 * is stored, SaveState and SaveToString write it back, and LoadFromString replaces it from text.
 * setFps turns PerformanceValue into Unity's frame-rate target and a flick distance.
 */
using UnityEngine ;
using Belririx;

namespace Entity
{
    public class Option
    {
        public float BgmVolume
        {
            get;
            set;
        }

        public float SeVolume
        {
            get;
            set;
        }

        public float VoiceVolume
        {
            get;
            set;
        }

        public bool EnableNoticeActFull
        {
            get;
            set;
        }

        public bool EnableNoticeFromOfficial
        {
            get;
            set;
        }

        public bool EnableNoticeFromFriend
        {
            get;
            set;
        }

        public bool EnableAlertRankOver
        {
            get;
            set;
        }

        public bool EnableAlertLevelOver
        {
            get;
            set;
        }

        public bool EnableScreenSaver
        {
            get;
            set;
        }

        public float ScreenSaverTimeSec
        {
            get;
            set;
        }

        public float PerformanceValue
        {
            get;
            set;
        }

        public bool EnableSleep
        {
            get;
            set;
        }

        public float SleepTimeSec
        {
            get;
            set;
        }

        /// <summary>
        /// 通知表示形式
        /// </summary>
        public bool NoticeAnime
        {
            get;
            set;
        }
        //ストアに誘導するかどうか
        public bool GotoStore
        {
            get;
            set;
        }

        /// <summary>
        /// PerformanceValue is truncated to an int, e.g. 45.9 becomes 45.
        /// </summary>
        public void setFps()
        {
            //FPS値を設定した時、端末のfpsの制御をします
            int value = (int)PerformanceValue;

            // At 30 and 60 fps, vSync waits for every vertical blank. Any other value turns vSync
            // off so that targetFrameRate sets the rate.
            if (value == 60 || value == 30)
            {
                QualitySettings.vSyncCount = 1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
            }

            // Sets the target rate. The flick threshold is then half of it by integer division,
            // e.g. 30 gives 15 and 45 gives 22.
            Application.targetFrameRate = value;

            //フリック距離制御もします
            Constants.Instance.flickDistance = value / 2;

            Debug.Log("---------------------------- FPS "+ value+" --------------------------------");
        }

    }
    public class OptionOperate
    {
        public Option option = new Option();

        public string GetFilename()
        {
            return "option_operate";
        }

        public void LoadState()
        {
            // Storage.Load fills option through the out parameter, and defaults are applied only
            // when it reports failure.
            if (!Storage.Load(GetFilename(), out option))
            {
                // なければ作る
                SetDefaultData();
            }
        }

        /// <summary>
        /// EnableScreenSaver and GotoStore are not assigned here, so they keep whatever the object
        /// already holds.
        /// </summary>
        private void SetDefaultData()
        {
            option.BgmVolume = 0.2f;
            option.SeVolume = 0.25f;
            option.VoiceVolume = 0.5f;

            option.EnableNoticeFromOfficial = true;
            option.EnableNoticeActFull = true;
            option.EnableNoticeFromFriend = true;
            option.EnableAlertRankOver = true;
            option.EnableAlertLevelOver = true;
            option.ScreenSaverTimeSec = 300;
            option.PerformanceValue = 30;
            option.EnableSleep = true;
            option.SleepTimeSec = 180;

            option.NoticeAnime = false;
        }

        /// <summary>
        /// Defaults from SetDefaultData reach storage only through this call.
        /// </summary>
        public void SaveState()
        {
            Storage.Save(GetFilename(), option);
        }

        public string SaveToString()
        {
            return Storage.SaveToString(option);
        }

        public void LoadFromString(string srcdata)
        {
            Option data;
            Storage.StringToData(srcdata, out data);
            // Replaces the whole object. setFps is not run again, so frame settings change only
            // when a caller invokes it.
            option = data;
        }
    }
}

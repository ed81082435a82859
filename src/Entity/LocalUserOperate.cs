/*
 * Holds the locally saved player state, with one LocalUser per server slot, five in all, each
 * stored in its own file named after the ServerType value. LoadState must run before the data
 * property is used: it fills datalist in index order, creates defaults for missing files, and
 * normalizes each record through OnLoaded. The data property then picks the entry at
 * (int)Api.Net.Requests.CurrentServer, so every other member reads and writes the current server's
 * record. Helpers convert the clan list between string and int keys, time requests into per-URL
 * AccessLog counters, and track per-battle daily reward reset dates.
 */
namespace Entity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Belririx.Masterdata.Battle;
    using Belririx.Masterdata.Scenario;

    /// <summary>
    /// Kept as plain public members. AcquiredClanList stores string keys and values, and
    /// GetAcquiredClanList and SetAcquiredClanList convert them to and from integers.
    /// </summary>
    public class LocalUser
    {
        /// <summary>
        /// ストーリー選択で木のアイコンを何番目に表示しているか
        /// </summary>
        public int SelectedTrinaryIndex
        {
            get;
            set;
        }

        /// <summary>
        /// 実プレイしてる時間帯
        /// </summary>
        public Timezone TimeSlotIndex
        {
            get;
            set;
        }

        public bool isSleep
        {
            get;
            set;
        }

        public int TutorialProgress
        {
            get;
            set;
        }

        public int CurrentChapter
        {
            get;
            set;
        }

        public string PlayerUniqId
        {
            get;
            set;
        }

        /// <summary>
        /// チュートリアルで選択したプレイヤーの一人称
        /// </summary>
        public string firstPerson;

        public bool isAssent;

        /// <summary>
        /// チュートリアルで見たメッセージを保存しておくリスト
        /// </summary>
        public List<string> TutorialShown = new List<string>();

        /// <summary>
        /// シナリオと時間帯が一致してるものを保存しておくリスト
        /// </summary>
        public Dictionary<string, List<string>> AcquiredClanList = new Dictionary<string, List<string>>();
       
        //取得したまだ一度も受け取ってないバトル報酬
        public Dictionary<string, List<int>> AcquiredBattleRewardList = new Dictionary<string, List<int>>();

        /// <summary>
        /// ストーリー選択の進行度
        /// </summary>
        public Dictionary<string, float> ScenarioSelectionProgress = new Dictionary<string, float>();

        /// <summary>
        /// Keys are MenuControlFlags.Type names and values are integer strings. SetDefaultData
        /// seeds the None entry with "0".
        /// </summary>
        public Dictionary<string, string> MenuFlags = new Dictionary<string, string>();

        public string LastLoginBonus = string.Empty;
        /// <summary>
        /// SetDefaultData does not assign this, so a default record keeps this initializer value.
        /// </summary>
        public string BackupDate = "1999/01/01 00:00:00";

        /// <summary>
        /// Keyed by request URL. logStart creates an entry on first use, and the callback it
        /// returns updates that entry.
        /// </summary>
        public Dictionary<string, AccessLog> AccessTimeLog = new Dictionary<string, AccessLog>();

        /// <summary>
        /// 最終接続時のマスターデータ.
        /// </summary>
        public string StoryMasterData = string.Empty;

        // 購入履歴
        public List<string> PurchaceLog = new List<string>();

        // 日の変わり目で更新するデイリー報酬の最終更新日
        public Dictionary<string, string> dictResetDailyRewardDate = new Dictionary<string, string>();
    }

    public class LocalUserOperate
    {
        private List<LocalUser> datalist = new List<LocalUser>();
        /// <summary>
        /// LoadState and SaveState both loop over slots 0 to 4, so data works only for a
        /// CurrentServer value in that range. A larger value makes the list indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int numData = 5;

        public LocalUserOperate()
        {
        }

        public LocalUser data
        {
            get
            {
                // Until LoadState fills the list this index throws, because datalist starts empty.
                int n = (int)Api.Net.Requests.CurrentServer;
                return datalist[n];
            }
            set
            {
                int n = (int)Api.Net.Requests.CurrentServer;
                datalist[n] = value;
            }
        }

        private string GetFilename(int n)
        {
            // The slot index is cast to ServerType so the file name ends in that member's name. An
            // index with no named member yields its digits instead.
            var s = (Api.Net.ServerType)n;
            return "local_user_" + s.ToString();
        }

        public void LoadState()
        {
            // Clearing first keeps list positions aligned with server indices when state is loaded
            // again.
            datalist.Clear();
            for (int i = 0; i < numData; ++i)
            {
                LocalUser data;
                // A failed load falls back to fresh defaults. These are added to the list but are
                // not written to storage until SaveState runs.
                if (!Storage.Load(GetFilename(i), out data))
                {
                    // なければ作る
                    data = SetDefaultData();
                }
                OnLoaded(data);
                datalist.Add(data);
            }
        }

        public void Clear()
        {
            // Resets only the current server's slot, and only in memory.
            data = SetDefaultData();
        }

        private LocalUser SetDefaultData()
        {
            // AcquiredClanList and AcquiredBattleRewardList are not touched here and keep their
            // empty field initializers.
            var data = new LocalUser();
            data.SelectedTrinaryIndex = 0;
            data.TimeSlotIndex = Timezone.Afternoon;
            data.isSleep = false;
            data.TutorialProgress = 0;
            data.CurrentChapter = 1;
            data.TutorialShown = new List<string>();
            data.ScenarioSelectionProgress = new Dictionary<string, float>();
            data.firstPerson = "私";
            data.PlayerUniqId = string.Empty;

            data.MenuFlags = new Dictionary<string, string>();
            // Seeds the flag dictionary with the None key mapped to 0.
            data.MenuFlags.Add(Entity.MenuControlFlags.Type.None.ToString(), "0");

            data.LastLoginBonus = "1900/01/01 00:00:00";
            data.AccessTimeLog = new Dictionary<string, AccessLog>();

            // 最初は空にしておく.
            data.StoryMasterData = string.Empty;

            // 購入履歴.
            data.PurchaceLog = new List<string>();
            // 日の変わり目で更新するデイリー報酬の最終更新日
            data.dictResetDailyRewardDate = new Dictionary<string, string>();
            return data;
        }

        /// <summary>
        /// Runs on every loaded record, from a file or from a string. A chapter of 0 becomes 1, and
        /// any chapter-1 record is forced to the Afternoon time slot, e.g. a saved chapter 0 ends
        /// up as chapter 1 in the Afternoon slot.
        /// </summary>
        private void OnLoaded(LocalUser data)
        {
            // 大型アップデートで章が保存されていないユーザへの対応
            if (data.CurrentChapter == 0)
            {
                data.CurrentChapter = 1;
            }
            // Timezone.Evening --> .Afternoon
            if (data.CurrentChapter == 1)
            {
                data.TimeSlotIndex = Timezone.Afternoon;
            }
        }

        public void SaveState()
        {
            for (int i = 0; i < numData; ++i)
            {
                // Writes all five slots, not only the current one, so LoadState must have filled
                // them first.
                Storage.Save(GetFilename(i), datalist[i]);
            }
        }

        public string SaveToString()
        {
            // Serializes only the current server's record.
            return Storage.SaveToString(data);
        }

        public void LoadFromString(string srcdata)
        {
            LocalUser data;
            Storage.StringToData(srcdata, out data);
            // Assigning through data replaces the current server's slot before OnLoaded normalizes
            // it.
            this.data = data;
            this.OnLoaded(this.data);
            datalist.Add(this.data);
        }

        public Dictionary<int, List<int>> GetAcquiredClanList()
        {
            var result = new Dictionary<int, List<int>>();
            foreach(var kv in data.AcquiredClanList)
            {
                // int.Parse throws FormatException if any stored key or id is not an integer. For
                // example {"3": ["1","2"]} becomes {3: [1,2]}.
                result.Add(int.Parse(kv.Key), kv.Value.Select(s => int.Parse(s)).ToList());
            }
            return result;
        }

        public void SetAcquiredClanList(Dictionary<int, List<int>> dic)
        {
            // Replaces the stored contents entirely rather than merging.
            data.AcquiredClanList.Clear();
            foreach (var kv in dic)
            {
                data.AcquiredClanList.Add(kv.Key.ToString(), kv.Value.Select(s => s.ToString()).ToList());
            }
        }

        /// <summary>
        /// Counts the attempt at once and returns a callback that the caller invokes once with the
        /// outcome. The callback adds the elapsed wall-clock seconds to totalTime, then increments
        /// ErrCount on false or ResCount on true. For example, two calls for one URL, one
        /// succeeding after 0.4 s and one failing after 1.1 s, leave TryCount 2, ResCount 1,
        /// ErrCount 1 and totalTime 1.5.
        /// </summary>
        public Action<bool> logStart(string url)
        {
            AccessLog aLog;
            if (data.AccessTimeLog.ContainsKey(url))
            {
                aLog = data.AccessTimeLog[url];
            }
            else
            {
                aLog = new AccessLog();
                data.AccessTimeLog.Add(url, aLog);
            }

            aLog.TryCount += 1;

            // Captured by the closure, so each returned callback measures from its own start.
            var time = System.DateTime.Now;
            Action<bool> logend = delegate (bool success)
            {
                var jtime = System.DateTime.Now - time;
                var sec = (float)jtime.TotalSeconds;
                aLog.totalTime += sec;
                // 失敗
                if (!success)
                {
                    aLog.ErrCount += 1;
                    return;
                }

                // 成功
                aLog.ResCount += 1;
            };

            return logend;
        }

        /// <summary>
        /// Only battles in areas Week1 through Week7 get an entry. Existing entries are left as
        /// they are.
        /// </summary>
        public void CreateDailyRewardResetData()
        {
            bool isAdd = false;

            //-------------------------------------------------------------
            Battle[] battles = Battle.All();
            foreach (Battle battle in battles)
            {
                switch (battle.Area)
                {
                    case BattleAreaType.Week1:
                    case BattleAreaType.Week2:
                    case BattleAreaType.Week3:
                    case BattleAreaType.Week4:
                    case BattleAreaType.Week5:
                    case BattleAreaType.Week6:
                    case BattleAreaType.Week7:
                        break;

                    default:
                        // 一周ごとのリセット対象のエリアではないので何もしない.
                        continue;
                }

                // 対象のデータに追加されているか.
                if (false == data.dictResetDailyRewardDate.ContainsKey(battle.Name))
                {
                    // 初回起動なら一度も受け取ったことがないものとして判定.
                    data.dictResetDailyRewardDate.Add(battle.Name, "1999/01/01 00:00:00");
                    isAdd = true;
                }
            }

            // ログイン日付に追加があったら.
            if (isAdd)
            {
                // Storage is written only when at least one name was added, and SaveState saves
                // every server's slot.
                SaveState();
            }
            return;
        }

        /// <summary>
        /// A missing name gets the same early fixed date string that CreateDailyRewardResetData
        /// stores, so comparisons treat the reward as never received.
        /// </summary>
        public string GetRewardResetDate(string battleName)
        {
            // 対象のデータに追加されているか.
            if (data.dictResetDailyRewardDate.ContainsKey(battleName))
            {
                return data.dictResetDailyRewardDate[battleName];
            }
            else
            {
                //見つからなかったので日付の比較が絶対に成立する昔の日付を返却.
                return "1999/01/01 00:00:00";
            }
        }

        /// <summary>
        /// Inserts or updates in memory only. SaveState must run to persist the change.
        /// </summary>
        public void SetDailyRewardResetDate(string battleName, string date)
        {
            // 対象のデータに追加されているか.
            if (false == data.dictResetDailyRewardDate.ContainsKey(battleName))
            {
                data.dictResetDailyRewardDate.Add(battleName, date);
            }
            else
            {
                data.dictResetDailyRewardDate[battleName] = date;
            }

            return;
        }
    }
}

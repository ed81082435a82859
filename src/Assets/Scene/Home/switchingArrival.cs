/*
 * Puts new-arrival counts on the home screen: a numbered badge on one main icon button, and a
 * badge on each of five fixed shortcut entries in the circle menu. Initialize must be called first
 * with a path-to-GameObject lookup, which the button badge needs. SetData is a coroutine: it
 * stores the trinary name, timezone and chapter, then waits for StoryProgressCheck to refresh new
 * stories. Only inside that callback does it cache the opened stories and redraw the button badge
 * and the shortcut badges. Shortcut counts are kept in per-name fields between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

using Belririx;
using ApiModel = Belririx.Api.Models;
using ScenarioData = Belririx.Masterdata.Scenario.Scenario;
using ScenarioType = Belririx.Masterdata.Scenario.ScenarioType;

namespace Assets.Scene.Home
{
    internal class SwitchingArrival
    {
        private int tsubame1;
        private int tsubame2;
        private int tsubame3;
        private int ayami1;
        private int ayami2;
        private int ayami3;
        private int gabriella1;
        private int gabriella2;
        private int gabriella3;
        private int miyabi1;
        private int miyabi2;
        private int miyabi3;
        private int kagura1;
        private int kagura2;
        private int kagura3;

		private ApiModel.Story.StoryObject[] opendStory;

		string trinaryName;
		Belririx.Masterdata.Scenario.Timezone timezone;
		int chapter;

		/// <summary>
		/// Set by Initialize. CheckButtonArrival calls it with a full hierarchy path.
		/// </summary>
		System.Func<string, GameObject> GetButtonObject;

		public void Initialize(Func<string ,GameObject> f)
		{
			GetButtonObject = f;
		}

		public IEnumerator SetData(string trinaryName, Belririx.Masterdata.Scenario.Timezone timezone)
        {
            this.trinaryName = trinaryName;
            this.timezone = timezone;

			this.chapter = MyApplication.Instance.GetCurrentChapter();

			yield return StoryProgressCheck.Instance.SetNewStory(
				GameServer.StoryGroup.Both,
				() => {
					this.opendStory = GameServer.Instance.OpendStories;
					this.CheckButtonArrival(this.trinaryName, this.timezone);
					this.SetShortcutArrival();
				});
        }

        private void DrawInformationImage(int count)
        {
            string name = string.Format("{0}1InformationImage",trinaryName);
            this.GetInformationImage(name).gameObject.SetActive(true);
            this.GetInformationText(name).text = count.ToString();
        }

        /// <summary>
        /// Each name takes two steps: its count is fetched into its field, then formatted as
        /// name/count and parsed back by DrawShortcutArrival. If the fetch is skipped or fails, the
        /// field keeps its previous value (0 at first), and that value is drawn.
        /// </summary>
        private void SetShortcutArrival()
        {
            this.GetTrinaryArrival("tsubame");
            string data = string.Format("tsubame/{0}",this.tsubame1);
            this.DrawShortcutArrival(data);

            this.GetTrinaryArrival("ayami");
            data = string.Format("ayami/{0}" ,this.ayami1);
            this.DrawShortcutArrival(data);

            this.GetTrinaryArrival("gabriella");
            data = string.Format("gabriella/{0}" ,this.gabriella1);
            this.DrawShortcutArrival(data);

            this.GetTrinaryArrival("miyabi");
            data = string.Format("miyabi/{0}" ,this.miyabi1);
            this.DrawShortcutArrival(data);

            this.GetTrinaryArrival("kagura");
            data = string.Format("kagura/{0}" ,this.kagura1);
            this.DrawShortcutArrival(data);
        }

        /// <summary>
        /// The name fills both placeholders, so ayami gives
        /// ayamiShortcutImage/ayami3InformationSingleImage under the Shortcut root.
        /// </summary>
        private void DrawArrivalCount(string trinaryName, string sCount)
        {
            string name = string.Format("{0}ShortcutImage/{0}3InformationSingleImage",trinaryName);
            this.GetInformationText(name).text = sCount;
            this.GetInformationImage(name).gameObject.SetActive(true);
        }

        /// <summary>
        /// Expects the form name/count; for example, "kagura/12" splits into kagura and 12 and
        /// shows a badge reading 12. Counts of 0 or above 99 draw nothing and do not hide a badge
        /// shown earlier. A string with no slash or a non-numeric count throws.
        /// </summary>
        private void DrawShortcutArrival(string data)
        {
            string[] words = data.Split('/');
            int count = int.Parse(words[1]);
            if(1 <= count && count <= 99)
            {
                DrawArrivalCount(words[0],words[1]);
            }
        }

		private int CheckArivalCount(string trinary)
        {
			return StoryProgressCheck.Instance.getLovetalkArrival(trinary);
        }

        /// <summary>
        /// Without opened stories, nothing is fetched and the field is left unchanged. Any
        /// exception is caught and logged; the logged Cnt is 0 when the lookup itself threw.
        /// </summary>
        private void GetTrinaryArrival(string trinary)
        {
            if (this.opendStory == null)
            {
                Debug.LogError("this.playerDataがnullです");
                return;
            }
            int Cnt = 0;
            try {
                Cnt = CheckArivalCount(trinary);
                SetArrivalCount(trinary,Cnt);
            }
            catch
            {
                Debug.LogError(string.Format("GetTrinaryArrival({0}) に失敗しました",trinary));
                Debug.LogError(string.Format("Cnt:{0}",Cnt));
            }
        }

        /// <summary>
        /// Any name outside the first four, not only kagura, is stored in kagura1.
        /// </summary>
        private void SetArrivalCount(string trinary,int Cnt)
        {
            switch(trinary)
            {
            case "tsubame":
                this.tsubame1 = Cnt;
                break;
            case "ayami":
                this.ayami1 = Cnt;
                break;
            case "gabriella":
                this.gabriella1 = Cnt;
                break;
            case "miyabi":
                this.miyabi1 = Cnt;
                break;
            default:
                this.kagura1 = Cnt;
                break;
            }
        }

		/// <summary>
		/// If the count lookup or the Daydra button lookup throws, the SecretButton path is used
		/// instead. When the count lookup threw, Cnt stays 0 and the badge is hidden. A nonzero
		/// count shows the Single badge with the number; for example, 4 shows "4".
		/// </summary>
		public void CheckButtonArrival(string cid,Belririx.Masterdata.Scenario.Timezone timezone)
        {
            int Cnt = 0;
            GameObject targetButton;
            try {
                Cnt = CheckArivalCount(cid);
                targetButton = GetButtonObject(@"IconCanvas/IconRoot/DaydraRoot/DaydraPosAnimation/DaydraButton");
            }
            catch
            {
                targetButton = GetButtonObject(@"IconCanvas/IconRoot/SecretRoot/SecretPosAnimation/SecretButton");
            }
            if(Cnt != 0)
            {
                string objectName = null;
                this.GetNewArrivalImage(targetButton, "Single").gameObject.SetActive(false);
                objectName = "Single";
                this.GetNewArrivalImage(targetButton,objectName).gameObject.SetActive(true);
                this.GetNewArrivalText(targetButton,objectName).text = Cnt.ToString();
            }else
            {
                this.GetNewArrivalImage(targetButton, "Single").gameObject.SetActive(false);
            }
        }
        private UnityEngine.UI.Text GetNewArrivalText(GameObject button,string objectName)
        {
            // The badge text sits in the Number child of Information{name}Image, for example
            // InformationSingleImage/Number.
            return button.transform.FindChild(string.Format("Information{0}Image",objectName)).transform.FindChild("Number").GetComponent<UnityEngine.UI.Text>();
        }

        private UnityEngine.UI.RawImage GetNewArrivalImage(GameObject button,string objectName)
        {
            return button.transform.FindChild(string.Format("Information{0}Image",objectName)).GetComponent<UnityEngine.UI.RawImage>();
        }

        private Transform GetTransForm()
        {
            // Resolved by full path on each call. Every information image and text lookup starts
            // from this Shortcut transform.
            return GameObject.Find("CircleMenuCanvas/AnchorImage/CircleMenu4/Shortcut").transform;
        }
        public UnityEngine.UI.RawImage GetInformationImage(string objectName)
        {
            return this.GetTransForm().FindChild(objectName).GetComponent<UnityEngine.UI.RawImage>();
        }

        public UnityEngine.UI.Text GetInformationText(string objectName)
        {
            return this.GetTransForm().FindChild(objectName + "/Number").GetComponent<UnityEngine.UI.Text>();
        }
        public void CheckNewInformation()
        {
            string objectName = "IconCanvas/PresentButton";
            this.SetNewInformation(objectName,MyApplication.Instance.GetisNewPresent());
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so an inactive NewImage counts as missing.
        /// In that case an error is logged and nothing changes.
        /// </summary>
        public void SetNewInformation(string objectName,bool visible)
        {
            GameObject obj = GameObject.Find(objectName + "/NewImage");
            if(obj != null)
            {
                UnityEngine.UI.Image image = obj.transform.GetComponent<UnityEngine.UI.Image>();
                image.gameObject.SetActive(visible);
            }else
            {
                Debug.LogError(objectName+ "/NewImage not found");
            }
        }
    }
}

/*
 * Drives an event info dialog that shows a text comment, a web page or a list of event-point
 * rewards. EventInfoSetup must run first: it scans the story's Color string for an event-point
 * token and a %http…% URL, shows the player's point total and picks the starting panel. The info
 * and point buttons switch panels through setPointMode. The reward list is built by a coroutine
 * that creates one row per reward, then scrolls to each newly reached row with an Easing animation
 * that Update advances, using isPerforming to run one scroll at a time.
 */
#define USE_NET
#define USE_TOUCH_DELEGATE
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;
using Shand;
using Action = System.Action;
using Enumerator = System.Collections.IEnumerator;
namespace Belririx
{
	public class EventInfoDialog : MonoBehaviour {
		private enum InfoMode {
			Info,
			EventPoint,
			WebView
		}

		private GameObject RewardContent;
		public Transform EventInfo;
		public Transform WebView;
		public Transform scrollRect;
		public Transform scrollContent;
		public GameObject sheld;

		private Easing windowMoveAnimation;
		/// <summary>
		/// Rows reached since old_evp, keyed by row index; filled while building the list and
		/// played as fanfares afterwards.
		/// </summary>
		private Dictionary<int, GameObject> fanfale = new Dictionary<int, GameObject>();
		private bool rewardlistMade = false;
		private int eventId;
		private Action onClose;
		private bool isEvp;
		private int evp;
		private string webUrl;
		/// <summary>
		/// Point total treated as already seen; rows whose Point is at or below it are drawn as
		/// completed.
		/// </summary>
		private int old_evp = -1;
		/// <summary>
		/// Index of the last completed row, used as the scroll target when the list opens.
		/// </summary>
		private int lastAlready;
		private string rewardContent;


		public T GetSceneBehaviour<T>() {
			return GameObject.Find("SceneBehaviour").GetComponent<T>();
		}

		public void PlaySeTag(string tagname) {
			this.GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
		}

		void Start() {

		}

		void Update() {
			if (windowMoveAnimation != null)
			{
				windowMoveAnimation.Update(Time.deltaTime);
			}
		}

		public void onClickInfoButton() {
			PlaySeTag("CateButton");
			// webUrl is set in EventInfoSetup; an empty value means the comment had no URL token,
			// so the text panel is shown.
			if (webUrl == string.Empty) {
				setPointMode("comment", isEvp);
			}
			else {
				setPointMode("webview", isEvp);
				setWebView(true);
			}
		}

		/// <summary>
		/// Starts as the eventID passed to setup, but is overwritten with the number parsed from an
		/// event-point token when one is found.
		/// </summary>
		int NowEventID = 0;
		public void onClickPointButton() {
			PlaySeTag("CateButton");
			setPointMode("eventpoint", isEvp);
			setWebView(false);
			setPointList(NowEventID, -1);
		}

		/// <summary>
		/// Only these three mode strings are handled; any other string leaves every panel
		/// unchanged.
		/// </summary>
		void setPointMode(string mode, bool isEvp) {
			switch (mode) {
				case "comment":
					switchMode(InfoMode.Info, true);
					switchMode(InfoMode.EventPoint, false);
					switchMode(InfoMode.WebView, false);
					switchButton(true, isEvp);
					break;
				case "webview":
					switchMode(InfoMode.Info, false);
					switchMode(InfoMode.EventPoint, false);
					switchMode(InfoMode.WebView, true);
					switchButton(true, isEvp);
					break;
				case "eventpoint":
					switchMode(InfoMode.Info, false);
					switchMode(InfoMode.EventPoint, true);
					switchMode(InfoMode.WebView, false);
					switchButton(false, isEvp);
					break;
			}
		}

		void switchMode(InfoMode mode, bool tf) {
			switch (mode) {
				case InfoMode.Info:
					EventInfo.Find("Panel/Comment View").gameObject.SetActive(tf);
					break;
				case InfoMode.EventPoint:
					EventInfo.Find("Panel/EventPoint").gameObject.SetActive(tf);
					EventInfo.Find("Panel/Scroll View").gameObject.SetActive(tf);
					break;
				case InfoMode.WebView:
					EventInfo.Find("Panel/Loading").gameObject.SetActive(tf);
					break;
			}
		}

		/// <summary>
		/// With isEvp false only the centre button shows and all four left/right images are hidden.
		/// With isEvp true exactly one image per side is active, e.g. isInfo true gives the left
		/// enable and right disable images.
		/// </summary>
		void switchButton(bool isInfo, bool isEvp) {
			EventInfo.Find("Panel/InfoButtonC").gameObject.SetActive(!isEvp);
			EventInfo.Find("Panel/InfoButtonL/disable").gameObject.SetActive(isEvp && !isInfo);
			EventInfo.Find("Panel/InfoButtonR/enable").gameObject.SetActive(isEvp && !isInfo);
			EventInfo.Find("Panel/InfoButtonL/enable").gameObject.SetActive(isEvp && isInfo);
			EventInfo.Find("Panel/InfoButtonR/disable").gameObject.SetActive(isEvp && isInfo);
		}
		public void EventInfoSetup(Belririx.Masterdata.Story.StoryRoot story, int eventID, Action onEnd=null, Action onClose = null, string RewardContent = "UI/LoginBonus/RewardContentEVP")
		{
			PlaySeTag("DialogOpen");
			this.onClose = onClose;
			this.rewardContent = RewardContent;
			NowEventID = eventID;

			string comment;
			if (story == null)
			{
				// Without a story, a token is built from the id padded to four digits, e.g. 12
				// becomes "$event_point_0012$", so the regex below always matches.
				comment = string.Format("$event_point_{0:0000}$", eventID);
			}
			else
			{
				comment = story.Color;
			}

			int offEvp = 0;
			// Requires at least four digits between "$event_point_" and "$".
			Regex evpreg = new Regex(@"\$event_point_[0-9]+[0-9]+[0-9]+[0-9]+\$", RegexOptions.IgnoreCase);
			Match match = evpreg.Match(comment);
			this.isEvp = true;
			if (match.Value != string.Empty) {
				// The player variable name is the token without its $ signs, defaulting to "0". It
				// is parsed as float and truncated, so "12.7" gives 12.
				offEvp = (int)float.Parse(MyApplication.Instance.GetPlayerVariable(match.Value.Replace("$", string.Empty), "0"));
				// E.g. "$event_point_0012$" becomes "event_point_0012", then "0012", then 12.
				NowEventID = int.Parse((match.Value.Replace("$", string.Empty)).Replace("event_point_",""));
			} else {
				isEvp = false;
			}
			EventInfo.transform.FindChild("Panel/EventPoint/Evp/Evp").GetComponent<Text>().text = offEvp.ToString();
			this.evp = offEvp;

			Regex webreg = new Regex(@"\%http.+\%", RegexOptions.IgnoreCase);
			Match webmatch = webreg.Match(comment);
			// Match.Value is empty when nothing matches, so webUrl becomes empty. The pattern is
			// greedy and spans from the first "%http" to the last "%".
			webUrl = webmatch.Value.Replace("%", string.Empty);
			if (webUrl == string.Empty) {
				Transform webobj = EventInfo.Find("Panel/Comment View/Viewport/Message");
				if (webobj != null) {
					string replaceText = comment;
					if (match.Value != string.Empty) {
						// The token is replaced by the player's point value in the shown text.
						replaceText = comment.Replace(match.Value, offEvp.ToString());
					}
					webobj.GetComponent<Text>().text = replaceText;
					setPointMode("comment", isEvp);
				}
			}
			else {
				setPointMode("webview", isEvp);
				setWebView(true);
			}
			Transform backObj = EventInfo.Find("Panel/BackButton");
			if (backObj != null) {
				Button back_button = backObj.GetComponent<Button>();
				// Clears earlier handlers so repeated setups do not stack close callbacks.
				back_button.onClick.RemoveAllListeners();
				back_button.onClick.AddListener(()=> { onBackButton(); });
				// onEnd runs only when a BackButton child exists.
				if (onEnd != null)
				{
					onEnd();
				}
			}
		}

		/// <summary>
		/// Closes the event-point web view before handing control back through onClose.
		/// </summary>
		void onBackButton() {
			PlaySeTag("Cancel");
			WebView.GetComponent<BelririxWebView>().OnCloseEventPointWebview(true);
			if (onClose != null) {
				onClose();
			}
		}

		void setWebView(bool tf) {
			if (tf) {
				WebView.GetComponent<BelririxWebView>().setInset(72.0f, 460.0f, 72.0f, 180.0f);
				WebView.GetComponent<BelririxWebView>().OpenUrl(webUrl, delegate() {
					PlaySeTag("Cancel");
					if (onClose != null) {
						onClose();
					}
				}, null, null, true, true);
			}
			else {
				WebView.GetComponent<BelririxWebView>().OnCloseEventPointWebview(false);
			}
		}

		/// <summary>
		/// With the default -1 the current evp is used as the old total, so no row counts as newly
		/// reached and no fanfare plays.
		/// </summary>
		public void setPointList(int eventID, int oldEventPoint = -1) {
			StartCoroutine(setPointListCore(eventID, oldEventPoint));
		}

		private bool isPerforming;
		IEnumerator setPointListCore(int eventID, int oldEventPoint = -1) {
			// Cleared on every call so fanfares only come from this build.
			fanfale.Clear();
            old_evp = oldEventPoint;
			if (oldEventPoint == -1) {
				old_evp = evp;
			}

			// Rows are built only on the first call; later calls just restore the scroll position.
			if(!rewardlistMade)
			{
	            int i = 0;
				foreach (var epitem in Belririx.Masterdata.Battle.BattleEventReward.All())
				{
					if (epitem.SpecialBattle.Id.Get() != eventID)
					{
						continue;
					}
					// Flag rewards get no row and do not advance i, so i matches the order of the
					// rows under Content, which calcScroll relies on.
					if (epitem.RewardType != Belririx.Masterdata.Reward.RewardType.CharacterFlagAdd && epitem.RewardType != Belririx.Masterdata.Reward.RewardType.CharacterFlagSet && epitem.RewardType != Belririx.Masterdata.Reward.RewardType.PlayerFlagAdd && epitem.RewardType != Belririx.Masterdata.Reward.RewardType.PlayerFlagSet)
					{
						// E.g. old_evp 100 and Point 100 gives a completed row; Point 101 does
						// not.
						bool already = (old_evp < epitem.Point) ? false : true;

						var rcobj = Instantiate(Resources.Load<GameObject>(rewardContent)) as GameObject;
						var rwcontent = rcobj.GetComponent<RewardContent>();

						var reward = Belririx.Api.Models.Reward.RewardObject.Make(epitem.RewardType.Value, epitem.RewardId, epitem.RewardValue);
						rwcontent.Setup(reward, epitem.RewardValue.Value, already, null);

						rcobj.transform.SetParent(EventInfo.transform.FindChild("Panel/Scroll View/Viewport/Content"), false);

						if (already) {
							rcobj.transform.Find("EvpComp/Evp").GetComponent<Text>().text = epitem.Point.ToString();
							rcobj.transform.Find("Evp").gameObject.SetActive(false);
							rcobj.transform.Find("EvpComp").gameObject.SetActive(true);
							lastAlready = i;
						}
						else {
							// Reached now but not before: the row is queued for a fanfare, and
							// scenario rewards start a story data check for their character.
							if (this.evp >= epitem.Point) {
								fanfale.Add(i, rcobj);
								if (epitem.RewardType == Belririx.Masterdata.Reward.RewardType.LoverScenario){
                                    var loverReward = Belririx.Masterdata.Lovers.Love2Reward.Get(
                                        Util.TaggedInt32<Belririx.Masterdata.Lovers.Love2RewardTag>.Make(reward.Value??0));
									StartCoroutine(storyCheck(loverReward.Cid));
                                } else if (epitem.RewardType == Belririx.Masterdata.Reward.RewardType.Scenario) {
									Belririx.Masterdata.Scenario.Scenario scenario = Belririx.Masterdata.Scenario.Scenario.Get(
										Util.TaggedInt32<Belririx.Masterdata.Scenario.ScenarioTag>.Make(reward.Value ?? 1));
                                    StartCoroutine(storyCheck(scenario.Character.Cid));
                                }
                            }
                            rcobj.transform.Find("Evp/Evp").GetComponent<Text>().text = epitem.Point.ToString();
							rcobj.transform.Find("EvpComp/Evp").GetComponent<Text>().text = epitem.Point.ToString();
							rcobj.transform.Find("Evp").gameObject.SetActive(true);
							rcobj.transform.Find("EvpComp").gameObject.SetActive(false);
						}

	                    ++i;
	                }
	            }

				// Reset to the top and wait a frame so the layout settles. The shield covers the
				// list while the scroll and the fanfares play.
				EventInfo.Find("Panel/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
				yield return null;
				sheld.SetActive(true);
				yield return scrollReward(lastAlready);
				while (isPerforming) { yield return null; }
				if (old_evp != -1 && fanfale.Count != 0) {
					// For each queued row it scrolls there, waits for the scroll to end, plays the
					// effect, marks the row completed, tints it gold and pauses 0.5 s.
					foreach ( var item in fanfale) {
						yield return scrollReward(item.Key);
						while (isPerforming) { yield return null; }
						PlaySeTag("GetLoginBonus");
						item.Value.transform.Find("Eff").gameObject.SetActive(true);
						item.Value.transform.Find("EvpComp").gameObject.SetActive(true);
						item.Value.transform.GetComponent<Image>().color = new Color32(212, 170, 0, 255);
						yield return new WaitForSeconds(0.5f);
	            	        		}
				}
				sheld.SetActive(false);
				rewardlistMade = true;
			}
			else {
				// Setting 1 first makes nowScl in calcScroll zero, so the second assignment lands
				// on the row's absolute position.
				EventInfo.Find("Panel/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
				EventInfo.Find("Panel/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f-calcScroll(lastAlready);
			}
		}

		/// <summary>
		/// Waits for any running story check, flags a story reload, then checks story data for both
		/// groups filtered to this character id.
		/// </summary>
		IEnumerator storyCheck(string cid)
		{
			while (StoryProgressCheck.Instance.isCheckStoryDataRunning)
			{
				yield return null;
			}
			StoryProgressCheck.Instance.needLoadStory = true;
			GameServer.Coroutine(() => StoryProgressCheck.Instance.CheckStoryData(GameServer.StoryGroup.Both, null, cid));
		}

		/// <summary>
		/// Assumes each row is 120 units tall plus the layout spacing and aims to centre the row in
		/// the viewport. E.g. spacing 10, viewport 600, content 1900: scrollmax is 1300, and for
		/// focusBox 4 the offset is 5*130-300=350, giving 0.269. Returns that target minus the
		/// current distance from the top.
		/// </summary>
		float calcScroll(int focusBox) {

			float spacing = scrollContent.GetComponent<VerticalLayoutGroup>().spacing;
			float viewporthight, scrollhight;
			viewporthight = System.Math.Abs(scrollRect.GetComponent<RectTransform>().sizeDelta.y);
			scrollhight = System.Math.Abs(scrollContent.GetComponent<RectTransform>().sizeDelta.y);
			// Content shorter than the viewport gives 0, and then scl stays 0, which avoids
			// dividing by zero.
			float scrollmax = Mathf.Clamp(scrollhight-viewporthight, 0, 100000);
			float scl = (scrollmax != 0)?((Mathf.Clamp( (focusBox+1) * (120.0f + spacing) - viewporthight / 2 ,0, scrollmax)/scrollmax)):0.0f;
			float nowScl = 1.0f-EventInfo.Find("Panel/Scroll View").GetComponent<ScrollRect>().verticalNormalizedPosition;
			return scl - nowScl;
		}

		/// <summary>
		/// The coroutine returns one frame after starting the easing, so callers poll isPerforming
		/// to wait for the 0.8 s animation to end.
		/// </summary>
		IEnumerator scrollReward(int focusBox) {

			isPerforming = true;

			yield return new WaitForSeconds(0.2f);

			float delta = calcScroll(focusBox);

			float temp = 0.0f;
		 	windowMoveAnimation = new Easing ();
			windowMoveAnimation.Start (EasingPattern.ExponentialOut, .8f, 0, 1);
			windowMoveAnimation.SetOnUpdate ((x) => {
				float d = x - temp;
				// Each update moves by delta times the progress step, so across the whole
				// animation the total movement equals delta.
				scrollRect.GetComponent<ScrollRect>().verticalNormalizedPosition -= delta*d;
				temp = x;

			});
			windowMoveAnimation.SetFinishEvent(() => {
				// Clearing the field stops Update from ticking it.
				windowMoveAnimation = null;
				isPerforming = false;
			});
			yield return null;
		}
	}
}

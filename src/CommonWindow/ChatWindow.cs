/*
 * Shows a scrolling chat log whose balloons are made by cloning template children of the scroll
 * content. The panel can be dragged, resized and moved by script. Messages are kept in textList
 * and only stored until startup ends; StartinitAnimation then renders them, restores the saved
 * geometry, slides the panel in, and draws anything added meanwhile before setting isStarted. Each
 * balloon add captures the scroll position first, and FitScrollContentHeight restores it after
 * relayout. Panel geometry is saved to Storage and mirrored into script flash variables, while
 * OnUpdate polls a script variable to move the panel. A separate voice-mail panel fades the BGM,
 * plays the matching voice and waits for it to end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Shand;
using LitJson;
using BranoTo;
using Entity;
using Util;
using Util.Extension;
using Easing = Util.Easing;

namespace CommonWindow
{
	public class ChatWindow : UI.Window
	{
		/// <summary>
		/// Upper bound of the balloon name counter in panelMentenancer. Names cycle chatwin0001 to
		/// chatwin0100, and reusing a name destroys the older balloon, so at most 100 balloons
		/// named this way stay alive.
		/// </summary>
		private const int MAX_LOGNUMBER = 100;

		/// <summary>
		/// Templates taken from the scroll content in OnStart. They are only cloned, and every
		/// clone is activated explicitly after Instantiate.
		/// </summary>
		private GameObject itemPrefab = null;
		private GameObject myItemPrefab = null;
		private GameObject systemItemPrefab = null;
		private GameObject voicemailItemPrefab = null;

		private Texture2D balloonTexture = null;
		private Texture2D myBalloonTexture = null;
		/// <summary>
		/// Non-null while a scripted move or resize runs. While set, user drags through
		/// ChangeXYDiff and ChangeHeightDiff are refused.
		/// </summary>
		private Easing windowMoveAnimation = null;
		/// <summary>
		/// Non-null during the slide-in. It blocks user drags in the same way.
		/// </summary>
		private Easing openWindowAnimation = null;

		/// <summary>
		/// Starts true and becomes false only once the scroll listener sees a flick-driven change
		/// after startup. While true, GetScrollPosition returns 0, so new balloons keep the view at
		/// the bottom.
		/// </summary>
		private bool isNotScrolled = true;
		/// <summary>
		/// Set when the open animation finishes. Before that, AddText and AddMyText only record
		/// entries in textList.
		/// </summary>
		private bool isStarted = false;
		/// <summary>
		/// Toggled by the drag begin and end events wired in OnStart. These flags decide whether
		/// ChangeHeightDiff and ChangeXYDiff act.
		/// </summary>
		private bool isDraggingSlider = false;
		private bool isDraggingTopbar = false;

		private System.Action onCloseChat = null;

		/// <summary>
		/// Full message history in arrival order. Render replays it, and the open-animation
		/// callback draws the entries past renderedCount.
		/// </summary>
		private List<ChatTextParameter> textList = new List<ChatTextParameter>();

		/// <summary>
		/// Normalized scroll position from the previous onValueChanged event. It is used to measure
		/// how far each change moved.
		/// </summary>
		private Vector2 preScrollPos = Vector2.zero;
		/// <summary>
		/// Updated every frame in OnUpdate. A flick inside the panel sets isFlicking, and releasing
		/// the touch clears it.
		/// </summary>
		private TouchMotion fingerMotion = new TouchMotion();

		/// <summary>
		/// Cache of character icons loaded from Resources, keyed by cid. Only successful loads are
		/// cached, so a missing icon is looked up again on every balloon.
		/// </summary>
		private Dictionary<string, Texture2D> iconResourceMap = new Dictionary<string, Texture2D>();

		/// <summary>
		/// Panel anchored position last applied or restored. The open animation slides toward its x
		/// and uses its y, and SaveClipHeight persists it.
		/// </summary>
		public Vector2 saveXY = Vector2.zero;

		// Script Data
		private ADVCmds adv = new ADVCmds();

		/// <summary>
		/// Handle of the running voiceWaiting coroutine, kept so the cancel handler can stop it.
		/// </summary>
		private Coroutine WaitCoroutine;

		public override string GetWindowName()
		{
			return "ChatWindow";
		}

		public override UI.Window.OpenAnimationType GetOpenAnimationType()
		{
			return UI.Window.OpenAnimationType.None;
		}

		/// <summary>
		/// The ScrollContent's parent is the ScrollView, which holds the ScrollRect and the
		/// RectTransform that is resized alongside the panel.
		/// </summary>
		private Transform GetScrollContent()
		{
			return GetPanel("Panel").FindChild("ScrollView").FindChild("ScrollContent");
		}

		/// <summary>
		/// Clearing the flag on release means later programmatic scroll changes are not taken as
		/// user scrolling.
		/// </summary>
		private void OnClickEnded(GameObject selectedObject, Vector3 pos, Vector3 rawPos)
		{
			isFlicking = false;
		}

		private bool isFlicking = false;
		/// <summary>
		/// Only flicks whose screen position lies inside the panel count as user scrolling.
		/// </summary>
		private void OnFlick(Vector3 deltaPos, Vector3 pos)
		{
			if (Intersects(pos))
			{
				isFlicking = true;
			}
		}
			
		// for multichar
		private string ChatOwner;
		/// <summary>
		/// StartinitAnimation reads ChatOwner for the title 0.1 s after OnStart, and AddChatEndText
		/// also reads it, so set the owner before then.
		/// </summary>
		public void SetChatOwner(string cid)
		{
			ChatOwner = cid;
		}

		// for stamp
		private int logNumber = 0;

		/// <summary>
		/// Wires the input handlers, grabs the templates and the scroll listener, then starts the
		/// delayed startup coroutine that does the actual rendering.
		/// </summary>
		protected override void OnStart()
		{
			// The window starts in the online state; AddChatEndText flips these two bars.
			GetPanel("Panel").FindChild("TopBar/chat_topbar_offline").gameObject.SetActive(false);
			GetPanel("Panel").FindChild("TopBar/chat_topbar_online").gameObject.SetActive(true);

			// Script-driven moves stay off until LoadClipHeight has applied the saved geometry, so
			// a scripted request is not computed against default sizes.
			scriptXYpermit = false;
			fingerMotion.SetOnClick(OnClickEnded);
			fingerMotion.SetOnFlick(OnFlick);

			var sliderButton = GetPanel("Panel").FindChild("SliderButton");
			var sliderTrigger = sliderButton.GetComponent<UnityEngine.EventSystems.EventTrigger>();
			Entity.EventTrigger.SetButtonDragEvent(
				sliderTrigger,
				() =>
				{
					isDraggingSlider = true;
				}
			);

			Entity.EventTrigger.SetButtonEndDragEvent(
				sliderTrigger,
				() =>
				{
					isDraggingSlider = false;
				}
			);

			var topBar = GetPanel("Panel").FindChild("TopBar");
			var topBarTrigger = topBar.GetComponent<UnityEngine.EventSystems.EventTrigger>();
			Entity.EventTrigger.SetButtonDragEvent(
				topBarTrigger,
				() =>
				{
					isDraggingTopbar = true;
				}
			);

			Entity.EventTrigger.SetButtonEndDragEvent(
				topBarTrigger,
				() =>
				{
					isDraggingTopbar = false;
				}
			);

			itemPrefab = (GameObject)this.GetScrollContent().FindChild("Item").gameObject;
			myItemPrefab = (GameObject)this.GetScrollContent().FindChild("MyItem").gameObject;
			systemItemPrefab = (GameObject)this.GetScrollContent().FindChild("SystemItem").gameObject;
			voicemailItemPrefab = (GameObject)this.GetScrollContent().FindChild("VoiceMailItem").gameObject;
			var scrollRect = this.GetScrollContent().parent.GetComponent<ScrollRect>();
			// A change counts as user scrolling only if it moved more than 0.01 on y, no slider
			// drag is active, startup is done and a flick is in progress. For example, 0.500 to
			// 0.495 is a move of 0.005 and is ignored.
			scrollRect.onValueChanged.AddListener((Vector2 v) =>
				{
					var posDiff = Mathf.Abs((scrollRect.normalizedPosition - preScrollPos).y);
					if (posDiff > 0.01f && !isDraggingSlider && isStarted && isFlicking)
					{
						isNotScrolled = false;
					}
					// Updated on every event, so each comparison measures the step since the
					// previous event, not since the last accepted scroll.
					preScrollPos = scrollRect.normalizedPosition;
				}
			);

			StartCoroutine(this.StartinitAnimation());
		}

		private System.Collections.IEnumerator StartinitAnimation()
		{
			yield return new WaitForSeconds(0.1f);

			// title更新
			GetPanel("Panel").FindChild("TopBar/CharaName").GetComponent<Text>().text = string.Format("{0}", NameUtil.GetFullName(ChatOwner));

			// Render draws everything stored so far, and renderedCount marks where it stopped.
			// Entries appended during the waits and the slide-in are still only stored, because
			// isStarted is false.
			Render();
			int renderedCount = textList.Count;

			yield return new WaitForSeconds(0.5f);

			// Geometry is restored only after the wait, then script polling is enabled.
			LoadClipHeight();
			scriptXYpermit = true;

			// Zero is the bottom of a vertical ScrollRect, so the log opens on the newest message.
			GetScrollContent().parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;

			this.StartOpenAnimation(() =>
			{
				// Draws, in order, the entries that arrived after Render ran. Setting isStarted
				// afterwards makes later adds draw immediately instead.
				for (int i = renderedCount; i < textList.Count; i++)
				{
					var t = textList[i];
					if (t.IsMyText)
					{
						AddMyBalloon(t.Text, t.Stamp);
					}
					else
					{
						var scrollPosition = GetScrollPosition();
						AddBalloon(t.Cid, t.Text, t.BalloonParam, t.Stamp);
						FitScrollContentHeight(scrollPosition);
					}
				}
				isStarted = true;
			});
		}

		/// <summary>
		/// Places the panel at x = 500 and the saved y, then eases x to saveXY.x over 0.25 s. For
		/// example, with saveXY.x = 0 the panel slides from 500 to 0. The easing advances only
		/// through OnUpdate.
		/// </summary>
		private void StartOpenAnimation(System.Action onEndOpenAnimation)
		{
			const float startX = 500.0f;
			SetXPosition(startX);
			SetYPosition(saveXY.y);
			openWindowAnimation = new Easing();
			openWindowAnimation.Start(EasingPattern.QuadraticOut, 0.25f, startX, saveXY.x);
			openWindowAnimation.SetOnUpdate(
				(float x) =>
				{
					SetXPosition(x);
				}
			);

			openWindowAnimation.SetFinishEvent(
				() =>
				{
					// Cleared before the callback so drags are unblocked by the time the pending
					// entries are drawn.
					openWindowAnimation = null;
					onEndOpenAnimation();
				}
			);
		}

		/// <summary>
		/// Gates the per-frame polling of the script position variable in OnUpdate.
		/// </summary>
		private bool	scriptXYpermit	= false;

		protected override void OnUpdate()
		{
			fingerMotion.Update();
			if (openWindowAnimation != null)
			{
				openWindowAnimation.Update(Time.deltaTime);
			}
			if (windowMoveAnimation != null)
			{
				windowMoveAnimation.Update(Time.deltaTime);
			}

			if(scriptXYpermit)
			{
				// Polled every frame; setStoreVariableXY resets the variable after acting, so each
				// request fires once.
				setStoreVariableXY();
			}
		}

		/// <summary>
		/// Eases a progress value from 0 to 1 over 0.5 s and applies only the increment since the
		/// last update, x - temp, times each diff, so the totals equal the diffs. For example,
		/// steps at 0.3 and 0.7 with diffHeight 100 add 30 then 40. The false flag skips saving and
		/// lets x reach 1000.
		/// </summary>
		public void AnimationWindowHeight(float diffHeight, float diffX, float diffY)
		{
			float temp = 0;
			windowMoveAnimation = new Easing();
			windowMoveAnimation.Start(EasingPattern.QuadraticOut, 0.5f, 0f, 1f);
			windowMoveAnimation.SetOnUpdate(
				(float x) =>
				{
					float nowAddress = x - temp;
					DoChangeXYDiff(new Vector2(diffX*nowAddress, diffY*nowAddress),false);
					DoChangeHeightDiff(diffHeight * nowAddress,false);					
					temp = x;
				}
			);

			windowMoveAnimation.SetFinishEvent(
				() =>
				{
					windowMoveAnimation = null;
				}
			);                          
		}

		public float GetHeight()
		{
			var panel = GetPanel("Panel").GetComponent<RectTransform>();
			return panel.sizeDelta.y;
		}

		// 移動
		public bool ChangeXYDiff(Vector2 diff)
		{
			if (this.openWindowAnimation != null || this.windowMoveAnimation != null)
			{
				return false;
			}
			if (this.isDraggingTopbar)
			{
				DoChangeXYDiff(diff);
				return true;
			}
			return false;
		}

		// スライダーボタンでの高さ変更
		public bool ChangeHeightDiff(float diffHeight)
		{
			if (this.openWindowAnimation != null || this.windowMoveAnimation != null)
			{
				return false;
			}
			if (this.isDraggingSlider)
			{
				DoChangeHeightDiff(diffHeight);
				return true;
			}
			return false;
		}
        
		// 移動
		private void DoChangeXYDiff(Vector2 diff, bool saveflag = true)
		{
			float maxX = 0f;
			if(saveflag)
			{
				maxX = GetMaxX();
			}
			else
			{
				maxX = 1000f;
			}
			var panel = GetPanel("Panel").GetComponent<RectTransform>();
			saveXY = new Vector2(
				Mathf.Clamp(panel.anchoredPosition.x + diff.x, -0, maxX),
				Mathf.Clamp(panel.anchoredPosition.y - diff.y, GetMaxY(), -55));
			panel.anchoredPosition = saveXY;
			if(saveflag)
			{
				SaveClipHeight();
			}
		}

		/// <summary>
		/// The panel height is clamped to 200..1240 and the scroll view to 120..1160, both shifted
		/// by the same diff. With the default 80 gap (640/560), both reach their limits together;
		/// for example, +700 gives 1240 and 1160. The scroll position captured first is restored
		/// after relayout.
		/// </summary>
		private void DoChangeHeightDiff(float diffHeight, bool saveflag = true)
		{
			var scrollPosition = GetScrollPosition();
			var panel = GetPanel("Panel").GetComponent<RectTransform>();
			panel.sizeDelta = new Vector2(panel.sizeDelta.x, Mathf.Clamp(
				panel.sizeDelta.y + diffHeight,
				200,
				GetMaxHeight()));

			var scroll = GetScrollContent().parent.GetComponent<RectTransform>();
			scroll.sizeDelta = new Vector2(scroll.sizeDelta.x, Mathf.Clamp(
				scroll.sizeDelta.y + diffHeight,
				120,
				1160));
			if (saveflag)
			{
				SaveClipHeight();
			}
			FitScrollContentHeight(scrollPosition);
		}
		/// <summary>
		/// Fixed limits shared by dragging, scripted moves and script variable clamping.
		/// </summary>
		public float GetMaxHeight()
		{
			return 1240;
		}
		public float GetMaxY()
		{
			return -1140;
		}
		public float GetMaxX()
		{
			return 430;
		}

		/// <summary>
		/// Always records the entry, and draws it only after startup; before that, the startup
		/// coroutine draws it. A null or empty stampName adds no stamp.
		/// </summary>
		public void AddText(string cid, string text, BalloonParameter balloonParam, string stampName = null)
		{
			textList.Add(new ChatTextParameter { Cid = cid, Text = text, BalloonParam = balloonParam, Stamp = stampName });

			if (isStarted)
			{
				var scrollPosition = GetScrollPosition();
				AddBalloon(cid, text, balloonParam, stampName);
				FitScrollContentHeight(scrollPosition);
			}
		}

		/// <summary>
		/// Defers the restore to the layout group's action, so the position is set after the
		/// content height is recalculated. Callers pass a value captured before adding the balloon.
		/// </summary>
		private void FitScrollContentHeight(float preScrollPos)
		{
			var layoutGroup = GetScrollContent().GetComponent<MyVerticalLayoutGroup>();
			layoutGroup.SetAction(() =>
				{
					SetScrollPosition(preScrollPos);
				}
			);
		}

		/// <summary>
		/// Returns 0 (bottom) until the user has flick-scrolled once; after that it keeps whatever
		/// position the user left.
		/// </summary>
		private float GetScrollPosition()
		{
			if (isNotScrolled)
			{
				return 0;
			}
			var scrollRect = GetScrollContent().parent.GetComponent<ScrollRect>();
			return scrollRect.verticalNormalizedPosition;
		}
        
		private void SetScrollPosition(float pos)
		{
            var scrollRect = GetScrollContent().parent.GetComponent<ScrollRect>();
            scrollRect.verticalNormalizedPosition = pos;
		}

		/// <summary>
		/// Unlike AddText it captures no scroll position itself, because AddMyBalloon does.
		/// </summary>
		public void AddMyText(string text, string stampName)
		{
			textList.Add(new ChatTextParameter { IsMyText = true, Text = text, Stamp = stampName });
			if (isStarted)
			{
				AddMyBalloon(text, stampName);
			}
		}

		/// <summary>
		/// Builds the player's balloon from myItemPrefab. A stamp sprite is downloaded
		/// asynchronously, and if the result is null the Unload icon from Resources is used.
		/// </summary>
		public void AddMyBalloon(string text, string stampName)
		{
            var scrollPosition = GetScrollPosition();
			var instance = (GameObject)GameObject.Instantiate(this.myItemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			var balloon = instance.transform.FindChild("Content/Balloon").GetComponent<Button>();
			var content = balloon.transform.FindChild("Text").GetComponent<Text>();
			content.text = text;

			if (stampName != null && stampName.Length > 0)
			{
				var stampImage = balloon.transform.FindChild("PicArea").GetComponent<Image>();

				StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Stamps/" + stampName, (Sprite s) =>
                    {
						if (s != (Sprite)null) {
                            stampImage.sprite = s;
                        }
                        else
                        {
                            stampImage.sprite = UnityEngine.Resources.Load<Sprite>("Textures/Icon/Unload");
                        }
                    }
					, false, true, 10
                                                                                         )
                );
			}

			FitScrollContentHeight(scrollPosition);
		}

		/// <summary>
		/// Stores onClick so CloseChat can call it as well, switches the top bar to offline and
		/// appends a logout notice. The notice is not put in textList, so Render does not replay
		/// it.
		/// </summary>
		public void AddChatEndText(string cid, System.Action onClick)
		{
            var scrollPosition = GetScrollPosition();
			onCloseChat = onClick;

            var systemItemPrefab = GetScrollContent().FindChild("ChatEndItem").gameObject;

			var instance = (GameObject)GameObject.Instantiate(systemItemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			GetPanel("Panel").FindChild("TopBar/chat_topbar_offline").gameObject.SetActive(true);
			GetPanel("Panel").FindChild("TopBar/chat_topbar_online").gameObject.SetActive(false);

            var text = string.Format("【{0}】さんが\nログアウトしました。", NameUtil.GetFullName(ChatOwner));
			var balloon = instance.transform.FindChild("Content/Balloon").GetComponent<Button>();
			balloon.onClick.AddListener(() =>
				{
					onClick();
				}
			);

			var content = balloon.transform.FindChild("Text").GetComponent<Text>();
			content.text = text;

			FitScrollContentHeight(scrollPosition);
		}

		/// <summary>
		/// Only the keys item and costume have entries in both maps. The returned clone is for the
		/// caller to remove later with RemoveItem.
		/// </summary>
		public GameObject AddPleaseSelectBalloon(string itemOrCostume)
		{
			var iconFileNameMap = new Dictionary<string, string>{
				{"item", "Textures/Event/itemselect_itemicon"},
				{"costume", "Textures/Event/itemselect_cosicon"}
			};

			var presentHelpTextMap = new Dictionary<string, string>{
				{"item", "パレットからアイテムを\n選択して下さい。"},
				{"costume", "パレットからコスチュームを\n選択して下さい。"}
			};

            var scrollPosition = GetScrollPosition();

			var itemPrefab = GetScrollContent().FindChild("PleaseSelectItem").gameObject;
			var instance = (GameObject)GameObject.Instantiate(itemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			var itemIcon = instance.transform.FindChild("Content/Balloon/Icon").GetComponent<Image>();

			StartCoroutine(AssetLoader.DownloadOperation<Sprite>(
					iconFileNameMap.CheckedAt(itemOrCostume),
					(Sprite s) =>
					{
						// The kuru2 child is hidden once the download callback runs, and an error
						// is logged if it is missing. The sprite is assigned even when the
						// download returned null.
						var Kuru = itemIcon.transform.Find("kuru2");
                        if (Kuru != null) {
                            Kuru.gameObject.SetActive(false);
                            
                        } else {
                            Debug.LogError("kuru2 is null");
                        }
						itemIcon.sprite = s;
					}
					, false, true, 10));

			var helpText = instance.transform.FindChild("Content/Balloon/HelpText").GetComponent<Text>();
			helpText.text = presentHelpTextMap.CheckedAt(itemOrCostume);

			FitScrollContentHeight(scrollPosition);

			return instance;
		}

		/// <summary>
		/// Fills an item confirm clone. The description holds key=value entries separated by '|';
		/// the entry whose key equals filter is used, otherwise the default entry. For example,
		/// default=A|sword=B gives B for sword and A for bow. An empty filter value also falls back
		/// to default.
		/// </summary>
		public void SetPresentItem(GameObject itemObject, string itemName, string iconFilename, int count, int consumeCount, string description, string filter)
		{
			PlaySeTag("ItemSelect");
			var itemIcon = itemObject.transform.FindChild("Content/BackgroundItem/ItemImage").GetComponent<Image>();
			StartCoroutine(AssetLoader.DownloadOperation<Sprite>(iconFilename, (Sprite s) =>
				{
					// The kuru2 child is hidden in both cases, and a null sprite shows the noImage
					// child instead.
					itemIcon.transform.Find("kuru2").gameObject.SetActive(false);
					if (s != null)
					{
						itemIcon.sprite = s;
						itemIcon.transform.Find("noImage").gameObject.SetActive(false);
					}
					else
					{
						itemIcon.sprite = null;
						itemIcon.transform.Find("noImage").gameObject.SetActive(true);
					}
				}
				, false, true, 10));

			var itemNameText = itemObject.transform.FindChild("Content/ItemNameText").GetComponent<Text>();
			itemNameText.text = itemName;

			var needCountText = itemObject.transform.FindChild("Content/Propaties/NeedCountText").GetComponent<Text>();
			needCountText.text = consumeCount.ToString();

			var hasCountText = itemObject.transform.FindChild("Content/Propaties/HasCountText").GetComponent<Text>();
			hasCountText.text = count.ToString();

			var description_ = itemObject.transform.FindChild("Content/DescriptionText").GetComponent<Text>();
			var text = string.Empty;
			var temp = string.Empty;
			var lines = description.Split('|');
			foreach (var l in lines)
			{
				var line = l.Split('=');
				if (line[0] == filter)
				{
					temp = line[1];
				}
				if (line[0] == "default")
				{
					text = line[1];
				}
			}
			if (temp == string.Empty)
			{
				temp = text;
			}
			description_.text = temp;
		}

		/// <summary>
		/// Clones the PresentItemConfirm template and fills it. It returns the clone so the caller
		/// can refill it with SetPresentItem or remove it.
		/// </summary>
		public GameObject ReservePresentItem(string itemName, string iconFilename, int count, int consumeCount, string description, string filter)
		{
            var scrollPosition = GetScrollPosition();

			var itemPrefab = GetScrollContent().FindChild("PresentItemConfirm").gameObject;
			var instance = (GameObject)GameObject.Instantiate(itemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			SetPresentItem(instance, itemName, iconFilename, count, consumeCount, description, filter);

			FitScrollContentHeight(scrollPosition);

			return instance;
		}

		/// <summary>
		/// Adds the fixed balloon for a chosen item, with the ItemFix sound and an asynchronously
		/// loaded icon.
		/// </summary>
		public void AddPresentedItemBalloon(string itemName, string iconFilename)
		{
			PlaySeTag("ItemFix");
			var scrollPosition = GetScrollPosition();

			var itemPrefab = GetScrollContent().FindChild("PresentedItem").gameObject;
			var instance = (GameObject)GameObject.Instantiate(itemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			var balloon = instance.transform.FindChild("Content/Balloon").GetComponent<Button>();
			var itemIcon = instance.transform.FindChild("Content/Balloon/BackgroundItem/ItemImage").GetComponent<Image>();
			StartCoroutine(AssetLoader.DownloadOperation<Sprite>(iconFilename, (Sprite s) =>
				{
					itemIcon.transform.Find("kuru2").gameObject.SetActive(false);
					if (s != null)
					{
						itemIcon.sprite = s;
						itemIcon.transform.Find("noImage").gameObject.SetActive(false);
					}
					else
					{
						itemIcon.sprite = null;
						itemIcon.transform.Find("noImage").gameObject.SetActive(true);
					}
				}
				, false, true, 10));

			var itemNameText = instance.transform.FindChild("Content/Balloon/Text/ItemNameText").GetComponent<Text>();
			itemNameText.text = itemName;

			FitScrollContentHeight(scrollPosition);

		}

		/// <summary>
		/// Same pattern as SetPresentItem, but the costume template keeps its children under
		/// Content/Balloon and shows the description as given.
		/// </summary>
		public void SetPresentCostume(GameObject itemObject, string itemName, string iconFilename, string description)
		{
            PlaySeTag("ItemSelect");
			var itemIcon = itemObject.transform.FindChild("Content/Balloon/BackgroundItem/ItemImage").GetComponent<Image>();
			StartCoroutine(AssetLoader.DownloadOperation<Sprite>(iconFilename, (Sprite s) =>
				{
					itemIcon.transform.Find("kuru2").gameObject.SetActive(false);
					if (s != null)
					{
						itemIcon.sprite = s;
						itemIcon.transform.Find("noImage").gameObject.SetActive(false);
					}
					else
					{
						itemIcon.sprite = null;
						itemIcon.transform.Find("noImage").gameObject.SetActive(true);
					}
				}
				, false, true, 10));

			var itemNameText = itemObject.transform.FindChild("Content/Balloon/ItemNameText").GetComponent<Text>();
			itemNameText.text = itemName;

			var descriptionText = itemObject.transform.FindChild("Content/Balloon/DescriptionText").GetComponent<Text>();
			descriptionText.text = description;
		}

		/// <summary>
		/// Clones the PresentCostumeConfirm template and fills it. It returns the clone for a later
		/// refill or RemoveItem.
		/// </summary>
		public GameObject ReservePresentCostume(string itemName, string iconFilename, string description)
		{
            var scrollPosition = GetScrollPosition();

			var itemPrefab = GetScrollContent().FindChild("PresentCostumeConfirm").gameObject;
			var instance = (GameObject)GameObject.Instantiate(itemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			SetPresentCostume(instance, itemName, iconFilename, description);

			FitScrollContentHeight(scrollPosition);

			return instance;
		}

		/// <summary>
		/// Adds the fixed balloon for a chosen costume.
		/// </summary>
		public void AddPresentedCostumeBalloon(string itemName, string iconFilename)
		{
			PlaySeTag("ItemFix");

			var scrollPosition = GetScrollPosition();

			var itemPrefab = GetScrollContent().FindChild("PresentedCostume").gameObject;
			var instance = (GameObject)GameObject.Instantiate(itemPrefab);
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			var itemIcon = instance.transform.FindChild("Content/Balloon/BackgroundItem/ItemImage").GetComponent<Image>();
			StartCoroutine(AssetLoader.DownloadOperation<Sprite>(iconFilename, (Sprite s) =>
				{
					itemIcon.transform.Find("kuru2").gameObject.SetActive(false);
					if (s != null)
					{
						itemIcon.sprite = s;
						itemIcon.transform.Find("noImage").gameObject.SetActive(false);
					}
					else
					{
						itemIcon.sprite = null;
						itemIcon.transform.Find("noImage").gameObject.SetActive(true);
					}
				}
				, false, true, 10));

			var itemNameText = instance.transform.FindChild("Content/Balloon/Text/ItemNameText").GetComponent<Text>();
			itemNameText.text = itemName;

			FitScrollContentHeight(scrollPosition);
		}

		/// <summary>
		/// Balloons are not tracked in textList, so destroying one has no effect on the history.
		/// </summary>
		public void RemoveItem(GameObject itemObject)
		{
			GameObject.Destroy(itemObject);
		}

		/// <summary>
		/// Replays every stored entry in order without any scroll fitting. Startup calls it once
		/// and then jumps to the bottom.
		/// </summary>
		private void Render()
		{
			foreach (ChatTextParameter t in textList)
			{
				if (t.IsMyText)
				{
					AddMyBalloon(t.Text, t.Stamp);
				}
				else
				{
					AddBalloon(t.Cid, t.Text, t.BalloonParam, t.Stamp);
				}
			}
		}

		/// <summary>
		/// The cids system and voicemail select their own templates and get no icon or name line. A
		/// voicemail also copies its text into the PanelVoice balloon, which PlayVoice later reads
		/// as the title for the voice lookup.
		/// </summary>
		private void AddBalloon(string cid, string text, BalloonParameter param, string stampName = null)
		{
			var instance = (GameObject)GameObject.Instantiate(this.itemPrefab);
			if (cid == "system")
			{
				instance = (GameObject)GameObject.Instantiate(this.systemItemPrefab);
			}
			if (cid == "voicemail")
			{
				instance = (GameObject)GameObject.Instantiate(this.voicemailItemPrefab);
			}
			instance.name = panelMentenancer();
			instance.gameObject.SetActive(true);
			instance.transform.SetParent(GetScrollContent());
			instance.transform.localScale = new Vector3(1f, 1f, 1f);

			if (cid == "voicemail")
			{
				PlaySeTag("getVoiceMail");
				GetPanel("PanelVoice").Find("Back/VoiceMailItem/Content/Balloon/Text").GetComponent<Text>().text = text;
			}

			var balloon = instance.transform.FindChild("Content/Balloon").GetComponent<Button>();
			var content = balloon.transform.FindChild("Text").GetComponent<Text>();
			content.text = text;
			if (cid != "system" && cid != "voicemail")
			{
				var icon = balloon.transform.FindChild("Text/IconArea").GetComponent<Image>();
				// Resources is tried first through the cache. On a miss the icon is downloaded
				// from the bundle, and the anonymous icon is used if that also returns null.
				Texture2D iconTex = GetIconTexture(cid);
				if (iconTex != null)
				{
					SetImage(icon, iconTex);
				}
				else
				{
					StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/CharaIcon/icon_" + cid,
						(Sprite s) =>
						{
							if (s != null)
							{
								icon.overrideSprite = s;
							}
							else
							{
								var sprite = Resources.Load("Textures/Common/CharaIcon/icon_anonymous") as Texture2D;
								SetImage(icon, sprite);
							}
						}
						, false, true, 10));
				}
			}

			if (stampName != null && stampName.Length > 0)
			{
				var stampImage = balloon.transform.FindChild("PicArea").GetComponent<Image>();
				StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Stamps/" + stampName, (Sprite s) =>
					{
						if (s != (Sprite)null) {
							stampImage.sprite = s;
						}
						else
						{
							stampImage.sprite = UnityEngine.Resources.Load<Sprite>("Textures/Icon/Unload");
						}
					}
						, false, true, 10
					)
				);


			}
			
			if (cid != "system" && cid != "voicemail")
			{
				// The name line is written only for character messages.
				var charaName = string.Format("　 {0} WROTE...", NameUtil.GetChatName(cid));
				var characterName = instance.transform.FindChild("Content/CharacterName").GetComponent<Text>();
				characterName.text = charaName;
			}
		}

		private Texture2D GetIconTexture(string cid)
		{
			if (iconResourceMap.ContainsKey(cid))
			{
				return iconResourceMap[cid];
			}

			var iconFileName = string.Format("icon_{0}", cid);
			var tex = Resources.Load(string.Format("Textures/Common/CharaIcon/{0}", iconFileName)) as Texture2D;
			if (tex == null)
			{
				return null;
			}

			iconResourceMap.Add(cid, tex);
			return tex;
		}

		/// <summary>
		/// One fixed key, so a single geometry is saved and shared whoever the chat owner is.
		/// </summary>
		private string GetClipSaveKey()
		{
			return "clip_height";
		}

		/// <summary>
		/// Saves panel height, scroll view height and saveXY, then republishes the script variables
		/// from what was just stored.
		/// </summary>
		private void SaveClipHeight()
		{
			var target = new ClipHeight();
			target.PanelHeight = this.GetHeight();
			target.ScrollViewHeight = GetScrollContent().parent.GetComponent<RectTransform>().sizeDelta.y;
			target.panelX = saveXY.x;
			target.panelY = saveXY.y;
			Storage.Save<ClipHeight>(GetClipSaveKey(), target);
			setVariableSaveXY();
		}

		/// <summary>
		/// Restores the saved geometry, or on first run applies the defaults (0, -55), height 640
		/// and scroll view 560 and saves them. Either way, the script variables are published at
		/// the end.
		/// </summary>
		private void LoadClipHeight()
		{
			var target = new ClipHeight();
			bool isRestore = Storage.Load<ClipHeight>(GetClipSaveKey(), out target);
			if (isRestore)
			{
				saveXY = new Vector2(target.panelX, target.panelY);
				var panel = GetPanel("Panel").GetComponent<RectTransform>();
				panel.sizeDelta = new Vector2(panel.sizeDelta.x, target.PanelHeight);	
				panel.anchoredPosition = new Vector2(saveXY.x, saveXY.y); 
                
				var scrollView = GetScrollContent().parent.GetComponent<RectTransform>();
				scrollView.sizeDelta = new Vector2(scrollView.sizeDelta.x, target.ScrollViewHeight);
			}
			else
			{
				// 初回起動時は固定値に設定し保存
				saveXY = new Vector2(0, -55);
				
				var panel = GetPanel("Panel").GetComponent<RectTransform>();
				panel.sizeDelta = new Vector2(panel.sizeDelta.x, 640f);
				panel.anchoredPosition = new Vector2(saveXY.x, saveXY.y);

				var scrollView = GetScrollContent().parent.GetComponent<RectTransform>();
				scrollView.sizeDelta = new Vector2(scrollView.sizeDelta.x, 560f);
                
				GetScrollContent().parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
				SaveClipHeight();
			}
			setVariableSaveXY();
		}
        
		/// <summary>
		/// Reads the values back from Storage rather than from fields. Y is published negated, so
		/// it grows downward; for example, panelY -155 is published as 155.
		/// </summary>
		private void setVariableSaveXY()
		{
			var target = new ClipHeight();
			var isRestore = Storage.Load<ClipHeight>(GetClipSaveKey(), out target);

			if(isRestore)
			{
				adv.ActStoreFlashVariable("$user_chatX$", target.panelX.ToString());
				adv.ActStoreFlashVariable("$user_chatY$", (-target.panelY).ToString());
				adv.ActStoreFlashVariable("$user_sizeH$", target.PanelHeight.ToString());
			}

		}

		/// <summary>
		/// Reads $set_chatPos$ as x,y,h, where a negative part means no change; y is accepted only
		/// from 55 up, matching the -55..-1140 range. For example, 100,200,-1 with the panel at
		/// (0,-55) gives an x diff of 100 and a y diff of -200 - (-55) = -145. The variable is then
		/// reset so the request runs once.
		/// </summary>
		private bool setStoreVariableXY()
		{
			bool bflag = false;

			var panel = GetPanel("Panel").GetComponent<RectTransform>();
			float tempx = 0f;
			float nowScriptX = 0f;
			float nowScriptY = 0f;
			float nowScriptHeight = 0f;
			string[] temp = adv.GetFlashVariable("$set_chatPos$", "-1,-1,-1").Split(',');

			tempx = Mathf.Clamp(float.Parse(temp[1]), -1, -GetMaxY());
			if(tempx >= 55f)
			{
				nowScriptY = -tempx - panel.anchoredPosition.y;
				bflag = true;
			}
			tempx = Mathf.Clamp(float.Parse(temp[0]), -1, 1000);
			if(tempx >= 0f)
			{
				nowScriptX = tempx - panel.anchoredPosition.x;
				bflag = true;
			}
			tempx = Mathf.Clamp(float.Parse(temp[2]), -1, GetMaxHeight());
			if(tempx >= 0f)
			{
				nowScriptHeight = tempx - panel.sizeDelta.y;
				bflag = true;
			}

			if(bflag)
			{
				// The y diff is negated because DoChangeXYDiff subtracts diff.y; -55 - 145 = -200
				// lands at the requested 200.
				AnimationWindowHeight(nowScriptHeight, nowScriptX, -nowScriptY);
				adv.ActStoreFlashVariable("$set_chatPos$", "-1,-1,-1");
				return true;
			}
			return false;
		}
        
		/// <summary>
		/// Does nothing until AddChatEndText has stored a callback.
		/// </summary>
		public void CloseChat()
		{
			if (onCloseChat != null)
			{
				onCloseChat();
			}
		}

		public bool Intersects(Vector2 screenPoint)
		{
			var panel = GetPanel("Panel").GetComponent<RectTransform>();
			return RectTransformUtility.RectangleContainsScreenPoint(panel, screenPoint);
		}

		/// voiceType音声再生状態に設定する
		public bool isVoicePlayMode = false;

		/// <summary>
		/// Sets the mode flag immediately; the voice panel and its buttons appear after a
		/// one-second delay.
		/// </summary>
		public void SetupVoiceMail(System.Action onEnd)
		{
			isVoicePlayMode = true;
			StartCoroutine(setVoicePlayMode(onEnd));
		}
		private System.Collections.IEnumerator setVoicePlayMode(System.Action onEnd)
		{
			yield return new WaitForSeconds(1);

			// ボタンの初期状態設定
			PlaySeTag("VoiceMailClick");
			setVoicePlayButtonStatus(false);
			// Clearing the listeners first keeps repeated setups from stacking handlers on the
			// same buttons.
			Button.ButtonClickedEvent btnOK = GetPanel ("PanelVoice").Find ("Back/ButtonOK").GetComponent<Button>().onClick as Button.ButtonClickedEvent;
			btnOK.RemoveAllListeners ();
			btnOK.AddListener (() => {
				PlaySeTag("Ok");
				PlayVoice(onEnd);
			});
			Button.ButtonClickedEvent btnNG = GetPanel ("PanelVoice").Find ("Back/ButtonNG").GetComponent<Button>().onClick as Button.ButtonClickedEvent;
			btnNG.RemoveAllListeners ();
			btnNG.AddListener (() => {
				PlaySeTag("Cancel");
				GetPanel("PanelVoice").gameObject.SetActive(false);
				onEnd();
			});

			GetPanel("PanelVoice").gameObject.SetActive(true);

		}

		/// <summary>
		/// The voice file is found by matching the panel title, with CR/LF stripped, against
		/// VoiceWordData entries whose cate is Voice; the last match wins, and no match leaves the
		/// name empty. Cancel stays disabled until the one-second BGM fade-out ends and playback
		/// starts.
		/// </summary>
		private void PlayVoice(System.Action onEnd)
		{
			setVoicePlayButtonStatus(true);

			// キャンセルボタン押下時の処理
			Button btnNG = GetPanel ("PanelVoice").Find ("Back/ButtonCancel").GetComponent<Button>();
			btnNG.interactable = false;
			btnNG.onClick.RemoveAllListeners ();
			// Cancel stops the voice, fades the BGM back in, then hides the panel, stops the
			// waiter and calls onEnd.
			btnNG.onClick.AddListener (delegate() {
				btnNG.interactable = false;
				StopVoice(0.1f);
				PlaySeTag("Cancel");
				StartCoroutine(bgmFifo(false, () =>
				{
					GetPanel("PanelVoice").gameObject.SetActive(false);
					if (WaitCoroutine != null)
					{
						StopCoroutine(WaitCoroutine);
					}
					WaitCoroutine = null;
					btnNG.interactable = true;
					onEnd();
				}));
			});

			string displayTitle = GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/Text").GetComponent<Text> ().text;
			GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/SystemText/Image/Text").GetComponent<Text> ().text = "再生中...";

			// voiceの完全なファイル名の取得
			string voiceFileName = string.Empty;
			JsonData vwJson = JsonMapper.ToObject (CharacterSettings.Instance.VoiceWordData);
			foreach (string key in vwJson.Keys) {
				string tVoiceTitle = vwJson [key] ["title"].ToString ().Replace ("\r", string.Empty).Replace ("\n", string.Empty);
				if (tVoiceTitle == displayTitle && vwJson [key] ["cate"].ToString () == "Voice") {
					voiceFileName = "Profile/" + vwJson [key] ["chara"] + "/" + vwJson [key] ["voice"].ToString ();
				}
			}

			StartCoroutine(bgmFifo(true, () =>
			{
				PlayVoice (voiceFileName, 1);
				btnNG.interactable = true;	//キャンセルボタンを有効化
				WaitCoroutine = StartCoroutine (voiceWaiting ());
			}));
		}

		/// <summary>
		/// Swaps the OK and NG buttons for Cancel, and the static icon for the moving one, while
		/// playing.
		/// </summary>
		private void setVoicePlayButtonStatus(bool nowPlaying)
		{
			GetPanel ("PanelVoice").Find ("Back/ButtonOK").gameObject.SetActive(!nowPlaying);
			GetPanel ("PanelVoice").Find ("Back/ButtonNG").gameObject.SetActive(!nowPlaying);
			GetPanel ("PanelVoice").Find ("Back/ButtonCancel").gameObject.SetActive(nowPlaying);

			GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/Icon/back/icon").gameObject.SetActive(!nowPlaying);
			GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/Icon/back/moveIcon").gameObject.SetActive(nowPlaying);
		}

		/// <summary>
		/// Ten steps 0.1 s apart, about one second in total. Fading out sets the volume from 9/9
		/// down to 0/9, fading in from 0/9 up to 9/9, and onEnd runs after the last step.
		/// </summary>
		private System.Collections.IEnumerator bgmFifo(bool isFadeOut, System.Action onEnd)
		{
			for(int i = 0; i < 10; i++)
			{
				if (isFadeOut)
				{
					SetBgmVol((9-i)/9f);
				}
				else
				{
					SetBgmVol((i)/9f);
				}

				yield return new WaitForSeconds(0.1f);
			}
			onEnd();
			yield return null;
		}

		/// <summary>
		/// The outer loop waits until the voice is reported as playing, because only the inner loop
		/// clears isVoicePlayYet. The inner loop then waits until it stops. If playback never
		/// starts, this keeps waiting until the cancel handler stops it.
		/// </summary>
		private System.Collections.IEnumerator voiceWaiting()
		{
			bool isVoicePlayYet = true;
			while (isVoicePlayYet)
			{
				while (isVoicePlaying())
				{
					isVoicePlayYet = false;
					yield return null;
				}
				yield return null;
			}

			GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/SystemText/Image/Text").GetComponent<Text> ().text = "再生終了";
			GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/Icon/back/icon").gameObject.SetActive(true);
			GetPanel ("PanelVoice").Find ("Back/VoiceMailItem/Content/Balloon/Icon/back/moveIcon").gameObject.SetActive(false);
			yield break;
		}

		/// <summary>
		/// Only the exact value 1 in $disable_chatwindow_move$ blocks moving; a missing variable
		/// defaults to 0.
		/// </summary>
		public bool isChatWindowCanMove()
		{
			if (adv.GetFlashVariable("$disable_chatwindow_move$","0") == "1")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The counter goes 1..100 and wraps. For example, after chatwin0100 the next name is
		/// chatwin0001, and any existing child with that name is destroyed first, so the oldest
		/// balloon is recycled.
		/// </summary>
		private string panelMentenancer()
		{
			logNumber = (logNumber < MAX_LOGNUMBER) ? logNumber + 1 : 1;
			string name = string.Format("chatwin{0:0000}", logNumber);

			// 同名を削除
			Transform trans = GetScrollContent().Find(name);
			if (trans != null)
			{
				Destroy (trans.gameObject);
			}

			return name;
		}

	}
}

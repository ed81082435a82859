/*
 * Drives a slide-out conversation log panel: it moves the panel along X between a closed and an
 * open position by tap, drag or Escape, and fills a scroll list with speech balloons cloned from
 * template children. OnStart wires the input triggers, finds the templates and replays any text
 * queued before start, while OnUpdate advances the single Easing that animates opening or closing.
 * openAnimation, isOpenLog and isDraggingWindow together gate input, so taps and drags are ignored
 * while a slide runs. Balloons can highlight a glossary term and open a tooltip, with the glossary
 * loaded once into a static shared field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entity;
using UnityEngine.Events;
using Shand;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;
using LitJson;

namespace CommonWindow
{
	public class LogWindow : UI.Window
	{
	    /// <summary>
	    /// アイテムプレハブ
	    /// </summary>
	    private GameObject itemPrefab;
	    /// <summary>
	    /// 自分用アイテムプレハブ
	    /// </summary>
	    private GameObject myItemPrefab;
	    /// <summary>
	    /// 吹き出しテクスチャ
	    /// </summary>
	    private Texture2D balloonTexture;
	    /// <summary>
	    /// 自分用吹き出しテクスチャ
	    /// </summary>
	    private Texture2D myBalloonTexture;

		/// <summary>
		/// Every line given to AddText, in order, as the character id paired with a two-item list:
		/// index 0 is the name alias (may be null) and index 1 is the text. Render replays it when
		/// the window starts.
		/// </summary>
		private List<KeyValuePair<String, List<String>>> textList = new List<KeyValuePair<String, List<String>>>();

	    /// <summary>
	    /// スタートしている
	    /// </summary>
	    private bool isStarted = false;
	    /// <summary>
	    /// ログが開いている
	    /// </summary>
	    private bool isOpenLog = false;
	    /// <summary>
	    /// 開閉アニメーションを行っているもの
	    /// </summary>
	    private Easing openAnimation = null;
	    /// <summary>
	    /// 開始したら呼ぶアクション
	    /// </summary>
	    private Action onStartOpenLog = null;
	    /// <summary>
	    /// 閉じ始めたら呼ぶアクション
	    /// </summary>
	    private Action onStartCloseLog = null;
	    /// <summary>
	    /// ドラッグしている
	    /// </summary>
	    private bool isDraggingWindow = false;
	    /// <summary>
	    /// ドラッグ中
	    /// </summary>
	    private float dragVector = 0;

		/// <summary>
		/// Overwritten by each AddText call, including with null, so balloons built later and all
		/// balloons replayed by Render use the callback from the latest call.
		/// </summary>
		private Action<IDictionary<string,string>> toolTipAction = null;

	    /// <summary>
	    /// ボタンが有効
	    /// </summary>
	    private bool isButtonActive = true;

	    /// <summary>
	    /// 戻るボタンのイベント
	    /// </summary>
	    private UnityEvent logBackButtonEvent = new UnityEvent();

	    public LogWindow()
	    {
	    }

	    public override string GetWindowName()
	    {
	        return "LogWindow";
	    }

		public override OpenAnimationType GetOpenAnimationType()
		{
			return OpenAnimationType.None;
		}

	    #region 各パーツ

	    /// <summary>
	    /// ウィンドウ
	    /// </summary>
	    private Transform window = null;

		/// <summary>
		///スクロールの中身のTransform
		/// </summary>
		private Transform GetScrollContent()
		{
			// Path is Panel > ScrollView > ScrollContent; balloons are parented here and the Item
			// and MyItem templates are found here.
			return GetPanel("Panel")
				.FindChild("ScrollView")
					.transform.FindChild("ScrollContent");
		}

		#endregion

		/// <summary>
		/// 初期化ログのX座標取得
		/// </summary>
		/// <returns></returns>
		private float GetInitialLogPosition()
		{
			// Closed X position: 2000 when Constants.Instance.RealshopEventDisplay is set,
			// otherwise 215. It is also the upper clamp for dragging.
			return Constants.Instance.RealshopEventDisplay ? 2000 : 215;
		}

		/// <summary>
		/// ログが表示されている状態のX座標
		/// </summary>
		/// <returns></returns>
		private float GetOpenLogPosition()
		{
			// Open X position and the lower drag clamp; the panel slides toward smaller X to open.
			return -330;
		}

		/// <summary>
		/// ウィンドウが表示されているかどうか
		/// </summary>
		/// <param name="tf"></param>
		/// <returns></returns>
		public bool Show(bool tf)
		{
            // Re-fetches the panel and stores it in the window field on each call.
            window = GetPanel("Panel");

			if (window)
			{
				window.gameObject.SetActive(tf);
				// Returns the opposite of the requested visibility when the panel exists, and
				// false when it does not.
				return !tf;
			}
			return false;
		}

	    /// <summary>
	    /// アニメーションしたときに呼ぶアクションをセット
	    /// </summary>
	    /// <param name="onStartOpenLog"></param>
	    /// <param name="onStartCloseLog"></param>
	    public void SetAnimationEvent(Action onStartOpenLog, Action onStartCloseLog)
		{
			// Both callbacks are invoked by the open and close animations, so they must be set
			// before the first tap or drag.
			this.onStartOpenLog = onStartOpenLog;
			this.onStartCloseLog = onStartCloseLog;
		}

		/// <summary>
		/// Startだよ！
		/// </summary>
		protected override void OnStart()
	    {

	        // Starts at the closed position before any input is wired.
	        SetXPosition(GetInitialLogPosition());


	        logBackButtonEvent.RemoveAllListeners();
	        // Escape only closes; when the log is closed the event does nothing.
	        logBackButtonEvent.AddListener(() =>
	        {
	            if (isOpenLog)
	            {
	                OnLogButton();
	            }
	        });

	        //開閉ボタン
	        var buttonTrigger = GetPanel("Panel").FindChild("LogOpenClose").gameObject.AddComponent<EventTrigger>();
	        // A tap on the toggle button opens or closes, dragging it moves the panel, and
	        // releasing decides where it settles.
	        Entity.EventTrigger.SetButtonUpEvent(buttonTrigger, OnLogButton);
	        Entity.EventTrigger.SetButtonDragEvent(buttonTrigger, OnDragLogButton);
	        Entity.EventTrigger.SetButtonEndDragEvent(buttonTrigger, OnDragEndLogButton);

			// 閉じるボタン
			var bktrigger = GetPanel("Panel").parent.FindChild("BackGround").gameObject.AddComponent<EventTrigger>();
			// The BackGround sibling, shown only while open, closes the log when tapped.
			Entity.EventTrigger.SetButtonUpEvent(bktrigger, OnLogButton);

	        //スクロールの中身
	        itemPrefab = GetScrollContent().FindChild("Item").gameObject;

			// Templates are found before Render because AddBalloon clones itemPrefab.
			myItemPrefab = GetScrollContent().FindChild("MyItem").gameObject;

			//描画
			Render();
	        // Set after Render, so AddText calls made earlier are shown once by Render and later
	        // ones go straight to AddBalloon.
	        isStarted = true;
	    }

	    /// <summary>
	    /// Updateだよ！
	    /// </summary>
	    protected override void OnUpdate()
	    {
	        //アニメーション中だったら時間を加算する
	        if (openAnimation != null)
	        {
	            // The Easing is advanced manually each frame; its finish callback nulls
	            // openAnimation, which ends the updates.
	            openAnimation.Update(UnityEngine.Time.deltaTime);
	        }

	        // Ignored while a dialog is showing.
	        if(Input.GetKeyDown(KeyCode.Escape) && !Dialog.isDialogWindowActive)
	        {
	            logBackButtonEvent.Invoke();
	        }

	    }

	    /// <summary>
	    /// 開いているかどうか
	    /// </summary>
	    /// <returns></returns>
	    public bool IsOpen()
	    {
	        // Also true during a close animation or any drag, not only when fully open.
	        return isOpenLog || openAnimation != null || isDraggingWindow;
	    }

	    /// <summary>
	    /// 無条件に開閉
	    /// </summary>
	    public void SetActive(bool isActive)
	    {
	        // Hides or shows immediately without animation; hiding also marks the log closed so
	        // the next tap opens it.
	        GetWindow().SetActive(isActive);
	        if (!isActive)
	        {
	            isOpenLog = false;
	        }
	    }

	    /// <summary>
	    /// ボタンのActive
	    /// </summary>
	    /// <param name="isActive"></param>
	    public void Activate(bool isActive)
	    {
	        // Checked by taps and at drag end; drags themselves still move the panel while
	        // inactive.
	        this.isButtonActive = isActive;
	    }

	    /// <summary>
	    /// 開く動作
	    /// </summary>
	    private void StartOpenAnimation()
	    {
	        // Marked open at the start, so IsOpen and OnLogButton see the new state during the
	        // half-second ElasticInOut slide from the current X to -330.
	        isOpenLog = true;
	        openAnimation = new Easing();
	        openAnimation.Start(
	            EasingPattern.ElasticInOut,
	            .5f,
	            GetXPosition(),
	            GetOpenLogPosition()
	            );
	        openAnimation.SetFinishEvent(() =>
	        {
	            this.openAnimation = null;
	        });
	        // Each Easing step writes the interpolated X straight to the panel.
	        openAnimation.SetOnUpdate((x) =>
	        {
	            SetXPosition(x);
	        });

	        onStartOpenLog();
			// Showing the background lets a tap outside the panel close it.
			GetPanel("Panel").parent.FindChild("BackGround").gameObject.SetActive(true);

	    }

	    /// <summary>
	    /// 閉まる動作
	    /// </summary>
	    public void StartCloseAnimation(Action onEnd = null)
	    {
	        // Closes from wherever the panel is, e.g. a half-dragged -100, back to the closed X
	        // over half a second.
	        isOpenLog = false;
	        openAnimation = new Easing();
	        openAnimation.Start(
                EasingPattern.ElasticInOut,
	            .5f,
	            GetXPosition(),
				GetInitialLogPosition()
	            );
	        // onEnd runs only after the slide finishes, not when it starts.
	        openAnimation.SetFinishEvent(() =>
	        {
	            this.openAnimation = null;
	            if (onEnd != null)
	            {
	                onEnd();
	            }
	        });
	        openAnimation.SetOnUpdate((x) =>
	        {
	            SetXPosition(x);
	        });

	        onStartCloseLog();

			// The background is hidden at once, before the slide ends.
			GetPanel("Panel").parent.FindChild("BackGround").gameObject.SetActive(false);

	    }

	    /// <summary>
	    /// ボタンを押した
	    /// </summary>
	    private void OnLogButton()
	    {
	        // Taps are ignored while buttons are inactive, while a slide runs, or mid-drag.
	        if (!isButtonActive) { return; }

	        if (openAnimation != null) { return; }
	        if (isDraggingWindow) { return; }

	        if (!isOpenLog)
	        {
	            PlaySeTag("LogOpen");
	            StartOpenAnimation();
	        }
	        else
	        {
	            PlaySeTag("LogClose");
	            StartCloseAnimation();
	        }
	    }

	    /// <summary>
	    /// ウィンドウを動かす
	    /// </summary>
	    /// <param name="diffX"></param>
	    /// <returns></returns>
	    public bool MoveDiffWindowXPosition(float diffX)
	    {
	        // Only moves the panel after the toggle button reported a drag; otherwise it returns
	        // false and leaves X alone.
	        if (!isDraggingWindow) { return false; }

	        // The sign of the last delta later picks the settle direction.
	        dragVector = diffX;
	        var pos = GetXPosition() + diffX;
	        // Example with closed X 215: at X 200, a delta of +40 gives 240, clamped to 215.
	        var clp = Mathf.Clamp(pos, GetOpenLogPosition(), GetInitialLogPosition());
	        SetXPosition(clp);


	        return true;
	    }

	    /// <summary>
	    /// 開閉ボタンをドラッグしているとき
	    /// </summary>
	    private void OnDragLogButton()
	    {
	        // A drag that starts during a slide is ignored.
	        if (openAnimation != null) { return; }
	        this.isDraggingWindow = true;
	    }

	    /// <summary>
	    /// 開閉ボタンのドラッグが終了したとき
	    /// </summary>
	    private void OnDragEndLogButton()
	    {

	        if (!isDraggingWindow) { return; }
	        isDraggingWindow = false;

	        // Drag state is cleared first, so when buttons are inactive the panel just stays where
	        // it was dropped.
	        if (!isButtonActive) { return; }

	        float currentX = GetXPosition();
	        // Distances to the two ends of the slide range. If either is at most 0.1, the drag
	        // already reached that end; a closed log that reached the open end is put in the open
	        // state, otherwise the open state stays as it was.
	        float maxX = currentX - GetOpenLogPosition();
	        float minX = GetInitialLogPosition() - currentX;
	        if (maxX <= 0.1f && !isOpenLog) { StartOpenAnimation(); return; }
	        if (maxX <= 0.1f || minX <= 0.1f) { return; }

	        // Between the ends the last drag delta decides: with closed X 215, a drop at -300
	        // after a delta of -5 gives distances 30 and 515, so it opens; a positive delta
	        // closes.
	        if (dragVector < 0)
	        {
	            StartOpenAnimation();
	        }
	        else
	        {
	            StartCloseAnimation();
	        }
	    }

		/// <summary>
		/// 吹き出しを吹き出すのに必要な距離
		/// </summary>
		/// <returns>吹き出し幅</returns>
		private float BalloonDistance()
		{
			return 130;
		}

		/// <summary>
		/// 新しいキャラのログに吹き出しの表示
		/// </summary>
		/// <param name="cid">キャラクター番号</param>
		/// <param name="text">発言</param>
		public void AddText(String cid, string text, Action<IDictionary<string,string>> tooltipCb = null, string nameAlias = null)
		{
			toolTipAction = tooltipCb;
			// Queued even after start, but Render runs only in OnStart, so entries are not shown
			// twice.
			textList.Add(new KeyValuePair<string, List<string>>(cid, new List<string>() { nameAlias, text }));
		    if (isStarted)
		    {
		        StartCoroutine(AddBalloon(cid, text, toolTipAction, nameAlias));
                // Called without waiting for the coroutine, which may still be loading the
                // glossary.
                FitScrollContentHeight();
            }
		}

	    /// <summary>
	    /// ログの部分の高さをキャラクター発言数に合わせて調整する
	    /// </summary>
	    private void FitScrollContentHeight()
		{
			MyVerticalLayoutGroup contentGroup = GetScrollContent().GetComponent<MyVerticalLayoutGroup>();
			// The resize logic is handed to the layout group as a callback rather than run here.
			contentGroup.SetAction(() =>
			{
				var rect = GetScrollContent().parent.GetComponent<RectTransform>();
				var contentRect = GetScrollContent().GetComponent<RectTransform>();

				const float CONTENT_HEIGHT = 1198;
				if (contentRect.sizeDelta.y > rect.sizeDelta.y)
				{
					// Only when the content is taller than the viewport; e.g. content 2000 and
					// viewport 800 give an anchored y of 2000 - 800 + 1198 = 2398.
					contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, contentRect.sizeDelta.y - rect.sizeDelta.y + CONTENT_HEIGHT);
				}
			});
	    }

		/// <summary>
		/// 自分用の発言を追加
		/// </summary>
		/// <param name="text"></param>
		public void AddMyText(string text)
		{
			//アイテムを複製
			var item = GameObject.Instantiate(myItemPrefab);
			// Own lines are not queued in textList, so Render never rebuilds them.
			item.gameObject.SetActive(true);
			item.transform.SetParent(GetScrollContent());
			item.transform.localScale = new Vector3(1, 1, 1);

			//セリフと名前()
			item.transform.FindChild("Text_Serif").GetComponent<Text>().text = text.Replace(@"\n", "\n");
			item.transform.FindChild("Text_Name").GetComponent<Text>().text = "PLAYER";

			//固定化させる
			FitScrollContentHeight();
		}

		/// <summary>
		/// テキストリストの吹き出し表示
		/// </summary>
		private void Render()
		{
			foreach(KeyValuePair<String, List<String>> pair in textList)
			{
				// Value[0] is the alias and Value[1] the text; each balloon runs as its own
				// coroutine, all using the latest tooltip callback.
				StartCoroutine(AddBalloon(pair.Key, pair.Value[1], toolTipAction, pair.Value[0]));
			}
		}

	    private Dictionary<string, Texture2D> iconResourceMap = new Dictionary<string, Texture2D>();
	    private Texture2D GetIconTexture(string cid)
	    {
	        // Only successful loads are cached; a missing icon is looked up again on every call.
	        if (iconResourceMap.ContainsKey(cid))
	        {
	            return iconResourceMap[cid];
	        }
	        string abname = string.Format("icon_{0}", cid);
	        string path = string.Format("Textures/Common/CharaIcon/{0}", abname);
	        // Example: cid 12 loads Textures/Common/CharaIcon/icon_12 from Resources.
	        var tex2d = Resources.Load(path) as Texture2D;
	        if (tex2d == null)
	        {
	            return null;
	        }
	        iconResourceMap.Add(cid, tex2d);
	        return tex2d;
	    }

		/// <summary>
		/// 新しいキャラが出てきたときの更新
		/// </summary>
		/// <param name="cid">キャラクター番号</param>
		/// <param name="text">キャラクターの発言</param>
		private IEnumerator AddBalloon(string cid, string text, Action<IDictionary<string, string>> tooltipCb, string nameAlias = null)
		{
			//アイテムを複製
			var item = GameObject.Instantiate(itemPrefab);
			// The balloon is created and parented before any glossary wait, so its place in the
			// list follows call order even if its text is filled later.
			item.gameObject.SetActive(true);
			item.transform.SetParent(GetScrollContent());
			item.transform.localScale = new Vector3(1, 1, 1);

		    // Gated on the field, which holds the callback from the latest AddText, while the
		    // button calls the tooltipCb passed in.
		    if (toolTipAction != null) {
		        // 毎回ダウンロードはイヤーン
		        if (SerifBalloon.TipsData == null)
		        {
		            // The glossary is downloaded once into the static SerifBalloon.TipsData and
		            // shared by later balloons; this coroutine polls each frame until the load
		            // callback sets ready.
		            bool ready = false;
		            yield return AssetLoader.DownloadOperation<TextAsset>(
		                "BundleResources/Individual/Texts/yougo", s =>
		                {
		                    SerifBalloon.TipsData = JsonMapper.ToObject<Dictionary<string, Dictionary<string, string>>>(s.text);
		                    ready = true;
		                });
		            while (!ready) yield return null;
		        }
                // Finds the first glossary key that appears in square brackets; with no match the
                // default pair has a null Key and nothing changes.
                var tip = SerifBalloon.TipsData.FirstOrDefault(k => text.Contains("[" + k.Key + "]"));
		        if (!string.IsNullOrEmpty(tip.Key)) {
		            // Every bracketed occurrence of that key is shown in red without brackets, but
		            // only the first matching key is handled.
		            text = text.Replace("[" + tip.Key + "]", string.Format("<color=red>{0}</color>", tip.Key));
                   var btn = item.GetComponent<Button>();
		            // Clearing listeners first keeps one tooltip handler per cloned balloon.
		            btn.onClick.RemoveAllListeners();
		            btn.onClick.AddListener(() => {
		                Debug.LogWarning("Tooltipボタンが押された!");
		                tooltipCb(tip.Value);
		            } );
		        }
		    }

			//セリフと名前
			item.transform.FindChild("Text_Serif").GetComponent<Text>().text = text;
			// An alias is resolved through its abname parameter; otherwise the full name comes
			// from the character id.
			item.transform.FindChild("Text_Name").GetComponent<Text>().text = nameAlias != null ? NameUtil.getAliasParam(nameAlias, "abname") : NameUtil.GetAlphabetFullName(cid);

			//アイコン
			AddIcon(item, cid);
		}

	    private void AddIcon(GameObject item, string cid)
	    {
	        // The icon sits under the name text.
	        var image = item.transform.FindChild("Text_Name/Icon").GetComponent<Image>();

	        var tex2d = GetIconTexture(cid);

	        if (tex2d != null)
	        {
	            SetImage(image, tex2d);
	            return;
	        }

	        // Falls back to the anonymous icon when no icon exists for the id; the fallback is
	        // loaded each time and not cached.
	        var txt2d = Resources.Load("Textures/Common/CharaIcon/icon_anonymous") as Texture2D;
	        SetImage(image, txt2d);
		}
    }

}

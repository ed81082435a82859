/*
 * Drives the login-bonus screen. Setup picks the header by bonus type: either the message panel
 * with a day count, or a downloaded decoration sprite with a navigator caption and voice. setSetup
 * then fills the scroll grid with one BonusBOX per reward of that bonus. Fanfare scrolls the grid
 * until the newly earned box is in view and then marks it as obtained through performPanel.
 * AddContent builds present-list rows whose click opens a shared description window, with a
 * receive button wired to OnDescriptionReceiveButton.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Belririx.Masterdata.Loginbonus;
using System;
using System.Linq;
using Belririx.Masterdata.Loginbonus_type;
using Belririx.Api.Models.Mail;
using Shand;

public class LoginBonusView : MonoBehaviour
{
	public GameObject Panel;
	public GameObject Loading;
	public GameObject BonusBox;
	public GameObject LoginBonusWindow;
	public Image decoImg;
	public Image decoImgSub;
	public Transform bonusList;
	public Transform presentList;
	public Text Caption;
	public Transform Viewport;
	public Transform ScrollContent;
	public GameObject Sheld;
	public GameObject SheldLoading;
	public GameObject DescriptionSheld;
	public Button prevButton;
	public Button backButton;
	public Text prevBackText;
	public GameObject chiharuImage;
	public GameObject erikaImage;
	public GameObject RewardContent;
	public Transform ItemListPresent;
	public Transform ContentsPresent;
	public Color ItemListNowColor;
	public Color ItemListNextColor;
	public Action OnOkButton;
	public Action OnAllReceiveButton;
	public Action<MailObject, Action> OnDescriptionReceiveButton;
	public Transform MessageBoxInfo;
	/// <summary>
	/// BG
	/// </summary>
	public Image Background;

	/// <summary>
	/// 前へボタンのテキスト
	/// </summary>
	public Text Button2Text;

	/// <summary>
	/// 次を開くボタンが押されたときのSE
	/// </summary>
	public AudioClip NextRewardSound;

	/// <summary>
	/// ウィンドウを閉じるときのSE
	/// </summary>
	public AudioClip CloseWindowSound;

	/// <summary>
	/// ボーナス詳細ウィンドウ
	/// </summary>
	public Transform DescriptionWindow;

	/// <summary>
	/// ボーナス詳細ウィンドウのテキスト部分
	/// </summary>
	public Text DescriptionTitle;
	public Text DescriptionText;

	/// <summary>
	/// 一括受け取りボタン
	/// </summary>
	public Button ReceiveAllButton;

	/// <summary>
	/// ボーナス詳細ウィンドウの中の報酬アイコン
	/// </summary>
	Belririx.RewardContent DescriptionRewardContent;

	/// <summary>
	/// スクロールビュー
	/// </summary>
	ScrollRect scrollView;

	/// <summary>
	/// リストの数
	/// </summary>
	int contentsCount;

	/// <summary>
	/// Reward boxes keyed by master reward id. Entries are cleared and rebuilt in setSetup.
	/// </summary>
	Dictionary<int, Belririx.BonusBOX> rewards = new Dictionary<int, Belririx.BonusBOX>();

	/// <summary>
	/// Grid row of each reward id, 1-based with four boxes per row, so the fifth reward (index 4)
	/// lands in row 2. Fanfare reads it to decide how far to scroll.
	/// </summary>
	Dictionary<int, int> rewardLine = new Dictionary<int, int>();

	/// <summary>
	/// ウィンドウアニメーション
	/// </summary>
	Easing windowMoveAnimation;

    /// <summary>
    /// Stays true while setSetup builds the boxes that come before the first-bonus entry, so those
    /// are drawn as already obtained; AddbonusBOX turns it off at that entry.
    /// </summary>
    bool enableGetIcon = true;

    /// <summary>
    /// Both flags are set true at the start of Setup. fanfalePreBusy clears once the header content
    /// is ready, and fanfaleBusy clears when setSetup or performPanel finishes.
    /// </summary>
    public bool fanfaleBusy = false;
    public bool fanfalePreBusy = false;
	/// <summary>
	/// Reward id taken from the mail; AddbonusBOX compares against it to split obtained boxes from
	/// pending ones.
	/// </summary>
	int? firstBonusId;

    /// <summary>
    /// True while a description popup is open; the click handlers set it, and it is cleared on
    /// close or after a receive finishes.
    /// </summary>
    public bool isDescriotionOpen = false;
	
    public int Page = 1;
    public int MaxPage = 1;
    public int LinePerPage = 10;

	/// <summary>
	/// Looks up the object named SceneBehaviour on every call; if none exists, GameObject.Find
	/// returns null and the GetComponent call throws.
	/// </summary>
	public T GetSceneBehaviour<T>()
	{
		return GameObject.Find("SceneBehaviour").GetComponent<T> ();
	}

	public void PlaySeTag (string tagname)
	{
		this.GetSceneBehaviour<BaseScene> ().PlaySeTag (tagname);
	}

	public void PlayVoice (string tagname , int count)
	{
		this.GetSceneBehaviour<BaseScene> ().PlayVoice (tagname, count);
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// Advances the scroll animation started by AnimationWindowXY; its finish event sets this
		// field to null, which ends the updates.
		if (windowMoveAnimation != null)
		{
			windowMoveAnimation.Update(Time.deltaTime);
		}
	}
    /// <summary>
    /// Description-window content instance, created by the click handlers and destroyed on close or
    /// after a receive.
    /// </summary>
    GameObject rcobj;

    /// <summary>
    /// Closes the popup opened by either click handler and releases the back-button lock they set.
    /// </summary>
    public void OnCloseDescriotionWindow()
    {
        this.PlaySeTag("Cancel");
        if (rcobj != null)
            GameObject.Destroy(rcobj);
        DescriptionWindow.gameObject.SetActive(false);
        DescriptionSheld.gameObject.SetActive(false);
        BaseScene.BackbuttonLock = false;
        isDescriotionOpen = false;
    }
	
	/// <summary>
	/// 新規報酬の受け取り
	/// </summary>
	/// <param name="days">ログイン継続日数</param>
	public void Setup(LoginBonusType lbtype, string title, string desc, int days, int nextdays, Belririx.Api.Models.Mail.MailObject mail)
	{
		fanfaleBusy = true;
		fanfalePreBusy = true;
		MessageBoxInfo.gameObject.SetActive(false);
		ItemListPresent.gameObject.SetActive(false);
		Transform MessageWindow = null;
		// A null type is treated like id 0, the message layout; ids other than 0 to 3 change
		// nothing beyond the busy flags and the hidden panels.
		switch (lbtype != null ? lbtype.Id.Get() : 0)
		{
			case 0: //Message
				MessageWindow = MessageBoxInfo;
				ItemListPresent.gameObject.SetActive (true);
				// With zero days, cap3 is shown in place of the counter; otherwise DaysNum holds
				// the count that AddContent's receive callback later counts down.
				if(days == 0) {

					MessageWindow.FindChild("cap3").gameObject.SetActive(true);
					MessageWindow.FindChild("cap2").gameObject.SetActive(false);
					MessageWindow.FindChild("DaysNum").gameObject.SetActive(false);
				} else {
					BaseScene.SetText(MessageWindow.FindChild("DaysNum"), days.ToString());
				}
				scrollView = ItemListPresent.FindChild ("Scroll View").GetComponent<ScrollRect> ();
				MessageWindow.gameObject.SetActive (true);
				BaseScene.DestroyAllChildlen (ContentsPresent);
				// The message layout needs no download, so both busy flags clear right away.
				this.fanfalePreBusy = false;
				this.fanfaleBusy = false;
				break;

            case 1:
            case 2:
            case 3:
	// title holds a sprite name, then a colon, then one or two captions split by '|'. The first
	// caption is for the default navigator and the second for the other navigator value, which
	// falls back to the first if only one is given; for example "a:x|y" loads sprite a and shows x
	// or y.
	string[] param = title.Split(':');
				if (param.Length == 0)
				{
					Caption.text = string.Empty;
					this.fanfalePreBusy = false;
				}
				else
				{
					StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/LoginBonus/" + param[0],
					sprite =>
						{
							decoImg.sprite = sprite;
							decoImgSub.sprite = sprite;
							// fanfalePreBusy clears only when the sprite arrives, and the voice
							// line plays only for bonus type 1.
							this.fanfalePreBusy = false;
							string charaPlayer = MyApplication.Instance.GetPlayerVariable("navigator", "chiharu");
							if (charaPlayer == "erika")
							{
								chiharuImage.SetActive(false);
								erikaImage.SetActive(true);
								string[] wordsErika = param[1].Split('|');
								Caption.text = wordsErika.Count() == 1 ? wordsErika[0] : wordsErika[1];
								if (lbtype.Id.Get() == 1)
									PlayVoice("system/erika/sys_login", 2);
							}
							else
							{
								chiharuImage.SetActive(true);
								erikaImage.SetActive(false);
								string[] words = param[1].Split('|');
								Caption.text = words[0];
								if (lbtype.Id.Get() == 1)
									this.PlayVoice("system/chiharu/sys_login",2);
							}
						}, false, false, 10));
				}
				break;
		
			default:
				break;
		}
		


    }
   /// <summary>
   /// Rebuilds the reward grid for the bonus that the mail's reward belongs to. It resets the
   /// scroll to the top and clears both maps first, so it can be called again for a new mail.
   /// rewards.Add throws ArgumentException if two master entries share an id.
   /// </summary>
   public void setSetup (LoginBonusType lbtype, Belririx.Api.Models.Mail.MailObject mail) {
		firstBonusId = mail.LoginbonusReward;
        this.enableGetIcon = true;
		int line = 0;
		rewardLine.Clear();
		rewards.Clear();
		this.bonusList.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
		BaseScene.DestroyAllChildlen(ScrollContent);
		var reward = Reward.Get(Util.TaggedInt32<RewardTag>.Make(mail.LoginbonusReward.Value));
		// Boxes are laid out in Reward.All() order, and that order also decides which boxes count
		// as obtained in AddbonusBOX.
		foreach(var r in Reward.All().Where(r => r.Loginbonus.Id == reward.Loginbonus.Id))
		{
			rewards.Add(r.Id.Get(), AddbonusBOX(Belririx.Api.Models.Reward.RewardObject.Make(r.RewardType.Value, r.RewardId, r.RewardValue), lbtype, false, r));
			rewardLine.Add(r.Id.Get(), (line / 4) + 1);
			line++;
		}
		this.fanfaleBusy = false;
	}
	
	public void deleteIcon () {

		BaseScene.DestroyAllChildlen(ScrollContent);
	}
	public void deleteIconPresent () {
		
		BaseScene.DestroyAllChildlen(ContentsPresent);
		presentList.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}



	private float prefDeltaY;

    /// <summary>
    /// rid must be a non-null id that setSetup put in rewardLine. Boxes past the first row are
    /// scrolled into view first, while a box in row 1 goes straight to performPanel.
    /// </summary>
    public void Fanfare(int? rid)
    {
		this.fanfaleBusy = true;

		BaseScene.BackbuttonLock = true;
		Sheld.SetActive(true);
		if ( this.rewardLine[rid.Value] > 1)
		{
			bonusList.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Clamped;
			// Worked example: row 3 gives a deltaY of 300 (150 per row). With a content height of
			// 900 and a viewport of 450, the scrollable range v is 450. At the top (position 1)
			// moveA is 0, so vpc is 300/450 ≈ 0.67 and the position eases from 1 to about 0.33.
			float deltaY = (this.rewardLine[rid.Value] - 1 ) * 150;
			Vector2 ds = ScrollContent.GetComponent<RectTransform>().sizeDelta;
			float y = ds.y;
			float y2 = bonusList.GetComponent<RectTransform>().sizeDelta.y;
			float moveA = (1 - bonusList.GetComponent<ScrollRect>().verticalNormalizedPosition) * Mathf.Clamp(y - y2, 0, 10000);

			float deltaY2 = deltaY - moveA;
			var v = Mathf.Clamp(y - y2, 0, 10000);
			// If the scrollable range equals the one from the previous fanfare, the scroll is
			// skipped. On a first call with no scrollable range, both values are 0, which also
			// skips the division below.
			if (v == prefDeltaY)
			{
				performPanel(rid.Value);
			}
			else
			{
				var vpc = Mathf.Clamp(deltaY2 / v, -1, 1);
				AnimationWindowXY(vpc, ()=>{ performPanel(rid.Value);});
			}
			prefDeltaY = v;
		}
		else
		{
			performPanel(rid.Value);
		}
	}
    /// <summary>
    /// Ends the fanfare: swaps the box's icon states, removes the input shield, unlocks back
    /// navigation and restores the elastic scrolling that Fanfare switched to clamped.
    /// </summary>
    private  void performPanel(int rid)
	{
		PlaySeTag("GetLoginBonus");
		rewards[rid].changeIconStatus("get", false);
		rewards[rid].changeIconStatus("splash", true);
        rewards[rid].changeIconStatus("white", false);
		Sheld.SetActive(false);
		BaseScene.BackbuttonLock = false;
		this.fanfaleBusy = false;
		
		bonusList.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Elastic;
	}
    public Belririx.BonusBOX AddbonusBOX(Belririx.Api.Models.Reward.RewardObject reward, LoginBonusType lbtype, bool isNow, Belririx.Masterdata.Loginbonus.Reward r)
	{
        // Once the box for firstBonusId is reached, this box and all later ones are drawn as not
        // yet obtained. For example, ids 10, 11 and 12 with a firstBonusId of 11 leave 10 obtained
        // and 11 and 12 pending.
        if (firstBonusId == r.Id.Get() && firstBonusId != null)
            enableGetIcon = false;
		var count = reward.Value;
		var bb = GameObject.Instantiate (BonusBox);
		bb.transform.SetParent(ScrollContent);
		bb.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
		Belririx.BonusBOX b = bb.GetComponent<Belririx.BonusBOX> ();
		var title = r.MailTitle;
		var desc = r.MailDescription;
		var days = r.Days;
        var already = enableGetIcon;
		b.Setup (reward, count ?? 0, already, days + "日目");
		b.changeIconStatus("white", true);
        if (already)
        {
            b.changeIconStatus("get", true);
            b.changeIconStatus("white", false);
        }
		// The handler captures this box's title, text, reward and state. It hides the receive
		// button and moves the close button to the horizontal centre, so grid entries can only be
		// viewed here, not received.
		b.OnClick = ()=>{ 
            isDescriotionOpen = true;
            this.DescriptionTitle.text = title; this.DescriptionText.text = desc; 
            this.DescriptionWindow.gameObject.SetActive(true); 
            this.rcobj = GameObject.Instantiate(RewardContent);
            this.rcobj.transform.SetParent(this.DescriptionWindow.transform.FindChild("Content"));
            DescriptionRewardContent = rcobj.GetComponent<Belririx.RewardContent>();
            DescriptionRewardContent.Setup(reward, count ?? 0, already, days + "", null);
            BaseScene.BackbuttonLock = true;
            DescriptionSheld.gameObject.SetActive(true);
            DescriptionWindow.FindChild("RecieveButton").gameObject.SetActive(false);
            var rc = DescriptionWindow.FindChild("Button").GetComponent<RectTransform>();
            rc.localPosition = new Vector3(0, rc.localPosition.y, rc.localPosition.z);
		    this.PlaySeTag("DescOpen");
        };
		return b;
	}

	/// <summary>
	/// Adds one present-list row; isNow marks the row as receivable now, and a null mail gives a
	/// row with no click handler.
	/// </summary>
	public void AddContent(Belririx.Api.Models.Reward.RewardObject reward, LoginBonusType lbtype, bool isNow, Belririx.Api.Models.Mail.MailObject mail, Action onClickEnd = null)
	{
		DateTime? dt = null;
		if (mail != null && mail.ReceivedAt != null)
		{
			dt = mail.ReceivedAt;
		}
		var count = reward.Value;
		var aroundmail = GameObject.Instantiate (RewardContent);
        var already = false;
		string datestr = null;
		aroundmail.transform.SetParent (ContentsPresent);

        already = !isNow;
        
		if(dt != null) {
			// Uses no zero padding, so month 3 is written as 3, not 03.
			datestr = string.Format("{0}/{1}/{2}", dt.Value.Year,dt.Value.Month,dt.Value.Day);
		}

		aroundmail.transform.GetComponent<Image>().color = isNow == false ? ItemListNextColor : ItemListNowColor;
		aroundmail.transform.localScale = Vector3.one;
		Belririx.RewardContent proc = aroundmail.GetComponent<Belririx.RewardContent> ();
		 
		
		string expire = null;
		if(mail != null && mail.ReceiveLimitDate != null) {
			// The expiry text is only shown for the current, receivable entry.
			if(isNow==true) {
				expire = mail.ReceiveLimitDate.Value.ToString("yyyy年MM月dd日 HH時mm分");
			}
		}
		proc.Setup (reward, count ?? 0, already, datestr, expire);
		if (mail != null)
		{
			if (isNow == false)
			{
				proc.PresentMode(mail.Title, true);
			}

			proc.OnClick = () => {
                this.isDescriotionOpen = true; 
				// An empty title is replaced with a default title and description on the mail
				// object itself, so the change persists for later opens.
				if(mail.Title == string.Empty) {
					mail.Title = "親密度アップボーナス";
					mail.Description = "親密度がアップした時にゲットした報酬です。";
				}
				this.DescriptionTitle.text = mail.Title == string.Empty ? string.Empty: string.Format("【{0}】", mail.Title); this.DescriptionText.text = mail.Description; 
				this.DescriptionSheld.gameObject.SetActive(true);
				this.DescriptionWindow.gameObject.SetActive(true); 
				this.rcobj = GameObject.Instantiate(RewardContent);
				this.rcobj.transform.SetParent(this.DescriptionWindow.transform.FindChild("Content"));
				DescriptionRewardContent = rcobj.GetComponent<Belririx.RewardContent>();
				DescriptionRewardContent.Setup(reward, count ?? 0, already, datestr, expire);
                Button btn = this.DescriptionWindow.FindChild("RecieveButton").GetComponent<Button>();
                Button Cbtn = this.DescriptionWindow.FindChild("Button").GetComponent<Button>();
                // isNow is captured by the closures, so once the receive callback sets it to
                // false, this button stays disabled on later opens.
                btn.interactable = isNow;
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(delegate {
					PlaySeTag("GetLoginBonus");
                    BaseScene.BackbuttonLock = true;
					DescriptionRewardContent.Setup(reward, count ?? 0, true, datestr, null);
					if (OnDescriptionReceiveButton != null)
					{       
                        
						 // Both buttons stay disabled until the receive callback runs, so neither
						 // a second receive nor a close can happen mid-request.
						 Cbtn.interactable = false;
						 btn.interactable = false;
                         
						OnDescriptionReceiveButton(mail, () => { proc.Setup(reward, count ?? 0, true, datestr, null);
						    GameObject.Destroy(rcobj);
                            DescriptionWindow.gameObject.SetActive(false);
                            DescriptionSheld.gameObject.SetActive(false);
                            BaseScene.BackbuttonLock = false;
                            // Counts down the DaysNum text set in Setup, which must hold an
                            // integer; when it reaches 0, the receive-all button is disabled.
                            var dayNumber = MessageBoxInfo.FindChild("DaysNum").GetComponent<Text>();
                            dayNumber.text = (int.Parse(dayNumber.text)-1).ToString();
                            if(int.Parse(dayNumber.text) == 0)
                            {
                            	ReceiveAllButton.interactable = false;
                            }
                            isNow = false;
                            Cbtn.interactable = true;
                            isDescriotionOpen = false;
                            if(onClickEnd!=null)
                            	onClickEnd();
                            
						 });
					}
					else
					{
						DescriptionWindow.gameObject.SetActive(false);
						DescriptionSheld.gameObject.SetActive(false);
						BaseScene.BackbuttonLock = false;
					}
				});
				this.PlaySeTag("DescOpen");
			};
		}
	}

	/// <summary>
	/// Moves scrollView linearly from its current position to target over step frames, then sets
	/// target exactly because the loop stops at (step-1)/step. With step 20 and a move from 1 to 0,
	/// frame 10 sits at 0.5. A step of 0 or less jumps straight to target, and without a scrollView
	/// (set only on Setup's message path) nothing happens.
	/// </summary>
	public IEnumerator ScrollTo(float target, int step = 20)
	{
		if (scrollView == null)
		{
			yield break;
		}

		var current = scrollView.verticalNormalizedPosition;

		for (int j = 0; j < step; j++)
		{
			float progress = (float)j / (float)step;
			float p = (current * (1 - progress)) + (target * progress);
			scrollView.verticalNormalizedPosition = p;
			yield return null;
		}

		// 最後にきっちり合わせる
		scrollView.verticalNormalizedPosition = target;
		yield break;
	}
	
	public void OnOkButtunClicked()
	{
		if (OnOkButton != null)
		{
			OnOkButton();
		}
	}
	
	public void OnClickAllReceiveButton()
	{
		if (OnAllReceiveButton != null)
		{
			OnAllReceiveButton();
		}
	}

	/// <summary>
	/// スクロールリストを上下に動かす
	/// </summary>
	public void AnimationWindowXY(float diffY, Action onEnd)
	{
		// temp holds the previous eased value, so each update applies only the change since the
		// last one. The shifts add up to diffY times the total change in x, and a positive diffY
		// lowers the normalized position.
		float temp = 0;
		windowMoveAnimation = new Easing();
		windowMoveAnimation.Start(EasingPattern.QuadraticOut, 0.5f, 0, 1);
		windowMoveAnimation.SetOnUpdate(x =>
		{
			var diff = x - temp;
			var verticalNormalizedPosition = this.bonusList.GetComponent<ScrollRect>().verticalNormalizedPosition - diffY * diff;
			this.bonusList.GetComponent<ScrollRect>().verticalNormalizedPosition -= diffY * diff;
			temp = x;
		});

		// Setting the field to null stops Update from driving the finished animation before onEnd
		// runs.
		windowMoveAnimation.SetFinishEvent(() =>
		{
			windowMoveAnimation = null;
			onEnd();
		});
	}
}

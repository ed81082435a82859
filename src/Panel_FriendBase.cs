/*
 * Fills one friend-list row with the player's trinary icon, name and colour, level, a relative
 * last-login time and an optional clan icon. Tapping the clan icon opens a clan detail window, and
 * pressing the row reports the friend's name through OnClick.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Belririx;
using Belririx.Api.Models.Clan;
using CommonWindow;

public class Panel_FriendBase : MonoBehaviour {
	//----ここから先はUnityの変数
	// Textオブジェクト
	public Text FriendName;
	public Text FriendLevel;
	public Sprite[] TrianryIcon = new Sprite[5];
	public Image FriendFrame;
	public Image FaceBase;
	public Image FaceMask;
	public Image TrinaryIcon;
	public Text TrinaryName;
	public Text LastLogin;
	public Transform ClanList;
	public Transform FriendFlag;

	public Action<string> OnClick;
	public Color[] TrinaryBackColor;
	
	// Use this for initialization
	void Start () {
		if ( OnStartHook != null ) {
			OnStartHook();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	// フレンド画面用
	// Updateの中に書くと重いので、Setupなのです(TT)
	public void Setup( int trinaryIndex, ClanObject clan, string friendName, int friendLevel, bool isFriend, DateTime lastLogin )
	{
		// trinaryIndex must be a valid index into TrianryIcon, the name list and TrinaryBackColor.
		TrinaryIcon.sprite = TrianryIcon[trinaryIndex];
		TrinaryName.text = Entity.NameUtil.GetAlphabetFullName( Entity.NameUtil.GetCids()[trinaryIndex] );
		FriendName.text = friendName;
		FriendLevel.text = friendLevel.ToString();

		FaceBase.color = TrinaryBackColor[trinaryIndex];
		FaceMask.color = TrinaryBackColor[trinaryIndex];

        // Each branch truncates; for example 90 minutes fails the first test and gives TotalHours
        // 1.5, shown as "1時間前".
        var sa = DateTime.Now - lastLogin;
        if( sa.TotalMinutes < 60 ) {
            LastLogin.text = string.Format ( "{0}分前", (int)sa.TotalMinutes );
        }
        else if( sa.TotalHours < 24 ) {
            LastLogin.text = string.Format ( "{0}時間前", (int)sa.TotalHours );
        }
        else if( sa.TotalDays < 30 ) {
            LastLogin.text = string.Format ( "{0}日前", (int)sa.TotalDays );
        }
        else {
            LastLogin.text = "一か月以上前";
        }
        
        // Every Setup call loads and instantiates another frame under ClanList, hidden when clan
        // is null.
        UnityEngine.Object iconframe = Resources.Load ( "UI/KuranIconFrame" );
		setupCuranIcon( iconframe, clan, trinaryIndex );
		FriendFlag.gameObject.SetActive( isFriend );
	}

	void setupCuranIcon( UnityEngine.Object iconframe, ClanObject clan, int trinaryIndex )
	{
		var iconObject = GameObject.Instantiate( iconframe ) as GameObject;
		iconObject.transform.SetParent( ClanList );
		iconObject.transform.gameObject.SetActive( clan != null );
		if ( clan != null ) {
			iconObject.transform.localScale = new Vector3( 0.8f, 0.8f, 1f );
			var icon = iconObject.GetComponent<KuranIcon>();
			icon.UpdateClan( clan.Clan, true, false, clan.Affinity( trinaryIndex ) );
			// Long press and normal tap both open the same detail window.
			icon.OnButtonLongClick = () => onClickClanIcon( clan );
			icon.OnButtonClick = () => onClickClanIcon( clan );
		}
	}
	/// <summary>
	/// Set while a detail window is open so repeated taps do not add more windows; the window's
	/// close event clears it.
	/// </summary>
	bool longClickProcess = false;
	void onClickClanIcon( ClanObject clans )
	{
		if ( longClickProcess ) {
			return;
		}
		longClickProcess = true;
		var window = this.gameObject.AddComponent<ClanDetailWindow>();
		window.SetClanObject( clans );
		window.OnStartedHook = () => window.EraseLockButton();
		window.SetCloseEvent( () => longClickProcess = false );
	}

	public void OnClickButton()
	{
		if ( OnClick != null ) {
			// Reports the name currently shown in the row, which Setup set from friendName.
			OnClick( FriendName.text );
		}
	}
	
	/// <summary>
	/// Called once from Start, so it must be assigned before the component's first frame.
	/// </summary>
	public Action OnStartHook;
}

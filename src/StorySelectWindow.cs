/*
 * Window that checks story data and then hands control to a StoryMainView, starting a scenario or
 * a battle when a story is chosen. OnStart disables the grand menu buttons and runs the story data
 * check as a server coroutine. Its callback, startupMainView, picks which list to show and wires
 * the selection and close callbacks. A selection builds a display name from the story's
 * underscore-separated tags and starts a scenario. For battles it first checks ACT and may offer a
 * full recovery paid in jewels, possibly through the jewel shop, before loading the battle setup
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Story;
using Belririx.Api.Models.Character;
using LitJson;

public class StorySelectWindow : Window
{
	public GrandMenu GrandMenu;

	public string Argment;
	public bool OmoideMode;

	/// <summary>
	/// Null until startupMainView runs; beginScenario and beginBattle both use it to toggle the
	/// loading overlay.
	/// </summary>
	CommonWindow.StoryMainView storyMainView;

	public override string GetWindowName()
	{
		return "StorySelectWindow";
	}
	
	protected override void OnUpdate()
	{
	}

	

	protected override void OnStart()
	{

		this.GrandMenu = GrandMenu.GetInstance();
		this.GrandMenu.DisableButton(true);

		Func<System.Collections.IEnumerator> func = () =>
		{
			return StoryProgressCheck.Instance.CheckStoryData(Belririx.GameServer.StoryGroup.Both, startupMainView);
		};
		
		Belririx.GameServer.Coroutine(func);
	}

	private void startupMainView()
	{
		this.storyMainView = GetWindow().GetComponent<CommonWindow.StoryMainView>();
		
		// Only the value "top" opens the omoide or main list; anything else, null included, goes
		// to SetupLast.
		if(this.Argment != null && this.Argment == "top" )
		{
			if ( this.OmoideMode )
			{
				this.storyMainView.SetupOmoideStory();
			}
			else
			{
				this.storyMainView.SetupMainStory();
			}
		}
		else
		{
			this.storyMainView.SetupLast();	
		}

		this.storyMainView.OnSelectMainStory = onSelectMainStory;
		this.storyMainView.OnClose = () => {
			this.Close();
		};
	}

	//　イベント
	void onSelectMainStory( MainStory story, string Mode = "story", Action onEnd = null)
	{

        this.PlaySeTag("SuperOk");
        BaseScene.GetBaseScene().SetReturnBackScene( SceneType.HomeStory );

		string[] tags = story.RootTag.Split('_');
		string[] jikuTags = story.TagName.Split('_');

		string name = "  N/A  ";

		if (Mode == "event")
		{
			switch(story.StoryKind)
			{
			case StoryKind.Battle:
				onClickBattleButton(story, onEnd);
				break;
			default:
				if ( story.TagName.Contains("btev_ch") && jikuTags.Length > 3)
				{
					// In event mode the name comes from the tag parts. For example, "btev_ch_07_x"
					// gives "ch-004": a third part of 5 or more is reduced by 3, and anything
					// below 5 maps to 1.
					name = string.Format("{0}-{1:000}", jikuTags[1], int.Parse( jikuTags[2] )>=5 ? int.Parse( jikuTags[2] )-3 : 1);
				}
				scenarioStart(Mode, story, name);
				break;
			}
			return;
		}

		switch(story.StoryKind)
		{
		// Anime stories use the second underscore part of RootTag as the name, or keep "  N/A  "
		// if there is none.
		case StoryKind.Anime:	if ( tags.Length > 1 ) { name = tags[1]; } scenarioStart(Mode, story, name);	break;
		case StoryKind.Battle:	onClickBattleButton(story, onEnd);												break;
		case StoryKind.Battleevent: 
			if ( jikuTags.Length > 3)
			{
				// The 000 format has no effect on the string fourth part, so it is copied as is;
				// for example, "a_b_06_12" gives "SPR03-12".
				name = string.Format("SPR{0:00}-{1:000}",int.Parse( jikuTags[2] )>=5 ? int.Parse( jikuTags[2] )-3 : 1,jikuTags[3]);
			}
			scenarioStart(Mode, story, name);	
			break;
			
		case StoryKind.Daydra:
			if ( jikuTags[0].Contains("drm"))
			{
				name = string.Format("LOVDAY-{0:000}", jikuTags[3]);
			}
			else if ( jikuTags.Length > 3)
			{ 
				name = string.Format("DAY{0:00}-{1:000}",int.Parse( jikuTags[2] )>=5 ? int.Parse( jikuTags[2] )-3 : 1,jikuTags[3]);
			}
			scenarioStart(Mode, story, name);
			break;
			
		case StoryKind.Himegoto:
			// Any exception while building the name falls back to the raw TagName and is logged,
			// so the scenario still starts.
			try
			{
				if ( jikuTags[0].Contains("drm"))
				{
					name = string.Format("LOVHIM-{0:000}", jikuTags[3]);
				}
				else if ( jikuTags.Length > 3)
				{
					name = string.Format("HIM{0:00}-{1:000}",int.Parse( jikuTags[2] )>=5 ? int.Parse( jikuTags[2] )-3 : 1,jikuTags[3]);
				}
			}
			catch
			{
				name = story.TagName;
				Debuglogger.LogError("タグ名をパースできません。"+story.TagName);
			}
			scenarioStart(Mode, story, name);
			break;
		}
	}

	void scenarioStart(string Mode, MainStory story, string tagname)
	{
		int cid = Entity.NameUtil.CidToIndex(story.Cid);

		this.StartCoroutine( this.beginScenario(story, tagname, cid, Mode));
	}

	void onClickBattleButton(MainStory story, Action onEnd)
	{
		// TagName is parsed as a float and truncated to an int battle tag; for example, "12.0"
		// becomes 12.
		Util.TaggedInt32<Belririx.Masterdata.Battle.BattleTag> battleTag = Util.TaggedInt32<Belririx.Masterdata.Battle.BattleTag>.Make((int)float.Parse(story.TagName));
		selectedBattle = Belririx.Masterdata.Battle.Battle.Get(battleTag);
		
		// When the battle's Act cost exceeds current ACT, a dialog offers recovery. Yes leads to
		// the battle once recovery succeeds, and No or a declined purchase calls onEnd.
		if(selectedBattle.Act > MyApplication.Instance.ActPoint)
		{
			CommonWindow.Dialog dialog = this.gameObject.AddComponent<CommonWindow.Dialog>();
			dialog.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_Information", string.Empty, "ACTが足りません。\nジュエルを5個消費してACTを全回復できます。回復しますか?", "DialogOpen");
			dialog.SetYesEvent(()=>{
				FullActRequest(()=>{
					StartCoroutine(this.beginBattle(story)); 
				},()=>{
					if(onEnd != null)
						onEnd();
				});
			});
			
			dialog.SetNoEvent(()=>{
				PlaySeTag("Cancel");
				if(onEnd != null)
					onEnd();
			});
		}
		else
		{
			StartCoroutine (this.beginBattle (story)); 
		}
	}	
	
	// ActPointを回復するAPIを呼ぶ
	private void FullActRequest(Action ok, Action ng){

		// Paid and free jewels are pooled, and 5 is the recovery cost checked below.
		int jewel = MyApplication.Instance.PaidJewel + MyApplication.Instance.FreeJewel;
		
		Action reduce = () => {
			
			// Recovery is requested through ReduceTime with the Battle type, the first character
			// object's Character, Afternoon and 5.
			var future = Belririx.Api.Net.Scenario.ReduceTime.Post(
				new Belririx.Api.Net.Scenario.ReduceTime.Request(
					Belririx.Masterdata.Scenario.ScenarioType.Battle,
					MyApplication.Instance.GetCharacterObjects()[0].Character,
					Belririx.Masterdata.Scenario.Timezone.Afternoon, 5));
			
			future.SetCallback((future2) => {
				this.PlaySeTag("UrtlaOk");

				// 汎用なAPIExceptionエラー
				if(future2 == null || future2.HasException) {
                    BaseScene.GetBaseScene().ShowErrorDialog(System.String.Format("ゲームサーバーに接続できません。\n<size=20>(ACTadd failed.)</size>"), 306, null);
					return;
				}

				var dialog = this.gameObject.AddComponent<CommonWindow.Dialog>();
				dialog.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Information", string.Empty, System.String.Format("ACTが回復しました。"), "DialogOpen");
				Belririx.Api.Net.Scenario.ReduceTime.Response response = future2.Result;
				// The application's ActPoint is refreshed from the player object, and the battle
				// starts only after the OK dialog is dismissed.
				MyApplication.Instance.ActPoint = MyApplication.Instance.GetPlayerObject().ActPoint;

				dialog.SetOkEvent(()=>{
					ok();
				});
			});
			
			this.StartCoroutine(future.GetEnumerator());
		};

		Action showModal = () => {
			var dialog = this.gameObject.AddComponent<CommonWindow.Dialog>();
			dialog.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_Information", string.Empty, "ジュエルが不足しています。\nジュエルを購入しますか？", "DialogOpen");
			dialog.SetYesEvent(()=>{
				var jewelShop = this.gameObject.AddComponent<CommonWindow.JewelShopWindow>();
				jewelShop.OnStartHook = ()=>{
					jewelShop.Make(()=>{
						// Jewels are recounted after the shop closes its purchase flow. Recovery
						// runs only if at least 5 are now held, and closing the shop calls ng.
						jewel = MyApplication.Instance.PaidJewel + MyApplication.Instance.FreeJewel;

						if(jewel >= 5){
							reduce();
						}
					});
				};

				jewelShop.OnCloseWindow = ()=>{
					if(ng != null)
						ng();
				};
			});
			
			dialog.SetNoEvent(()=>{
				this.PlaySeTag("Cancel");
				if(ng != null)
					ng();
			});
		};

		if(jewel < 5){

			showModal();
		} else{

			reduce();
		}
		
	}

	// コルーチン
	IEnumerator beginScenario(MainStory story, string tagname, int cid, string Mode)
	{
		// 再生開始時には一時停止しておく
		BranoTo.ADVCmds.GetInstance().PauseScript(true);
		
		ScreenFadeManager.Instance.ResetWaiter();
		
		// SceneManager.LoadSceneでLoading画面に移行時こちらの処理で止まっていたら復帰させる
		HomeSceneBehaviour.STAGE_OPEN_isAlready = false;
		
		// このタイミングでloading表示にする
		storyMainView.transform.Find("Sheld").gameObject.SetActive(true);
		
		// Waits frame by frame until home initialization has finished, with the Sheld overlay
		// shown meanwhile.
		while(!HomeSceneScenario.isEndInitializeHome)
		{
			yield return null;
		}
		
		// 全画面表示を止めてからシーン開始する
		storyMainView.transform.Find("Sheld").gameObject.SetActive(false);
		
		// シナリオ格納シーンに遷移する
		DaydraFader.ChangeSceneToScenario( BaseScene.GetBaseScene(), UsualDayUtility.GetScenarioEngine, story.TagName, story.SubTitle, "back", story.StoryKind, tagname, cid, Mode );
	}

	/// <summary>
	/// Set by onClickBattleButton from the story's tag and used for its ACT cost check.
	/// </summary>
	private Belririx.Masterdata.Battle.Battle selectedBattle;

	IEnumerator beginBattle(MainStory story)
	{
		this.PlayBgm("M35");

		// 再生開始時には一時停止しておく
		BranoTo.ADVCmds.GetInstance().PauseScript(true);
		
		ScreenFadeManager.Instance.ResetWaiter();
		
		// SceneManager.LoadSceneでLoading画面に移行時こちらの処理で止まっていたら復帰させる
		HomeSceneBehaviour.STAGE_OPEN_isAlready = false;
		
		// このタイミングでloading表示にする
		storyMainView.transform.Find("Sheld").gameObject.SetActive(true);
		
		while(!HomeSceneScenario.isEndInitializeHome)
		{
			yield return null;
		}
		
		// 全画面表示を止めてからシーン開始する
		storyMainView.transform.Find("Sheld").gameObject.SetActive(false);

		// Both battle readiness flags are reset before the scene change.
		Battle3SceneBehaviour.BattleSetupReady = false;
		Battle3SceneBehaviour.BattleLoadingReady = false;

		// バトルシーンに遷移する
		List<string> values = new List<string>();
		values.Add( story.TagName );
		values.Add( story.SubTitle );

		// The scene argument is a JSON array of TagName followed by SubTitle.
		string arg = JsonMapper.ToJson( values );
		
		BaseScene.GetBaseScene().ChangeScene( SceneType.Battlesetup, arg, 0.5f );
	}


}

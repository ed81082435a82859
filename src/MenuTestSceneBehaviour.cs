/*
 * Test menu scene with BGM "M04" and three button handlers: a clan menu in a modal window, a
 * change to the battle setup scene, and a page opened in the attached web view.
 */
using UnityEngine;
using CommonWindow;

public class MenuTestSceneBehaviour : BaseScene {
	public Transform WebView;
	public override string GetBgmName()
	{
		return "M04";
	}

	protected override void OnStart()
	{
	}

	protected override void OnUpdate()
	{
	}

	public void OnClanMenu() {
		var window = AddModalWindow<ClanMenuWindow>();
		window.MakeMenu(() => {
			ClosedModalWindow();
		}, isHome: true);
	}

	public void OnBattleMenu() {
		ChangeScene (Belririx.Masterdata.Scenario.SceneType.Battlesetup, 1f);
	}

	public void OnWebView() {
		WebView.GetComponent<BelririxWebView>().OpenUrl ("https://www.publisher.example/", null, null, null, true);
	}
}

/*
 * Shows login bonus results and the present box from the player's new and old mail lists. Make
 * binds the view and starts Run. Without presentbox, Run walks each login bonus type, shows that
 * type's fanfare or list, then saves the newest mail time as LastLoginBonus. With presentbox, it
 * shows one paged list of new then old mail. SetupView polls view flags and the OK and receive-all
 * clicks. Any receive request sets needRequestHome, so Run reloads story, home and player info
 * before closing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UI;
using Util;
using Entity;
using Belririx.Masterdata;
using Belririx.Api.Models;
using Belririx.Api.Models.Mail;
using Belririx.Api.Net.Home;
using Belririx.Api.Net.Player;
using Belririx.Api.Net.Mail;
using System.Linq;
using System;
using Belririx;
using CommonWindow;

public class LoginBonusWindow : Window {
	public GameObject pageText;
	private LoginBonusView view;
	/// <summary>
	/// Set after any receive request, failed ones included, so Run refetches server state before
	/// closing.
	/// </summary>
	private bool needRequestHome;

	//UI.Window の GetWindowName() をオーバーライド
	public override string GetWindowName() { return "LoginBonusWindow"; }
	protected override string GetWindowPrefabName() { return "UI/LoginBonusWindow"; }

	/// <summary>
	/// An early sentinel, so the first mail seen replaces it; it only moves later as newer mail is
	/// shown.
	/// </summary>
	private DateTime latestMail = DateTime.Parse( "1990/01/01 00:00:00");

	public void Make (bool presentbox){

		view = GetWindow().GetComponent<LoginBonusView>();
		// SetupView swaps this for a flag setter, so a direct Close applies only until then.
		view.OnOkButton = Close;

		StartCoroutine(Run(presentbox));
	}

	private IEnumerator Run ( bool presentbox ){
		if(!presentbox){
			foreach (Belririx.Masterdata.Loginbonus_type.LoginBonusType lbtype in Belririx.Masterdata.Loginbonus_type.LoginBonusType.All()) {

				yield return SetupView(lbtype);
			}
			// LastLoginBonus only moves forward, but local data is saved either way.
			if(latestMail > DateTime.Parse(MyApplication.Instance.LocalUserData.data.LastLoginBonus))
				MyApplication.Instance.LocalUserData.data.LastLoginBonus = latestMail.ToString("yyyy/MM/dd HH:mm:ss");
			MyApplication.Instance.SaveLocalUserOperate ();
			PlayBgm ( "Revert" );
		}

		if(presentbox){
			// Paging listeners are added only in present box mode, where SetupView(null) builds
			// the untyped list.
			view.prevButton.onClick.AddListener (onClickPrevButton);
			view.backButton.onClick.AddListener (onClickBackButton);
			yield return SetupView(null);
		}
		if(needRequestHome){
			yield return GameServer.RetrieveStoryInfoCoroutine (MyApplication.Instance.GetCurrentCharacterObject ().Character.Cid, GameServer.StoryGroup.Both, null);
			yield return GameServer.Instance.RequestHomeCoroutine(r => {});
			yield return GameServer.Instance.RetrievePlayerInfoCoroutine( r => {});
		}
		PlaySeTag("Cancel");
		Close ();
	}

	private IEnumerator SetupView( Belririx.Masterdata.Loginbonus_type.LoginBonusType lbtype ){

		DateTime lastReceive = DateTime.Parse(MyApplication.Instance.LocalUserData.data.LastLoginBonus);

		// A typed view counts a mail only if it has a reward id, is newer than the last recorded
		// login bonus, and its reward's bonus type matches. With no type, every new mail passes.
		Func<int?, DateTime, bool> checkBonusType = (int? id, DateTime date) => {
			// ノーマル 除外条件
			if(lbtype == null) return true;
			// 条件は「指定したタイプ」＆「最後に受け取った日より新しい」
			return ( id.HasValue ) && (date > lastReceive ) && ( Belririx.Masterdata.Loginbonus.Reward.Get(TaggedInt32<Belririx.Masterdata.Loginbonus.RewardTag>.Make(id.Value)).Loginbonus.BonusType.Id == lbtype.Id );
		};

		// View callbacks set these flags, and the coroutine polls them.
		bool clickOk = false;
		bool clickAllReceive = false;
		view.OnOkButton = () => {
			clickOk = true;
		};
		view.OnAllReceiveButton = () => {
			clickAllReceive = true;
		};
		view.OnDescriptionReceiveButton = ( mail, onend ) => {
			StartCoroutine( ReceiveOneMail ( mail, onend ) );
		};
		view.ReceiveAllButton.interactable = false;

		// The back button first closes an open description; otherwise it acts as OK.
		BaseScene.GetBaseScene().SetBackButtonCallback(()=>{

			if(view.isDescriotionOpen){
				view.OnCloseDescriotionWindow();
			}else{
				clickOk = true;
			}

		},true);


		List<MailObject> mails = MyApplication.Instance.NewMails;

		List<MailObject> mails2 = MyApplication.Instance.OldMails;
		string title = "プレゼントボックス";
		string desc = null;
		int lbtype2Id = 0;
		int days = 0;
		int nextdays = 0;
		bool hasData = false;
		Belririx.Masterdata.Loginbonus.Reward reward = null;

		// A lazy query, so each Count() and foreach filters NewMails again.
		IEnumerable<MailObject> maillist = mails.Where(m => checkBonusType (m.LoginbonusReward, m.CreatedAt));
		if(lbtype == null){
			// Ceiling division over new plus old mail. With 7 + 5 mails and 5 per page, (12-1)/5+1
			// = 3 pages. With none, (0-1)/5 truncates to 0, giving 1 page.
			view.MaxPage = (maillist.Count ()+mails2.Count () -1) / view.LinePerPage +1;
			view.prevBackText.text = view.Page + "/" + view.MaxPage;
			prevbackbuttonInit ();
		}else{
			// Type 2 uses the bonus active now. If none is active, the title stays unchanged and
			// lbtype2Id stays 0.
			if(lbtype.Id.Get() == 2){
				DateTime now = StoryProgressCheck.Instance.TimeNow;
				Belririx.Masterdata.Loginbonus.Loginbonus loginbonus = Belririx.Masterdata.Loginbonus.Loginbonus.All().FirstOrDefault(lb => lb.BonusType == lbtype && lb.StartAt < now && lb.EndAt > now );
				if(loginbonus != null){
					title = loginbonus.Name;
					lbtype2Id = loginbonus.Id.Get();
				}
			}else{
				Belririx.Masterdata.Loginbonus.Loginbonus loginbonus = Belririx.Masterdata.Loginbonus.Loginbonus.All().FirstOrDefault(lb => lb.BonusType == lbtype );
				title = loginbonus.Name;
			}
		}
		int itemNo = -1;
		foreach (MailObject mail in maillist) {
			int lbint = lbtype!=null ? lbtype.Id.Get() : 0;
			if(lbint == 0){
				itemNo++;
				// The running index picks the page. With 5 per page, index 7 gives floor(7/5)+1 =
				// 2, so it shows only on page 2.
				double thisContentPage = Math.Floor((float)itemNo/view.LinePerPage)+1;
				if (view.Page != thisContentPage) {
					continue;
				}
			}
			if(lbint == 2){
				// Type 2 keeps only mail whose reward belongs to the bonus chosen above.
				reward = Belririx.Masterdata.Loginbonus.Reward.Get(TaggedInt32<Belririx.Masterdata.Loginbonus.RewardTag>.Make(mail.LoginbonusReward.Value)) ;
				if(reward.Loginbonus.Id.Get() != lbtype2Id){
					continue;
				}
			}
			if( !hasData ) {
				desc = mail.Description;
				// days counts every matching mail; nextdays stays 0, so the view receives -days as
				// the second count.
				days = maillist.Count();
				view.fanfaleBusy = true;
				view.Setup( lbtype, title, desc, days, nextdays - days, mail);
				while( view.fanfalePreBusy ){
					yield return null;
				}
				panelOpen( true );
				if(lbtype != null){ view.setSetup( lbtype, mail ); }
				while( view.fanfaleBusy ){
					yield return null;
				}
				yield return new WaitForSeconds (0.2f);
			}
			// Untyped or type 0 lists the mail as receivable, with a callback that rebuilds the
			// page. Other types play a fanfare per mail and pause 0.8 s unless OK was already
			// clicked.
			if(lbtype == null || lbtype.Id.Get() == 0){
				view.AddContent( mail.Reward, lbtype, true, mail, () => {
					makeListBox();
				} );
			}else{
				view.Fanfare(mail.LoginbonusReward);
				while(view.fanfaleBusy){ yield return null; }
				if( !clickOk ){ yield return new WaitForSeconds (0.8f); }
			}
			// Only marked locally; no receive request is made here.
			mail.ReceivedAt = DateTime.Now;
			if(latestMail < mail.CreatedAt ){
				latestMail = mail.CreatedAt;
			}
			hasData = true;
		}

		if(lbtype == null){
			// Old mail continues the same index, so pages hold new mail first and then old mail.
			foreach (MailObject mail in mails2) {
				itemNo++;
				double thisContentPage = Math.Floor((float)itemNo/view.LinePerPage)+1;
				if (view.Page != thisContentPage) {
					continue;
				}
				if(!hasData ){
					view.Setup( lbtype, title, desc, 0, 0, mail);
				}
				panelOpen( true );
				view.AddContent( mail.Reward, lbtype, false, mail, null);
				hasData = true;
			}
		}
		yield return null;
		if( hasData ) {

			if(maillist.Count() != 0 && lbtype == null)
				view.ReceiveAllButton.interactable = true;
			while(!clickOk && !clickAllReceive ){ yield return null; }
			PlaySeTag("SuperOk");

			if( clickAllReceive && maillist.Count () != 0 && lbtype == null) {
			
				bool closeDialog = false;
				BaseScene.BackbuttonLock = true;
				view.SheldLoading.SetActive (true);
				mails = MyApplication.Instance.NewMails;
				// Ids are collected again from the current NewMails with the same filter.
				string[]  ids = mails.Where(m => checkBonusType (m.LoginbonusReward, m.CreatedAt)).Select(m => m.UniqueId).ToArray();
				Future<Belririx.Api.Net.Mail.Receive.Response> request = Belririx.Api.Net.Mail.Receive.Post(new Belririx.Api.Net.Mail.Receive.Request(ids) );
				request.SetCallback((result) => {
					view.SheldLoading.SetActive (false);
					BaseScene.BackbuttonLock = false;
					if(result.HasException){
						Debug.LogError("Belririx.Api.Net.Mail.Receiveにしっぱい");
						closeDialog = true;
					}
					else
					{
						MyApplication.Instance.RemoveMails(ids);
						Dialog wd = DrawDialogMassage("全てのアイテムを\n受け取りました。", Dialog.Kind.Ok, "Dialog_Information");
						wd.SetOkEvent(()=>{
							PlaySeTag("Cancel");
							closeDialog = true;
						});
					}
				});
				// On failure closeDialog is set at once, so the wait below ends without a dialog.
				yield return request.GetEnumerator();
				needRequestHome = true;
				while(!closeDialog){ yield return null; }
				panelOpen( false );
			}else{
				panelOpen( false );
				yield return new WaitForSeconds (1f);
			}
		}else{
			panelOpen( false );
		}
	}

	/// <summary>
	/// Clears the icons and rebuilds the current page. If that page came out empty and is above 1,
	/// it steps back a page and rebuilds, for example after receiving the only item on the last
	/// page.
	/// </summary>
	private void makeListBox()
	{
		List<MailObject> mails = MyApplication.Instance.NewMails;
		List<MailObject> mails2 = MyApplication.Instance.OldMails;

		IEnumerable<MailObject> maillist = mails.Where(m => true  );

		view.MaxPage = (maillist.Count ()+MyApplication.Instance.OldMails.Count()-1) / view.LinePerPage +1;

		view.deleteIconPresent ();

		int itemNo = -1;
		int pageCount = 0;
		foreach(MailObject mail in maillist){
			
			itemNo++;
			double thisContentPage = Math.Floor((float)itemNo/view.LinePerPage)+1;
			if (view.Page != thisContentPage) {
				continue;
			}
			pageCount++;
			string desc = mail.Description;
			int days = maillist.Count();
			view.fanfaleBusy = true;

			view.AddContent( mail.Reward, null, true, mail,() => {
				makeListBox();
			});
			mail.ReceivedAt = DateTime.Now;
			if(latestMail < mail.CreatedAt ){
				latestMail = mail.CreatedAt;
			}
		}

		// Receive-all is enabled only while some new mail remains.
		if(maillist.Count() != 0)
			view.ReceiveAllButton.interactable = true;
		else
			view.ReceiveAllButton.interactable = false;

		foreach(MailObject mail in mails2){
			
			itemNo++;
			double thisContentPage = Math.Floor((float)itemNo/view.LinePerPage)+1;
			if (view.Page != thisContentPage) {
				continue;
			}
			pageCount++;
			view.AddContent( mail.Reward, null, false, mail, null);
		}
		if (pageCount == 0 && view.Page > 1) {
			view.Page--;
			makeListBox ();
		}
	}

	private void panelOpen( bool tf ){
		// The loading indicator and the panel are always shown opposite each other.
		view.Loading.SetActive ( !tf );
		view.Panel.SetActive ( tf );
	}

	private IEnumerator ReceiveOneMail( MailObject mail, Action onEnd ){

		string[]  ids = new string[1];
		ids[0] = mail.UniqueId;
		Future<Belririx.Api.Net.Mail.Receive.Response> request = Belririx.Api.Net.Mail.Receive.Post(new Belririx.Api.Net.Mail.Receive.Request(ids) );
		request.SetCallback((result) => {
			if(result.HasException){
				Debug.LogError("Belririx.Api.Net.Mail.Receiveにしっぱい");
			}
			else
			{
				MyApplication.Instance.RemoveMails(ids);
			}
		});
		yield return request.GetEnumerator();
		// Set whether or not the request failed; onEnd then runs so the view can rebuild.
		needRequestHome = true;
		onEnd();
	}

	public void onClickPrevButton(){
		// Advances one page, stopping at MaxPage. Both buttons stay disabled until prevbackbutton
		// has rebuilt the page.
		if (view.Page == view.MaxPage) {
			return;
		}
		view.Page ++;
		view.prevButton.interactable = false;
		view.backButton.interactable = false;
		StartCoroutine(prevbackbutton());
	}

	public void onClickBackButton(){
		if (view.Page == 1) {
			return;
		}
		view.Page --;
		view.prevButton.interactable = false;
		view.backButton.interactable = false;
		StartCoroutine(prevbackbutton());
	}

	private IEnumerator prevbackbutton(){
		PlaySeTag("Ok");
		yield return null;
		makeListBox();
		view.prevBackText.text = view.Page + "/" + view.MaxPage;
		// Only a button that is not at its end of the range is re-enabled.
		if(view.Page != view.MaxPage )
			view.prevButton.interactable = true;
		if(view.Page != 1 )
			view.backButton.interactable = true;
	}
	private void prevbackbuttonInit(){
		if (view.Page == view.MaxPage) {
			view.prevButton.interactable = false;
		}
		if (view.Page == 1 ) {
			view.backButton.interactable = false;
		}
	}

	/// <summary>
	/// 基本メッセージダイアログ生成
	/// </summary>
	private Dialog DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null) {
		// The dialog is added as a component on this window's GameObject with sort order 20.
		Dialog message = base.gameObject.AddComponent<Dialog>();
		message.SetSortOrder(20);
		message.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
		message.OnCloseWindow = onClose;
		return message;
	}
}

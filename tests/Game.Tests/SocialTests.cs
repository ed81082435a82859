/*
 * Exercises the friend, mission, mail, item, bromide and user-settings screens end to end. Each
 * test signs players up on the host's server, opens a window on a scene the way a menu would, and
 * taps through it by hierarchy path. It then checks both the text shown and the player state the
 * server stores. The server acts for whichever account its store's Last holds, so a test switches
 * Last to act as another player. Requests.ForceError makes replies fail and is cleared in a
 * finally block, so later tests in the shared collection see working requests.
 */
using System;
using System.IO;
using System.Linq;
using Api.Net;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Mail;
using Belririx.Api.Models.Mission;
using Belririx.Api.Models.Reward;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuSteps;
using B = Belririx.Api.Net;
using Signup = Belririx.Api.Net.Player.Signup;
using Status = Belririx.Masterdata.Friend.Status;

namespace Game.Tests
{
	/// <summary>Friends, missions and mail through the game's windows and API classes and the server stand-in, and the rules they rest on.</summary>
	[Collection ("game state")]
	public class SocialTests
	{
		/// <summary>
		/// Single throws unless exactly one stored player has this name, so each test signs up
		/// distinct names.
		/// </summary>
		static GameServer.PlayerState SignUp (GameHost host, string name)
		{
			// Cleared before the sign-up; ReceivedRequest reads Last right after each SignUp as
			// that new player's account.
			host.Server.Store.Last = null;
			TestServer.Run (Signup.Post (new Signup.Request (name)));
			return host.Server.Store.Players.Single (p => p.Profile.name == name);
		}

		/// <summary>A scene to open windows on as the menus would, with Requests pointed at the server again and the player's info loaded.</summary>
		static BaseScene SceneWithPlayerInfo (GameHost host)
		{
			var scene = Scene (host);
			bool got = false;
			// The callback only flips the flag; RunUntil pumps frames until the reply has arrived.
			Belririx.GameServer.Instance.RetrievePlayerInfo (r => got = true);
			GameHost.RunUntil (() => got);
			return scene;
		}

		/// <summary>
		/// Hierarchy prefixes inside the friend window: the search panel's bottom bar, and the
		/// panel that shows a found player; child names are appended to them.
		/// </summary>
		const string Search = "FriendWindow(Clone)/Panel/FriendSearch/SearchPanel/Panel_bottom/";
		const string Data = "FriendWindow(Clone)/Panel/FriendData/";

		/// <summary>Opens the friend window (as the main menu's friend button does) on its search tab.</summary>
		static void OpenFriendSearch (GameHost host)
		{
			var win = SceneWithPlayerInfo (host).AddModalWindow<CommonWindow.FriendWindow> ();
			// The hook is set before any frame runs, so Make is called once the window starts.
			win.OnStartHook = () => win.Make (() => { });
			Tap ("FriendWindow(Clone)/Panel/FriendList/TopBar/Panel/FriendSearchButton");
		}

		/// <summary>Types an id into the search field (the field's text child is what the window reads) and searches.</summary>
		static void SearchFor (string id)
		{
			GameHost.Find (Search + "InputField/Text").GetComponent<Text> ().text = id;
			// A short run of frames sits between setting the text and tapping search.
			Engine.RunFor (0.2f);
			Tap (Search + "Button");
		}

		static void Apply ()
		{
			// The apply button only exists once the found player's panel is shown, so this waits
			// for it first.
			GameHost.RunUntil (() => GameHost.Find (Data + "ApplyButton") != null);
			// Setting isOn on the Toggle raises its value-changed event, which is how the apply is
			// triggered; one second of frames then lets the request and its dialog complete.
			GameHost.Find (Data + "ApplyButton").GetComponent<Toggle> ().isOn = true;
			Engine.RunFor (1);
		}

		/// <summary>Runs a step whose friend list read fails (its reply is dropped), to the window's alert.</summary>
		static void WithTheListReadFailing (System.Action step)
		{
			Requests.ForceError = true;
			try {
				step ();
				Assert.Contains ("フレンドが取得できません", TextAt ("Dialog_Alert(Clone)/Panel/Message"));
			} finally {
				Requests.ForceError = false;
			}
			// The alert is closed only after the flag is cleared, so anything its close triggers
			// runs with working requests.
			Tap ("Dialog_Alert(Clone)/Panel/PicArea/CenterButton");
		}

		const string Received = "FriendWindow(Clone)/Panel/FriendApplied/ScrollView/Viewport/Content/FriendPanel(Clone)/";

		/// <summary>Alice applies to Bob, whose friend window then shows her request on its received tab (bob's list limit set first).</summary>
		static (GameServer.PlayerState alice, GameServer.PlayerState bob) ReceivedRequest (GameHost host, int bobsLimit)
		{
			var alice = SignUp (host, "Alice");
			// Each account is kept right after its sign-up so the server can later be pointed at
			// either player.
			var aliceAccount = host.Server.Store.Last;
			var bob = SignUp (host, "Bob");
			var bobAccount = host.Server.Store.Last;
			// Bob's own friend limit; the refusal test passes 0 so accepting finds his list full.
			bob.Status.friends_max = bobsLimit;
			// The apply is sent as Alice to Bob's id, then Last is switched to Bob, so the window
			// opened below is his.
			host.Server.Store.Last = aliceAccount;
			Call (B.Friend.Apply.Post (new B.Friend.Apply.Request (bob.Id)));
			host.Server.Store.Last = bobAccount;
			LoadMasters ();
			OpenFriendSearch (host);
			// This button opens the received-requests tab, where Alice's row should appear.
			Tap ("FriendWindow(Clone)/Panel/FriendSearch/Panel_Middle/ConsentWaitButton");
			Assert.Equal ("Alice", TextAt (Received + "FriendData/NameText"));
			return (alice, bob);
		}

		[Fact]
		public void AReceivedRequestAcceptedFromItsRowMakesBothPlayersFriendsAndLeavesTheReceivedList ()
		{
			using (var host = new GameHost ()) {
				var (alice, bob) = ReceivedRequest (host, 30);
				// Turning the row's consent toggle on raises the confirmation notice, and its
				// right button confirms the accept.
				GameHost.Find (Received + "ConsentSelectButton/ConsentButton").GetComponent<Toggle> ().isOn = true;
				Tap ("Dialog_Notice(Clone)/Panel/PicArea/RightButton");
				Assert.Contains ("Aliceさんと\nフレンドになりました", TextAt ("Dialog_Information(Clone)/Panel/Message"));
				// Both sides' entries change to Friend, not only the accepting player's.
				Assert.Equal ((int)Status.Friend, alice.Friends [bob.Id]);
				Assert.Equal ((int)Status.Friend, bob.Friends [alice.Id]);
				// The whole row path is gone once the accepted request leaves the received list.
				Assert.Null (GameHost.Find (Received));
			}
		}

		[Fact]
		public void AnAcceptRefusedForOnesOwnFullListLeavesTheWindowClosable ()
		{
			using (var host = new GameHost ()) {
				var (alice, bob) = ReceivedRequest (host, 0);
				GameHost.Find (Received + "ConsentSelectButton/ConsentButton").GetComponent<Toggle> ().isOn = true;
				// With a limit of 0, the refusal notice appears straight from the toggle, before
				// any confirmation.
				Assert.Contains ("あなたのフレンド数がいっぱい", TextAt ("Dialog_Notice(Clone)/Panel/Message"));
				Tap ("Dialog_Notice(Clone)/Panel/PicArea/CenterButton");
				Tap ("FriendWindow(Clone)/Panel/FriendApplied/TopBar/Panel/BackButton");
				Assert.Null (GameHost.Find ("FriendWindow(Clone)"));
				// After the refused accept Bob's entry is still Applied, and the window can still
				// be closed with its back button.
				Assert.Equal ((int)Status.Applied, bob.Friends [alice.Id]);
			}
		}

		[Fact]
		public void TheFriendSearchShowsTheNotFoundMessageOrThePlayerWhomTheApplyButtonAppliesToAndAFailedListReadFreesTheBackKey ()
		{
			using (var host = new GameHost ()) {
				var bob = SignUp (host, "Bob");
				bob.Clans.Add (new ClanJson { unique_id = "c1", clan = 1, level = 1 });
				var alice = SignUp (host, "Alice");
				LoadMasters ();
				OpenFriendSearch (host);

				// An id that matches no player, which leads to the not-found alert.
				SearchFor ("999999999");
				Assert.Contains ("見つかりませんでした", TextAt ("Dialog_Alert(Clone)/Panel/Message"));
				Tap ("Dialog_Alert(Clone)/Panel/PicArea/CenterButton");

				SearchFor (bob.Profile.short_number);
				Assert.Equal ("Bob", TextAt (Data + "PANEL_Friend/UserName/Text"));
				// The first apply is made while replies fail; its alert is closed, and the back
				// key must not stay locked.
				WithTheListReadFailing (Apply);
				Assert.False (BaseScene.BackbuttonLock);
				Apply ();
				Assert.Contains ("フレンド申請を送りました", TextAt ("Dialog_Information(Clone)/Panel/Message"));
				// The two sides hold mirrored statuses: Applying for the sender and Applied for
				// the target.
				Assert.Equal ((int)Status.Applying, alice.Friends [bob.Id]);
				Assert.Equal ((int)Status.Applied, bob.Friends [alice.Id]);

				// The applying row's cancel, its list read failing, leaves the apply and frees the back key too.
				Tap ("Dialog_Information(Clone)/Panel/PicArea/CenterButton");
				Tap ("FriendWindow(Clone)/Panel/FriendSearch/Panel_Middle/ApplyingButton");
				const string row = "FriendWindow(Clone)/Panel/FriendApplying/ScrollView/Viewport/Content/FriendPanel(Clone)/";
				GameHost.RunUntil (() => GameHost.Find (row + "CancelButton") != null);
				GameHost.Find (row + "CancelButton").GetComponent<Toggle> ().isOn = true;
				// The cancel is confirmed while replies fail, so only the alert path runs.
				WithTheListReadFailing (() => Tap ("Dialog_Notice(Clone)/Panel/PicArea/RightButton"));
				Assert.False (BaseScene.BackbuttonLock);
				Assert.Equal ((int)Status.Applying, alice.Friends [bob.Id]);
			}
		}

		[Fact]
		public void AnApplyIsRefusedWhileTheTargetsListOrOnesOwnListWithPendingAppliesIsFull ()
		{
			using (var host = new GameHost ()) {
				var carol = SignUp (host, "Carol");
				var bob = SignUp (host, "Bob");
				bob.Clans.Add (new ClanJson { unique_id = "c1", clan = 1, level = 1 });
				// Bob's limit of 0 makes the first refusal come from the target's full list.
				bob.Status.friends_max = 0;
				var alice = SignUp (host, "Alice");
				// One place left, taken by a pending apply: pending applies count toward one's own limit.
				alice.Status.friends_max = 1;
				// Alice's single pending apply to Carol fills her only place.
				alice.Friends [carol.Id] = (int)Status.Applying;
				LoadMasters ();
				OpenFriendSearch (host);

				SearchFor (bob.Profile.short_number);
				Apply ();
				Assert.Contains ("Bobさんの\nフレンド数がいっぱい", TextAt ("Dialog_Notice(Clone)/Panel/Message"));
				Tap ("Dialog_Notice(Clone)/Panel/PicArea/CenterButton");

				// Bob's limit is raised, so the second refusal can only come from Alice's own
				// list.
				bob.Status.friends_max = 30;
				SearchFor (bob.Profile.short_number);
				Apply ();
				Assert.Contains ("あなたのフレンド数がいっぱい", TextAt ("Dialog_Notice(Clone)/Panel/Message"));
				// A refused apply adds no entry to Alice's friend map.
				Assert.False (alice.Friends.ContainsKey (bob.Id));
			}
		}

		[Fact]
		public void AClearedMissionsRewardIsReceivedFromTheMissionWindowAndShownInItsNotice ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				LoadMasters ();
				// The mission list is fetched first so p.Missions is filled on the server before
				// its first entry is changed.
				Call (B.Mission.List.Post (new B.Mission.List.Request ()));
				// Status 2 is the only status the row test below finds clickable.
				p.Missions[0].mission_status_id = 2;
				var win = SceneWithPlayerInfo (host).AddModalWindow<MissionWindowManager> ();
				win.OnStartHook = () => win.Show ();
				Tap ("MissionWindow(Clone)/transScrollViewport/missionRewardPanel(Clone)");

				GameHost.RunUntil (() => GameHost.Find ("MissionWindow(Clone)/missionRewardNotice(Clone)/textRewardName") != null);
				Assert.Equal ("Present", GameHost.Find ("MissionWindow(Clone)/missionRewardNotice(Clone)/textRewardName").GetComponent<Text> ().text);
				// Receiving moves the mission from status 2 to 3 on the server.
				Assert.Equal (3, p.Missions[0].mission_status_id);
				// The reward is one of item 1, the item the item-menu test shows under the name
				// Present.
				Assert.Equal (1, p.Items.Single (i => i.item == 1).quantity);
			}
		}

		[Fact]
		public void OnlyAClearedMissionRowTakesAClickAndProgressShowsCappedAtTheGoal ()
		{
			// No server is used here: the panel is built straight from JSON and master data.
			using (new GameHost (withServer: false)) {
				LoadMasters ();
				Engine.LoadScene ("Title");
				GameHost.RunUntil (() => GameHost.Find ("SceneBehaviour") != null);
				var master = Belririx.Masterdata.Mission.Mission.Get (Util.TaggedInt32<Belririx.Masterdata.Mission.MissionTag>.Make (2));
				// A fresh panel and Button are made for each status, so the click counter starts
				// at 0 each time.
				foreach (var status in new[] { 1, 2 }) {
					var panel = UnityEngine.Object.Instantiate (Resources.Load<MissionRewardPanel> ("Prefab/MissionRewardPanel"));
					var button = panel.gameObject.AddComponent<Button> ();
					int clicked = 0;
					// The progress is 5 against a need of 3, which is more than the goal.
					panel.Show (MissionObject.FromJson (new MissionJson { unique_id = "m", mission_id = 2, mission_status_id = status, progress_value = 5, need_value = 3 }), master, id => clicked = id);
					button.onClick.Invoke ();
					// The callback receives mission id 2 only for status 2; for status 1 the
					// button is not interactable and clicked stays 0.
					Assert.Equal (status == 2 ? 2 : 0, clicked);
					Assert.Equal (status == 2, button.interactable);
					// The progress is shown capped at the goal: 3/3 rather than 5/3, and the
					// gauge's x scale is 1 rather than about 1.67.
					Assert.Equal ("3/3", panel.transform.Find ("textMissionProgress").GetComponent<Text> ().text);
					Assert.Equal (1f, panel.transform.Find ("transAchieveGauge").localScale.x);
				}
			}
		}

		[Fact]
		public void ReceivingAMailGrantsItsGiftOnce ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				// Per the assertions below, this mail's reward arrives as 30 free coins.
				p.Mails.Add (new MailJson { unique_id = "m1", title = "gift", created_at = DateTime.Now, reward = new RewardJson { reward_type = 12, value = 30 } });
				Assert.Equal ("m1", Call (B.Mail.List.Post (new B.Mail.List.Request (0, 10))).Mails.Single ().UniqueId);

				Assert.Single (Call (B.Mail.Receive.Post (new B.Mail.Receive.Request (new[] { "m1" }))).ReceivedRewards);
				// A second receive of the same id returns no rewards, and FreeCoin stays at 30
				// rather than 60.
				Assert.Empty (Call (B.Mail.Receive.Post (new B.Mail.Receive.Request (new[] { "m1" }))).ReceivedRewards);
				Assert.Equal (30, p.FreeCoin);
				// A received mail no longer appears in the list.
				Assert.Empty (Call (B.Mail.List.Post (new B.Mail.List.Request (0, 10))).Mails);
			}
		}

		/// <summary>Opens the present box as Home's present icon does: the mailbox is fetched, then the window made in present mode.</summary>
		static void OpenPresentBox (GameHost host)
		{
			LoadMasters ();
			var scene = SceneWithPlayerInfo (host);
			bool got = false;
			Belririx.GameServer.Instance.RetrieveMailbox (r => got = true);
			GameHost.RunUntil (() => got);
			var win = scene.AddModalWindow<LoginBonusWindow> ();
			win.OnStartHook = () => win.Make (true);
		}

		[Fact]
		public void OneMailIsReceivedFromItsDetailInThePresentBox ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.Mails.Add (new MailJson { unique_id = "m1", title = "gift", created_at = DateTime.Now, reward = new RewardJson { reward_type = 12, value = 30 } });
				OpenPresentBox (host);
				Tap ("LoginBonusWindow(Clone)/ContentsPresent/RewardContent(Clone)");
				Tap ("LoginBonusWindow(Clone)/DescriptionWindow/RecieveButton");

				// The test waits for DaysNum to read 0, which it uses as the sign that the receive
				// reply has been applied.
				GameHost.RunUntil (() => TextAt ("LoginBonusWindow(Clone)/MessageBoxInfo/DaysNum") == "0");
				Assert.Equal (30, p.FreeCoin);
				// The server's copy of the mail is stamped with a receive time.
				Assert.NotNull (p.Mails.Single ().received_at);
			}
		}

		[Fact]
		public void ThePresentBoxShowsTheReceiveLimitOnlyOnMailNotYetReceived ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				var limit = new DateTime (2030, 1, 2, 3, 4, 0);
				p.Mails.Add (new MailJson { unique_id = "new", title = "new", created_at = DateTime.Now, receive_limit_date = limit, reward = new RewardJson { reward_type = 12, value = 30 } });
				// The old mail is already received but has the same limit, so only the received
				// state differs between the two rows.
				p.Mails.Add (new MailJson { unique_id = "old", title = "old", created_at = DateTime.Now, received_at = DateTime.Now, receive_limit_date = limit, reward = new RewardJson { reward_type = 12, value = 5 } });
				OpenPresentBox (host);
				Belririx.RewardContent[] rows = null;
				// Rows are searched including inactive children, and the array is captured inside
				// the condition once both rows exist.
				GameHost.RunUntil (() => GameHost.Find ("LoginBonusWindow(Clone)/ContentsPresent") != null
					&& (rows = GameHost.Find ("LoginBonusWindow(Clone)/ContentsPresent").GetComponentsInChildren<Belririx.RewardContent> (true)).Length == 2);
				// The first row is the unreceived mail, whose limit is shown; the received one
				// hides it.
				Assert.True (rows [0].Expire.gameObject.activeSelf);
				Assert.Equal ("2030年01月02日 03時04分", rows [0].ExpireDateText.text);
				Assert.False (rows [1].Expire.gameObject.activeSelf);
			}
		}
		/// <summary>The player's items and the home reply the menus read them from.</summary>
		internal static void LoadHome (GameHost host)
		{
			// UnitsTests calls this too, before opening menus that read the home reply.
			bool got = false;
			Belririx.GameServer.Instance.RequestHome (r => got = true);
			GameHost.RunUntil (() => got);
		}

		[Fact]
		public void TheItemMenuListsTheOwnedGiftItemsWithTheirMasterNameAndCount ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.Items.Add (new Belririx.Api.Models.Item.ItemJson { item = 1, quantity = 2 });
				LoadMasters ();
				SceneWithPlayerInfo (host);
				LoadHome (host);
				// The main-menu prefab is instantiated only to reach its item window's ItemMenu,
				// which is set up directly rather than opened by a tap.
				var menu = UnityEngine.Object.Instantiate (Resources.Load<MainMenu> ("UI/MainMenuWindow")).ItemWindow.GetComponent<ItemMenu> ();
				menu.Setup (() => { });
				Engine.RunFor (1);

				var info = menu.transform.Find ("DateItem/InfoWindow");
				Assert.Equal ("Present", info.Find ("ItemName").GetComponent<Text> ().text);
				// The count shown comes from the stored quantity of 2.
				Assert.Equal ("2", info.Find ("ItemInfo/SyojiCount").GetComponent<Text> ().text);
			}
		}

		[Fact]
		public void TheBromideMenuShowsAnOwnedCardWithItsTitleNumberAndRarityStars ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.Items.Add (new Belririx.Api.Models.Item.ItemJson { item = 4, quantity = 1 });
				LoadMasters ();
				SceneWithPlayerInfo (host);
				LoadHome (host);
				var menu = UnityEngine.Object.Instantiate (Resources.Load<GameObject> ("UI/Menu/BromideMenu")).GetComponent<BromideMenu> ();
				menu.Setup (() => { });
				Engine.RunFor (1);

				Assert.Single (menu.ScrollContent.GetComponentsInChildren<BromideCard> ());
				Assert.Equal ("Summer photo", menu.TitleText.text);
				Assert.Equal ("007", menu.bromaidNumber.text);
				// A rarity of three lights the first three of the five star images.
				Assert.Equal (new[] { true, true, true, false, false }, menu.RareImages.Select (r => r.gameObject.activeSelf));
			}
		}
		[Fact]
		public void TheUserSettingsRefuseAnEmptyNameWithoutAskingAndSendANewOne ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				LoadMasters ();
				var win = SceneWithPlayerInfo (host).AddModalWindow<CommonWindow.UserConfigWindow> ();
				win.OnStartHook = () => win.Make (() => { });
				GameHost.RunUntil (() => TextAt ("UserConfigWindow(Clone)/playerName") == "Alice");
				Tap ("UserConfigWindow(Clone)/nameSelectBtn");
				// A name of only a space is refused.
				GameHost.Find ("UserConfigWindow(Clone)/nameSelector/InputField").GetComponent<InputField> ().text = " ";
				Tap ("UserConfigWindow(Clone)/nameOkBtn");

				// The alert comes straight after OK, with no confirmation step, and neither the
				// shown name nor the stored name changes.
				Assert.Equal ("この名前は使用できません。", TextAt ("Dialog_Alert(Clone)/Panel/Message"));
				Assert.Equal ("Alice", TextAt ("UserConfigWindow(Clone)/playerName"));
				Assert.Equal ("Alice", p.Profile.name);

				// OK reopens the editor; a new name is sent and shown.
				Tap ("Dialog_Alert(Clone)/Panel/PicArea/CenterButton");
				GameHost.Find ("UserConfigWindow(Clone)/nameSelector/InputField").GetComponent<InputField> ().text = "Carol";
				Tap ("UserConfigWindow(Clone)/nameOkBtn");
				// The wait is on the server's stored name, then the window's label is checked
				// against it.
				GameHost.RunUntil (() => p.Profile.name == "Carol");
				Assert.Equal ("Carol", TextAt ("UserConfigWindow(Clone)/playerName"));
			}
		}

		[Fact]
		public void TheUserSettingsCommentChosenAndOkIsSentShownAndItsListCloses ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				LoadMasters ();
				var scene = SceneWithPlayerInfo (host);
				LoadHome (host);
				var win = scene.AddModalWindow<CommonWindow.UserConfigWindow> ();
				win.OnStartHook = () => win.Make (() => { });
				GameHost.RunUntil (() => TextAt ("UserConfigWindow(Clone)/playerName") == "Alice");
				Tap ("UserConfigWindow(Clone)/commentSelectBtn");
				// The null-conditional keeps the check false until the selector's content exists,
				// then waits for its two options.
				GameHost.RunUntil (() => GameHost.Find ("UserConfigWindow(Clone)/Panel/CommentSelector/Scroll View/Viewport/Content")?.transform.childCount == 2);
				var list = GameHost.Find ("UserConfigWindow(Clone)/Panel/CommentSelector");
				// The second option is the one expected to be stored below.
				list.transform.Find ("Scroll View/Viewport/Content").GetChild (1).GetComponent<Toggle> ().isOn = true;
				Tap ("UserConfigWindow(Clone)/commentOkBtn");

				GameHost.RunUntil (() => p.Status.comment == "Let's be friends.");
				Assert.Equal ("Let's be friends.", TextAt ("UserConfigWindow(Clone)/comment"));
				// OK also hides the comment list, not only sending the choice.
				Assert.False (list.activeInHierarchy);
			}
		}
	}
}

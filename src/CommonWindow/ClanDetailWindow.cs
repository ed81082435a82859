/*
 * Shows one clan's details and lets the player toggle its favorite lock. SetClanObject must run
 * before the window starts, because OnStart reads clanObject to fill the canvas. OnStart collects
 * the five affinity icons, renders the clan, sends the hardware back button to OnClose and wires
 * the lock toggle to ChangeFavorite. ChangeFavorite reports the new state through
 * onChangeFavorite, then posts it to the server while an overlay is shown and the back button is
 * locked. Tapping the card opens a full-image panel with its own back handler. OnClose cancels
 * asset loading before closing and raising onClose.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Belririx;
using Belririx.Api;
using Belririx.Api.Net;
using Belririx.Api.Net.Shop;
using Belririx.Api.Models.Clan;
using Util;

namespace CommonWindow
{
	public class ClanDetailWindow : UI.Window
	{
		ClanObject clanObject;
		CuranDetailCanvas canvas;
		private Action onClose;

		public Action<bool> onChangeFavorite;

		/// <summary>
		/// Affinity icons in the order filled by OnStart; RenderSelectedClan indexes them by
		/// affinity slot, so the slot count must not exceed the five entries added.
		/// </summary>
		List<Transform> trinaryIcon = new List<Transform> ();

		public ClanDetailWindow() : base()
		{
		}

		public override string GetWindowName()
		{
			return "Curan/CuranDetailCanvas";
		}

		public void SetClanObject(ClanObject clanObject)
		{
			this.clanObject = clanObject;
		}

		protected override void OnStart()
		{
			AssetBundleManager.AssetLoadingActiveCount = 0;
			canvas = GetWindow ().GetComponent<CuranDetailCanvas>();
			trinaryIcon.Add (canvas.IconTsubame);
			trinaryIcon.Add (canvas.IconAyami);
			trinaryIcon.Add (canvas.IconGabriella);
			trinaryIcon.Add (canvas.IconMiyabi);
			trinaryIcon.Add (canvas.IconKagura);

			RenderSelectedClan(clanObject);

			// The current hardware-button handler is stashed so OnClose can restore it with
			// prevHardButton.
			BaseScene.StashHardButton();
			SetButtonEvent("Curan_Detail/TopBar/Panel/BackButton", OnClose, false);
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = OnClose;

			// RenderSelectedClan has already set isOn from clanObject.Favorite before this
			// listener is attached, so the initial state does not trigger a favorite post.
			canvas.LockButton.onValueChanged.RemoveAllListeners();
			canvas.LockButton.onValueChanged.AddListener(delegate(bool isOn)
			{
				PlaySeTag("LockChange");
				ChangeFavorite();
			});
		}

		/// <summary>
		/// The action must be set before OnClose runs, since OnClose invokes it without a check.
		/// </summary>
		public void SetCloseEvent(Action f)
		{
			onClose = f;
		}

		private void ChangeFavorite()
		{
			
			onChangeFavorite (canvas.LockButton.isOn);

			// Both branches post the toggle's current state; only the logged message differs.
			Future<Belririx.Api.Net.Clan.Favorite.Response> future = null;
			if (canvas.LockButton.isOn) {
				BaseScene.BackbuttonLock = true;
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);

				future = Belririx.Api.Net.Clan.Favorite.Post (new Belririx.Api.Net.Clan.Favorite.Request (clanObject.UniqueId, true));
				// The callback hides the overlay and releases the back button on success and on
				// failure alike; an error is only logged and the toggle keeps its new state.
				future.SetCallback (delegate(Future<Belririx.Api.Net.Clan.Favorite.Response> future_) {
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
					if (future_.HasException) {
						Debug.Log ("Favarite true Post Error!");
						return;
					}
				});
				// The request is driven by iterating the future as a coroutine on this window.
				StartCoroutine (future.GetEnumerator ());

			} else {
				BaseScene.BackbuttonLock = true;
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);

				future = Belririx.Api.Net.Clan.Favorite.Post (new Belririx.Api.Net.Clan.Favorite.Request (clanObject.UniqueId, false));
				future.SetCallback (delegate(Future<Belririx.Api.Net.Clan.Favorite.Response> future_) {
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
					if (future_.HasException) {
						Debug.Log ("Favorite false Post Error!");
						return;
					}
				});
				StartCoroutine (future.GetEnumerator ());
			}
		}

		private void RenderSelectedClan(ClanObject clanObject)
		{
			// 選択されたサーバントクランをカード表示に反映します。
			canvas.KuranCard.GetComponent<KuranCard>().UpdateClan(clanObject.Clan, clanObject);
			// レベル
			canvas.CurrentLevelText.text = clanObject.Level.ToString();
			canvas.MaxLevelText.text = clanObject.Clan.MaxLevel.ToString();
			// ステータス
			canvas.HpText.text = clanObject.Hp.ToString();
			canvas.AtkText.text = clanObject.Attack.ToString();
			canvas.DefText.text = clanObject.Defense.ToString();
			canvas.HealText.text = clanObject.Heal.ToString();
			canvas.DexText.text = clanObject.Dex.ToString();
			canvas.EnergyText.text = clanObject.Energy.ToString();
			// デッキコスト
			canvas.DeckCostText.text = clanObject.Clan.DeckCost.ToString();
			// スキル
			canvas.SkillNameText.text = clanObject.Clan.ActiveSkill.Name + " <color=blue>(" + clanObject.Clan.ActiveSkill.Cost + "pt.)</color>";
			canvas.SkillDetailText.text = clanObject.Clan.ActiveSkill.Description;
			string PassiveSkillCostString = string.Empty;
			// A zero passive cost adds no suffix; a cost of 3 gives the name followed by " (3pt.)"
			// in blue.
			if (clanObject.Clan.PassiveSkill.Cost != 0) {
				PassiveSkillCostString = " <color=blue>(" + clanObject.Clan.PassiveSkill.Cost + "pt.)</color>";
			}
			canvas.PassiveSkillNameText.text = clanObject.Clan.PassiveSkill.Name + PassiveSkillCostString;
			canvas.PassiveSkillDetailText.text = clanObject.Clan.PassiveSkill.Description;
			// カードHP/ATK
			canvas.CardHpText.text = clanObject.Hp.ToString();
			canvas.CardAtkText.text = clanObject.Attack.ToString();
			// 鍵
			canvas.LockButton.isOn = clanObject.Favorite;
			// リミットブレイク
			for (int i = 0; i < 5; i++)
			{
				// Exactly one of the five markers is shown when Limitbreak is 0 to 4; Limitbreak 2
				// shows only LimitBreak[2], and any value outside that range shows none.
				canvas.LimitBreak[i].gameObject.SetActive(clanObject.Limitbreak == i);
			}

			for (int i = 0; i < MyApplication.Instance.GetTrinaryCount (); ++i) {
				trinaryIcon [i].gameObject.SetActive (true);
				// All three markers are cleared first so only the one matching the sign of the
				// affinity stays visible: positive Good, zero Normal, negative Bad.
				trinaryIcon [i].FindChild ("Good").gameObject.SetActive (false);
				trinaryIcon [i].FindChild ("Normal").gameObject.SetActive (false);
				trinaryIcon [i].FindChild ("Bad").gameObject.SetActive (false);

				int thisTimeTrinary = clanObject.Affinity (i);

				if (thisTimeTrinary > 0) {
					trinaryIcon[i].FindChild("Good").gameObject.SetActive(true);
				}
				else if(thisTimeTrinary==0){
					trinaryIcon[i].FindChild("Normal").gameObject.SetActive(true);
				}
				else if(thisTimeTrinary<0){
					trinaryIcon[i].FindChild("Bad").gameObject.SetActive(true);
				}
			}

			canvas.KuranCard.GetComponent<KuranCard> ().OnButtonClick = () => {
				
				PlaySeTag("ViewPicture");
				canvas.KuranPanel.gameObject.SetActive(true);
				var img = canvas.KuranPanel.FindChild("KuranImage").GetComponent<Image>();

				var cancelButton = canvas.KuranPanel.FindChild("Button").GetComponent<Button>();

				StartCoroutine(KuranIcon.LoadClanImage(clanObject.Clan, (sprite) => {
					img.sprite = sprite;
				}));

				// Stashing again lets backButton restore the detail window's own handler when the
				// image panel closes.
				BaseScene.StashHardButton ();
				Action backButton = delegate () {
					PlaySeTag("Cancel");
					canvas.KuranPanel.gameObject.SetActive(false);
					BaseScene.prevHardButton ();
				};
				cancelButton.onClick.RemoveAllListeners();
				cancelButton.onClick.AddListener (delegate() {
					backButton();
				});
				BaseScene.HardButtonAction = backButton;

			};

			// FlavorText
			canvas.FlavorText.text = FlavorText.Get(clanObject.Clan.Id).curan_info[0];
		}
		private string IntToSignedString(int clanParameter)
		{
			return clanParameter.ToString("+#;-#");
		}


		public void EraseLockButton()
		{
			GetPanel ("Panel").FindChild ("Curan_Detail/LockButton").gameObject.SetActive (false);
		}

		/// <summary>
		/// Closing waits for asset loading to be cancelled; the back handler is restored, the
		/// window closed and onClose raised only in the completion callback.
		/// </summary>
		private void OnClose()
		{
			PlaySeTag("Cancel");
			StartCoroutine (AssetBundleManager.AllLoadingCancel(null, delegate() {
				BaseScene.prevHardButton();
				Close();
				onClose();
			},"battleFree"));
		}
	}
}

/*
 * Shows a row of navigation buttons for the gacha and shop screens. Each gacha or shop button adds
 * the matching window component to this same GameObject. It then waits for a GameObject named
 * after that window with a "(Clone)" suffix to appear, and runs a follow-up action once it does.
 * The waiter that checks this condition is advanced from OnUpdate. Make must run first, because it
 * stores the close callback that the Home and episode paths invoke and binds the buttons.
 */
using System;
using UnityEngine;
using UI;

using Belririx.Api;
using Belririx.Masterdata;

namespace CommonWindow 
{
	public class ArmGachaWindow : Window 
	{
		ClanGachaWindow clanGachaWindow;
		PointGachaWindow pointGachaWindow;
		EpisodeGachaWindow episodeGachaWindow;
		ShopWindow shopWindow;
		
		public override string GetWindowName()
		{
			return "ArmGachaWindow";
		}

		protected override void OnUpdate()
		{
			// Advances the pending StartWait check, so a follow-up action can only run while this
			// window keeps updating.
			waiter.Update();
		}

		Action onClose;
		public void Make(Action close)
		{
			onClose = close;

			SetButtonEvent();
		}

		void SetButtonEvent()
		{
			SetButtonEvent("HomeButton", OnClickMenu);
			SetButtonEvent("ClanButton", OnClickClanGacha);
			SetButtonEvent("ClanPointButton", OnClickPointGacha);
			SetButtonEvent("EpisodeButton", OnClickEpisodeGacha);
			SetButtonEvent("ShopButton", OnClickShop);
		}

		void OnClickClanGacha()
		{
			clanGachaWindow = gameObject.AddComponent<ClanGachaWindow>();
			StartWait("ClanGachaWindow(Clone)", ()=>
			{
			});
		}

		void OnClickPointGacha()
		{
			pointGachaWindow = gameObject.AddComponent<PointGachaWindow>();
			StartWait("PointGachaWindow(Clone)", ()=>
			{
			});
		}

		void OnClickEpisodeGacha()
		{
			episodeGachaWindow = gameObject.AddComponent<EpisodeGachaWindow>();
			StartWait("EpisodeGachaWindow(Clone)", ()=>
			{
				// The new episode window receives a callback that forwards to this window's
				// onClose, so the caller's close action still runs even though this window closes
				// itself right after.
				episodeGachaWindow.Make(()=>
				{
					OnClose();
				});
				Close();
			});

		}

		void OnClickShop()
		{
			shopWindow = gameObject.AddComponent<ShopWindow>();
			StartWait("ShopWindow(Clone)", ()=>
			{
			});
		}

		Util.Waiter waiter = new Util.Waiter();
		void StartWait(string objectName, Action endFunc)
		{
			Func<bool> waitFunc = () => {
				// GameObject.Find only matches active objects, so the wait lasts until the named
				// clone exists and is active.
				if(GameObject.Find(objectName) != null)
				{
					return true;
				}
				return false;
			};
			
			waiter.StartWait(waitFunc, endFunc);
		}

		void OnClose()
		{
			onClose();
		}

		void OnClickMenu()
		{
			// onClose is invoked without a null check, so Make must have been called before Home
			// is pressed.
			Close();
			onClose();
		}
	}
}

/*
 * Shows a menu with the device id read from the saved auth state and the current tutorial
 * progress, which can be edited. Most buttons close the window and then run an optional public
 * Action hook set by the caller. Back first parses the edited tutorial value and stores it, then
 * closes and runs the callback given to MakeMenu. The save-clear button deletes all storage and
 * quits the application.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UI;


using Belririx.Api;
using Belririx.Masterdata;

namespace CommonWindow
{
	internal class MenuBaseWindow : Window
	{
		public override string GetWindowName()
		{
			return "MenuBaseWindow";
		}

		Action OnCloseWindow;

		/// <summary>
		/// Every hook is null-checked, so an unset hook leaves its button only closing the window,
		/// or doing nothing for Option and ButtonTest.
		/// </summary>
		public Action OnClickOption = null;
		public Action OnClickModelTest = null;
		public Action OnClickScenario = null;
		public Action OnClickScenarioConverter = null;
		public Action OnClickTutorialTest = null;
		public Action OnClickButtonTest = null;

		private MainMenu mainMenu = default(MainMenu);

		protected override void OnStart()
		{
			Text playerIDText = GetPanel("Panel").Find("PlayerID").GetComponent<Text>();
			var auth = new Entity.AuthOperate();
			auth.LoadState(string.Empty);
			playerIDText.text = "Player ID:\n" + auth.auth.DeviceId;
			SetButtonEvent("BackButton", OnClose);
			SetButtonEvent("Buttons/OptionButton", ()=>
			{
				if(OnClickOption != null)
				{
					OnClickOption();
				}
			});
			SetButtonEvent("Buttons/ModelTestButton", ()=>
			{
				Close();
				if(OnClickModelTest != null)
				{
					OnClickModelTest();
				}
			});
			SetButtonEvent("Buttons/ScenarioButton", ()=>
			{
				Close();
				if(OnClickScenario != null)
				{
					OnClickScenario();
				}
			});
			SetButtonEvent("Buttons/ScenarioConverterButton", ()=>
			{
				Close();
				if(OnClickScenarioConverter != null)
				{
					OnClickScenarioConverter();
				}
			});
			SetButtonEvent("Buttons/TutorialTestButton", ()=>
			{
				Close();
				if(OnClickTutorialTest != null)
				{
					OnClickTutorialTest();
				}
			});
			SetButtonEvent("Buttons/SaveAllClearButton", ()=>
			{
				Close();
				Entity.Storage.DeleteAll();
				// Storage is deleted before quitting, so nothing saved survives to the next
				// launch.
				Application.Quit();
			});
			SetButtonEvent("Buttons/ButtonTestButton", ()=>
			{
				if(OnClickButtonTest != null)
				{
					OnClickButtonTest();
				}
			});

			var tutorialText = GetPanel("Panel").FindChild("TutorialArea/Tutorial").GetComponent<InputField>();
			tutorialText.text = Belririx.Tutorial.InProgress().ToString();

		}

		private void OnClose()
		{

			// int.Parse throws on non-numeric text, and in that case Close and the close callback
			// are not reached.
			MyApplication.Instance.SetTutorialProgress(int.Parse(GetPanel("Panel").FindChild("TutorialArea/Tutorial/Text").GetComponent<Text>().text));
			Close();
			if(OnCloseWindow != null)
			{
				OnCloseWindow();
			}
		}

		/// <summary>
		/// The callback is optional, because OnClose checks it for null.
		/// </summary>
		public void MakeMenu( Action f)
		{
			OnCloseWindow = f;
		}
	}
}

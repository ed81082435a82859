/*
 * Shows the button menu: on start, the title image gets a sprite built from the full
 * Textures/TitleMenu4 texture, and the back button closes the window.
 */
using UI;

namespace CommonWindow
{
	class ButtonMenuWindow : Window
	{
		public override string GetWindowName() { return "ButtonMenuWindow"; }
		protected override void OnStart()
		{
			UnityEngine.UI.Image tItle = this.GetPanel("Panel").transform.FindChild("MenuTitleImage").GetComponent<UnityEngine.UI.Image>();
			UnityEngine.Texture2D texture = UnityEngine.Resources.Load("Textures/TitleMenu4") as UnityEngine.Texture2D;
			tItle.overrideSprite = UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0f, 0f, texture.width, texture.height), new UnityEngine.Vector2(0f, 0f));

			SetButtonEvent("BackButton", Close);
		}
	}
}

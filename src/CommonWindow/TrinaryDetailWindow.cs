/*
 * Window that shows a trinary's master-data stats and a portrait. SetTrinaryObject has to be
 * called before OnUpdate runs, because OnUpdate reads trinaryObject.Trinary directly.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;
using Belririx.Api.Models.Trinary;


namespace CommonWindow 
{
	public class TrinaryDetailWindow : Window
	{
		TrinaryObject trinaryObject = null;
		public override string GetWindowName()
		{
			return "TrinaryDetailWindow";
		}
		
		protected override void OnUpdate()
		{
			SetButtonEvent("BackButton", Close);
			
			Belririx.Masterdata.Trinary.Trinary trinaryMaster = trinaryObject.Trinary;
			GetText("NameText").text = trinaryMaster.Name;
			// The age label is the fixed text "Age.15", whichever trinary is shown.
			GetText("AgeText").text = "Age." + 15;
			GetText("HitPointText").text = string.Format("HP：{0}", trinaryMaster.HitPoint);
			GetText("AttackPowerText").text = string.Format("基礎ATK：{0}", trinaryMaster.AttackPower);
			GetText("DefensePowerText").text = string.Format("基礎DEF：{0}", trinaryMaster.DefensePower);
			GetText("HealPowerText").text = string.Format("基礎回復力：{0}", trinaryMaster.HealPower);
			GetText("SkillChargeText").text = string.Format("基礎チャージ量：{0}", trinaryMaster.MaxSkillCharge);
			GetText("BattlePointText").text = string.Format("基礎BP：{0}", trinaryMaster.BattlePoint);
			
			// The portrait always loads Textures/Trinary1, and the sprite covers the whole texture
			// with its pivot at the bottom-left corner.
			Texture2D texture = Resources.Load("Textures/Trinary1") as Texture2D;
			Image image = GetPanel("Panel").transform.FindChild("TrinaryImage").GetComponent<Image>();
			image.overrideSprite = Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(0f,0f));
		}
		
		public void SetTrinaryObject(TrinaryObject trinaryObject)
		{
			this.trinaryObject = trinaryObject;
		}
	}
}

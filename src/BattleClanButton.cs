using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Clan;

/// <summary>
/// One clan's button in the battle: its picture, stance/guard/forte icons and the mask shown once
/// the clan has been picked for this turn or while it is sealed.
/// </summary>
public class BattleClanButton : MonoBehaviour
{
	public Image ClanImage;
	public Transform AttackIcon;
	public Transform EnergyIcon;
	public Transform HealIcon;
	public Transform GuardIcon;
	public Transform ForteIcon;
	public Transform Mask;
	public Transform DisableMask;
	public Button Button;

	public DamageText DamageText;
	public System.Action<string> PlaySeMethod;

	bool masked;

	public Sprite ClanImageSprite { get { return ClanImage.sprite; } }

	public void SetClan(Clan clan)
	{
		StartCoroutine(Belririx.KuranIcon.LoadClanImage(clan, (sprite) => { ClanImage.sprite = sprite; }));
	}

	public bool IsMasked()
	{
		return masked;
	}

	public void SetMask(bool mask)
	{
		masked = mask;
		Mask.gameObject.SetActive(mask);
	}

	public void PlaySe()
	{
		if (PlaySeMethod != null) PlaySeMethod("btlui_curanicon");
	}

	public void SetEnable(bool enable)
	{
		Button.interactable = enable;
	}

	/// <summary>A sealed clan is greyed out and cannot be tapped.</summary>
	public void SetDisable(bool disable)
	{
		DisableMask.gameObject.SetActive(disable);
		Button.interactable = !disable;
	}

	public void ShowForteIcon(bool show)
	{
		ForteIcon.gameObject.SetActive(show);
	}

	public void ShowGuard(bool show)
	{
		GuardIcon.gameObject.SetActive(show);
	}

	public void StanceIconClear()
	{
		AttackIcon.gameObject.SetActive(false);
		EnergyIcon.gameObject.SetActive(false);
		HealIcon.gameObject.SetActive(false);
	}
}

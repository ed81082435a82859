/*
 * Shows stacked skill icons on either the player ("trinary") root or the enemy root. New icons are
 * cloned from a hidden "Icon" child of that root. One list entry is kept per skill kind and side,
 * with a count. Show adds an icon or raises the count, Hide lowers the count or destroys the icon,
 * and Clear destroys every icon.
 */
using System.Collections.Generic;
using System.Linq;
using Belririx.Masterdata.Clan;
using UnityEngine;
using UnityEngine.UI;

public class BuffDebuff : MonoBehaviour
{
	/// <summary>
	/// Count is how many shows for this kind and side have not yet been matched by a hide.
	/// </summary>
	private class BuffIcon
	{
		public SkillKind Skill;

		public GameObject Obj;

		public bool IsTrinary;

		public int Count = 1;
	}

	public Transform BuffIconRoot;

	public Transform EnemyBuffIconRoot;

	public Sprite[] BuffDebuffIcons;

	private List<BuffIcon> bufficonlist = new List<BuffIcon>();

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void ShowBuffIcon(Skill skill, bool trinary)
	{
		Transform transform = (!trinary) ? EnemyBuffIconRoot : BuffIconRoot;
		Transform transform2 = transform.FindChild("Icon");
		if (transform2 == null)
		{
			Debug.LogError("Buff/Icon not exist");
		}
		else
		{
			// A repeat show of the same kind on the same side updates the number on the existing
			// icon instead of cloning another.
			BuffIcon buffIcon = bufficonlist.FirstOrDefault((BuffIcon b) => b.Skill == skill.Kind && b.IsTrinary == trinary);
			if (buffIcon != null)
			{
				buffIcon.Count++;
				BaseScene.SetText(buffIcon.Obj.transform.FindChild("Text"), buffIcon.Count.ToString());
			}
			else
			{
				GameObject gameObject = Object.Instantiate(transform2.gameObject);
				gameObject.transform.SetParent(transform);
				gameObject.transform.localScale = Vector3.one;
				// The sprite array is indexed by the kind's integer value, so it needs an entry
				// for every kind shown.
				gameObject.GetComponent<Image>().sprite = BuffDebuffIcons[(int)skill.Kind];
				gameObject.SetActive(true);
				bufficonlist.Add(new BuffIcon
				{
					Skill = skill.Kind,
					Obj = gameObject,
					IsTrinary = trinary
				});
			}
		}
	}

	public void HideBuffIcon(Skill skill, bool trinary)
	{
		BuffIcon buffIcon = bufficonlist.Find((BuffIcon s) => s.Skill == skill.Kind && s.IsTrinary == trinary);
		if (buffIcon != null)
		{
			if (buffIcon.Count > 1)
			{
				buffIcon.Count--;
				// Going from 2 to 1 blanks the text, so a single icon carries no number.
				BaseScene.SetText(buffIcon.Obj.transform.FindChild("Text"), (buffIcon.Count <= 1) ? string.Empty : buffIcon.Count.ToString());
			}
			else
			{
				buffIcon.Obj.SetActive(false);
				Object.Destroy(buffIcon.Obj);
				bufficonlist.Remove(buffIcon);
			}
		}
	}

	public void Clear()
	{
		foreach (BuffIcon item in bufficonlist)
		{
			item.Obj.SetActive(false);
			Object.Destroy(item.Obj);
		}
		bufficonlist.Clear();
	}
}

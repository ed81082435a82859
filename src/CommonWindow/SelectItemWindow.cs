/*
 * Builds a list of item buttons when the window starts. It copies the "ItemButton" template once
 * per Content, keys each copy by Id in buttons, and fills in the name, an optional count and the
 * New and Active marks. A click calls onSelect with that content, and CancelButton calls onCancel.
 * The content list and countless mode must be set before OnStart, since the buttons are built only
 * then. The select and cancel handlers are read at click time, so they can be set later.
 */
namespace CommonWindow
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UI;

	/// <summary>
	/// A list of items (or costumes) to pick one from: one button per content, a cancel button.
	/// </summary>
	public class SelectItemWindow : Window
	{
		/// <summary>
		/// A nonzero IsNew shows the New mark on the button.
		/// </summary>
		public class Content
		{
			public int Id;
			public string Name;
			public string IconName;
			public int Count;
			public int ConsumeCount;
			public string Description;
			public int IsNew;
		}

		List<Content> contents = new List<Content>();
		/// <summary>
		/// When two contents share an Id, the later button replaces the earlier one here.
		/// setIconActive and changeNewStatus then reach only that later button.
		/// </summary>
		Dictionary<int, Transform> buttons = new Dictionary<int, Transform>();
		Action<Content> onSelect;
		Action onCancel;
		bool countless;

		public override string GetWindowName()
		{
			return "SelectItemWindow";
		}

		public void SetSelectEvent(Action<Content> act)
		{
			onSelect = act;
		}

		public void SetCancelEvent(Action act)
		{
			onCancel = act;
		}

		public void SetContentList(List<Content> list)
		{
			// The list is kept by reference, so changeNewStatus writes IsNew back into the
			// caller's Content objects.
			contents = list;
		}

		/// <summary>
		/// Hides the owned counts, for lists such as costumes that have none.
		/// </summary>
		public void SetCountlessMode()
		{
			countless = true;
		}

		/// <summary>
		/// Marks the content with this id as the chosen one.
		/// </summary>
		public void setIconActive(int id)
		{
			foreach (var pair in buttons)
			{
				// At most one button shows Active. An id that is not in the list clears the mark
				// on all of them.
				pair.Value.FindChild("Active").gameObject.SetActive(pair.Key == id);
			}
		}

		public void changeNewStatus(int id, bool isNew)
		{
			Transform button;
			if (buttons.TryGetValue(id, out button))
			{
				button.FindChild("New").gameObject.SetActive(isNew);
			}
			// The content is updated even when it has no button, so a rebuild shows the new state.
			var content = contents.Find(c => c.Id == id);
			if (content != null)
			{
				content.IsNew = isNew ? 1 : 0;
			}
		}

		protected override void OnStart()
		{
			Transform list = GetPanel("Panel").FindChild("ScrollView/Viewport/Content");
			Transform template = list.FindChild("ItemButton");
			// The template stays hidden and only serves as the source for the copies.
			template.gameObject.SetActive(false);
			foreach (var content in contents)
			{
				var c = content;
				Transform button = Instantiate(template.gameObject).transform;
				button.SetParent(list, false);
				button.gameObject.name = "Item" + c.Id;
				button.gameObject.SetActive(true);
				SetText(button.FindChild("Name"), c.Name);
				// In countless mode the count text is hidden and never filled.
				button.FindChild("Count").gameObject.SetActive(!countless);
				if (!countless)
				{
					SetText(button.FindChild("Count"), c.Count.ToString());
				}
				button.FindChild("New").gameObject.SetActive(c.IsNew != 0);
				button.FindChild("Active").gameObject.SetActive(false);
				button.GetComponent<Button>().onClick.AddListener(() =>
				{
					if (onSelect != null)
					{
						onSelect(c);
					}
				});
				buttons[c.Id] = button;
			}
			GetPanel("Panel").FindChild("CancelButton").GetComponent<Button>().onClick.AddListener(() =>
			{
				if (onCancel != null)
				{
					onCancel();
				}
			});
		}
	}
}

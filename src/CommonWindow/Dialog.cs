using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonWindow
{
	/// <summary>
	/// A modal message window: the prefab UI/&lt;name&gt; with its message, an optional picture and the
	/// buttons under Panel/PicArea that its Kind uses (Ok: CenterButton; OkCancel and YesNo:
	/// RightButton and LeftButton; Auto: all three). Which of them show is the prefab's and the
	/// caller's start hook's choice (the hook runs first, and may also show a button its kind does
	/// not use). Each button answers by its place: RightButton Ok/Yes, LeftButton Cancel/No,
	/// CenterButton Ok, or choices 1 (centre) and 2 (right) where SetSelectEvent was used; the
	/// kind's event first, else the other name of the same answer (Ok or Yes, Cancel or No).
	/// A button or the hardware back key closes it before its event runs.
	/// It shows its Panel once its texts and buttons are set, as the windows do whose start hook
	/// hides their panel until they are set up.
	/// </summary>
	public class Dialog : UI.Window
	{
		public enum Kind { Ok, OkCancel, YesNo, Auto, Nothing }

		public enum Alignment { UpperLeft, UpperCenter, UpperRight, Left, Center, Right, LowerLeft, LowerCenter, LowerRight }

		public static bool isDialogWindowActive;

		private Kind kind;
		private string prefab, picture, message, seTag;
		private Dictionary<string, string> texts;
		private Action onOk, onCancel, onYes, onNo;
		private Action<int> onSelect;
		private int sortOrder;
		private bool hardButton = true;
		private bool closeAfter = true;
		private Alignment? alignment;

		public void Make (Kind kind, string prefab, string picture, string message = null, string seTag = null, Dictionary<string, string> texts = null)
		{
			this.kind = kind;
			this.prefab = prefab;
			this.picture = picture;
			this.message = message;
			this.seTag = seTag;
			this.texts = texts;
		}

		public override string GetWindowName () { return prefab; }

		protected override string GetWindowPrefabName ()
		{
			return prefab == null ? null : prefab.StartsWith ("UI/") ? prefab : "UI/" + prefab;
		}

		public override OpenAnimationType GetOpenAnimationType () { return OpenAnimationType.None; }

		public void SetOkEvent (Action action) { onOk = action; }
		public void SetCancelEvent (Action action) { onCancel = action; }
		public void SetYesEvent (Action action) { onYes = action; }
		public void SetNoEvent (Action action) { onNo = action; }
		public void SetSelectEvent (Action<int> action) { onSelect = action; }
		public void SetEnableHardButton (bool enable) { hardButton = enable; }

		/// <summary>Whether a button closes the dialog before its event runs (it does unless set false).</summary>
		public void setCloseAfter (bool close) { closeAfter = close; }

		public bool isDialogLoaded () { return isReady; }

		public void setActive (bool active) { GetWindow ().SetActive (active); }

		/// <summary>Shows or hides the child at path under the panel.</summary>
		public void SetGameObject (string path, bool active)
		{
			StartCoroutine (WhenReady (() => GetPanel ().FindChild (path).gameObject.SetActive (active)));
		}

		private System.Collections.IEnumerator WhenReady (Action action)
		{
			yield return WaitUntilReady ();
			action ();
		}

		public void SetSortOrder (int order)
		{
			sortOrder = order;
			if (isReady) {
				ApplySortOrder ();
			}
		}

		public void SetAlignment (Alignment value)
		{
			alignment = value;
			if (isReady) {
				ApplyAlignment ();
			}
		}

		/// <summary>The picture shown in PicArea/Image, once the window is loaded.</summary>
		public void SetImage (Sprite sprite)
		{
			GetPanel ().FindChild ("PicArea/Image").GetComponent<UnityEngine.UI.Image> ().sprite = sprite;
		}

		/// <summary>The caption line above the message, once the window is loaded.</summary>
		public void SetCaption (string caption)
		{
			SetText ("Caption", caption);
		}

		protected override void OnStart ()
		{
			isDialogWindowActive = true;
			if (!string.IsNullOrEmpty (seTag)) {
				PlaySeTag (seTag);
			}
			if (message != null) {
				SetText ("Message", message);
			}
			var picArea = GetPanel ().FindChild ("PicArea");
			if (!string.IsNullOrEmpty (picture)) {
				picArea.FindChild (picture).gameObject.SetActive (true);
			}
			if (texts != null) {
				foreach (var text in texts) {
					SetText (text.Key, text.Value);
				}
			}
			ApplySortOrder ();
			ApplyAlignment ();
			// The kind's buttons and any other that PicArea holds answer; which show is left as
			// the prefab and the hook set them.
			var buttons = new HashSet<string> (Buttons ());
			for (var i = 0; i < picArea.childCount; i++) {
				buttons.Add (picArea.GetChild (i).name);
			}
			foreach (var name in buttons) {
				switch (name) {
				case "RightButton":
					Wire (picArea, name, () => onSelect != null ? Select (2) : kind == Kind.Ok || kind == Kind.OkCancel ? onOk ?? onYes : onYes ?? onOk);
					break;
				case "LeftButton":
					Wire (picArea, name, Negative);
					break;
				case "CenterButton":
					Wire (picArea, name, () => onSelect != null ? Select (1) : onOk ?? onYes);
					break;
				}
			}
			GetPanel ().gameObject.SetActive (true);
		}

		private Action Select (int index)
		{
			return onSelect == null ? (Action)null : () => onSelect (index);
		}

		/// <summary>The buttons of PicArea that the kind uses.</summary>
		private string[] Buttons ()
		{
			switch (kind) {
			case Kind.Ok: return new[] { "CenterButton" };
			case Kind.OkCancel:
			case Kind.YesNo: return new[] { "RightButton", "LeftButton" };
			case Kind.Auto: return new[] { "LeftButton", "CenterButton", "RightButton" };
			default: return new string[0];
			}
		}

		private Action Negative ()
		{
			return kind == Kind.YesNo ? onNo ?? onCancel : onCancel ?? onNo;
		}

		private void Wire (Transform picArea, string name, Func<Action> action)
		{
			var button = picArea.FindChild (name).GetComponent<UnityEngine.UI.Button> ();
			button.onClick.AddListener (() => Answer (action ()));
		}

		private void Answer (Action action)
		{
			if (closeAfter) {
				isDialogWindowActive = false;
				Close ();
			}
			if (action != null) {
				action ();
			}
		}

		private void ApplySortOrder ()
		{
			var canvas = GetWindow ().GetComponent<Canvas> ();
			if (canvas != null && sortOrder != 0) {
				canvas.sortingOrder = sortOrder;
			}
		}

		private void ApplyAlignment ()
		{
			var text = GetText ("Message");
			if (alignment.HasValue && text != null) {
				text.alignment = (TextAnchor)alignment.Value;
			}
		}

		/// <summary>
		/// The hardware back key answers as the dialog's negative button would.
		/// </summary>
		protected override void OnUpdate ()
		{
			if (isReady && hardButton && kind != Kind.Nothing && Input.GetKeyDown (KeyCode.Escape)) {
				Answer (kind == Kind.Ok ? onOk ?? onYes : Negative ());
			}
		}
	}
}

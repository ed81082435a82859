/*
 * Static helpers for Unity UI buttons. One sets a single click handler per button, optionally
 * disabling the button when it is clicked. The other turns interactable on or off for a whole
 * list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// ボタンのイベント登録と、まとめて押せる/押せないを切り替える処理。
/// </summary>
public static class ButtonControl
{
	// 登録済みのイベントを消して onButton だけにする。autoDisable なら押した時点で押せなくする。
	public static void SetButtonEvent(Button button, Action onButton, bool autoDisable = false)
	{
		// RemoveAllListeners removes only listeners added from code, not those set in the
		// Inspector.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => {
			if (autoDisable) {
				// The button is disabled before onButton runs, so the handler can enable it again.
				button.interactable = false;
			}
			onButton();
		});
	}

	// parent の下の path にあるボタンにイベントを登録する。
	public static void SetButtonEvent(Transform parent, string path, Action onButton, bool autoDisable = false)
	{
		// FindChild gives null for a path that does not exist, and GetComponent on null then
		// throws.
		SetButtonEvent(parent.FindChild(path).GetComponent<Button>(), onButton, autoDisable);
	}

	// リストのボタンをまとめて押せる/押せないにする。
	public static void ChangeButtonActive(List<Button> buttons, bool active)
	{
		foreach (var button in buttons) {
			button.interactable = active;
		}
	}
}

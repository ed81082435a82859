using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System;
using System.Collections;

/// <summary>
/// 長押しボタン
/// </summary>
/// <remarks>
/// UnityEngine.UI.Buttonにアタッチすることで、
/// ボタンの長押しイベントを扱えるように。<br />
/// </remarks>
/// <example>
/// 非インタラクタブル化 (≒IsInteractable == false 相当)
/// <code lang="cs">
/// // ボタンを押せない状態に。
/// LongPushButton lp = gameObject.GetComponent&lt;LongPushButton&gt;();
/// gameObject.GetComponent&lt;Button&gt;().interactable = false;
/// </code>
/// </example>
public class LongPushButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{ 
	/// <summary>
	/// ボタンを押している
	/// </summary>
	public bool isPressed { get; private set; }

    public System.Action OnShortClick;

    public System.Action OnLongClick;

    public bool IsInteractable()
    {
        UnityEngine.UI.Button button = gameObject.GetComponent<Button>();
        
        // With no Button component on the object, this counts as interactable.
        return button == null || button.IsInteractable();
    }

	/// <summary>
	/// 長押しイベント
	/// </summary>
	public UnityEvent onLongPress = new UnityEvent();

	/// <summary>
	/// 次回アクションの待機時間
	/// </summary>
	private float nextTime;

	/// <summary>
	/// アクションインターバル（秒）
	/// </summary>
	public float intervalAction = 0.1f;

	/// <summary>
	/// 長押し判定までの待機時間
	/// </summary>
	public float intervalInit   = 0.5f;

    /// <summary>
    /// A short click counts only if the pointer is released within this many pixels of where it was
    /// pressed.
    /// </summary>
    public float dragThreshold = 32.0f;

    private Vector2 presspos;

	/// <summary>
	/// Raises the pointer down event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
    public void OnPointerDown(PointerEventData eventData)
    {
        presspos = eventData.pressPosition;
        // Started by name so OnPointerUp can stop it by name.
        this.StartCoroutine("DelayLongPress");
    }

	/// <summary>
	/// ジャスト長押し判定
	/// </summary>
	IEnumerator DelayLongPress()
	{
		// Waits intervalInit seconds of scaled time before the hold counts as long.
		yield return new WaitForSeconds(intervalInit);
		isPressed = true;
		nextTime = Time.realtimeSinceStartup + intervalAction;
	}
	
	/// <summary>
	/// Raises the pointer up event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerUp(PointerEventData eventData)
	{
		// A release before the long-press delay ends is treated as a short click.
		if(!isPressed)
		{
			// 短押し
			this.StopCoroutine("DelayLongPress");
	        EndPress();
            var distance = eventData.position - presspos;
            if (distance.sqrMagnitude < (dragThreshold * dragThreshold))
            {
                if (OnShortClick != null && IsInteractable())
                {
                    OnShortClick();
                    
                }
            }
            
		}
		else
		{
			// 長押し
	        EndPress();
		}
	}
	
	/// <summary>
	/// 押下終了
	/// </summary>
	public void EndPress()
	{
		isPressed = false;
	}

    void Update()
    {
        if (isPressed)
        {
            // It fires first intervalAction seconds after the hold is recognised, then repeats
            // every intervalAction seconds until release.
            if (nextTime < Time.realtimeSinceStartup)
            {
                // onLongPress fires even when the button is not interactable; only OnLongClick
                // checks that.
                onLongPress.Invoke();

                if (OnLongClick != null && IsInteractable())
                {
                    OnLongClick();
                    
                }

                // 次回アクションまでの待機時間を再設定
                nextTime = Time.realtimeSinceStartup + intervalAction;
            }
        }
    }
}

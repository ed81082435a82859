/*
 * Animates a horizontal gauge by scaling three bars on x. SetValue starts setValueProc when the
 * gauge is idle and active, and queues the value otherwise; Update starts the next queued value
 * once busy clears, so values play one at a time, in order. PreBar mirrors FrontBar during
 * animation and keeps the last confirmed width, which SetPredictValue and CancelPredict use to
 * preview and restore the front bar.
 */
using UnityEngine;
using System.Collections;
using Shand;
using System.Collections.Generic;

public class ColorBarGauge : MonoBehaviour {
	public Transform BackBar;
	public Transform PreBar;
	public Transform FrontBar;
	public  float  IncreaseSpeed = 0.0025f;
	public  float  DecreaseSpeed = 0.0025f;
	private float  minValue = 0f;
	private float  maxValue = 1f;
    private Queue<float> delaydValue = new Queue<float>();
    private float lastValue = -1f;

	private bool predictEnable_ = false;

	private Color backColor;
  /// <summary>
  /// True while setValueProc runs; neither Update nor SetValue starts another animation while it is
  /// set.
  /// </summary>
  private bool busy = false;
  // Use this for initialization
	void Start () {
		backColor = BackBar.GetComponent<UnityEngine.UI.Image> ().color;
		lastValue = -0.1f;
		this.FrontBar.localScale = new Vector3 (1f, 1f, 1f);
		this.BackBar.localScale  = new Vector3 (1f, 1f, 1f);
		this.PreBar.localScale  = new Vector3 (1f, 1f, 1f);
	}

	// Update is called once per frame
	void Update () {
      if (this.delaydValue.Count>0 && !busy)
        {
            busy = true;
            StartCoroutine(this.setValueProc(this.delaydValue.Dequeue()));
        }
	}

	void OnDisable () {
		// The cut-off animation's value plays again once the gauge is back.
		if (this.busy && this.delaydValue.Count == 0) {
			this.delaydValue.Enqueue(this.lastValue);
		}
		this.busy = false;
	}

	/// <summary>
	/// Values map to (val - min) / (max - min), so max must differ from min.
	/// </summary>
	public void SetMinMax(float min, float max)
	{
		this.minValue = min;
		this.maxValue = max;
	}
	/// <summary>
	/// A value equal to the previous one is ignored, so repeated calls queue nothing.
	/// </summary>
	public void SetValue(float val)
    {
      if (val == lastValue)
        {
            return;
        }
      lastValue = val;
      if (this.gameObject.activeInHierarchy && !busy && delaydValue.Count==0)
      {
         busy = true;
         StartCoroutine(this.setValueProc(val));
      }
      else
      {
         this.delaydValue.Enqueue(val);
      }
  }

	/// <summary>
	/// Example: min 0, max 200 and val 50 give x 0.25. When growing, the back bar turns white and
	/// jumps to the target while the front bar eases up over 0.5 s; when shrinking, the front bar
	/// jumps down and the back bar, in its original color, eases down behind it.
	/// </summary>
	private IEnumerator setValueProc(float val)
	{
		this.busy = true;
		var sc = this.FrontBar.localScale;
		var range = this.maxValue - this.minValue;
		sc.x = (val - this.minValue)/range;
		var targetValue = new Vector3(sc.x, sc.y, 1f);
		Shand.Easing easing = new Easing();
		Vector3 currentValue;
		Transform targetBar;
		if(sc.x >= FrontBar.localScale.x)
		{
			//バーが増える時
			this.BackBar.GetComponent<UnityEngine.UI.Image>().color = Color.white;//色を白に
			this.BackBar.localScale = sc;
			currentValue = this.FrontBar.localScale;
			targetBar = this.FrontBar;

			Debug.Log("_---------------------------------setValueProc-増える:"+currentValue.x+", "+targetValue.x);
		}
		else
		{
			//バーが減る時
			this.BackBar.GetComponent<UnityEngine.UI.Image>().color = this.backColor;
			this.FrontBar.localScale = sc;
			currentValue = this.BackBar.localScale;
			targetBar = this.BackBar;
			Debug.Log("_---------------------------------setValueProc-減る:"+currentValue.x+", "+targetValue.x);
		}

		easing.Start(Shand.EasingPattern.Linear, 0.5f, currentValue.x, targetValue.x);

		while(!easing.Ended)
		{
			currentValue.x = easing.UpdateValue(Time.deltaTime);
			targetBar.localScale = currentValue;

			if(this.PreBar != null)
			{
				this.PreBar.localScale = this.FrontBar.localScale;
			}

			yield return null;
		}
		this.busy = false;
	}

	public void SetPredictValue(float val)
	{
		if(this.PreBar == null)
		{
			return;
		}
		this.predictEnable_ = true;
		var sc = this.PreBar.localScale;
		var range = this.maxValue - this.minValue;
		sc.x = (val - this.minValue)/range;
		FrontBar.localScale = sc;
	}
	public void CancelPredict()
	{
		if(this.PreBar != null)
		{
			this.FrontBar.localScale = this.PreBar.localScale;
		}

		this.predictEnable_ = false;
	}

}

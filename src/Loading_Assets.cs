/*
 * Download progress panel. SetProgress stores the finished count and the total. Each Update scales
 * Bar to finished/total plus the current bundle's share of one step, and shows the 1-based item
 * number over the total. Setup finishes at once.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Belririx.Masterdata.Scenario;

public class Loading_Assets : LoadingBase
{
	//********************************************
	//  インスペクタ上からセットアップする
	//********************************************


	//********************************************
	//  変数
	//********************************************
	
	public Transform Panel;

	public UnityEngine.UI.Image Bar;
	public Text DLper;

	private int progressCount;
	private int total;

	private Coroutine cor;
	
	
	
	
	//********************************************
	//  関数
	//********************************************
	



	private void Update()
	{

		if (this.total != 0)
		{
			// 全体の値を出して
			float x = (float)this.progressCount / (float)this.total;
			// 1つ分の値を出して
			float dx = 1.0f / this.total * AssetBundleManager.progress;

			// 合わせて
			Bar.transform.localScale = new Vector3(x + dx, 1, 1);
			
			// With progressCount 2, total 5 and progress 0.5, the scale is 0.4 + 0.1 = 0.5 and the
			// text reads "3 / 5". The clamp caps the shown number at total.
			DLper.text = string.Format("{0} / {1}", Mathf.Clamp(progressCount+1,0, total), total);

		}
	}

	
	protected override void Setup(Action onEnd)
	{


		onEnd();
	}


	
	public void SetProgress(int inprogress, int total)
	{
		this.progressCount = inprogress;
		this.total = total;
	}

}

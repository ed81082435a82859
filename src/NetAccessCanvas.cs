/*
 * A canvas behaviour that shows an HTTP retry counter and a horizontal progress bar. Other code
 * changes the static RetryCount through addRetCount and sets progress, and Update shows them on
 * screen.
 */
using UnityEngine;


using UnityEngine.UI;

public class NetAccessCanvas : MonoBehaviour
{
    public GameObject retObj;

    public static bool nowAccessing = false;

    //HTTP通信試行回数
    private static int RetryCount = 0;

    //前回の試行回数
    private static int oldCount = 0;

	public static float progress;
	
	public Text retText;

	// 進捗バーに表示したいGameObjectをアタッチしておく
	public Transform progressBar; 


    void Start()
    {
        RetryCount = 0;
        oldCount = 0;
        retObj.SetActive(false);
    }
    void Awake() {

        RetryCount = 0;
        oldCount = 0;
        retObj.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

        // Only an increase is acted on. addRetCount() adds one, while addRetCount(0) sets oldCount
        // to -1, so the reset to 0 still counts as an increase: it hides retObj and clears
        // nowAccessing.
        if (oldCount < RetryCount)
        {
            oldCount = RetryCount;

            if (RetryCount == 0)
            {
                retObj.SetActive(false);
                nowAccessing = false;
            }
            else {

                retObj.SetActive(true);
                nowAccessing = true;
            }

            // Counts above 9 show as "9".
            retText.text = (RetryCount <= 9) ? RetryCount.ToString() : "9";
        }

		var rect = progressBar.GetComponent<RectTransform> ();
		
		// progress scales the bar's width, so 0.5 shows it half full.
		rect.localScale = new Vector3(progress, 1 ,1); 
		if (progress != 0) {
			gameObject.SetActive(true);
		}
    }

    /// <summary>
    /// HTTP通信失敗時にリトライ回数を管理する
    /// </summary>
    public static void addRetCount(int cnt = -1)
    {
        if (cnt == -1)
        {
            RetryCount++;
        }
        else
        {
            RetryCount = cnt;
        }


        if (cnt == 0)
        {

            oldCount = -1;
            RetryCount = 0;
        }
    }



}

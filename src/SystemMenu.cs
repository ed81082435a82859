/*
 * Refreshes a clock text and a battery readout, both text and gauge, once every 121 frames.
 */
using UnityEngine;
using UnityEngine.UI;

public class SystemMenu : MonoBehaviour
{
    public Text TimeNow;
    public Text BattText;
    public Transform BatteryGauge;

    int interval = 0;

	// Use this for initialization
	void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
        // Because of the pre-increment, interval reaches 121 on the 121st frame and is then reset
        // to 0.
        if(++interval > 120)
        {
            interval = 0;
            // Battery values are read and shown only when TimeNow is assigned.
            if (TimeNow != null)
            {
                var now = System.DateTime.Now;
                TimeNow.text = now.ToString("HH:mm");
                int level = BatteryInfo.Instance.level();

                if(BatteryGauge != null)
                {
                    // A level of 75 scales the gauge to 0.75 of its width.
                    BatteryGauge.localScale = new Vector3(level/100.0f,1.0f,1.0f);
                }
                if(BattText != null)
                {
                    BattText.text = string.Format("{0}%", level);
                }
            }
        }
	}
}

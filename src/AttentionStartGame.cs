/*
 * Fades a backing image and its texts in or out together over a set time; FaedIn or FaedOut arm
 * the shared progress and duration, and each frame Update advances them and applies one alpha to
 * every graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttentionStartGame : MonoBehaviour {

    public Image BackScreen;
    public Text[] Texts;
    float progress;
    float duration;

    bool isFadein = true;

    // Use this for initialization
    void Start () {
        SetAlpha(0f);
    }
	
	// Update is called once per frame
	void Update () {
	    if (progress < duration)
	    {
	        progress += Time.deltaTime;
	        if (progress > duration)
	        {
	            progress = duration;
                // When the fade passes its end, a fade-out hides this object and a fade-in keeps
                // it shown.
                gameObject.SetActive(isFadein);
	        }
	        // With a 2-second fade, 0.5 seconds in gives 0.25, which a fade-out shows as 0.75.
	        float alpha = progress/duration;
            SetAlpha(isFadein ? alpha : 1f-alpha);
	    }
    }

    public void SetAlpha(float a)
    {
        Color c = BackScreen.color;
        c.a = a;
        BackScreen.color = c;
        foreach (Text t in Texts)
        {
            c = t.color;
            c.a = a;
            t.color = c;
        }
    }

    public void FaedIn(float duration)
    {
        this.duration = duration;
        progress = 0f;
        isFadein = true;
        SetAlpha(0f);
        gameObject.SetActive(true);
    }

    public void FaedOut(float duration)
    {
        this.duration = duration;
        progress = 0f;
        isFadein = false;
    }
}

using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Thumbnail for one owned card in the scroll list; the menu supplies the click handler and toggles
/// the selection marker.
/// </summary>
public class BromideCard : MonoBehaviour 
{

    public Image CardImage;
    public Transform Selected;

    public Action OnClick;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnClickBromideCard()
    {
        // A card with no handler assigned ignores clicks.
        if (OnClick != null)
            OnClick();
    }

    public void SetSelect(bool en)
    {
        Selected.gameObject.SetActive(en);
    }
}

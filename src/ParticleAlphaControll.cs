using UnityEngine;
using System.Collections.Generic;

public class ParticleAlphaControll : MonoBehaviour {

    public List<ParticleSystem> Particles;

    CanvasGroup AlphaSource;

    void Awake()
    {
        // Needs a CanvasGroup on the same object; without one Update throws on AlphaSource.
        AlphaSource = GetComponent<CanvasGroup>();
    }

	void Update ()
    {
        foreach (var pc in Particles)
        {
            if (pc != null)
            {
                // Multiplies the current alpha every frame, so alpha keeps shrinking toward zero
                // unless the group alpha is 1; for example 0.5 gives 1, 0.5, 0.25.
                pc.startColor = new Color(pc.startColor.r, pc.startColor.g, pc.startColor.b, pc.startColor.a * AlphaSource.alpha);
            }
        }
	}
}

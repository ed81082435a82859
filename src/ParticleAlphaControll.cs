/*
 * Fades the listed particle systems with this object's CanvasGroup: every frame, each non-null
 * system's start color alpha becomes its first-seen alpha times the group alpha.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleAlphaControll : MonoBehaviour {

    public List<ParticleSystem> Particles;

    CanvasGroup AlphaSource;

    Dictionary<ParticleSystem, float> BaseAlphas = new Dictionary<ParticleSystem, float>();

    void Awake()
    {
        AlphaSource = GetComponent<CanvasGroup>();
    }

	void Update ()
    {
        foreach (var pc in Particles)
        {
            if (pc != null)
            {
                // Multiplies the particle's original alpha by the group alpha, so alpha follows the group.
                float baseAlpha;
                // Caching the first alpha read stops the scaling from compounding across frames;
                // for example, a base of 0.8 with a group alpha of 0.5 gives 0.4 on every frame.
                if (!BaseAlphas.TryGetValue(pc, out baseAlpha))
                {
                    baseAlpha = pc.startColor.a;
                    BaseAlphas[pc] = baseAlpha;
                }
                pc.startColor = new Color(pc.startColor.r, pc.startColor.g, pc.startColor.b, baseAlpha * AlphaSource.alpha);
            }
        }
	}
}

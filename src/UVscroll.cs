/*
 * Scrolls the renderer's main texture offset over time, with elapsed time multiplied by a speed
 * for each axis.
 */
using UnityEngine;

public class UVscroll : MonoBehaviour
{
    public Renderer rend;

    public float scrollSpd_MainU = 0.5f;
    public float scrollSpd_MainV = 0.5f;

    public float scrollSpd_MaskU = -0.5f;
    public float scrollSpd_MaskV = -0.5f;

    void Start()
    {
        // Start overwrites any renderer assigned in the Inspector with this object's own.
        rend = this.GetComponent<Renderer>();
    }


    void Update()
    {
        float offset_main_u = Time.time * scrollSpd_MainU;
        float offset_main_v = Time.time * scrollSpd_MainV;

        float offset_mask_u = Time.time * scrollSpd_MaskU;
        float offset_mask_v = Time.time * scrollSpd_MaskV;

        // Reading material gives this renderer its own material instance, and the offset keeps
        // growing, for example to 5 after ten seconds at 0.5.
        rend.material.SetTextureOffset ("_MainTex",  new Vector2(offset_main_u, offset_main_v));
        
    }

}

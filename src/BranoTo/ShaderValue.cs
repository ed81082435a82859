/*
 * Publishes this camera's field of view as a global shader float before each render.
 */
using UnityEngine;

namespace BranoTo
{   
	public class ShaderValue : MonoBehaviour
	{
	    void OnPreRender()
	    {
	        Shader.SetGlobalFloat("_CAMERA_FOV", GetComponent<Camera>().fieldOfView);
	    }
	}
}

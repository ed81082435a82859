/*
 * Battle loading panel with no setup or per-frame work.
 */
using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Battle;


/// <summary>
/// バトルのロードは空で大丈夫
/// </summary>
public class Loading_Battle : MonoBehaviour
{
	
	void Start () {
	
	}
	
	void Update () {
	}
}

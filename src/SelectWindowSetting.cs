/*
 * Holds inspector-editable resource paths for a selection window prefab and for its background,
 * icon, balloon and four coloured heart textures.
 */
using UnityEngine;

public class SelectWindowSetting : MonoBehaviour
{ 
    public string WindowPrefabName = "UI/SelectWindow";

    public string SelectorBackground = "Textures/SelectorBackground";
    public string SelectorIcon = "Textures/SelectorIcon";
    public string SelectorBalloon = "Textures/SelectorBalloon";
    public string SelectorBalloon_non = "Textures/SelectorBalloon_non";

    public string Heart_red = "Textures/Heart_red";
    public string Heart_green = "Textures/Heart_green";
    public string Heart_blue = "Textures/Heart_blue";
    public string Heart_yellow = "Textures/Heart_yellow";
}

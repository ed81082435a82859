/*
 * Unity component holding references to one text label and one image bar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BranoTo {
  [Serializable]
  public class ADVBarCtrl : MonoBehaviour {
    public Text label;
    public Image bar;
  }
}

/*
 * Attaches a serialized text note to a GameObject, readable and writable through the text
 * property.
 */
using UnityEngine;

namespace PrivoVo.EditorUtility
{
    public class Comment : MonoBehaviour
    {
        [SerializeField]
        private string _text;

        public string text {
            set {
                _text = value;
            }
            get {
                return _text;
            }
        }
    }
}

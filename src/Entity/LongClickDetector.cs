/*
 * Detects a press held on one named collider. UpdateCheck is called once per frame: it raycasts
 * from the main camera through the pointer and adds frame time while the primary button stays down
 * on an object with the given name. The callback fires once the total passes half a second, e.g.
 * after about 31 frames at 60 fps.
 */
using System;
using UnityEngine;

namespace Entity
{
    public class LongClickDetector
    {
        private const float LongClickTime = 0.5f;

        private string CollisionName;
        private Action OnLongClick;
        private float clickTimer;

        public LongClickDetector(string collisionName, Action onLongClick)
        {
            CollisionName = collisionName;
            OnLongClick = onLongClick;
        }

        public void UpdateCheck()
        {
            bool check = false;
            try
            {
                if (!Input.GetMouseButton(0))
                {
                    return;
                }

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();
                if (!Physics.Raycast(ray, out hit))
                {
                    return;
                }

                GameObject hitObj = hit.collider.gameObject;
                if (hitObj.name == this.CollisionName)
                {
                    clickTimer += Time.deltaTime;
                    if (clickTimer > LongClickDetector.LongClickTime)
                    {
                        OnLongClick();
                        return;
                    }
                    check = true;
                }
            }
            finally
            {
                // Any frame that is not a held hit resets the timer, and so does the frame that
                // fires. Holding on therefore fires again only after another full half second.
                if (!check)
                {
                    this.clickTimer = 0f;
                }
            }
        }
    }
}

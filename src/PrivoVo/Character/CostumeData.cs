/*
 * Holds one character costume's serializable setup, made up of object lists shown in the Inspector
 * plus hidden animator, model, offset and scale values. A MonoBehaviour holds one CostumeData so
 * it can live on a GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PrivoVo.Character
{
    [System.Serializable()]
    public class CostumeData
    {

        /// <summary>
        /// HideInInspector fields are still serialized but do not show in the Inspector.
        /// </summary>
        [HideInInspector]
        public string Version;

        [HideInInspector]
        public string CharacterName;

        public List<GameObject> BaseObjects;

        public List<GameObject> AddObjects;

        public List<GameObject> SpringBones;

        [HideInInspector]
        public RuntimeAnimatorController Controller;

        [HideInInspector]
        public ModelSet AttachModels;

        [HideInInspector]
        public Vector3 OffsetRootTransform;

        [HideInInspector]
        public Vector3 KneeScale;

        [HideInInspector]
        public Vector3 FootScale;

    }


}

namespace PrivoVo.Character.CreationAssist
{
    public class GenerationCostumeBehaviour : MonoBehaviour
    {
        public CostumeData costume;
    }

}

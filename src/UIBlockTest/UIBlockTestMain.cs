/*
 * Keeps a static singleton that exposes the scene's EventSystem and GraphicRaycaster for UI hit
 * tests. Awake stores the instance, so reading Instance before any Awake logs an error and returns
 * null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIBlockTest
{
    public class UIBlockTestMain : MonoBehaviour
    {
        public static UIBlockTestMain Instance
        {
            get
            {
                if (instance == null)
                {
                    Debug.LogError( "[UIBlockTestMain] Don't call me when not initialized!" );
                    return null;
                }

                return instance;
            }
        }

        static UIBlockTestMain instance = null;

        public EventSystem eventSystem;
        public GraphicRaycaster graphicRaycaster;

        void Awake()
        {
            // A later Awake overwrites the instance, so the last object initialized wins.
            instance = this;
        }
    }
}

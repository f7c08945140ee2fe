using Crosstales.Common.Util;
using UnityEngine;

namespace Crosstales.Common.Util
{
    /// <summary>Makes it possible to define a background scene for the application.</summary>
    [DisallowMultipleComponent]
    public class BackgroundController : MonoBehaviour
    {
        #region Variables

        /// <summary>Selected objects to disable in the background for the controller.</summary>
        [Tooltip("Selected objects to disable in the background for the controller.")] public GameObject[] Objects;

        private bool isFocused;

        #endregion


        #region MonoBehaviour methods

        private void OnApplicationFocus(bool hasFocus)
        {
            isFocused = hasFocus;

            // The selected objects are only active while the application has the focus.
            foreach (GameObject go in Objects)
            {
                if (go != null)
                    go.SetActive(isFocused);
            }
        }

        #endregion
    }
}

using UnityEngine;

namespace GameViews.Globe
{
    public class GradientLayerInfo
    {
        /// <summary>
        /// This identifies the type of usage for a layer.
        /// </summary>
        public string layerUsageName = string.Empty;

        /// <summary>
        /// Uniquely identifies a gradient map that has been added to the system with the AddBaseGradientMap method.
        /// </summary>
        public string gradientMapName = "default";

        public float desiredOpacity = 1.0f;

        public float desiredOpacityBlendTime = 1.0f;

        /// <summary>
        /// Requires both names to be non-empty, opacity in the range 0 to 1, and a blend time of
        /// zero or more.
        /// </summary>
        public bool GetIsValid()
        {
            bool ret = !string.IsNullOrEmpty(layerUsageName);
            ret = ret && !string.IsNullOrEmpty(gradientMapName);
            ret = ret && 0f <= desiredOpacity && desiredOpacity <= 1f;
            ret = ret && desiredOpacityBlendTime >= 0f;
            return ret;
        }
    }
}

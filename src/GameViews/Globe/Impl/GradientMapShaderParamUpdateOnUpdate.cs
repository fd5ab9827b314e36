/*
 * Refreshes gradient shader parameters once per frame from Unity's Update call.
 */
using Game;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GradientMapShaderParamUpdateOnUpdate : GradientMapShaderParamUpdaterBase
    {
        public void Update()
        {
            UpdateShaderParameters();
        }

    }
}

/*
 * Refreshes gradient shader parameters before a render, but only when the rendering camera is on
 * this object.
 */
using Game;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GradientMapShaderParamUpdateOnPreRender : GradientMapShaderParamUpdaterBase
    {
        public void OnPreRender()
        {
            if (Camera.current == GetComponent<Camera>())
            {
                UpdateShaderParameters();
            }
        }

    }
}

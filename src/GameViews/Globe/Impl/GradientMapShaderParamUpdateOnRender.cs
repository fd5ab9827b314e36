/*
 * Refreshes gradient shader parameters whenever a camera is about to render this object.
 */
using Game;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GradientMapShaderParamUpdateOnRender : GradientMapShaderParamUpdaterBase
    {
        public void OnWillRenderObject()
        {
            UpdateShaderParameters();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameViews.Test.Impl
{
    /// <summary>
    /// Attach this to a button that needs to toggle all IShowHideViews in the scene.
    /// </summary>
    public class ShowHideTest : MonoBehaviour
    {
        public IShowHideViewContainer[] _targets;

        /// <summary>
        /// Returns a read-only snapshot of each container's Result. Null results are kept in it.
        /// </summary>
        public IList<IShowHideView> targets
        {
            get
            {
                return
                    this._targets.Select(delegate(IShowHideViewContainer currViewContainer) { return currViewContainer.Result; })
                        .ToList()
                        .AsReadOnly();
            }
        }

        public void OnClick()
        {
            //If we dont' have any targets, add all of the IShowHideViews in the screen
            var targetCount = this.targets != null ? this.targets.Where(delegate(IShowHideView currView) { return currView != null; }).Count() : 0;
            if (targetCount == 0)
            {
                IShowHideView[] foundViews = Utils.GameObject.FindAllComponentsWhichImplement<IShowHideView>();

                foreach (IShowHideView currView in foundViews)
                {
                    currView.isShown = !currView.isShown;
                }
            }
            else
            {
                foreach (var currView in this.targets)
                {
                    if (currView != null)
                    {
                        currView.isShown = !currView.isShown;
                    }
                }
            }
        }
    }
}

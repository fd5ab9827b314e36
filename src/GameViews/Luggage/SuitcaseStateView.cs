// top level class for representing different visual states
// of the suitcase

using UnityEngine;

namespace GameViews.Luggage
{
    /// <summary>
    /// Each state view is a child object switched on or off by SuitcaseView.
    /// </summary>
    public class SuitcaseStateView : MonoBehaviour
    {
        protected SuitcaseView suitcaseView;

        public virtual void Init(SuitcaseView suitcaseView)
        {
            this.suitcaseView = suitcaseView;
            // Every state starts hidden; SuitcaseView shows the one matching its state.
            Hide();
        }

        public virtual void Show()
        {
            this.gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }

}

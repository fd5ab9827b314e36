/*
 * Base for card views that redraw lazily: assigning infoCard sets the dirty flag, and the next
 * Update clears it and calls the subclass's UpdateFromCurrentInfoCard once. No redraw happens
 * while no card is assigned. OnClicked passes clicks on to OnClick subscribers.
 */
using UnityEngine;

namespace GameViews.InfoCard
{
	public abstract class InfoCardView : MonoBehaviour
	{
		protected bool dirty = true;

		private InfoCard _infoCard;
		public InfoCard infoCard
		{
			get
			{
				return _infoCard;
			}

			set
			{
				_infoCard = value;
				dirty = true;
			}
		}

		protected abstract void Awake();

		protected virtual void Start()
		{

		}

		protected virtual void Update()
		{
			if (dirty)
			{
				dirty = false;

				if (infoCard != null)
				{
					UpdateFromCurrentInfoCard();
				}
			}
		}

		protected abstract void UpdateFromCurrentInfoCard();

		public delegate void OnClickEvent(InfoCardView card);

		public event OnClickEvent OnClick;

		public virtual void OnClicked()
		{
			if (OnClick != null)
			{
				OnClick(this);
			}
		}
	}
}

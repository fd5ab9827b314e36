/*
 * Serializable concrete subclass of the generic IUnifiedContainer, holding an IInfoCardsView
 * reference.
 */
using System;
using UnityEngine.EventSystems;

namespace GameViews.InfoCard
{
	[Serializable]
	public class IInfoCardViewContainer : IUnifiedContainer<IInfoCardsView>
	{
	}
}

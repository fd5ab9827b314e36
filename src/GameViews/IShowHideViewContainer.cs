/*
 * Serializable concrete subclass of the generic IUnifiedContainer, holding an IShowHideView
 * reference.
 */
using System;
using UnityEngine.EventSystems;

namespace GameViews
{
	[Serializable]
	public class IShowHideViewContainer : IUnifiedContainer<IShowHideView>
	{
	}
}

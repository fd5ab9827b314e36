/*
 * Gives IUnifiedContainer<IGlobeView> a non-generic, serializable concrete type.
 */
using System;

namespace GameViews.Globe
{
	[Serializable()]
	public class IGlobeViewContainer : IUnifiedContainer<IGlobeView>
	{

	}
}

/*
 * Declares serializable containers for the clock and mutable clock interfaces.
 */
using System;

namespace GameData
{
	[Serializable]
	public class IClockContainer : IUnifiedContainer<IClock>
	{
	}

	[Serializable]
	public class IMutableClockContainer : IUnifiedContainer<IMutableClock>
	{
	}
}

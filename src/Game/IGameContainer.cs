/*
 * Serializable container for IGame values, adding nothing to its IUnifiedContainer base.
 */
using System;

namespace Game
{
	[Serializable]
	public class IGameContainer : IUnifiedContainer<IGame> 
	{
	}
}

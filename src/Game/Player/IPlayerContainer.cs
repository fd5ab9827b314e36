/*
 * Declares a serializable subclass of IUnifiedContainer fixed to IPlayer that adds no members of
 * its own.
 */
using System;
using Game.Player;

namespace Game.Player
{
	[Serializable] 
	public class IPlayerContainer: IUnifiedContainer<IPlayer>
	{
	}
}

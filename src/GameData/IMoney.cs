/*
 * Read-only access to available cash; IMutableMoney adds the writers.
 */
using UnityEngine;

namespace GameData
{
	public interface IMoney
	{
		MoneyValue GetCurrentAvailableCash ();
	}

}

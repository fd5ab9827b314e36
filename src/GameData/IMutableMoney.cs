/*
 * Adds setting, adding to and resetting available cash on top of IMoney.
 */
using UnityEngine;

namespace GameData
{
	public interface IMutableMoney : IMoney
	{
		void SetCurrentAvailableCash (MoneyValue newValue);
		void AddMoneyToAvailableCash (MoneyValue money);
		void Reset();
	}
}

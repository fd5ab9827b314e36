using UnityEngine;

namespace GameData
{
	/// <summary>
	/// The traveller's available cash. It starts, and resets, at nothing; the player sets it.
	/// </summary>
	public class Money : MonoBehaviour, IMutableMoney
	{
		MoneyValue _availableCash = MoneyValue.zero;

		public MoneyValue GetCurrentAvailableCash ()
		{
			return _availableCash;
		}

		public void SetCurrentAvailableCash (MoneyValue newValue)
		{
			_availableCash = newValue;
		}

		public void AddMoneyToAvailableCash (MoneyValue money)
		{
			_availableCash += money;
		}

		public void Reset ()
		{
			_availableCash = MoneyValue.zero;
		}
	}
}

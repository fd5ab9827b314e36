// Stands in for the GOG Galaxy SDK (Galaxy.Api, a store platform): no Galaxy client runs here, so
// Init throws as it does without one and the interfaces are never handed out.
using System;

namespace Galaxy.Api
{
	public interface IUser
	{
		bool IsLoggedOn();
		void SignIn();
	}

	public interface IFriends
	{
		string GetPersonaName();
	}

	public interface IStats
	{
		void RequestUserStatsAndAchievements();
		void GetAchievement(string name, ref bool unlocked, ref uint unlockTime);
		void SetAchievement(string name);
		void ClearAchievement(string name);
		int GetStatInt(string name);
		void SetStatInt(string name, int value);
		float GetStatFloat(string name);
		void SetStatFloat(string name, float value);
		void ResetStatsAndAchievements();
		void StoreStatsAndAchievements();
	}

	public static class GalaxyInstance
	{
		public static void Init(string clientId, string clientSecret)
		{
			throw new InvalidOperationException("Galaxy client is not running: cannot initialise the Galaxy SDK.");
		}

		public static void Shutdown() { }
		public static void ProcessData() { }

		public static IUser User() { throw NotInitialised(); }
		public static IFriends Friends() { throw NotInitialised(); }
		public static IStats Stats() { throw NotInitialised(); }

		static Exception NotInitialised()
		{
			return new InvalidOperationException("Galaxy SDK is not initialised.");
		}
	}
}

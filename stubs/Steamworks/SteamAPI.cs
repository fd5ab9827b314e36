// Stands in for Steamworks.NET (the Steam store platform): no Steam client runs here, so the
// checks pass but Init fails, nobody is signed in, and every user call fails (false, nothing paid
// or unlocked).
namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public static explicit operator AppId_t(uint value)
		{
			return new AppId_t { m_AppId = value };
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public static readonly CSteamID Nil = new CSteamID();
	}

	public struct HAuthTicket
	{
		public uint m_HAuthTicket;
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK,
		k_EBeginAuthSessionResultInvalidTicket
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public static class SteamAPI
	{
		public static bool RestartAppIfNecessary(AppId_t appId) { return false; }
		public static bool Init() { return false; }
		public static void Shutdown() { }
		public static void RunCallbacks() { }
	}

	public static class SteamUser
	{
		public static void EndAuthSession(CSteamID steamId) { }

		/// <summary>
		/// Leaves the ticket buffer unwritten and returns handle 0 with size 0 in this stub,
		/// whereas Steam fills the buffer with a ticket and reports its length.
		/// </summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] ticket, int maxTicket, out uint ticketSize)
		{
			ticketSize = 0;
			return new HAuthTicket();
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] ticket, int ticketSize, CSteamID steamId)
		{
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
		}

		public static CSteamID GetSteamID() { return CSteamID.Nil; }
	}

	public static class SteamUserStats
	{
		public static bool GetAchievement(string name, out bool achieved)
		{
			achieved = false;
			return false;
		}

		public static bool SetAchievement(string name) { return false; }
		public static bool ClearAchievement(string name) { return false; }

		public static bool GetStat(string name, out int data)
		{
			data = 0;
			return false;
		}

		public static bool GetStat(string name, out float data)
		{
			data = 0f;
			return false;
		}

		public static bool SetStat(string name, int data) { return false; }
		public static bool SetStat(string name, float data) { return false; }
		public static bool ResetAllStats(bool achievementsToo) { return false; }
		public static bool StoreStats() { return false; }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return ""; }
	}
}

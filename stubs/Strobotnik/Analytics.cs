// Stands in for Strobotnik.GUA.Analytics (the Google Universal Analytics asset): the component is
// the Instance once awake; screens and events are not recorded.
using UnityEngine;

namespace Strobotnik.GUA
{
	public class Analytics : MonoBehaviour
	{
		public bool enabledByDefault = true;

		public static Analytics Instance { get; private set; }

		protected virtual void Awake()
		{
			Instance = this;
		}

		public static void changeScreen(string screenName)
		{
		}
	}
}

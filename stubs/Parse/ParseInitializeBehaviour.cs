// Stands in for Parse.ParseInitializeBehaviour of the Parse client SDK: the component whose Awake
// sets the client up (until then ParseUser.CurrentUser throws). The setup lasts for the process.
using UnityEngine;

namespace Parse
{
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		void Awake()
		{
			ParseStore.initialised = true;
		}
	}
}

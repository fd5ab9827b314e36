/*
 * Loads the cast JSON from Resources in Awake, then parses it in a continuation of the map data's
 * load task, because each CastMember resolves its departure city against the map. The tags list
 * and the name-to-CastMember dictionary are filled only inside that continuation. Callers should
 * check hasFinishedLoading or wait on asyncLoadTask before they read tags or castMembers. Fogg is
 * not read from the cast table and is built on request.
 */
using System.Collections.ObjectModel;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using U3D.Threading.Tasks;
using GameData;
using ProfilingTimer = Utils.Profiling.Timer;
using Resources = UnityEngine.Resources;
using StringUtils = Utils.StringUtils;

namespace GameResources.Conversation.Impl
{
	public class ConversationData : MonoBehaviour, IConversationData
	{
		const string conversationDataResourceLocation = "Imported/GameData/cast";
		
		ReadOnlyCollection<string> _tags;
		Dictionary<string, ICastMember> _castMembers;
		Task _asyncLoadTask;

		/// <summary>
		/// False before Awake runs and while the continuation is still parsing.
		/// </summary>
		public bool hasFinishedLoading {
			get {
				return _asyncLoadTask != null && _asyncLoadTask.IsCompleted;
			}
		}

		public Task asyncLoadTask {
			get {
				return _asyncLoadTask;
			}
		}

		public ICastMember fogg {
			// Builds a new instance on each read, so two results are never the same reference.
			get { return CastMember.GetFogg (); }
		}

		public ReadOnlyCollection<string> tags {
			get { return _tags; }
		}

		public Utils.ReadOnlyDictionary<string, ICastMember> castMembers {
			get { return _castMembers.AsReadOnly (); }
		}

		public ICastMember GetCastMember (string name)
		{
			// Fogg is checked by name first, so he resolves even though the cast table does not
			// contain him.
			if (name == "Monsieur Fogg") {
				return fogg;
			}
			// Any other name goes to the loaded cast table; a name that is not in it gets the
			// dictionary default.
			return castMembers.GetOrDefault (name);
		}
		
		void Awake ()
		{
			// The text is read here on the main thread, because Resources.Load is a Unity call;
			// only the parsing waits for the map.
			var conversationDataText = Resources.Load<TextAsset> (conversationDataResourceLocation).text;

			var timer = new ProfilingTimer ();
			_asyncLoadTask = Static.mapData.asyncLoadTask.ContinueWith (task => {
				var json = Utils.JSON.Deserialise(conversationDataText);
				var tags = json.ChildAsObject<List<string>>("tags");
				_tags = tags.AsReadOnly();

				_castMembers = new Dictionary<string, ICastMember>();

				var castObject = json["cast"];
				var castData = (JObject)castObject;
				foreach (var item in castData) {
					string memberName = item.Key;
					var memberData = item.Value;

					var castMember = new CastMember(this, memberName, memberData);
					_castMembers.Add(memberName, castMember);
				}
			});
			
			_asyncLoadTask.ContinueInMainThreadWith (task => {
			});
		}
			
	}
}

/*
 * Mirrors the player's progress to Parse as one "Playthrough" object per run, whose objectId is
 * kept in UserData between sessions. currentPlaythrough lazily returns either a reference to the
 * stored object or a new one tied to the current user. UploadUpdatedPlaythrough stamps the user
 * and writes the ghost's state into that object, and the save callback records the objectId.
 * UploadIncident links an incident only once the playthrough has an objectId, and
 * StartNewPlaythrough drops the cached object and stored id so the next access creates a fresh
 * one.
 */
using System.Collections.Generic;
using System.IO;
using Parse;
using UnityEngine;
using UserData = Utils.UserData;

namespace GameData.Multiplayer.Parse {
    public class SaveUploader {
        private const string kCurrentPlaythroughUserDataLocation = "Multiplayer/Parse/currentplaythroughid";
        /// <summary>
        /// Null means the next currentPlaythrough read rebuilds it from the stored id or creates a
        /// new object.
        /// </summary>
        private ParseObject _currentPlaythroughObj;

        public SaveUploader() {
        }

        private static IGameRandom random => Static.random;

        private static IVersionNumber appVersionNumber => Static.appVersionNumber;

        public string currentPlaythroughObjectId {
            get { return UserData.ReadString(kCurrentPlaythroughUserDataLocation); }
            private set => UserData.WriteString(kCurrentPlaythroughUserDataLocation, value);
        }

        public ParseObject currentPlaythrough {
            get {
                if (_currentPlaythroughObj != null) return _currentPlaythroughObj;

                // With a stored id only a data-less reference is made, so nothing is fetched from
                // the server here.
                if (!string.IsNullOrEmpty(currentPlaythroughObjectId))
                    _currentPlaythroughObj = ParseObject.CreateWithoutData("Playthrough", currentPlaythroughObjectId);
                else {
                    // A new object has no objectId until its first save completes; the user field
                    // is set only on new objects.
                    _currentPlaythroughObj = ParseObject.Create("Playthrough");
                    _currentPlaythroughObj["user"] = ParseUser.CurrentUser;
                }

                // The ACL is applied whichever way the object was obtained.
                _currentPlaythroughObj.ACL = ParseHelpers.defaultACL;

                return _currentPlaythroughObj;
            }
        }

        public void StartNewPlaythrough() {
            _currentPlaythroughObj = null;
            UserData.RemoveEntry(kCurrentPlaythroughUserDataLocation);
            var user = ParseUser.CurrentUser;
            // The user is only updated when it has been saved before and carries the field; the
            // save is not awaited.
            if (!string.IsNullOrEmpty(user.ObjectId) && user.ContainsKey("currentPlaythrough")) {
                user.Remove("currentPlaythrough");
                user.SaveAsync();
            }
        }

        private void UpdateCurrentPlaythroughObjectWithDetails(IDictionary<string, object> details) {
            var currentPlaythrough = this.currentPlaythrough;
            // Overwrites any existing field with the same key.
            foreach (var key in details.Keys) currentPlaythrough[key] = details[key];

            currentPlaythrough.SaveAsync().ContinueWith(parseResponse => {
                switch (parseResponse.IsFaulted) {
                    case true:
                        ParseHelpers.LogParseResponseErrors(parseResponse);
                        break;
                    default:
                        // Only a save that neither faulted nor was cancelled stores the objectId,
                        // which is how the same playthrough is found in the next session.
                        if (!parseResponse.IsCanceled) {
                            var currentId = this.currentPlaythrough.ObjectId;
                            currentPlaythroughObjectId = currentId;
                        }

                        break;
                }
            });
        }

        public void UploadUpdatedPlaythrough(Ghost ghost) {
            var user = ParseUser.CurrentUser;
            user["version"] = 5;
            user["buildVersion"] = appVersionNumber.versionNumberString;
            if (Debug.isDebugBuild) {
                user["debug"] = true;
                user["debugDeviceName"] = Application.platform.ToString();
            }

            // Not awaited, and runs independently of the playthrough save below.
            user.SaveAsync();

            var routeHistory = ghost.routeHistory;
            var ghostCoordinatesVector = ghost.coordinates;

            // gameSeed is 0 when the Constants debug flag is set, otherwise the current seed
            // index; the user and the playthrough both carry version 5.
            IDictionary<string, object> playthroughData =
                new Dictionary<string, object> {
                    { "routeHistory", routeHistory.parseData },
                    { "coordinates", new[] { ghostCoordinatesVector.x, ghostCoordinatesVector.y } },
                    { "clockTime", ghost.time.minutes },
                    { "completedTrip", ghost.completedTrip },
                    { "crossedDateLine", routeHistory.crossesDateLine },
                    { "gameSeed", Constants.kDebugGetParsePlayersWithZeroSeed ? 0 : random.seedIndex },
                    { "version", 5 }
                };

            if (Debug.isDebugBuild) playthroughData["debug"] = true;

            var buildVersion = appVersionNumber.versionNumberString;
            playthroughData["buildVersion"] = buildVersion;
            // playerName is left out rather than sent as null.
            if (ghost.playerName != null) playthroughData["playerName"] = ghost.playerName;

            UpdateCurrentPlaythroughObjectWithDetails(playthroughData);
        }

        public void UploadIncident(IIncident incident) {
            var playthroughObj = this.currentPlaythrough;
            // With no objectId yet there is nothing to point at, so the incident is not uploaded.
            if (string.IsNullOrEmpty(playthroughObj?.ObjectId)) return;

            if (!incident.isValid) return;

            var incidentParseObj = incident.parseObject;
            incidentParseObj["version"] = 5;
            incidentParseObj["playthrough"] = playthroughObj;

            // Failures are only logged; the incident is not queued or retried.
            incidentParseObj.SaveAsync().ContinueWith(parseResponse => {
                switch (parseResponse.IsFaulted) {
                    case true:
                        ParseHelpers.LogParseResponseErrors(parseResponse);
                        break;
                    default:
                        break;
                }
            });
        }
    }
}

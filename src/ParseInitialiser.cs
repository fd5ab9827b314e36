/*
 * Sets up the Parse SDK once per process by instantiating the configured init prefab, after
 * deleting any Parse.settings file left in persistent data. The static flag makes later instances
 * skip this, and the created object is hidden from the hierarchy and not saved with the scene.
 */
using System;
using System.IO;
using Parse;
using UnityEngine;

public class ParseInitialiser : MonoBehaviour {
    private static bool _isParseInitialised = false;
    public ParseInitializeBehaviour parseInitPrefab;
    public string applicationId;
    public string dotNetId;

    private void Awake() {
        if (!_isParseInitialised) InitParse();
    }

    private void InitParse() {
        string parseSettingsPath = Path.Combine(Application.persistentDataPath, "Parse.settings");
        if (File.Exists(parseSettingsPath))
            File.Delete(parseSettingsPath);
        try {
            var parseInitBehaviourInstance = Instantiate(parseInitPrefab);
            var parseInitGameObject = parseInitBehaviourInstance.gameObject;
            parseInitGameObject.name = "ParseInitialiser";
            parseInitGameObject.hideFlags = HideFlags.HideAndDontSave;
            // Set only after instantiation succeeds; if it throws, the exception is discarded and
            // the next Awake tries again.
            _isParseInitialised = true;
        }
        catch (Exception) {
        }
    }
}

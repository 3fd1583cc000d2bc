/*
 * Reads the settings XML resource once into a nested dictionary, mapping each category element
 * name to its items' key attributes and text, and answers static lookups from it. Loading runs
 * from Start or lazily on the first Config call, and the loaded flag keeps it to a single pass.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// This class manages all game configurations.
/// Its instantiated in Assets/Scripts/Prefabs/Config.prefab
/// Now To configurate the game use the config.prefab to change
/// the specific item needed.
/// </summary>
public class ConfigManager : Singleton<ConfigManager> {
    private bool loaded = false;
    private Dictionary<string, Dictionary<string, string>> conf = new Dictionary<string, Dictionary<string, string>>();
    public string tapsellKey = string.Empty;

    protected ConfigManager() {
	}

	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

    void Start() {
        if (!loaded) {
            loaded = true;
            LoadConfig("settings");
        }
    }

    void LoadConfig(string name) {
        XDocument config = XDocument.Parse((Resources.Load("Configs/" + name) as TextAsset).text);
        foreach (XElement cat in config.Root.Elements()) {
            string cname = cat.Name.LocalName;
            // Dictionary.Add throws on a repeated category name, or on a repeated key inside one
            // category.
            conf.Add(cname, new Dictionary<string, string>());
            foreach (XElement item in cat.Elements()) {
                conf[cname].Add(item.Attribute("key").Value, item.Value);
            }
        }
    }

    public static string Config(string cat, string key) {
        if (!Instance.loaded) {
            Instance.Start();
        }
        // Returned for a missing category or a missing key; only a missing category is logged.
        string incorrectConf = "****";
        Dictionary<string, string> tmp;
        if (!Instance.conf.TryGetValue(cat, out tmp)) {
            Helpers.Log("Invalid config item!", "log");
            return incorrectConf;
        }
        string db = string.Empty;
        if (!tmp.TryGetValue(key, out db)) {
            return incorrectConf;
        }
        return db;
    }
}

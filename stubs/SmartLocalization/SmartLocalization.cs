// Stand-in for the Smart Localization asset (SmartLocalization): texts by key from the Resources text asset
// "Language.en", one "key=value" a line, and LocalizedText putting the text of its key into its UI Text.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization
{
    public class LanguageManager
    {
        static LanguageManager _instance;
        readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        // Made on first use from the loaded language; not kept while the resource is missing.
        public static LanguageManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                var asset = Resources.Load<TextAsset>("Language.en");
                if (asset == null) { Debug.LogError("LanguageManager: resource Language.en not found"); return new LanguageManager(); }
                _instance = new LanguageManager();
                foreach (var line in asset.text.Split('\n'))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) _instance._texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
                return _instance;
            }
        }

        // null, with an error, for an unknown key.
        public string GetTextValue(string key)
        {
            if (_texts.TryGetValue(key, out var value)) return value;
            Debug.LogError("LanguageManager: invalid key " + key);
            return null;
        }
    }
}

namespace SmartLocalization.Editor
{
    public class LocalizedText : MonoBehaviour
    {
        public string localizedKey = "INSERT_KEY_HERE";

        void Start()
        {
            var text = GetComponent<Text>();
            if (text != null) text.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }
}

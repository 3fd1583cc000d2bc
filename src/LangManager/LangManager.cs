using System.Collections.Generic;
using UnityEngine;
using System.Xml.Linq;

namespace LangManager {
    public class PageContent {
        public string title;
        public List<PageBlock> blocks = new List<PageBlock>();
    }

    public class PageBlock {
        public string title = string.Empty;
        public string content = string.Empty;
    }

    /// <summary>
    /// This class is responsible for managing languages
    /// 
    /// Lang can be retrieved with the Lang method.
    /// For example Lang("Terms", "Title") will return with the "Terms" only.
    /// 
    /// Calling Start() will instantiate and load the default language which is "Persian"
    /// </summary>
    public class LangManager : Singleton<LangManager> {
        private bool loaded = false;
        private string langName;
        private Dictionary<string, Dictionary<string, string>> lang = new Dictionary<string, Dictionary<string, string>>();

        protected LangManager() {
        }

        void Awake() {
			DontDestroyOnLoad(gameObject);
		}

        void Start() {
            // Flag set before loading so a Lang call made before Unity's Start does not load
            // twice.
            if (!loaded) {
                loaded = true;
                langName = "Persian";
                LoadLang();
            }
        }

        /// <summary>
        /// Loads the language into our dictionary for ease of use
        /// </summary>
        void LoadLang() {
            // Throws if Languages/<langName>/lang is missing, since the cast yields null and .text
            // is then read on it.
            XDocument lang = XDocument.Parse((Resources.Load("Languages/" + langName + "/lang") as TextAsset).text);
            foreach (XElement cat in lang.Root.Elements()) {
                string cname = cat.Name.LocalName;
                // A repeated category, or a repeated key inside one category below, makes Add
                // throw.
                this.lang.Add(cname, new Dictionary<string, string>());
                foreach (XElement item in cat.Elements()) {
                    this.lang[cname].Add(item.Attribute("key").Value, item.Value);
                }
            }
        }

        /// <summary>
        /// Retreives a langauge content from the dictionary
        /// </summary>
        public string Lang(string cat, string key) {
            if (!loaded) {
                Start();
            }
            string incorrectLang = "****";
            Dictionary<string, string> tmp;
            if (!lang.TryGetValue(cat, out tmp)) {
                return incorrectLang;
            }
            string db = string.Empty;
            if (!tmp.TryGetValue(key, out db)) {
                return incorrectLang;
            }
            return db;
        }

        /// <summary>
        /// Checks whether a page file exists for the current language
        /// </summary>
        public static bool PageExists(string pageName) {
            // Loads first so langName is set before it is used in the path.
            if (!Instance.loaded) {
                Instance.Start();
            }
            // pageName is lower-cased, so page files must use lower-case names.
            return Resources.Load("Languages/" + Instance.langName + "/page_" + pageName.ToLower()) != null;
        }


        /// <summary>
        /// Loads a page as PageContent with all bloks and titles
        /// </summary>
        public static PageContent GetPageContent(string pageName) {
            // Loads first so langName is set before it is used in the path.
            if (!Instance.loaded) {
                Instance.Start();
            }
            // Throws on a missing page; PageExists can check for the file beforehand.
            XDocument page = XDocument.Parse((Resources.Load("Languages/" + Instance.langName + "/page_" + pageName.ToLower()) as TextAsset).text);
            PageContent content = new PageContent();
            foreach (XElement elem in page.Root.Elements()) {
				string pageSection = elem.Name.LocalName;
                // Only title and block elements are read; any other element is ignored, and a
                // repeated title keeps the last one.
                if (pageSection == "title") {
					content.title = elem.Value;
                } else if (pageSection == "block") {
					PageBlock block = new PageBlock();
                    foreach (XElement cont in elem.Elements()) {
						string blockSection = cont.Name.LocalName;
                        if (blockSection == "title") {
							block.title = cont.Value;
                        } else if (blockSection == "content") {
							block.content = cont.Value;
                        }
                    }
					// A block with no title or content child still gets added, with empty strings.
					content.blocks.Add(block);
                }
            }
            return content;
        }
    }
}

/*
 * Turns every Button under this object into a tab keyed by its lowercased GameObject name, and
 * keeps at most one tab styled as active: non-interactable, with the active sprite and highlight
 * colours. A click restores the previously active tab's look, reports the change through clickCB
 * and restyles the clicked tab. Start applies the Inspector's activeTab without sound or callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Generic.Tabs
{
    public class Tabs : MonoBehaviour
    {
        [SerializeField]
        private Sprite normalTabSprite;
        [SerializeField]
        private Sprite actTabSprite;
        public ClickCB clickCB;
        public string activeTab = string.Empty;

        /// <summary>
        /// Two buttons whose names match after lowercasing make Add throw, so tab names must differ
        /// ignoring case.
        /// </summary>
        public Dictionary<string, GameObject> tabs = new Dictionary<string, GameObject>();

        void Start()
        {
            TabsList();
            // activeTab set in the Inspector is lowercased to match the button names.
            if (activeTab != string.Empty)
                ActivateTab(activeTab.ToLower(), true);
        }

        void TabsList()
        {
            Button[] btns = GetComponentsInChildren<Button>();
            foreach (Button btn in btns)
            {
                string name = btn.gameObject.name.ToLower();
                btn.onClick.AddListener(() => { ActivateTab(name); });
                tabs.Add(name, btn.gameObject);
            }
        }

        void ActivateTab(string tabName, bool init = false)
        {
            GameObject actTab;
            if (!init)
            {
                Helpers.ClickSound();
                // On a click, clickCB gets the new name and then the old one, before any styling
                // changes.
                if (clickCB != null)
                    clickCB(tabName, activeTab);
                if (tabs.TryGetValue(activeTab, out actTab))
                {
                    actTab.GetComponent<Button>().interactable = true;
                    actTab.GetComponent<Image>().sprite = normalTabSprite;
                    actTab.GetComponentInChildren<Text>().color = new Color(1, 1, 1, 1);
                    actTab.GetComponentInChildren<Shadow>().effectColor = new Color(0, 0, 0, 0.5f);
                }
            }
            // The indexer throws if tabName is not one of the collected tab names.
            actTab = tabs[tabName];
            actTab.GetComponent<Button>().interactable = false;
            actTab.GetComponent<Image>().sprite = actTabSprite;
            actTab.GetComponentInChildren<Text>().color = new Color(0.494f, 0.243f, 0, 1);
            actTab.GetComponentInChildren<Shadow>().effectColor = new Color(1, 0.815f, 0, 1);
            activeTab = tabName;
        }
    }
}

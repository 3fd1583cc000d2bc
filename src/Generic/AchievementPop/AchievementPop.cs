/*
 * Shows an achievement popup. Start calls GetData and then SetDom; the order matters because
 * SetDom reads the achievement chosen by GetData. SetDom fills the panel text, the coin or diamond
 * prize and the close button, and Start then enables the Animator. Clicking the button raises the
 * animator's Close flag. When the object is destroyed, control passes to Helpers.ProcessPops.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Generic.AchievementPop
{
    /// <summary>
    /// Holds the popup's Animator, which SetDom looks up on the same object.
    /// </summary>
    public class Dom
    {
        public Animator anim = null;
    }

    /// <summary>
    /// Holds the achievement whose prize type and amount the popup displays.
    /// </summary>
    public class Data
    {
        public Achievement ach = null;
    }

    public class AchievementPop : MonoBehaviour
    {
        private Dom dom = new Dom();
        private Data data = new Data();
        
        void Start()
        {
            GetData();
            SetDom();

            // dom.anim is assigned only inside SetDom, so enabling it has to come after that call.
            dom.anim.enabled = true;
        }

        //===

        void GetData()
        {
            if (DataManager.initData == null)
            {
                // With no initial data loaded, the popup builds its own achievement: type 2, prize
                // type 2 (so SetDom takes the Diamond Prize branch) and a prize of 10.
                DataManager.initData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InitialData>(string.Empty);

                data.ach = new Achievement();
                data.ach.at = 2;
                data.ach.apt = 2;
                data.ach.ap = 10;
            }
            else
                data.ach = Singleton<Helpers>.Instance.currentAch;
        }

        //===

        void SetDom()
        {
            dom.anim = GetComponent<Animator>();
            
            Transform panel = transform.Find("Panel");

            // ---

            string text = string.Empty;

            // For any type other than ONCE, the message inserts the user's current level; a level
            // of 7 appears as 7 wrapped in the colour and size tags.
            if (data.ach.at == (int)achievementType.ONCE)
            {
            }
            else
                text = Helpers.Lang("generic", "msg_level_up", true).Replace("{level}", "<color=#4a2100><size=80>" + DataManager.initData.user.param.level + "</size></color>");

            panel.Find("Text").GetComponent<Text>().text = text;

            // ---

            Transform prize = (data.ach.apt == 1) ? panel.Find("Coin Prize") : panel.Find("Diamond Prize");

            // apt 1 selects the Coin Prize object and any other value selects Diamond Prize; only
            // the selected one is activated below.
            prize.Find("Label/Text").GetComponentInChildren<Text>().text = Helpers.Lang("generic", "prize", true);
            prize.Find("Num/Text").GetComponentInChildren<Text>().text = data.ach.ap.ToString();
            prize.gameObject.SetActive(true);

            // ---

            Button closeBtn = gameObject.GetComponentInChildren<Button>();
            // The click only raises the Close flag; the Animator takes it from there.
            closeBtn.onClick.AddListener(() => { dom.anim.SetBool("Close", true); });
            closeBtn.GetComponentInChildren<Text>().text = Helpers.Lang("generic", "ok", true);
        }

        //===

        void Fireworks()
        {
            dom.anim.SetBool("Fireworks", true);
        }

        //===

        void Suicide()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// This runs however the object goes away, including through Suicide, so each popup
        /// triggers ProcessPops exactly once.
        /// </summary>
        void OnDestroy()
        {
            Helpers.ProcessPops();
        }
    }
}

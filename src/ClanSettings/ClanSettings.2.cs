/*
 * Builds the clan create-or-edit page: it gathers the clan, the avatar list and the costs, fills
 * the form, and opens it as a page popup whose confirm handler checks the input and posts it to
 * the create or edit API. Window parameters decide the mode: a "clan" entry switches to edit mode,
 * and otherwise a clan is created. The shared data object carries the chosen avatar and member
 * limit between the avatar picker, the member-count popup and the API call. On success the clan
 * window is loaded for the new or edited clan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

namespace ClanSettings

{
    public class ClanSettings : GameScene
    {
        [SerializeField]
        private Dom dom = new Dom();
        private Data data = new Data();

        /// <summary>
        /// Base setup runs first; GetData then calls AfterData directly, so the popup opens during
        /// Start.
        /// </summary>
        private void Start ()
        {
            base.Start();
            GetData();
        }

        private void GetData ()
        {
            // With no initial data loaded, the page deserializes fixed strings for the clan and
            // avatars and runs in create mode with a fixed creation cost of 550.
            if (DataManager.initData == null)
            {
                DataManager.initData = JsonReader.Deserialize<InitialData>("");
                data.avatars = JsonReader.Deserialize<AvatarData[]>("");
                data.clan = JsonReader.Deserialize<ClanData>("");
                data.createCost = 550;
                data.edit = false;
            }
            else
            {
                Dictionary<string,object> param = WindowManager.GetWinParams(sceneName);
                // Reading "avatars" by indexer requires that key in the window parameters; "clan"
                // and "creation_cost" are checked first and are optional.
                data.avatars = param["avatars"] as AvatarData[];
                if (param.ContainsKey("clan"))
                {
                    data.clan = param["clan"] as ClanData;
                    data.edit = true;
                }
                // The creation cost is read only in create mode; if the key is absent, createCost
                // keeps whatever value it already had.
                if (!data.edit && param.ContainsKey("creation_cost"))
                    data.createCost = Convert.ToInt32(param["creation_cost"]);
            }
            // Edit mode seeds the avatar and member limit from the clan's current values, so
            // onConfirm can compare against them to detect changes.
            if (data.edit)
            {
                data.avatar = data.clan.clan_photo;
                data.maxUsers = data.clan.clan_max_users;
            }
            // Minimum name length comes from config and is checked in onConfirm before any API
            // call.
            data.nameMin = Convert.ToInt32(Helpers.Config("clans","name_min_len"));
            AfterData();
        }

        private void AfterData ()
        {
            dom.avatarLabel.text = Helpers.Lang("clan","avatar",true);
            dom.nameLabel.text = Helpers.Lang("clan","name",true);
            dom.aboutText.text = Helpers.Lang("clan","msg_enter_about_here",true);
            dom.passLabel.text = Helpers.Lang("clan","password",true);
            dom.passDesc.text = Helpers.Lang("clan","msg_pass_desc",false);
            // Edit mode pre-fills every field, shows the title-change and per-member cost notes
            // with their prices, and destroys the create description; create mode shows that
            // description with the creation cost instead.
            if (data.edit)
            {
                dom.name.text = data.clan.clan_title;
                dom.nameDesc.SetActive(true);
                dom.nameDescText.text = Helpers.Lang("clan","msg_change_title_desc",false).Replace("{price}",data.clan.clan_chng_title_cost.ToString());
                dom.about.text = data.clan.clan_description;
                dom.members.SetActive(true);
                data.memberLang = Helpers.Lang("clan","member",false);
                dom.membersText.text = Helpers.Persian(data.maxUsers+" "+data.memberLang);
                dom.membersLabel.text = Helpers.Lang("clan","max_members",true);
                dom.membersDesc.text = Helpers.Lang("clan","msg_members_count_desc",false).Replace("{price}",data.clan.clan_chng_member_cost_pp.ToString());
                dom.pass.text = data.clan.clan_pass;
                Destroy(dom.desc.gameObject);
            }
            else
                dom.desc.text = Helpers.Lang("clan","msg_create_clan_desc",false).Replace("{price}",data.createCost.ToString());
            // An empty avatar is replaced by a random free one, skipping any avatar that is locked
            // or priced. Random.Range with int bounds excludes the upper bound, so with 3 free
            // avatars the index is 0 to 2. This requires at least one free avatar.
            if (data.avatar == string.Empty)
            {
                List<string> defAvatars = new List<string> {};
                foreach (AvatarData avt in data.avatars)
                {
                    if (avt.locked > 0 || avt.price > 0)
                        continue;
                    defAvatars.Add(avt.id);
                }
                data.avatar = defAvatars[UnityEngine.Random.Range(0,defAvatars.Count)];
            }
            Helpers.Avatar(dom.avatar,data.avatar,true);
            Popup.Params popParams = new Popup.Params();
            popParams.isPage = true;
            popParams.title = Helpers.Lang("clan",!data.edit ? "create_pop_title" : "edit_pop_title",true);
            popParams.contentObject = dom.content.gameObject;
            popParams.color = "blue";
            popParams.topPad = 64f;
            popParams.contTopPad = 145;
            popParams.maxHeight = -1f;
            popParams.wrapTexts = new List<string> {"Name/Desc/BG/Text","Members/Desc/BG/Text","Pass/Desc/BG/Text","Desc"};
            // Buttons are wired on the content passed to onInit, and the displayed avatar and
            // member count are updated under that same object.
            popParams.onInit = delegate (GameObject cont)
            {
                Helpers.InlineLoading(false);
                cont.transform.Find("Avatar").GetComponent<Button>().onClick.AddListener(delegate
                {
                    // The picked avatar id goes into data.avatar, which is what CallApi sends, so
                    // picking updates both the preview and the request.
                    Helpers.ChangeAvatar(delegate (string id)
                    {
                        data.avatar = id;
                        Helpers.Avatar(cont.transform.Find("Avatar/Avatar").gameObject,id,true);
                    },true,data.avatars,!data.edit);
                });
                cont.transform.Find("Members/Input").GetComponent<Button>().onClick.AddListener(delegate
                {
                    // The member count picked in MembersPop replaces data.maxUsers and is shown
                    // with the localized member word.
                    MembersPop(delegate (int count)
                    {
                        data.maxUsers = count;
                        cont.transform.Find("Members/Input/Output").GetComponent<Text>().text = Helpers.Persian(data.maxUsers+" "+data.memberLang);
                    });
                });
            };
            // The name must be non-empty after trimming and at least nameMin characters long; a
            // failure shows an error and returns false.
            popParams.onConfirm = delegate (GameObject cont)
            {
                string name = cont.transform.Find("Name/Input").GetComponent<InputField>().text.Trim();
                if (name == string.Empty)
                {
                    Helpers.ShowMessage(Helpers.Lang("clan","msg_enter_name",false),"error");
                    return false;
                }
                else if (name.Length < data.nameMin)
                {
                    Helpers.ShowMessage(Helpers.Lang("clan","msg_short_name",false).Replace("{len}",data.nameMin.ToString()),"error");
                    return false;
                }
                if (data.edit)
                {
                    string body = cont.transform.Find("Body/Input").GetComponent<InputField>().text.Trim();
                    string pass = cont.transform.Find("Pass/Input").GetComponent<InputField>().text.Trim();
                    // An edit in which the name, avatar, member limit, description and password
                    // all equal the clan's current values returns true without calling the API.
                    if (name == data.clan.clan_title && data.avatar == data.clan.clan_photo && data.maxUsers == data.clan.clan_max_users && body == data.clan.clan_description && pass == data.clan.clan_pass)
                        return true;
                    // Only a title change and a member increase cost anything. For example, with a
                    // title cost of 100, a per-member cost of 10 and a limit raised from 30 to 40,
                    // price = 100 + 10 × 10 = 200. Lowering the limit adds nothing.
                    int price = 0;
                    if (name != data.clan.clan_title)
                        price += data.clan.clan_chng_title_cost;
                    if (data.maxUsers > data.clan.clan_max_users)
                        price += data.clan.clan_chng_member_cost_pp * (data.maxUsers - data.clan.clan_max_users);
                    // A positive price first asks for confirmation, and that popup's confirm runs
                    // CallApi with the page content, not with the confirmation popup.
                    if (price > 0)
                    {
                        Popup.Params confParams = new Popup.Params();
                        confParams.contentText = Helpers.Lang("clan","msg_confirm_edit",false).Replace("{price}",price.ToString());
                        confParams.type = "confirm";
                        confParams.onConfirm = delegate (GameObject popCont)
                        {
                            CallApi(cont);
                            return true;
                        };
                        WindowManager.Popup(confParams);
                    }
                    else
                        CallApi(cont);
                }
                else
                    CallApi(cont);
                // False is returned even after CallApi starts, because CallApi closes this page
                // popup itself through ClosePopup once the call succeeds.
                return false;
            };
            WindowManager.Popup(popParams);
        }

        /// <summary>
        /// All text values are read again from the popup's input fields at call time; the avatar
        /// and member limit come from data.
        /// </summary>
        private void CallApi (GameObject pop)
        {
            Helpers.InlineLoading(true);
            Dictionary<string,object> param = new Dictionary<string, object>
            {
                {"title",pop.transform.Find("Name/Input").GetComponent<InputField>().text.Trim()},
                {"avatar",data.avatar},
                {"pass",pop.transform.Find("Pass/Input").GetComponent<InputField>().text.Trim()},
                {"desc",pop.transform.Find("Body/Input").GetComponent<InputField>().text.Trim()},
                {"flg",0}
            };
            // The member limit is sent only when editing; a create request never includes it.
            if (data.edit)
                param.Add("members",data.maxUsers);
            APIManager.CallAPI<SimpleResult>(!data.edit ? "ap_create_clan" : "ap_edit_clan",param,delegate(GeneralResult res, APIRetType ret)
            {
                Helpers.InlineLoading(false);
                if (ret == APIRetType.Success)
                {
                    // On success the form popup is closed before the clan id is resolved and the
                    // clan window is loaded behind the loading screen.
                    WindowManager.ClosePopup(pop.scene);
                    int clanId = 0;
                    if (data.edit)
                        clanId = data.clan.clan_id;
                    else
                    {
                        // For a new clan, the result is parsed as its id and written into the
                        // initial data together with a clan_role of 2.
                        clanId = Convert.ToInt32((res as SimpleResult).result);
                        DataManager.initData.clan_id = clanId;
                        DataManager.initData.user.clan_role = 2;
                    }
                    Helpers.ShowLoading(delegate
                    {
                        string name = "Clan";
                        Dictionary<string,object> winParam = new Dictionary<string, object> {{"clan_id",clanId}};
                        WindowManager.LoadWindow(name,winParam);
                    });
                }
                else if (ret == APIRetType.Error && res.txt != string.Empty)
                    Helpers.ShowMessage(res.txt,"error");
            });
        }

        /// <summary>
        /// The toggle list is built once: each allowed count becomes a toggle named after that
        /// count, and later calls only reselect the toggle matching the current limit.
        /// </summary>
        private void MembersPop (MembersCB cb)
        {
            if (!data.membersPopReady)
            {
                GameObject origin = dom.membersPop.Find("Item").gameObject;
                foreach (int item in data.clan.clan_wars_members)
                {
                    // Counts below the clan's current maximum are skipped, so only the current
                    // size or larger sizes can be chosen.
                    if (item < data.clan.clan_max_users)
                        continue;
                    GameObject newToggle = Instantiate(origin,dom.membersPop,false);
                    newToggle.name = item.ToString();
                    newToggle.transform.Find("Label").GetComponent<Text>().text = Helpers.Persian(item+" "+data.memberLang);
                    newToggle.GetComponent<Toggle>().isOn = item == data.maxUsers;
                }
                // The template item is destroyed after cloning, so that later
                // GetComponentsInChildren calls find only real options.
                Destroy(origin);
                data.membersPopReady = true;
            }
            else
            {
                Toggle[] toggles = dom.membersPop.GetComponentsInChildren<Toggle>();
                string maxToSet = data.maxUsers.ToString();
                foreach (Toggle tgl in toggles)
                    tgl.isOn = tgl.name == maxToSet;
            }
            Popup.Params popParams = new Popup.Params();
            popParams.title = Helpers.Lang("clan","max_members",true);
            popParams.contentObject = dom.membersPop.gameObject;
            popParams.color = "blue";
            popParams.confirmLabel = String.Empty;
            popParams.cancelLabel = String.Empty;
            popParams.onConfirm = delegate (GameObject cont)
            {
                // The first toggle that is on is parsed from its name and passed to cb; if none is
                // on, cb is not called and the popup still returns true.
                Toggle[] toggles = cont.GetComponentsInChildren<Toggle>();
                foreach (Toggle tgl in toggles)
                {
                    if (tgl.isOn)
                    {
                        cb(Convert.ToInt32(tgl.name));
                        break;
                    }
                }
                return true;
            };
            WindowManager.Popup(popParams);
        }
    }
}

/*
 * Shows the avatar picker as a page popup and applies the chosen avatar either to the user's
 * profile or, in clan mode, only to a waiting callback. GetData takes the avatar list from window
 * parameters or from the server, and then InitPage builds one item per avatar, styled as current,
 * priced, locked or timed. Clicks are wired once the popup initializes. Pick gates a choice by the
 * free-only rule, the lock and the user's wealth, asks to confirm a paid one, and hands off to
 * Buy. Helpers.avatarCB is the shared hook that receives the chosen id and is cleared after one
 * use.
 */
using System.Collections.Generic;
using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;

namespace Avatar
{
  [Serializable]
  public class Dom
  {
    public Transform content;
    public GameObject itemPref;

    public Material greyMat;
  }

  public class Data
  {
    public AvatarData[] list;
    /// <summary>
    /// Avatars keyed by id, filled in InitPage so Pick can find the data behind a clicked item by
    /// its name.
    /// </summary>
    public Dictionary<string, AvatarData> avatars = new Dictionary<string, AvatarData>();

    public bool forClan = false;  // نمایش به عنوان آواتار گروه
    public bool justFree = false; // انتخاب آواتارهای رایگان
  }

  public class Avatar : GameScene
  {
    [SerializeField] Dom dom = new Dom();
    Data data = new Data();

    void Start()
    {
      base.Start();

      // اجرای مراحل اولیه بازی
      GetData();
    }

    void GetData()
    {
      if (DataManager.initData == null)
      {
        // آماده سازی داده های اپلیکیشن
        DataManager.initData = JsonReader.Deserialize<InitialData>("");

        // در صورت باز شدن مستقیم بازی
        data.list = JsonReader.Deserialize<AvatarsList>("").avatars;
        InitPage();
      }
      else
      {
        Dictionary<string, object> param = WindowManager.GetWinParams(sceneName);
        if (param.ContainsKey("clan"))
        {
          // justFree is only read when "clan" is present, and its mere presence sets it true
          // whatever its value.
          data.forClan = (bool)param["clan"];
          if (param.ContainsKey("justFree"))
          {
            data.justFree = true;
          }
        }

        // در صورت رفتن به صفحه از بازی
        if (param.ContainsKey("avatars"))
        {
          // A list passed by the caller skips the server request entirely.
          data.list = param["avatars"] as AvatarData[];
          InitPage();
        }
        else
        {
          // دریافت لیست از سرور
          APIManager.CallAPI<AvatarsList>("ap_get_avatars", new Dictionary<string, object>(), delegate (GeneralResult result, APIRetType status)
          {
            if (status == APIRetType.Success)
            {
              data.list = (result as AvatarsList).avatars;
              InitPage();
            }
            // On a failed request the page is never built, so no popup appears; the server's
            // error is shown instead.
            else if (status == APIRetType.Error && result.txt != "")
            {
              Helpers.ShowMessage(result.txt, "error");
            }
            Helpers.InlineLoading(false);
          });
        }
      }
    }

    void InitPage()
    {
      // رنگ ها
      Color eventColor = new Color(.909f, 0f, 0f, 1f);
      Color lockedColor = new Color(.498f, .498f, .498f, 1f);
      Color usedColor = new Color(1f, .823f, 0f, 1f);
      Color priceBGColor = new Color(.07f, .07f, .07f, 1f);

      // رنگ خاکستری
      dom.greyMat = new Material(dom.greyMat);
      // The field now holds a copy of the assigned material, so this grey setting touches only
      // that copy, which all locked photos and price icons then share.
      dom.greyMat.SetFloat("_EffectAmount", 1f);

      // ایجاد آیتم‌های آواتار
      GameObject item;
      foreach (AvatarData avatar in data.list)
      {
        // Ids must be unique, since Dictionary.Add throws on a repeated key. Each clone is named
        // by its id so clicks and tooltips can find it again.
        data.avatars.Add(avatar.id, avatar);
        item = GameObject.Instantiate(dom.itemPref, dom.content, false);
        item.name = avatar.id;
        Helpers.Avatar(item, avatar.id, data.forClan);

        // نمایش قفل
        GameObject priceDom = null;
        // The user's current avatar gets the used outline and has its Button destroyed. It skips
        // the price, lock and timer styling that the other avatars get.
        if (avatar.id == DataManager.initData.user.photo)
        {
          item.GetComponent<Outline>().effectColor = usedColor;
          GameObject.Destroy(item.GetComponent<Button>());
        }
        else
        {
          // قیمت
          if (avatar.price > 0)
          {
            priceDom = item.transform.Find("Price").gameObject;
            priceDom.SetActive(true);
            priceDom.GetComponentInChildren<Text>().text = avatar.price.ToString();
            // Hides the icon of the other currency: price_type 1 hides "Diamond" and leaves "Coin"
            // shown, and any other type hides "Coin".
            priceDom.transform.Find(avatar.price_type == 1 ? "Diamond" : "Coin").gameObject.SetActive(false);
          }

          // آیا قفل است؟
          if (avatar.locked != 0)
          {
            item.transform.Find("Lock").gameObject.SetActive(true);
            item.transform.Find("Photo").GetComponent<RawImage>().material = dom.greyMat;
            if (priceDom != null)
            {
              priceDom.GetComponentInChildren<RawImage>().material = dom.greyMat;
              priceDom.GetComponent<Image>().color = priceBGColor;
            }
            item.GetComponent<Outline>().effectColor = lockedColor;
          }

          // آیا رویداد است؟
          if (avatar.end > 0)
          {
            // This is set after the lock color, so a locked avatar that also has an end time shows
            // the event outline.
            item.GetComponent<Outline>().effectColor = eventColor;
            item.transform.Find("Timer").gameObject.SetActive(true);
            // The remaining time is stored as the timer text and parsed back to an int when the
            // popup initializes.
            item.transform.Find("Timer/Text").GetComponent<Text>().text = avatar.end.ToString();
          }
        }
      }

      // نمایش پاپاپ
      Popup.Params popParams = new Popup.Params();
      popParams.isPage = true;
      popParams.title = Helpers.Lang("avatar", "pop_title");
      popParams.contentObject = dom.content.gameObject;
      popParams.color = "blue";
      popParams.confirmLabel = "";
      popParams.cancelLabel = "";
      popParams.width = 906f;

      // فعال سازی کلیک بروی آواتارها
      popParams.onInit = delegate(GameObject cont) {
        Button[] buttons = cont.GetComponentsInChildren<Button>();
        foreach (Button button in buttons)
        {
          // Copied into a local on each iteration so each listener captures its own button's id.
          string id = button.name;
          button.onClick.AddListener(() => Pick(id, cont));
        }

        // تایمر
        Outline[] cnts = cont.GetComponentsInChildren<Outline>();
        foreach (Outline cnt in cnts)
        {
          // Timer objects are found through their Outline component and name. When a countdown
          // ends, the Timer's parent, which is the whole avatar item, is destroyed.
          if (cnt.name == "Timer")
          {
            Text text = cnt.GetComponentInChildren<Text>();
            Helpers.Countdown(text, Convert.ToInt32(text.text), delegate () {
              Destroy(cnt.transform.parent.gameObject);
            }, true);
          }
        }
      };

      // نمایش پاپاپ
      WindowManager.Popup(popParams);
    }

    void Pick(string id, GameObject popup)
    {
      Helpers.ClickSound();

      AvatarData avatar = data.avatars[id];

      // کلن فقط آواتارهای رایگان
      if (data.justFree)
      {
        // In free-only mode, any locked or priced avatar is refused before the other checks run.
        if (avatar.locked != 0 || avatar.price > 0)
        {
          Helpers.ShowMessage(Helpers.Lang("clan", "msg_just_free_avatars", false), "error");
          return ;
        }
      }

      // بررسی قفل
      if (avatar.locked != 0)
      {
        // نمایش توضیحات قفل
        string log = "";
        string msg = "";
        // An XP requirement takes priority over a badge requirement. With neither, the message
        // stays empty and the event label ends in a bare space.
        if (avatar.exp > 0)
        {
          log = "XP";
          msg = Helpers.Lang("avatar", "msg_item_locked_exp", false).Replace("{exp}", Helpers.NumberFormat(avatar.exp));
        }
        else if (avatar.cat_name != "")
        {
          log = "Badge";
          msg = Helpers.Lang("avatar", "msg_item_locked_badge", false).Replace("{cat}", avatar.cat_name).Replace("{typ}", Helpers.Lang("badges", "type_" + avatar.badge_type, false));
        }

        // لاگ ایونت
        Helpers.GALogEvent("Errors", "Locked Avatar " + log, 1);

        // نمایش پیغام
        Helpers.Tooltip("av_lock_" + id, popup.transform.Find(id) as RectTransform, msg, 0f);
        return;
      }

      // آیا قیمت دارد؟
      if (avatar.price > 0)
      {
        // پول کافی وجود ندارد
        if (
          (avatar.price_type == 1 && DataManager.initData.user.param.money < avatar.price) ||
          (avatar.price_type == 2 && DataManager.initData.user.param.diamonds < avatar.price)
        )
        {
          // Reached when the balance in the avatar's currency (money for type 1, diamonds for type
          // 2) is below the price. A priced avatar of any other type never reaches here and goes
          // to the confirm popup.
          Helpers.LowWealth();
        }
        // خرید
        else
        {
          Popup.Params popParams = new Popup.Params();
          popParams.type = "confirm";
          popParams.contentText = Helpers.Lang("avatar", "msg_confirm_buy", false).Replace("{val}", avatar.price.ToString()).Replace("{typ}",  Helpers.Lang("generic", avatar.price_type == 1 ? "coin" : "diamond", false));

          // تایید
          popParams.onConfirm = delegate (GameObject cont) {
            Buy(id, popup);
            return true;
          };

          // آماده کردن پاپاپ
          WindowManager.Popup(popParams);
        }
      }
      else
      {
        Buy(id, popup);
      }
    }

    // بررسی موارد خرید و استفاده از آواتار
    void Buy(string id, GameObject popup)
    {
      // این آواتار در پروفایل فرد استفاده شود
      if (data.forClan == false)
      {
        // In profile mode the server must accept the change before the local photo, the callback
        // and the popup are updated.
        Helpers.InlineLoading(true);
        APIManager.CallAPI<GeneralResult>("ap_set_avatar", new Dictionary<string, object>() {{ "avatar", id }}, delegate (GeneralResult result, APIRetType status)
        {
          if (status == APIRetType.Success)
          {
            Helpers.GALogEvent("Avatars", "Avatars Bought", Convert.ToInt32(id));
            DataManager.initData.user.photo = id;
            // The callback runs at most once and is then cleared, so a later pick does not reach
            // the same receiver.
            if (Helpers.avatarCB != null)
            {
              Helpers.avatarCB(id);
              Helpers.avatarCB = null;
            }
            // popup is the content object handed to onInit, and its scene is passed to pick the
            // popup to close.
            WindowManager.ClosePopup(popup.scene);
          }
          else if (status == APIRetType.Error && result.txt != "")
          {
            Helpers.ShowMessage(result.txt, "error");
          }
          Helpers.InlineLoading(false);
        });
      }
      // این آواتار برای کلن انتخاب شود
      else
      {
        // Clan mode sends no request: the id goes only to the callback before the popup closes.
        if (Helpers.avatarCB != null)
        {
          Helpers.avatarCB(id);
          Helpers.avatarCB = null;
        }
        WindowManager.ClosePopup(popup.scene);
      }
    }
  }
}

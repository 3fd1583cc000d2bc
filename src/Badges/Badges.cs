/*
 * Shows a user's badges as a grid of three per row, pads the last row with empty slots, and
 * explains each badge's progress in a tooltip when it is tapped. Start first gets the badge list
 * and the name, either from window parameters or, when no initial data exists, from a ProfileData
 * parse. It then builds the grid and finally fills the texts. CreateBadges must run before SetDom
 * because it counts the active badges that num displays.
 */
using System.Collections.Generic;
using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;

namespace Badges
{
  public class Data
  {
    public List<ProfileBadge> badges;
    /// <summary>
    /// Number of active badges, counted while CreateBadges builds the grid.
    /// </summary>
    public int count;
    public string username;
  }

  [Serializable]
  public class Dom
  {
    public Text title;
    public Text num;
    public Text desc;
    [Header("Badges")]
    public Transform content;
    public GameObject row;
    public GameObject badge;
    public GameObject emptyBadge;
  }

  public class Badges : GameScene
  {
    [SerializeField] Dom dom = new Dom();
    Data data = new Data();

    void Start() {
      base.Start();

      // اجرای مراحل اولیه بازی
      GetData();
      CreateBadges();
      SetDom();
      Helpers.HideLoading();
    }

    void GetData()
    {
      if (DataManager.initData == null)
      {
        // درصورت باز شدن صفحه به صورت مستقیم
        ProfileData profile = JsonReader.Deserialize<ProfileData>("");
        data.badges = profile.badges;
        data.username = profile.user_info.first_name;
      }
      else
      {
        Dictionary<string, object> param = WindowManager.GetWinParams(sceneName);
        data.badges = param["badges"] as List<ProfileBadge>;
        data.username = param["username"].ToString();
      }
    }

    void SetDom()
    {
      // The user's name is placed inside a rich-text color tag within the title.
      dom.title.text = Helpers.Lang("badges", "title", true).Replace("{name}", "<color=#ffd100>" + Helpers.Persian(data.username) + "</color>");
      dom.num.text = data.count.ToString();
      int wrapWidth = Helpers.WrapSize(dom.desc.rectTransform.rect.width, dom.desc.fontSize);
      dom.desc.text = Helpers.PersianWrap(Helpers.Lang("badges", "msg_desc", false), wrapWidth);
    }

    void CreateBadges()
    {
      // Rounds up to a multiple of three: 7 badges give ceil(7/3) = 3 rows and 9 slots, with the
      // last 2 empty. No badges give no rows.
      int count = Convert.ToInt32(Mathf.Ceil(data.badges.Count / 3f)) * 3;
      Transform row = null;
      // رنگ نشانها
      Color activeBG = new Color(0, (float)123/255, (float)213/255, 1f);
      Color activeOutline = new Color(0, (float)80/255, (float)139/255, 1f);

      for (int i = 0; i < count; i++)
      {
        // ایجاد ردیف
        if (i % 3 == 0)
        {
          row = GameObject.Instantiate(dom.row, dom.content, false).transform;
        }

        // اگر نشانی موجود بود
        if (i < data.badges.Count)
        {
          // Declared inside the loop, so each click listener below captures its own badge and
          // item.
          ProfileBadge bdg = data.badges[i];
          Transform bdgDom = GameObject.Instantiate(dom.badge, row, false).transform;
          // Each new badge or empty slot is moved to the front of its row, so a row's child order
          // is the reverse of the list order; e.g. badges 0, 1, 2 end up as 2, 1, 0.
          bdgDom.SetAsFirstSibling();
          Text name = bdgDom.GetComponentInChildren<Text>();
          name.text = Helpers.Persian(bdg.cat_title);
          RawImage icon = bdgDom.Find("BG/Icon").GetComponent<RawImage>();
          icon.texture = Helpers.CatIcon(bdg.cat_id, true);
          icon.SetNativeSize();

          // نشان فعال است
          if (bdg.badge_type >= 0 && bdg.badge_val > 0)
          {
            icon.material = null;
            icon.color = Color.white;
            bdgDom.GetComponent<Image>().color = activeBG;
            bdgDom.GetComponent<Outline>().effectColor = activeOutline;
            name.color = Color.white;
            RawImage stat = bdgDom.GetComponentInChildren<RawImage>();
            stat.texture = Helpers.Badge(bdg.badge_type);
            stat.SetNativeSize();

            // افزایش تعداد نشانها
            data.count++;
          }

          // بروز رسانی توضیحات نشان با تپ روی آن
          bdgDom.GetComponent<Button>().onClick.AddListener(() => BadgeClick(bdgDom as RectTransform, bdg));
        }
        else
        {
          // ایجاد جای خالی نشان
          GameObject empty = GameObject.Instantiate(dom.emptyBadge, row, false);
          empty.transform.SetAsFirstSibling();
        }
      }
    }

    void BadgeClick(RectTransform badgeDom, ProfileBadge badge)
    {
      Helpers.ClickSound();

      string msg = "";
      if (badge.badge_type < 0 && badge.badge_val == 0) // یک فعالیت منفی داشته ولی هیچ نشانی ندارد
      {
        msg = Helpers.Lang("badges", "msg_no_badge", false);
      }
      else if (badge.badge_type < 0 && badge.badge_val > 0) // یک فعالیت منفی داشته و نشان مثبت دارد
      {
        msg = Helpers.Lang("badges", "msg_pre_badge", false)
              .Replace("{cur}",                     badge.badge_val.ToString())
              .Replace("{nxt}",                     badge.next_step.ToString());
      }
      else if (badge.next_step == 0 || badge.next_step <= badge.badge_val)
      {
        // Reached for a non-negative type when there is no higher step: next_step 0, or e.g. value
        // 100 with next_step 100.
        msg = Helpers.Lang("badges", "msg_badge_percent_final", false)
              .Replace("{prc}",                     badge.badge_val.ToString());
      }
      else
      {
        msg = Helpers.Lang("badges", "msg_badge_percent", false)
              .Replace("{prc}",                     badge.badge_val.ToString())
              .Replace("{prc2}",                    badge.next_step.ToString());
      }

      // توضیح توجیهی
      Helpers.Tooltip(badge.cat_id.ToString(), badgeDom, msg, 0f);
    }
  }
}

/*
 * Builds a form for suggesting a multiple-choice question: it fills every label from the "suggest"
 * language section, lets the user pick a category from a toggle popup, checks the inputs and posts
 * them to the server. Dom holds the UI wired in the inspector. Data holds the category map, a flag
 * telling whether the popup list is built, and the chosen category id. Only CatsPop's confirm
 * handler writes actCat and the shown category title, so a category can be set only through it.
 * Submit validates first and, on success, clears the form through ResetForm.
 */
using System.Collections.Generic;
using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;

namespace AddQuestion
{
  [Serializable]
  public class Dom
  {
    public Text title;
    public Text topDesc;
    public Text submit;
    public Text history;

    public Text bodyLabel;
    public InputField bodyInput;
    public Text bodyDesc;

    public Text categoryLabel;
    public Text categoryOutput;
    public GameObject catsPop;

    /// <summary>
    /// Both arrays have four slots. Index 0 is the correct answer and indices 1–3 are the wrong
    /// ones, which matches the labels SetDom assigns and the ans1–ans4 keys Submit sends.
    /// </summary>
    public Text[] choiceLabels = new Text[4];
    public InputField[] choiceInputs = new InputField[4];
  }

  public class Data
  {
    public Dictionary<int, string> cats = new Dictionary<int, string>();
    public bool catsPopReady = false;
    /// <summary>
    /// Chosen category id. 0 is the default and the value ResetForm restores, and Validate treats
    /// it as no selection.
    /// </summary>
    public int actCat;
  }

  public class AddQuestion : GameScene
  {
    [SerializeField] Dom dom = new Dom();
    Data data = new Data();

    void Start() {
      base.Start();

      // اجرای مراحل اولیه بازی
      GetData();
    }

    void GetData()
    {
      if (DataManager.initData == null)
      {
        DataManager.initData = JsonReader.Deserialize<InitialData>("");
      }

      SetDom();
      Helpers.HideLoading();
    }

    void SetDom()
    {
      // One wrap width, measured from the top description's rect and font size, is reused for the
      // body description too.
      int wrapWidth = Helpers.WrapSize(dom.topDesc.transform.GetComponent<RectTransform>().rect.width, dom.topDesc.fontSize);
      dom.title.text = Helpers.Lang("suggest", "add_question");
      dom.topDesc.text = Helpers.PersianWrap(Helpers.Lang("suggest", "msg_top_desc", false), wrapWidth);

      dom.categoryLabel.text = Helpers.Lang("suggest", "category");

      dom.bodyLabel.text = Helpers.Lang("suggest", "msg_enter_body");
      dom.bodyDesc.text = Helpers.PersianWrap(Helpers.Lang("suggest", "msg_body_desc", false), wrapWidth);

      dom.choiceLabels[0].text = Helpers.Lang("suggest", "right_choice");
      dom.choiceLabels[1].text = Helpers.Lang("suggest", "wrong_choice");
      dom.choiceLabels[2].text = Helpers.Lang("suggest", "wrong_choice");
      dom.choiceLabels[3].text = Helpers.Lang("suggest", "wrong_choice");

      dom.submit.text = Helpers.Lang("suggest", "submit");
      dom.history.text = Helpers.Lang("suggest", "history");
    }

    public void CatsPop()
    {
      Helpers.ClickSound();

      // The first call clones the popup's "Item" template once per category, names each clone by
      // its id and then destroys the template. Later calls only resync the existing toggles to
      // actCat.
      if (!data.catsPopReady)
      {
        // ایجاد محتوای لیست
        GameObject itemPref = dom.catsPop.transform.Find("Item").gameObject;

        // ایجاد آیتم‌های لیست
        foreach (SelectedCategories cat in DataManager.initData.cats)
        {
          // Category ids must be unique here, since Dictionary.Add throws on a repeated key.
          data.cats.Add(cat.cat_id, cat.cat_title);
          GameObject item = GameObject.Instantiate(itemPref, dom.catsPop.transform, false);
          item.name = cat.cat_id.ToString();
          item.transform.Find("Label").GetComponent<Text>().text = Helpers.Persian(cat.cat_title);
          item.GetComponent<Toggle>().isOn = (cat.cat_id == data.actCat);
        }
        Destroy(itemPref);
        data.catsPopReady = true;
      }
      else
      {
        Toggle[] toggles = dom.catsPop.GetComponentsInChildren<Toggle>();
        string actCat = data.actCat.ToString();
        foreach (Toggle toggle in toggles)
        {
          // Toggles are matched by name, which holds the category id as text; e.g. actCat 5 turns
          // on only the toggle named "5".
          toggle.isOn = toggle.name == actCat;
        }
      }

      // نمایش پاپاپ
      Popup.Params popParams = new Popup.Params();
      popParams.title = Helpers.Lang("suggest", "category");
      popParams.contentObject = dom.catsPop;
      popParams.color = "blue";
      popParams.confirmLabel = "";
      popParams.cancelLabel = "";
      popParams.scrollToToggle = true;

      // رویداد تایید موارد انتخاب شده
      popParams.onConfirm = delegate (GameObject cont) {
        Toggle[] toggles = cont.GetComponentsInChildren<Toggle>();
        foreach (Toggle toggle in toggles)
        {
          // The first toggle that is on wins. Its name is parsed back to the id, which is then
          // looked up in data.cats for the shown title.
          if (toggle.isOn)
          {
            data.actCat = Convert.ToInt32(toggle.name);
            dom.categoryOutput.text = Helpers.Persian(data.cats[data.actCat]); 
            break;
          }
        }
        return true;
      };

      // نمایش پاپاپ
      WindowManager.Popup(popParams);
    }

    // بررسی موارد فرم
    bool Validate()
    {
      // اعتبارسنجی
      GameObject errorDom = null;

      // انتخاب دسته بندی
      if (data.actCat <= 0)
      {
        // Checks stop at the first failure, so only one field is flagged per attempt: the
        // category, then the trimmed body, then the first blank choice. E.g. if only choice 3 is
        // blank, the third input is marked.
        errorDom = dom.categoryOutput.transform.parent.gameObject;
      }
      // وارد سوال
      else if (dom.bodyInput.text.Trim() == "")
      {
        errorDom = dom.bodyInput.gameObject;
      }
      else
      {
        foreach (InputField choice in dom.choiceInputs)
        {
          if (choice.text.Trim() == "")
          {
            errorDom = choice.gameObject;
            break;
          }
        }
      }
      if (errorDom != null)
      {
        Helpers.InputError(errorDom);
        return false;
      }
      else
      {
        return true;
      }
    }

    void ResetForm()
    {
      data.actCat = 0;
      dom.bodyInput.text = "";
      dom.categoryOutput.text = "---";
      foreach (InputField choice in dom.choiceInputs)
      {
        choice.text = "";
      }
    }

    public void Submit()
    {
      Helpers.ClickSound();

      // بررسی موارد فرم
      if (!Validate())
      {
        return;
      }

      // نمایش لودینگ
      Helpers.InlineLoading(true);

      // ساخت پارامترهای ارسالی به سرور
      Dictionary<string, object> param = new Dictionary<string, object>() {
        { "cat", data.actCat },
        { "txt", dom.bodyInput.text.Trim() }
      };
      // Keys are numbered from 1, so the four inputs become ans1 (the right answer) through ans4.
      int i = 1;
      foreach (InputField choice in dom.choiceInputs)
      {
        param.Add("ans" + i, choice.text.Trim());
        i++;
      }

      // ارسال اطلاعات به سرور
      APIManager.CallAPI<GeneralResult>("ap_set_question", param, delegate (GeneralResult result, APIRetType status)
      {
        // Success clears the form. An error shows the server's text only when it is non-empty. The
        // inline loading is turned off in every case.
        if (status == APIRetType.Success)
        {
          Helpers.ShowMessage(Helpers.Lang("suggest", "msg_success", false), "success");
          ResetForm();
        }
        else if (status == APIRetType.Error && result.txt != "")
        {
          Helpers.ShowMessage(result.txt, "error");
        }
        Helpers.InlineLoading(false);
      });
    }

    public void ToPage(string page)
    {
      Helpers.ClickSound();
      // The window is loaded only from inside the loading overlay's callback.
      Helpers.ShowLoading(delegate {
        WindowManager.LoadWindow(page);
      });
    }
  }
}

/*
 * Declares the UI references wired in the inspector and the state of a card page. That state
 * covers the cards the user owns, a two-level string-keyed map of integers, the user level, an
 * animation length and a color per category.
 */
using System.Collections.Generic;
using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;

namespace Cards
{
  [Serializable]
  public class Dom
  {
    public Text pageTitle;
    public GameObject hint;
    public Text bottomHint;

    /// <summary>
    /// Hidden from the inspector, so it is set only from code.
    /// </summary>
    [HideInInspector] public RectTransform selectedCard;

    [Header("Chosen Cards")]
    public GameObject[] chosenCards;

    [Header("All Cards")]
    public Transform selected;
    public Transform content;
    public GameObject rowPref;
    public GameObject cardPref;
  }

  public class Data
  {
    // لیست کارت هایی که کاربر دارد
    public List<int> userCards;

    // لیست کارتها
    public Dictionary<string, Dictionary<string, int>> cards = new Dictionary<string, Dictionary<String, int>>();

    // سطح کاربر
    public int userLevel = 0;

    // مدت زمان انیمیشن
    public float animDuration = .2f;


    // لیست رنگ هر دسته بندی
    public static Dictionary<int, Color> colors;
    /// <summary>
    /// Runs once before Data is first used. It fills the shared colors with seven entries keyed 1
    /// to 7, each channel given as a 0–255 value divided by 255.
    /// </summary>
    static Data ()
    {
      Dictionary<int, Color> cols = new Dictionary<int, Color>();
      cols.Add(1, new Color((float)122/255, (float)12/255, (float)67/255, 1f));
      cols.Add(2, new Color(0f, (float)137/255, (float)52/255, 1f));
      cols.Add(3, new Color((float)131/255, 0f, 0f, 1f));
      cols.Add(4, new Color((float)144/255, (float)48/255, 0f, 1f));
      cols.Add(5, new Color(0f, (float)78/255, (float)129/255, 1f));
      cols.Add(6, new Color(0f, (float)42/255, (float)165/255, 1f));
      cols.Add(7, new Color((float)74/255, (float)12/255, (float)132/255, 1f));

      colors = cols;
    }
  }
}

/*
 * Builds one numbered button per page from a template child, highlights the current page and
 * reports the page number through clickCB. itemsCount and itemsPerPage must be set before Start.
 * Once layout gives the control a width, a coroutine removes the arrows if all buttons fit, or
 * else keeps only the buttons that fit and lets the arrows slide their labels. A button's name
 * always equals its label, since SetActive finds the old page by name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Pagination
{
    public class Pagination : MonoBehaviour
    {
        [SerializeField]
        private Dom dom = new Dom();
        private Data data = new Data();

        [HideInInspector]
        public int curPage = 1;
        [HideInInspector]
        public int itemsCount;
        [HideInInspector]
        public int itemsPerPage;

        public ClickCB clickCB;

        void Start()
        {
            dom.next = transform.Find("Next").GetComponent<Button>();
            dom.prev = transform.Find("Prev").GetComponent<Button>();

            CreatePages();
            // curPage may be preset before Start, to open on that page.
            SetActive(dom.pages[curPage - 1]);

            StartCoroutine(SetNextPrev());
        }

        IEnumerator SetNextPrev()
        {
            RectTransform contTr = transform as RectTransform;
            RectTransform parTr;
            while (true)
            {
                parTr = contTr.parent as RectTransform;
                // Rect sizes stay zero until layout has run, so the check repeats at the end of
                // each frame.
                if (contTr.rect.width > 0) break;
                yield return new WaitForEndOfFrame();
            }
            // Usable width is the parent's width less this rect's left offset taken on both sides.
            float parWidth = parTr.rect.width - (contTr.offsetMin.x * 2);

            float sngWidth = dom.page.GetComponent<RectTransform>().rect.width;
            float spacing = GetComponent<HorizontalLayoutGroup>().spacing;

            float pagWidth = sngWidth * dom.pages.Count + spacing * (dom.pages.Count - 1);

            if (parWidth >= pagWidth)
            {
                Destroy(dom.next.gameObject);
                Destroy(dom.prev.gameObject);
            }
            else
            {
                data.hasArrow = true;
                // Buttons that fit, less two slots: with parWidth 300, button width 40 and spacing
                // 10, floor(310 / 50) - 2 = 4 buttons are kept.
                int eva = (int)Mathf.Floor((parWidth + spacing) / (sngWidth + spacing)) - 2;
                for (int i = eva; i < dom.pages.Count; i++)
                {
                    Destroy(dom.pages[i]);
                }
                dom.pages.RemoveRange(eva, dom.pages.Count - eva);
                // A current page past the kept buttons moves onto the last one.
                if (curPage > eva)
                {
                    ShiftPages(curPage - eva);
                    SetActive(dom.pages[eva - 1]);
                }

                dom.next.onClick.AddListener(() => { ArrowClick(1); });
                dom.prev.onClick.AddListener(() => { ArrowClick(-1); });

                ToggleArrows();
            }
        }

        void ArrowClick(int dir)
        {
            // The target page is clamped to 1..totalPages; at either end the click does nothing.
            int newPage = Mathf.Max(1, Mathf.Min(data.totalPages, curPage + dir));
            if (newPage == curPage) return;
            int count = dom.pages.Count;
            // Index of the kept button showing newPage, since button k shows k + 1 + shift.
            int nextIndex = newPage - data.shift - 1;
            if (dir > 0 && nextIndex >= count)
            {
                // Example: 4 buttons showing 1..4, Next from page 4 gives newPage 5 and index 4,
                // so labels shift to 2..5 and the last button is chosen.
                ShiftPages(newPage - count);
                nextIndex = count - 1;
            }
            else if (nextIndex < 0)
            {
                nextIndex = 0;
                ShiftPages(data.shift - 1);
            }
            PageClick(dom.pages[nextIndex]);
        }

        /// <summary>
        /// Relabels and renames every kept button so button k shows k + 1 + step, and records step
        /// as the new shift.
        /// </summary>
        void ShiftPages(int step)
        {
            for (int i = dom.pages.Count; i > 0; i--)
            {
                string newName = (i + step).ToString();
                GameObject go = dom.pages[i-1];
                go.name = newName;
                go.GetComponentInChildren<Text>().text = newName;
            }
            data.shift = step;
        }

        void CreatePages()
        {
            // Child 1 is the template; it becomes page 1 and the clones follow it in sibling
            // order.
            dom.page = transform.GetChild(1).gameObject;

            // For example, 23 items at 10 per page give ceil(2.3) = 3 pages; Start needs at least
            // one page.
            data.totalPages = (int)Mathf.Ceil((float)itemsCount / (float)itemsPerPage);

            for (int i = 1; i <= data.totalPages; i++)
            {
                GameObject page = dom.page;
                if (i > 1)
                {
                    page = Instantiate(dom.page) as GameObject;
                    page.transform.SetParent(transform, false);
                    page.transform.SetSiblingIndex(i);
                }
                page.name = i.ToString();
                page.GetComponentInChildren<Text>().text = i.ToString();
                page.GetComponent<Button>().onClick.AddListener(() => { PageClick(page); });

                dom.pages.Add(page);
            }
        }

        void SetActive(GameObject page)
        {
            // Find looks for a direct child named after the old curPage, which must still exist to
            // be restored to its normal look.
            Transform last = transform.Find(curPage.ToString());
            last.GetComponent<Button>().interactable = true;
            last.GetComponent<Image>().sprite = dom.normalSprite;

            page.GetComponent<Button>().interactable = false;
            page.GetComponent<Image>().sprite = dom.activeSprite;
            // curPage comes from the label, which after a shift differs from the button's list
            // position.
            curPage = System.Convert.ToInt32(page.GetComponentInChildren<Text>().text);
        }

        void ToggleArrows()
        {
            if (!data.hasArrow) return;

            dom.prev.interactable = curPage != 1;
            dom.next.interactable = curPage < data.totalPages;
        }

        void PageClick(GameObject page)
        {
            Helpers.ClickSound();
            SetActive(page);
            if (clickCB != null)
                clickCB(curPage);
            ToggleArrows();
        }
    }
}

/*
 * Pager state: whether arrows remain, page count and first button's label offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pagination
{
    public class Data
    {
        public bool hasArrow;
        public int totalPages;
        public int shift;
    }
}

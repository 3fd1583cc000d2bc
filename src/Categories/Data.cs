/*
 * Round identifiers, offered categories and random-pick coin amount for the Categories scene.
 */
using System.Collections.Generic;

namespace Categories {
    public class Data {
        public int gameId;
        public int roundId;
        public List<SelectedCategories> cats;
        public int randomPrize;
    }
}

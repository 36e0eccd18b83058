/*
 * Builds a fixed, in-memory costume catalog once, in the static constructor, and serves it as a
 * list or by product id lookup. The default costume is created fresh on every read of
 * DefaultCostume, and one such fresh object is placed first in the catalog, so the catalog entry
 * and later DefaultCostume reads are distinct objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvmeLor.Store
{
    public static class CostumeDataManager
    {
        private static List<Costume> _costumes;
        static CostumeDataManager()
        {
            _costumes = new List<Costume>();
            _costumes = BuildCostumes();
        }
        /// <summary>
        /// Returns the shared list itself, so any caller that adds or removes entries changes the
        /// catalog for every other caller.
        /// </summary>
        public static List<Costume> Costumes
        {
            get { return _costumes; }
        }

        /// <summary>
        /// Each read builds a new Costume with id 0, so the result is a different object from the
        /// catalog's first entry.
        /// </summary>
        public static Costume DefaultCostume
        {
            get
            {
                return new Costume(0, "Giblet", "Classic", string.Empty, "Default", GoodType.GIBLETCLASSIC, 0, 99, false, string.Empty, "Default costume");
            }
        }

        /// <summary>
        /// Entries run in id order from 0 to 15, and that order decides which entry a lookup
        /// returns if product ids repeat.
        /// </summary>
        private static List<Costume> BuildCostumes()
        {
            return new List<Costume>() {
            DefaultCostume,
            new Costume(1, "Deal", "With It", "dealwithitcost", "Shades", GoodType.DEALWITHITCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(2, "The D", " ", "trumpcardcost", "Trump", GoodType.TRUMPCARDCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(3, "Hockey?", " ", "hockeycost", "Hockey",GoodType.HOCKEYCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(4, "Hipster", " ", "hipstercost", "Moustache", GoodType.HIPSTERCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(5, "Monarch", " ", "monarchcost", "Monarch", GoodType.MONARCHCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(6, "Tree", "Topper", "treetoppercost", "Angel", GoodType.TREETOPPERCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(7, "The", "Deceiver", "thedeceivercost", "Devil", GoodType.THEDECEIVERCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(8, "Nose", "It All", "noseitallcost", "ClownNose", GoodType.NOSEITALLCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(9, "Nerd", " ", "nerdcost", "Glasses", GoodType.NERDCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(10, "Floater", " ", "floatercost", "InnerTube", GoodType.FLOATERCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(11, "Ballerina", " ", "ballerinacost", "Tutu", GoodType.BALLERINACOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(12, "Not", "A Hero", "notaherocost", "SuperHero", GoodType.NOTAHEROCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(13, "The", "Count", "thecountcost", "Vampire", GoodType.THECOUNTCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(14, "Hukilau", " ", "hukilaucost", "HulaSkirt", GoodType.HUKILAUCOST, 0, 99, false, string.Empty, "enter description"),
            new Costume(15, "Viking", " ", "vikingcost", "VikingHat", GoodType.VIKINGCOST, 0, 99, false, string.Empty, "enter description"),
        };
        }

        /// <summary>
        /// Scans in catalog order and returns the first costume whose ProductID equals the argument
        /// by ordinary case-sensitive string equality, or the type's default when none matches.
        /// </summary>
        public static Costume GetCostumeFromProductId(string productId)
        {
            return _costumes.FirstOrDefault(q => q.ProductID == productId);
        }
    }
}

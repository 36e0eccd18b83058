/*
 * Holds the store stock, the player's inventory and the powerup durations as serialized lists on
 * one component, reached through static accessors that read the first instance to wake. Awake
 * loads the inventory from a file, or writes the serialized default when no file exists, and then
 * makes sure the classic costume is owned. Consumables are kept as one entry per family, so the
 * modify methods route any package variant to its base type, and the get methods read that base
 * entry. Costumes sit in the same inventory list and are picked out with OfType<Costume>.
 */
using System;
using EvmeLor.Store;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvmeLor;
using Logger = EvmeLor.Logger;

[Serializable]
public class GoodsManager : MonoBehaviour, IInventory
{
    private const string INVETORY_FILE_NAME = "inventory.sig0";

    /// <summary>
    /// Holds only the first GoodsManager to wake; every static accessor reads its lists.
    /// </summary>
    [NonSerialized] private static GoodsManager _instance;
    [SerializeField] private List<Good> storeStock;
    [SerializeField] private List<Good> inventory;
    [SerializeField] private List<float> durations;

    public static List<Good> StoreStock{ get { return _instance.storeStock; } }
    public List<Good> Stock{ get { return _instance.storeStock; } }

    public static List<Good> Inventory{ get { return _instance.inventory; } }
    public static List<float> Durations{ get { return _instance.durations; } }

    /// <summary>
    /// Durations are read by position: index 0 is currency, 1 is invincibility and 2 is shield.
    /// </summary>
    public static float CurrencyDuration{ get { return Durations[0]; } }
    public static float InvinciblityDuration{ get { return Durations[1]; } }
    public static float ShieldDuration{ get { return (uint)Durations[2]; } }

    public static GoodsManager Instance { get { return _instance; } }

    //Costumes
    public static List<Costume> CostumesUnlocked { get { return Inventory.OfType<Costume>().ToList(); } }

    public List<Costume> OwnedCostumes { get { return Inventory.OfType<Costume>().ToList(); } }
    /// <summary>
    /// A catalog costume counts as unowned when no owned costume has the same Type;
    /// CostumesUnlocked is rebuilt for each catalog entry checked.
    /// </summary>
    public List<Costume> UnownedCostumes { get { return CostumeDataManager.Costumes.Where(c => !CostumesUnlocked.Any(c2 => c2.Type == c.Type)).ToList(); } }


    public uint CurrencyAmount { get { return GetCurrencyAmount(); } }
    public uint ShieldAmount { get { return GetShieldAmount(); } }
    public uint InvincibilityAmount { get { return GetInvincibilityAmount(); } }

    /// <summary>
    /// Setting the variable, loading and unlocking run on every instance, even when _instance was
    /// already set; the environment variable is set before GetInventory reads the file.
    /// </summary>
    public void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        GetInventory();

        var defaultCostume = CostumeDataManager.Costumes.FirstOrDefault(c => c.Type == GoodType.GIBLETCLASSIC);
        // Adds the classic costume and saves only if no costume of that type is already owned.
        UnlockCostume(defaultCostume);
        Debug.Log("CostumesUnlocked Count: " + CostumesUnlocked.Count);
    }

    /// <summary>
    /// On first launch no file exists, so the component's serialized inventory list is written out
    /// and becomes the saved starting inventory.
    /// </summary>
    public void GetInventory()
    {
        if (FileUtility.FileExists(INVETORY_FILE_NAME))
        {
            GetExistingInventory();
        }
        else
        {
            SaveInventory();
        }
    }

    public void GetExistingInventory()
    {
        // Replaces the serialized list with the contents of the file.
        inventory = FileUtility.ReadFile<List<Good>>(INVETORY_FILE_NAME);
    }

    public static void SaveInventory()
    {
        FileUtility.SaveFile(INVETORY_FILE_NAME, Inventory);
    }

    /// <summary>
    /// Maps a package variant to the base type of its family, then changes the first inventory
    /// entry of that type. For example, COINPKG03 with 100 calls ModifyStock(100) on the COINPKG00
    /// entry. A type outside these families leaves checkType as None, nothing changes if no entry
    /// matches, and nothing is saved here.
    /// </summary>
    public static void ModifyInventoryAmount(GoodType type, int amount)
    {
        GoodType checkType = GoodType.None;

        switch (type)
        {
            case GoodType.COINPKG00:
            case GoodType.COINPKG01:
            case GoodType.COINPKG02:
            case GoodType.COINPKG03:
            case GoodType.COINPKG04:
            case GoodType.COINPKG05:
                checkType = GoodType.COINPKG00;
                break;
            case GoodType.INVINCIBILITY00:
            case GoodType.INVINCIBILITY01:
            case GoodType.INVINCIBILITY02:
                checkType = GoodType.INVINCIBILITY00;
                break;
            case GoodType.SHIELD00:
            case GoodType.SHIELD01:
            case GoodType.SHIELD02:
                checkType = GoodType.SHIELD00;
                break;
        }


        foreach (Good good in Inventory)
        {
            if (good.Type == checkType)
            {
                good.ModifyStock(amount);
                break;
            }
        }
    }

    /// <summary>
    /// Returns the Amount of the first entry with exactly this type, or 0 when none matches; later
    /// entries of the same type are not added.
    /// </summary>
    public static uint GetAmount(List<Good> collection, GoodType type)
    {
        uint amount = 0;

        foreach (Good good in collection)
        {
            if (good.Type == type)
            {
                amount += good.Amount;
                break;
            }
        }

        return amount;
    }

    public static uint GetCurrencyAmount()
    {
        return GetAmount(Inventory, GoodType.COINPKG00);
    }

    public static uint GetInvincibilityAmount()
    {
        return GetAmount(Inventory, GoodType.INVINCIBILITY00);
    }

    public static uint GetShieldAmount()
    {
        return GetAmount(Inventory, GoodType.SHIELD00);
    }


    public static void ModifyCurrencyAmount(int amount)
    {
        ModifyInventoryAmount(GoodType.COINPKG00, amount);
    }


    public static void ModifyInvincibilityAmount(int amount)
    {
        ModifyInventoryAmount(GoodType.INVINCIBILITY00, amount);
    }


    public static void ModifyShieldAmount(int amount)
    {
        ModifyInventoryAmount(GoodType.SHIELD00, amount);
    }
    
    /// <summary>
    /// Looks up the costume for a store product id; for an unknown id it returns null and leaves
    /// the inventory unchanged.
    /// </summary>
    public static Costume RestoreCostume(string productId)
    {
        Logger.Log("Attempting unlock of previously purchased costume: {0}", productId);
        var costume = CostumeDataManager.GetCostumeFromProductId(productId);

        if (costume != null)
        {
            UnlockCostume(costume);
            Logger.Log("Unlocked costume: {0}", costume.Type);
        }
        return costume;
    }

    public static void RestoreCostumes(List<string> productIds)
    {
        foreach (var productId in productIds)
        {            RestoreCostume(productId);
        }
    }


    /// <summary>
    /// Each new costume is saved to disk at once; a type that is already owned is ignored.
    /// </summary>
    public static void UnlockCostume(Costume costume)
    {
        if (!IsCostumeUnlocked(costume))
        {
            Inventory.Add(costume);
            SaveInventory();
        }
    }


    /// <summary>
    /// Matches by Type rather than by reference, so a costume loaded from the file counts as the
    /// same as the catalog's instance.
    /// </summary>
    public static bool IsCostumeUnlocked(Costume costumeToCheck)
    {
        foreach (var costume in CostumesUnlocked)
        {
            if (costume.Type == costumeToCheck.Type)
            {
                return true;
            }
        }

        return false;
    }


}

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The store's items: every mini-game (named after its scene, lower case), the animals pack and the
/// full game. An item is installed when it is free or its key is set in GameSettings.
/// </summary>
public static class Purchases
{
	public class PurchaseItem
	{
		public string name;
		public string key;
		public string type;
		public bool defaultInst;
		public bool isCanTry;

		public bool isInstalled
		{
			get { return defaultInst || R.settings.GetBoolean(key, false); }
		}

		public PurchaseItem(string name, string type, bool defaultInst, bool isCanTry)
		{
			this.name = name;
			this.key = name;
			this.type = type;
			this.defaultInst = defaultInst;
			this.isCanTry = isCanTry;
		}
	}

	public const string FULL_GAME = "unlock_full_game";

	static List<PurchaseItem> _items;
	public static List<PurchaseItem> items
	{
		get
		{
			if (_items == null)
			{
				ReloadItems();
			}
			return _items;
		}
	}

	public static void ReloadItems()
	{
		_items = new List<PurchaseItem>
		{
			new PurchaseItem("animals", "animals", false, false),
			new PurchaseItem("arials", Labels.miniGame, true, false),
			new PurchaseItem("homes", Labels.miniGame, true, false),
			new PurchaseItem("feeding", Labels.miniGame, true, false),
			new PurchaseItem("memory", Labels.miniGame, true, false),
			new PurchaseItem("coloring", Labels.miniGame, true, false),
			new PurchaseItem("abc", Labels.miniGame, false, true),
			new PurchaseItem("digits", Labels.miniGame, false, true),
			new PurchaseItem("searching", Labels.miniGame, false, true),
			new PurchaseItem("puzzle", Labels.miniGame, false, true),
			new PurchaseItem(FULL_GAME, "full_game", false, false)
		};
	}

	/// <summary>
	/// Installed items first, each group in its listed order. The full game stays last: the store
	/// list shows no card for it and pairs the others by index.
	/// </summary>
	public static void SortItems()
	{
		_items = items.OrderBy(item => item.name == FULL_GAME ? 2 : item.isInstalled ? 0 : 1).ToList();
	}

	public static string[] GetAllKeys()
	{
		return items.Select(item => GetPurchaseItemFullKey(item.key)).ToArray();
	}

	public static PurchaseItem GetItemByName(string name)
	{
		return items.FirstOrDefault(item => string.Equals(item.name, name, System.StringComparison.OrdinalIgnoreCase));
	}

	public static List<PurchaseItem> GetItemsByType(string type)
	{
		return items.Where(item => item.type == type).ToList();
	}

	/// <summary>
	/// The store id: the bundle id followed by the short key.
	/// </summary>
	public static string GetPurchaseItemFullKey(string shortKey)
	{
		return ZenmeNix.DeviceTools.GetBundleIdentifier() + "." + shortKey;
	}

	public static string GetPurchaseItemShortKey(string productId)
	{
		PurchaseItem item = items.FirstOrDefault(i => GetPurchaseItemFullKey(i.key) == productId);
		if (item != null)
		{
			return item.key;
		}
		return productId.Substring(productId.LastIndexOf('.') + 1);
	}

	public static bool IsFullVersion()
	{
		return GetItemByName(FULL_GAME).isInstalled;
	}

	public static bool IsFullMiniGamePackage()
	{
		return IsFullVersion() || GetItemsByType(Labels.miniGame).All(item => item.isInstalled);
	}
}

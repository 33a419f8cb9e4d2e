/*
 * Maps one item row into fields. The static lists build every item row anew on each call and
 * filter it for the shop tabs: the normal shop gets priced non-equipment without a product id, the
 * trade shop gets priced equipment without one, and the IAB list gets any item that has a product
 * id.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アイテムのマスターデータ
/// </summary>
public class ItemTable
{
	public int id;
	public string name;
	public string detail;
	public string image;
	public int type;      // ItemModel.ITEM_TYPE
	public int price;     // 購入価格 (交換品は稀鉱石の個数)
	public int sellPrice; // 売却価格 (0は売れない)
	public string productId; // 課金アイテムのID (無ければ空)

	/// <summary>
	/// Effect amount, read through getPoint.
	/// </summary>
	private int point; // 効果量 (回復量、装備の上昇値など)

	public ItemTable(int id) : this(SQLiteManager.Instance.getRow("item", id))
	{
	}

	public ItemTable(DataRow row)
	{
		id = (int)row["id"];
		name = (string)row["name"];
		detail = (string)row["detail"];
		image = (string)row["image"];
		type = (int)row["type"];
		point = (int)row["point"];
		price = (int)row["price"];
		sellPrice = (int)row["sell_price"];
		productId = (string)row["product_id"];
	}

	public int getPoint()
	{
		return point;
	}

	public Sprite getSprite()
	{
		return Resources.Load<Sprite>(image);
	}

	/// <summary>
	/// 装備品かどうか
	/// </summary>
	public bool isEquipment()
	{
		// For example, EQUIP_ATK (1002) counts as equipment and HP_HEAL (4) does not.
		return type >= 1000;
	}

	/// <summary>
	/// 稀鉱石 (無ければnull)
	/// </summary>
	public static ItemTable getTradeStone()
	{
		// Returns the first match in id order.
		foreach (ItemTable item in getAllItemList())
		{
			if (item.type == (int)ItemModel.ITEM_TYPE.TRADE_STONE)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// ゴールドで買えるアイテム
	/// </summary>
	public static List<ItemTable> getNormalShopItemList()
	{
		List<ItemTable> list = new List<ItemTable>();
		foreach (ItemTable item in getAllItemList())
		{
			// executeQuery turns NULL text into an empty string, so IsNullOrEmpty covers both
			// cases.
			if (item.price > 0 && !item.isEquipment() && string.IsNullOrEmpty(item.productId))
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// 稀鉱石と交換できるアイテム
	/// </summary>
	public static List<ItemTable> getTradeShopItemList()
	{
		List<ItemTable> list = new List<ItemTable>();
		foreach (ItemTable item in getAllItemList())
		{
			if (item.price > 0 && item.isEquipment() && string.IsNullOrEmpty(item.productId))
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// 課金アイテム
	/// </summary>
	public static List<ItemTable> getIABShopItemList()
	{
		List<ItemTable> list = new List<ItemTable>();
		foreach (ItemTable item in getAllItemList())
		{
			if (!string.IsNullOrEmpty(item.productId))
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// Runs the query again on each call and builds a new ItemTable for every row.
	/// </summary>
	private static List<ItemTable> getAllItemList()
	{
		List<ItemTable> list = new List<ItemTable>();
		foreach (DataRow row in SQLiteManager.Instance.getDataTable("item").Rows)
		{
			list.Add(new ItemTable(row));
		}
		return list;
	}
}

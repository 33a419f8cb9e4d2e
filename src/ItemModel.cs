/*
 * Represents an owned item stack: its id, count, and which demi wears it. use applies consumables
 * to the partner through CharacterModel's add methods, which clamp and save, and spends one only
 * when the effect was possible. equip and unEquip move the single equippedDemiId link. The static
 * lists filter the save's items in id order by count, equipment kind and sell price.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 所持アイテム
/// </summary>
[Serializable]
public class ItemModel
{
	// アイテムの種類 (itemテーブルのtype)
	public enum ITEM_TYPE
	{
		/// <summary>
		/// Values match the item table's type column; 1000 and above count as equipment in
		/// ItemTable.isEquipment.
		/// </summary>
		SUMMON_GOOD = 1,    // 聖霊の召喚書
		SUMMON_NEUTRAL = 2, // 精霊の召喚書
		SUMMON_EVIL = 3,    // 魔族の召喚書
		HP_HEAL = 4,        // HP回復
		MP_HEAL = 5,        // MP回復
		ALL_HEAL = 6,       // HP/MP全回復
		FOOD = 7,           // 空腹回復
		LOVE_UP = 8,        // 親愛度上昇
		SUMMON_BOOK = 19,   // レアの召喚書 (無くならない)
		TRADE_STONE = 20,   // 稀鉱石
		EQUIP_ATK = 1002,   // 攻撃力上昇
		EQUIP_DEF = 1003,   // 防御力上昇
		EQUIP_SPD = 1004,   // 素早さ上昇
		EQUIP_MAG = 1005,   // 魔力上昇
		EQUIP_GOODS = 1012, // 装飾品 (能力変化なし)
		TRIP_GOOD = 1023,   // 遠征時間半減 (聖霊)
		TRIP_NEUTRAL = 1024,// 遠征時間半減 (精霊)
		TRIP_EVIL = 1025    // 遠征時間半減 (魔族)
	}

	public int id;
	public int haveCount;
	public int equippedDemiId = -1; // 装備しているキャラのid (-1は誰も)

	[NonSerialized]
	private ItemTable table;

	public ItemModel(int id, int count)
	{
		this.id = id;
		this.haveCount = count;
	}

	public ItemTable getTable()
	{
		if (table == null)
		{
			table = new ItemTable(id);
		}
		return table;
	}

	/// <summary>
	/// パートナーに使う。効果があった時だけ個数を減らす
	/// </summary>
	public string use()
	{
		CharacterModel partner = GameManager.Instance.loadPartner();
		ItemTable it = getTable();
		string message;
		switch ((ITEM_TYPE)it.type)
		{
			case ITEM_TYPE.HP_HEAL:
				// The full-HP check returns before any change, so haveCount is kept.
				if (partner.hp >= partner.maxHp)
				{
					return "回復の必要がありません。";
				}
				message = "HPが\n" + partner.addHp(it.getPoint()) + "回復しました。";
				break;

			case ITEM_TYPE.MP_HEAL:
				if (partner.mp >= partner.maxMp)
				{
					return "回復の必要がありません。";
				}
				message = "MPが\n" + partner.addMp(it.getPoint()) + "回復しました。";
				break;

			case ITEM_TYPE.ALL_HEAL:
				if (partner.hp >= partner.maxHp && partner.mp >= partner.maxMp)
				{
					return "回復の必要がありません。";
				}
				// Both use the same point. If only MP was short, the item is still spent and HP
				// shows 0.
				message = "HPが" + partner.addHp(it.getPoint()) + "\nMPが" + partner.addMp(it.getPoint()) + "回復しました。";
				break;

			case ITEM_TYPE.FOOD:
				if (partner.tired <= 0)
				{
					return "お腹は空いていないようです。";
				}
				// addTired floors at 0, so a large point just empties hunger.
				partner.addTired(-it.getPoint());
				message = partner.demiName + "は\nお腹いっぱいになりました。";
				break;

			case ITEM_TYPE.LOVE_UP:
				if (partner.love >= CharacterModel.MAX_LOVE)
				{
					return "これ以上親愛度は上がりません。";
				}
				message = "親愛度が\n" + partner.addLove(it.getPoint()) + "上がりました。";
				break;

			default:
				return "このアイテムは使用できません。";
		}
		// Reached only from the cases above; early returns and default leave the count unchanged.
		haveCount--;
		GameManager.Instance.saveGameData();
		return message;
	}

	/// <summary>
	/// キャラに装備する。そのキャラの前の装備は外れ、他のキャラが装備していたら移る
	/// </summary>
	public void equip(int demiId)
	{
		// Clears every item on this demi, this item included, before setting the link. Example:
		// item A on demi 1, equip(2) leaves A on demi 2 and demi 1 with nothing.
		foreach (ItemModel item in GameManager.Instance.nowData.itemList())
		{
			if (item.equippedDemiId == demiId)
			{
				item.equippedDemiId = -1;
			}
		}
		equippedDemiId = demiId;
		GameManager.Instance.saveGameData();
	}

	public void unEquip()
	{
		equippedDemiId = -1;
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// その場で使えるアイテムか
	/// </summary>
	public static bool canUseItem(ItemTable table)
	{
		switch ((ITEM_TYPE)table.type)
		{
			case ITEM_TYPE.HP_HEAL:
			case ITEM_TYPE.MP_HEAL:
			case ITEM_TYPE.ALL_HEAL:
			case ITEM_TYPE.FOOD:
			case ITEM_TYPE.LOVE_UP:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// 所持している装備品以外のアイテム
	/// </summary>
	public static List<ItemModel> getItemList()
	{
		List<ItemModel> list = new List<ItemModel>();
		foreach (ItemModel item in GameManager.Instance.nowData.itemList())
		{
			// Items with count 0 stay in the save but are filtered out here.
			if (item.haveCount > 0 && !item.getTable().isEquipment())
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// 所持している装備品
	/// </summary>
	public static List<ItemModel> getEquipItemList()
	{
		List<ItemModel> list = new List<ItemModel>();
		foreach (ItemModel item in GameManager.Instance.nowData.itemList())
		{
			if (item.haveCount > 0 && item.getTable().isEquipment())
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// 売却できるアイテム (装備中は除く)
	/// </summary>
	public static List<ItemModel> getSellItemList()
	{
		List<ItemModel> list = new List<ItemModel>();
		foreach (ItemModel item in GameManager.Instance.nowData.itemList())
		{
			if (item.haveCount > 0 && item.getTable().sellPrice > 0 && item.equippedDemiId < 0)
			{
				list.Add(item);
			}
		}
		return list;
	}
}

/*
 * Represents one save slot: money, members and items keyed by id, monster kill records, kill
 * quests and the current dungeon run. memberList and itemList return new lists sorted by
 * dictionary key, so callers see id order whatever the insertion order was.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// セーブデータ (1スロット分)
/// </summary>
[Serializable]
public class GameDataModel
{
	public int id;
	public int partnerId = 0; // 0はまだいない
	public int money = 1000;
	public Dictionary<int, CharacterModel> memberDict = new Dictionary<int, CharacterModel>();
	public Dictionary<int, ItemModel> itemDict = new Dictionary<int, ItemModel>();
	public Dictionary<int, int> killedMonsterIdDict = new Dictionary<int, int>();
	public List<KillQuestModel> killQuestList = new List<KillQuestModel>();
	public DateTime killQuestRefreshDate;
	public DungeonDataModel dungeon = null;
	public bool isVisitedShop;
	public bool isVisitedBar;
	public bool isConfirmIAB;

	public GameDataModel(int id)
	{
		this.id = id;
	}

	/// <summary>
	/// メンバー (id順)
	/// </summary>
	public List<CharacterModel> memberList()
	{
		// The list is new each call, but it holds the same model objects as the dictionary.
		return memberDict.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToList();
	}

	/// <summary>
	/// 所持アイテム (id順)
	/// </summary>
	public List<ItemModel> itemList()
	{
		return itemDict.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToList();
	}
}

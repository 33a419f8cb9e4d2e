/*
 * Holds the state of one dungeon run: the partner, monsters waiting to be fought, the last search
 * result and the search count. Each setter saves the game immediately after changing its field.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 探索中のダンジョンのデータ
/// </summary>
[Serializable]
public class DungeonDataModel
{
	public int dungeonId;
	public CharacterModel partner;
	public List<MonsterModel> monsterList = new List<MonsterModel>(); // 戦闘待ちのモンスター (空なら無し)
	public int droppedItemId = 0; // -1:何も無かった  >0:見つけたアイテム  0:無し
	public int dungeonSearchCount = 0;

	public DungeonDataModel(int dungeonId)
	{
		this.dungeonId = dungeonId;
		// Keeps the partner object that loadPartner returns at construction.
		partner = GameManager.Instance.loadPartner();
	}

	public void setDroppedItemId(int itemId)
	{
		droppedItemId = itemId;
		GameManager.Instance.saveGameData();
	}

	public void incrementSearchCount()
	{
		dungeonSearchCount++;
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// 遭遇したモンスターを戦闘待ちにする
	/// </summary>
	public void encountMonster(List<MonsterModel> monsterList)
	{
		// Replaces the list reference; BattleScene passes an empty list to clear it.
		this.monsterList = monsterList;
		GameManager.Instance.saveGameData();
	}
}

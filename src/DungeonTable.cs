/*
 * Builds one dungeon's master data from its row, turning the comma-separated monster_list text
 * into monster ids.
 */
using System.Collections.Generic;

/// <summary>
/// ダンジョンのマスターデータ
/// </summary>
public class DungeonTable
{
	public int id;
	public string name;
	public string detail;
	public string image;
	public int bossId;
	public List<int> monsterList = new List<int>(); // 出現するモンスターのid
	public string info1; // 酒場で聞ける情報
	public string info2;

	public DungeonTable(int id) : this(SQLiteManager.Instance.getRow("dungeon", id))
	{
	}

	public DungeonTable(DataRow row)
	{
		id = (int)row["id"];
		name = (string)row["name"];
		detail = (string)row["detail"];
		image = (string)row["image"];
		bossId = (int)row["boss_id"];
		// For example, "3,5,7" becomes [3, 5, 7]; an empty column gives one empty piece, which
		// int.Parse rejects with FormatException.
		foreach (string monsterId in ((string)row["monster_list"]).Split(','))
		{
			monsterList.Add(int.Parse(monsterId));
		}
		info1 = (string)row["info1"];
		info2 = (string)row["info2"];
	}
}

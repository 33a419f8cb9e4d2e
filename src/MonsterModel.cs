/*
 * Represents a battle monster whose stats are copied from its monster row, with hp starting full.
 * getTable lazily builds a CharacterTable from the same row for the name, image and other display
 * data.
 */
using System;

/// <summary>
/// 戦闘中のモンスター
/// </summary>
[Serializable]
public class MonsterModel
{
	public int id;
	public int level;
	public int hp;
	public int maxHp;
	public int atk;
	public int def;
	public int mag;
	public int spd;
	public int gold; // 倒した時に落とすお金

	[NonSerialized]
	private CharacterTable table;

	public MonsterModel(int monsterId)
	{
		DataRow row = SQLiteManager.Instance.getRow("monster", monsterId);
		id = monsterId;
		level = (int)row["level"];
		maxHp = (int)row["hp"];
		hp = maxHp;
		atk = (int)row["atk"];
		def = (int)row["def"];
		mag = (int)row["mag"];
		spd = (int)row["spd"];
		gold = (int)row["gold"];
	}

	/// <summary>
	/// monsterテーブルの行から作ったCharacterTable (名前、画像、種族、属性など)
	/// </summary>
	public CharacterTable getTable()
	{
		if (table == null)
		{
			table = new CharacterTable(SQLiteManager.Instance.getRow("monster", id));
		}
		return table;
	}

	/// <summary>
	/// そのレベルのモンスターを倒した時の経験値
	/// </summary>
	public static long monsterExp(int level)
	{
		// Computed in int and then widened. Level 3 gives 28 and level 10 gives 210.
		return level * level * 2 + 10;
	}
}

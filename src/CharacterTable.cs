/// <summary>
/// キャラクターのマスターデータ (モンスターも同じ形で持つ)
/// </summary>
public class CharacterTable
{
	public int id;
	public string name;
	public string detail;
	public string image;
	public int type;    // 種族 (CharacterModel.TYPE)
	public int element; // 属性 0-6
	/// <summary>
	/// Stays null when skill_id is 0 or the row has no skill_id column.
	/// </summary>
	public SkillTable skill = null;

	// 台詞
	public string message1 = string.Empty;
	/// <summary>
	/// Defaults keep the lines non-null for monster rows, which skip the assignments below.
	/// </summary>
	public string message2 = string.Empty;
	public string message3 = string.Empty;
	public string messageInjury = string.Empty;
	public string messageDungeon = string.Empty;
	public string messageDungeonTired = string.Empty;
	public string messageSummon = string.Empty;
	public string messageReSummon = string.Empty;

	// 基本ステータス (レベル1)
	public int hp;
	public int mp;
	public int atk;
	public int def;
	public int mag;
	public int spd;

	/// <summary>
	/// characterテーブルから作る
	/// </summary>
	public CharacterTable(int id) : this(SQLiteManager.Instance.getRow("character", id))
	{
	}

	/// <summary>
	/// character または monster テーブルの行から作る (monsterにはスキルと台詞がない)
	/// </summary>
	public CharacterTable(DataRow row)
	{
		// These casts rely on executeQuery giving INTEGER-like columns as int and other columns as
		// string.
		id = (int)row["id"];
		name = (string)row["name"];
		detail = (string)row["detail"];
		image = (string)row["image"];
		type = (int)row["type"];
		element = (int)row["element"];
		hp = (int)row["hp"];
		mp = (int)row["mp"];
		atk = (int)row["atk"];
		def = (int)row["def"];
		mag = (int)row["mag"];
		spd = (int)row["spd"];

		// Monster rows have no skill_id, so construction ends here with no skill and empty lines.
		if (!row.Table.Columns.Contains("skill_id"))
		{
			return;
		}
		int skillId = (int)row["skill_id"];
		if (skillId > 0)
		{
			skill = new SkillTable(skillId);
		}
		message1 = (string)row["message1"];
		message2 = (string)row["message2"];
		message3 = (string)row["message3"];
		messageInjury = (string)row["message_injury"];
		messageDungeon = (string)row["message_dungeon"];
		messageDungeonTired = (string)row["message_dungeon_tired"];
		messageSummon = (string)row["message_summon"];
		messageReSummon = (string)row["message_resummon"];
	}
}

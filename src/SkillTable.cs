/// <summary>
/// スキルのマスターデータ
/// type 0:全体回復 1:全体攻撃 2:単体攻撃 3:能力強化 (使えるのは0だけ、他は説明のみ)
/// </summary>
public class SkillTable
{
	public int id;
	public string name;
	public string detail;
	public int type;
	public string sound; // 効果音のパス

	private int mp;    // 基本消費MP
	private int power; // 基本効果量

	public SkillTable(int id)
	{
		DataRow row = SQLiteManager.Instance.getRow("skill", id);
		this.id = (int)row["id"];
		name = (string)row["name"];
		detail = (string)row["detail"];
		type = (int)row["type"];
		sound = (string)row["sound"];
		mp = (int)row["mp"];
		power = (int)row["power"];
	}

	/// <summary>
	/// 消費MP (10レベルごとに1増える)
	/// </summary>
	public int getUseMp(CharacterModel chara)
	{
		return mp + chara.level / 10;
	}

	/// <summary>
	/// 回復量 (基本値 + 魔力)
	/// </summary>
	public int getCure(int mag)
	{
		return power + mag;
	}
}

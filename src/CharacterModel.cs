/*
 * Holds one demi's saved state: stats derived from its master row and level, cumulative exp, love,
 * hunger, injury and trip timer. Each mutating method changes its field and then calls
 * GameManager.saveGameData immediately. The master row is loaded lazily by getTable and marked
 * NonSerialized, so after a save is loaded it is rebuilt from id on first use. Thresholds on love
 * and tired map the raw numbers to the LOVE_TYPE and CONDITION_TYPE steps.
 */
using System;

/// <summary>
/// 仲魔 (デミ) のデータ
/// </summary>
[Serializable]
public class CharacterModel
{
	// 親愛度の最大
	public const int MAX_LOVE = 100;

	// 親愛度の段階
	public enum LOVE_TYPE
	{
		NORMAL,
		FRIEND,
		LIKE,
		TRUST,
		LOVE
	}

	// 状態
	public enum CONDITION_TYPE
	{
		GOOD,
		NORMAL,
		HUNGRY,
		VERY_HUNGRY,
		INJURY
	}

	// 種族
	public enum TYPE
	{
		GOOD = 1,
		NEUTRAL = 2,
		BAD = 3
	}

	public int id;
	public string demiName;
	public int level;
	public int hp;
	public int maxHp;
	public int mp;
	public int maxMp;
	public int atk;
	public int def;
	public int mag;
	public int spd;
	public int love;
	public long exp;          // 累計経験値
	public int nextLevelExp;  // 次のレベルまでに必要な経験値
	public bool injury;
	/// <summary>
	/// Null means the demi is in the village.
	/// </summary>
	public DateTime? tripEndTime; // 遠征・治療の終了時刻 (nullは村にいる)
	public bool isRestTrip;       // 治療中か
	public int tripDungeonId;
	public int notifyId;
	public int tired;             // 空腹度

	[NonSerialized]
	private CharacterTable table;

	public CharacterModel(int charaId)
	{
		// id must be set before getTable is called, and setStatus must run before hp and mp are
		// filled from the maximums.
		id = charaId;
		demiName = getTable().name;
		level = 1;
		setStatus();
		hp = maxHp;
		mp = maxMp;
		nextLevelExp = getLevelUpExp(level);
	}

	public CharacterTable getTable()
	{
		if (table == null)
		{
			table = new CharacterTable(id);
		}
		return table;
	}

	/// <summary>
	/// レベルupに必要な経験値 (level → level+1)
	/// </summary>
	private static int getLevelUpExp(int level)
	{
		// Level 1 needs 5+15 = 20 and level 2 needs 20+30 = 50.
		return level * level * 5 + level * 15;
	}

	/// <summary>
	/// レベルに応じたステータス (1レベルごとに基本値の1割ずつ上がる)
	/// </summary>
	private void setStatus()
	{
		CharacterTable t = getTable();
		// Integer division truncates. For example, base hp 55 at level 4 gives 55 + 165/10 = 71.
		maxHp = t.hp + t.hp * (level - 1) / 10;
		maxMp = t.mp + t.mp * (level - 1) / 10;
		atk = t.atk + t.atk * (level - 1) / 10;
		def = t.def + t.def * (level - 1) / 10;
		mag = t.mag + t.mag * (level - 1) / 10;
		spd = t.spd + t.spd * (level - 1) / 10;
	}

	public LOVE_TYPE getLoveType()
	{
		if (love >= 80)
		{
			return LOVE_TYPE.LOVE;
		}
		if (love >= 60)
		{
			return LOVE_TYPE.TRUST;
		}
		if (love >= 40)
		{
			return LOVE_TYPE.LIKE;
		}
		if (love >= 20)
		{
			return LOVE_TYPE.FRIEND;
		}
		return LOVE_TYPE.NORMAL;
	}

	public CONDITION_TYPE getConditionType()
	{
		// Injury takes precedence over any hunger level.
		if (injury)
		{
			return CONDITION_TYPE.INJURY;
		}
		if (tired < 100)
		{
			return CONDITION_TYPE.GOOD;
		}
		if (tired < 200)
		{
			return CONDITION_TYPE.NORMAL;
		}
		if (tired < 300)
		{
			return CONDITION_TYPE.HUNGRY;
		}
		return CONDITION_TYPE.VERY_HUNGRY;
	}

	/// <summary>
	/// 経験値を加える。足りればレベルアップ (複数回もある)
	/// </summary>
	public void addExp(long value)
	{
		// nextLevelExp counts down what is still needed. For example, level 1 (needs 20) plus 30
		// gives level 2 with 10 left over, so nextLevelExp goes from 50 to 40. At MAX_LEVEL the
		// loop stops, leftover exp is dropped, and nextLevelExp is 0.
		while (value > 0 && level < Common.MAX_LEVEL)
		{
			if (value < nextLevelExp)
			{
				exp += value;
				nextLevelExp -= (int)value;
				break;
			}
			exp += nextLevelExp;
			value -= nextLevelExp;

			// レベルアップ HP/MPは最大値の上昇分だけ増える
			int beforeMaxHp = maxHp;
			int beforeMaxMp = maxMp;
			level++;
			setStatus();
			// Current HP and MP grow only by the rise in their maximums; they are not refilled.
			hp += maxHp - beforeMaxHp;
			mp += maxMp - beforeMaxMp;
			nextLevelExp = level < Common.MAX_LEVEL ? getLevelUpExp(level) : 0;
		}
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// HPを増減 (0～最大)。実際に変わった量を返す
	/// </summary>
	public int addHp(int value)
	{
		int before = hp;
		// Example: hp 90, maxHp 100, +30 clamps to 100 and returns 10.
		hp = Math.Max(0, Math.Min(maxHp, hp + value));
		GameManager.Instance.saveGameData();
		return hp - before;
	}

	/// <summary>
	/// MPを増減 (0～最大)。実際に変わった量を返す
	/// </summary>
	public int addMp(int value)
	{
		int before = mp;
		mp = Math.Max(0, Math.Min(maxMp, mp + value));
		GameManager.Instance.saveGameData();
		return mp - before;
	}

	/// <summary>
	/// 親愛度を増減 (0～100)。実際に変わった量を返す
	/// </summary>
	public int addLove(int value)
	{
		int before = love;
		love = Math.Max(0, Math.Min(MAX_LOVE, love + value));
		GameManager.Instance.saveGameData();
		return love - before;
	}

	/// <summary>
	/// 空腹度を増減 (0未満にはならない)
	/// </summary>
	public void addTired(int value)
	{
		tired = Math.Max(0, tired + value);
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// 遠征・治療の開始 (nullで終了)
	/// </summary>
	public void trip(DateTime? endTime)
	{
		trip(endTime, false, 0);
	}

	public void trip(DateTime? endTime, bool isRest)
	{
		trip(endTime, isRest, 0);
	}

	public void trip(DateTime? endTime, bool isRest, int dungeonId)
	{
		tripEndTime = endTime;
		if (endTime == null)
		{
			isRestTrip = false;
			tripDungeonId = 0;
		}
		else
		{
			isRestTrip = isRest;
			tripDungeonId = dungeonId;
		}
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// 遠征・治療の残り秒数
	/// </summary>
	public long tripRemainSecond(DateTime now)
	{
		if (tripEndTime == null)
		{
			return 0;
		}
		// Rounded up, so 0.2 s left reports 1. After the end time the result is 0 or negative.
		return (long)Math.Ceiling((tripEndTime.Value - now).TotalSeconds);
	}

	public void setNotifyId(int notifyId)
	{
		this.notifyId = notifyId;
		GameManager.Instance.saveGameData();
	}

	public void setInjury(bool injury)
	{
		this.injury = injury;
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// 装備しているアイテム (無ければnull)
	/// </summary>
	public ItemModel getEquippedItem()
	{
		// Returns the first match in item id order.
		foreach (ItemModel item in GameManager.Instance.nowData.itemList())
		{
			if (item.equippedDemiId == id)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// 種族名
	/// </summary>
	public static string getTypeName(int type)
	{
		switch (type)
		{
			// Type 0 has a name here but no member in TYPE.
			case 0:
				return "幻獣";
			case 1:
				return "聖霊";
			case 2:
				return "精霊";
			case 3:
				return "魔族";
			default:
				return string.Empty;
		}
	}
}

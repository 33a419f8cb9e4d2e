/*
 * Represents a tavern kill quest: a target monster, a required count of 1 to 3, and rewards based
 * on the monster's level. Battle wins call addKillCount, which counts up to needCount.
 * showQuestRewardDialog pays gold and love and marks the quest accomplished once the count is
 * reached; otherwise it shows progress.
 */
using System;
using UnityEngine;

/// <summary>
/// 酒場の討伐依頼
/// </summary>
[Serializable]
public class KillQuestModel
{
	public enum QuestStatus
	{
		ORDERED = 0,      // 受注中
		ACCOMPLISHED = 1  // 達成済
	}

	public int id; // killQuestList上の位置 (0-4)
	public int monsterId;
	public int status = (int)QuestStatus.ORDERED;
	public int needCount;  // 討伐数
	public int killCount;  // 倒した数
	public int rewardGold;
	public int rewardLove;

	public KillQuestModel(int id, int monsterId)
	{
		this.id = id;
		this.monsterId = monsterId;
		// Range with ints excludes the max, so the result is 1 to 3. Gold example: a level-5
		// monster with need 2 gives 5*30*2+100 = 400.
		needCount = UnityEngine.Random.Range(1, 4);
		// 報酬は強さと数で決まる
		rewardGold = new MonsterModel(monsterId).level * 30 * needCount + 100;
		rewardLove = needCount;
	}

	/// <summary>
	/// 討伐対象
	/// </summary>
	public CharacterTable getTarget()
	{
		return new MonsterModel(monsterId).getTable();
	}

	public string getDetail()
	{
		return getTarget().name + "を" + needCount + "体討伐する。\n報酬：" + rewardGold + "G 親愛度+" + rewardLove;
	}

	/// <summary>
	/// 進み具合
	/// </summary>
	public string getDetail2()
	{
		if (status == (int)QuestStatus.ACCOMPLISHED)
		{
			return "達成済";
		}
		return killCount + "/" + needCount + "体";
	}

	/// <summary>
	/// 倒したモンスターを数える (戦闘から呼ぶ)
	/// </summary>
	public void addKillCount(int killedMonsterId)
	{
		// Counting stops at needCount and after the quest is accomplished.
		if (killedMonsterId != monsterId || status == (int)QuestStatus.ACCOMPLISHED || killCount >= needCount)
		{
			return;
		}
		killCount++;
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// 討伐数が足りていれば報酬を渡し、足りなければ進み具合を出す
	/// </summary>
	public void showQuestRewardDialog(GameObject canvas, GameObject root)
	{
		if (killCount < needCount)
		{
			GameManager.Instance.showMessageDialog(canvas, root, getTarget().name + "を討伐してください。\n\n討伐数 " + getDetail2());
			return;
		}

		CharacterModel partner = GameManager.Instance.loadPartner();
		GameManager.Instance.addMoney(rewardGold);
		// addLove clamps at MAX_LOVE and returns the real change, so at 100 it returns 0 and the
		// love line is omitted.
		int love = partner.addLove(rewardLove);
		status = (int)QuestStatus.ACCOMPLISHED;
		GameManager.Instance.saveGameData();

		string message = "討伐依頼を達成しました！\n\n" + rewardGold + "Gを受け取りました。";
		if (love > 0)
		{
			message += "\n" + partner.demiName + "の親愛度が" + love + "上がりました。";
		}
		GameManager.Instance.showRewardDialog(canvas, root, message, Resources.Load<Sprite>("DiWoLootIcons/gold_coins"));
	}
}

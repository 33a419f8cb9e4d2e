/*
 * Runs a real-time battle between the partner and up to three monsters. initBattleData or
 * initBossBattleData fills the slots from the dungeon data, then initOnClick wires the taps and
 * sets isBattle; Update does nothing until then. Each frame Update fades defeated enemies and,
 * unless an effect is playing, lets one enemy whose gauge has run out attack, while the footer's
 * action button drives partner attacks. Both kinds of attack go through playEffect, which holds
 * stopActionFlag until the particle effect ends and only then applies the damage. win and lose end
 * the battle with a result dialog and a scene change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// ダンジョン内の戦闘。敵は行動ゲージが貯まると攻撃し、パートナーはフッターの行動ボタンで選択中の敵を攻撃する。
/// エフェクト再生中は stopActionFlag で全員の行動を止める。
/// </summary>
public class BattleScene : MonoBehaviour
{
	public GameObject canvas;

	public BattleCharacter enemy1;
	public BattleCharacter enemy2;
	public BattleCharacter enemy3;
	public BattleCharacter partner;
	public BattleFooter footer;

	// 戦闘中かどうか
	public bool isBattle;
	// エフェクト再生中などで行動を止めるフラグ
	public bool stopActionFlag;

	private DungeonScene dungeonScene;
	private CharacterModel partnerModel;
	/// <summary>
	/// Holds slots in the order initData received them, so in a boss battle the first monster sits
	/// in enemy2.
	/// </summary>
	private List<BattleCharacter> enemyList = new List<BattleCharacter>();
	private BattleCharacter target;
	private bool isBoss;

	void Update()
	{
		if (!isBattle)
		{
			return;
		}

		// 倒れた敵をフェードアウト
		foreach (BattleCharacter enemy in enemyList)
		{
			if (enemy.isDeadAnime && enemy.gameObject.activeSelf)
			{
				// Alpha drops by 0.05 each frame, so a fully opaque enemy disappears after about
				// 20 frames and is then deactivated.
				float alpha = enemy.image.color.a - 0.05f;
				enemy.setColor(1f, 1f, 1f, alpha);
				if (alpha <= 0f)
				{
					enemy.gameObject.SetActive(false);
				}
			}
		}

		// The fade above keeps running while actions are stopped.
		if (stopActionFlag)
		{
			return;
		}

		// ゲージが貯まった敵が行動する
		foreach (BattleCharacter enemy in enemyList)
		{
			// Only the first ready enemy in list order acts in a frame, because of the return
			// below. Its gauge is reset before the attack starts.
			if (enemy.monster.hp > 0 && enemy.actionRemainTime <= 0)
			{
				enemy.actionRemainTime = enemy.actionSec;
				enemyAttack(enemy);
				return;
			}
		}
	}

	/// <summary>
	/// 通常戦闘の初期化（敵を左から並べる）
	/// </summary>
	public void initBattleData(DungeonScene scene)
	{
		isBoss = false;
		initData(scene, new BattleCharacter[] { enemy1, enemy2, enemy3 });
	}

	/// <summary>
	/// ボス戦の初期化（先頭の敵を中央に置く）
	/// </summary>
	public void initBossBattleData(DungeonScene scene)
	{
		isBoss = true;
		// Monster 0 goes to enemy2, the middle slot, and monsters 1 and 2 go to the side slots.
		initData(scene, new BattleCharacter[] { enemy2, enemy1, enemy3 });
	}

	private void initData(DungeonScene scene, BattleCharacter[] slots)
	{
		dungeonScene = scene;
		partnerModel = scene.dungeonData.partner;
		// isBattle stays false until initOnClick, so Update idles in between.
		isBattle = false;
		stopActionFlag = false;

		partner.isPartner = true;
		partner.setMonster(null);
		partner.image.sprite = Resources.Load<Sprite>(partnerModel.getTable().image);
		partner.monsterName.text = partnerModel.demiName;

		enemyList.Clear();
		List<MonsterModel> monsterList = scene.dungeonData.monsterList;
		for (int i = 0; i < slots.Length; i++)
		{
			BattleCharacter slot = slots[i];
			// Slots beyond the monster count are hidden and left out of enemyList, so the list can
			// hold fewer than three entries.
			if (i >= monsterList.Count)
			{
				slot.gameObject.SetActive(false);
				continue;
			}
			MonsterModel monster = monsterList[i];
			// A monster already at 0 hp is kept in the list but hidden; win still counts its exp
			// and gold.
			slot.gameObject.SetActive(monster.hp > 0);
			slot.isPartner = false;
			slot.isDeadAnime = false;
			slot.setMonster(monster);
			slot.image.sprite = Resources.Load<Sprite>(monster.getTable().image);
			slot.setColor(1f, 1f, 1f, 1f);
			slot.actionSec = getActionSec(monster.spd);
			slot.actionRemainTime = slot.actionSec;
			slot.actionGuage.fillAmount = 0f;
			enemyList.Add(slot);
		}
		// Partner speed plus any EQUIP_SPD bonus sets the footer button's cooldown.
		footer.actionSec = getActionSec(partnerModel.spd + getEquipPoint(ItemModel.ITEM_TYPE.EQUIP_SPD));
	}

	/// <summary>
	/// タップ操作を登録して戦闘開始。ダンジョン画面はこの後破棄されるので、戦闘画面をその外に出す。
	/// </summary>
	public void initOnClick()
	{
		transform.SetParent(null);
		dungeonScene.battleSceneMask.transform.SetParent(null);

		foreach (BattleCharacter enemy in enemyList)
		{
			// A copy per iteration, so each lambda captures its own slot.
			BattleCharacter touched = enemy;
			// Clearing first keeps repeated initOnClick calls from stacking handlers.
			touched.touchArea.onClick.RemoveAllListeners();
			touched.touchArea.onClick.AddListener(() => {
				if (touched.monster.hp > 0)
				{
					setTarget(touched);
				}
			});
		}
		footer.actionBtn.onClick.RemoveAllListeners();
		footer.actionBtn.onClick.AddListener(partnerAttack);

		// The first living enemy in list order becomes the initial target.
		setTarget(enemyList.Find(e => e.monster.hp > 0));
		footer.setActiveButton(true);
		isBattle = true;
	}

	private void setTarget(BattleCharacter enemy)
	{
		target = enemy;
		foreach (BattleCharacter e in enemyList)
		{
			e.targetIcon.SetActive(e == target);
		}
	}

	// 素早さが高いほど行動までの時間が短い
	private float getActionSec(int spd)
	{
		// Examples: spd 10 gives 300/60 = 5 seconds, spd 50 gives 3, and spd 0 gives 6.
		return 300f / (spd + 50f);
	}

	// 装備アイテムの補正値
	private int getEquipPoint(ItemModel.ITEM_TYPE itemType)
	{
		ItemModel item = partnerModel.getEquippedItem();
		if (item != null && item.getTable().type == (int)itemType)
		{
			return item.getTable().getPoint();
		}
		return 0;
	}

	private int getDamage(int atk, int def)
	{
		// Random.Range with ints excludes the max. For atk 20 and def 15: 40 - 15 + (0..5) =
		// 25..30. The result is never below 1.
		int damage = atk * 2 - def + Random.Range(0, atk / 4 + 1);
		return damage < 1 ? 1 : damage;
	}

	/// <summary>
	/// フッターの行動ボタン：選択中の敵を攻撃して、ボタンをクールダウンさせる
	/// </summary>
	private void partnerAttack()
	{
		// An active btnMask means the button is still cooling down, so taps are ignored.
		if (!isBattle || stopActionFlag || footer.btnMask.gameObject.activeSelf)
		{
			return;
		}
		if (target == null || target.monster.hp <= 0)
		{
			setTarget(enemyList.Find(e => e.monster.hp > 0));
		}
		// The enemy is captured at press time, so damage lands on it even if the target changes
		// during the effect.
		BattleCharacter enemy = target;
		footer.setActiveButton(false);
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/sword-slash1");
		int damage = getDamage(partnerModel.atk + getEquipPoint(ItemModel.ITEM_TYPE.EQUIP_ATK), enemy.monster.def);
		playEffect("KY_effects/QuestandRPGFX/prefab/slash1", enemy, () => {
			enemy.monster.hp -= damage;
			popupDamage(enemy, damage.ToString(), Color.white);
			if (enemy.monster.hp <= 0)
			{
				enemy.monster.hp = 0;
				enemy.isDeadAnime = true;
				enemy.targetIcon.SetActive(false);
				// TrueForAll checks every slot in the list, including hidden ones that started at
				// 0 hp.
				if (enemyList.TrueForAll(e => e.monster.hp <= 0))
				{
					// Returning here skips the save below.
					win();
					return;
				}
				setTarget(enemyList.Find(e => e.monster.hp > 0));
			}
			GameManager.Instance.saveGameData();
		});
	}

	private void enemyAttack(BattleCharacter enemy)
	{
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/punch-middle2");
		int damage = getDamage(enemy.monster.atk, partnerModel.def + getEquipPoint(ItemModel.ITEM_TYPE.EQUIP_DEF));
		playEffect("KY_effects/QuestandRPGFX/prefab/impact", partner, () => {
			// addHp clamps at 0 and saves.
			partnerModel.addHp(-damage);
			popupDamage(partner, damage.ToString(), Color.red);
			dungeonScene.header.setHeaderStatus(partnerModel);
			if (partnerModel.hp <= 0)
			{
				lose();
			}
		});
	}

	/// <summary>
	/// エフェクトを再生し、終わったらアクションを実行する。再生中は行動停止。
	/// </summary>
	private void playEffect(string effectPath, BattleCharacter chara, UnityAction endAction)
	{
		GameObject effect = PrefabManager.Instance.GetGameObject(Resources.Load(effectPath) as GameObject, chara.transform.position, Quaternion.identity);
		ParticleSystemListener listener = effect.GetComponent<ParticleSystemListener>();
		// Set before Play so Update and partnerAttack stay blocked until onPlayEnd clears it.
		// endAction runs only after the flag is cleared.
		stopActionFlag = true;
		listener.onPlayEnd = () => {
			PrefabManager.Instance.ReleaseGameObject(effect);
			stopActionFlag = false;
			endAction();
		};
		listener.Play();
	}

	private void popupDamage(BattleCharacter chara, string text, Color color)
	{
		GameObject popup = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/PopupText") as GameObject, chara.transform.position, Quaternion.identity);
		// Parented to the canvas so the pooled popup draws in the UI.
		popup.transform.SetParent(canvas.transform);
		popup.GetComponent<PopupDamageText>().start(text, color);
	}

	/// <summary>
	/// 勝利：経験値、お金、討伐記録、討伐依頼を反映してダンジョンに戻る
	/// </summary>
	private void win()
	{
		isBattle = false;
		long exp = 0;
		int gold = 0;
		string bossMessage = string.Empty;
		foreach (BattleCharacter enemy in enemyList)
		{
			MonsterModel monster = enemy.monster;
			// Summed over every slot in the list. For example, two level-3 monsters give
			// (3*3*2+10)*2 = 56 exp.
			exp += MonsterModel.monsterExp(monster.level);
			gold += monster.gold;
			GameManager.Instance.setKilledMonster(monster.id);
			foreach (KillQuestModel quest in GameManager.Instance.nowData.killQuestList)
			{
				quest.addKillCount(monster.id);
			}
			if (monster.id == dungeonScene.dungeon.bossId)
			{
				// If several enemies match the boss id, the last one's name is used.
				bossMessage = "\n\n" + monster.getTable().name + "を討伐しました！";
			}
		}
		// Captured before addExp so a level-up, possibly several, can be detected.
		int beforeLevel = partnerModel.level;
		partnerModel.addExp(exp);
		GameManager.Instance.addMoney(gold);
		// Passing an empty list clears the waiting monsters and saves.
		dungeonScene.dungeonData.encountMonster(new List<MonsterModel>());
		dungeonScene.header.setHeaderStatus(partnerModel);

		string levelMessage = string.Empty;
		if (partnerModel.level > beforeLevel)
		{
			levelMessage = "\n" + partnerModel.demiName + "のレベルが" + partnerModel.level + "に上がりました！";
		}
		SoundManager.Instance.fadeStartBGM("sound/pocketSound/win");
		showResult("戦闘に勝利しました！\n\n経験値を" + exp + "入手しました。\n" + gold + "Gを入手しました。" + levelMessage + bossMessage, () => {
			SceneManager.Instance.transferDungeon(canvas, dungeonScene.dungeon);
		});
	}

	/// <summary>
	/// 敗北：パートナーは負傷し、ダンジョンデータを消して事務所に戻る
	/// </summary>
	private void lose()
	{
		isBattle = false;
		partnerModel.setInjury(true);
		GameManager.Instance.setDungeonData(null);
		dungeonScene.header.setHeaderStatus(partnerModel);
		showResult(partnerModel.demiName + "は負傷してしまいました…。\n\n村に撤退します。", () => {
			SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
		});
	}

	private void showResult(string message, UnityAction closedAction)
	{
		MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(message);
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, messageDialog.gameObject, "【戦闘結果】"), () => {
			// The message view goes back to the pool after the dialog closes, and the scene
			// transfer runs after that.
			PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);
			closedAction();
		});
	}
}

/*
 * Drives one battle participant's on-screen card. Each frame it drains the remaining action time
 * and fills a gauge image as that wait runs out, while setMonster and setColor attach monster data
 * and tint the sprite. Updates pause while the shared scene reports no battle or has its stop flag
 * set.
 */
using UnityEngine;
using UnityEngine.UI;


public class BattleCharacter : MonoBehaviour {

	//画像
	public Image image;

	//エフェクト
	public GameObject effect;

	//モンスタークラス
	public MonsterModel monster;

	//タッチできる範囲
	public Button touchArea;

	//キャラクターの名前
	public Text monsterName;

	public float actionSec; //行動にかかる時間
	public float actionRemainTime; // actionTimerで変更された時間
	public bool isDeadAnime;   //死亡時のアニメーションを1回だけ行うため
	public GameObject actionGuageBG; // ゲージ画像の入れ物
	public Image actionGuage; // ゲージ画像
	public BattleScene scene;  // BattleSceneへのポインタ
	public bool isPartner; // Partnerかどうか

	//範囲指定用
	public GameObject targetIcon;
	// Update is called once per frame
	void Update () {
		// Nothing runs until the gauge and scene are wired, and the gauge freezes between battles
		// or while actions are stopped.
		if (actionGuage == null || scene == null||!scene.isBattle || scene.stopActionFlag) {
			return;
		}
		if (actionRemainTime > 0) {
			actionRemainTime -= Time.deltaTime;
			// The fill grows as the wait ends: with actionSec 4 and 1 second left, the fill is 1 -
			// 0.25 = 0.75.
			actionGuage.fillAmount = 1 - (actionRemainTime / actionSec);
		} 
	}

	//BattleCharacter➔ モンスターデータのセット

	public void setMonster(MonsterModel monster)
	{
		this.monster = monster;
		// Partners keep the monster reference but never get a name label or gauge background.
		if (isPartner == true)
			return;
		if (monster != null) {
			monsterName.text = monster.getTable ().name;
			actionGuageBG.SetActive (true);
		}
		
	}
	public void setColor(float r, float g, float b, float a)
	{
		image.color = new Color (r, g, b, a);
		// The name label takes the same tint only for non-partners that have a label.
		if(!isPartner && monsterName != null)
			monsterName.color = new Color (r, g, b, a);
	}

}

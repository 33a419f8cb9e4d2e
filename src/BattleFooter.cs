/*
 * Runs a cooldown on the action button. setActiveButton(false) shows a full mask and starts a
 * countdown of actionSec. Update shrinks the mask as the time drains and re-enables the button
 * once it reaches zero, which hides the mask and plays a sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleFooter : MonoBehaviour {
	public Button actionBtn;
	public Image btnMask;
	private float actionRemainTime;
	public float actionSec;
	public BattleScene scene;
	void Update () {
		if (scene == null || !scene.isBattle || scene.stopActionFlag) {
			return;
		}
		if(actionRemainTime > 0){
			actionRemainTime -= Time.deltaTime;
			// With actionSec 2 and 0.5 seconds left, the mask fill is 0.25.
			btnMask.fillAmount = actionRemainTime / actionSec;
			if(actionRemainTime <= 0){
				setActiveButton(true);

			}

		}
	}
	public void setActiveButton(bool active){
		if(active){
			btnMask.gameObject.SetActive(false);
			actionRemainTime = 0;
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision16");
		}else{
			btnMask.gameObject.SetActive(true);
			btnMask.fillAmount = 1;
			actionRemainTime = actionSec;
		}
	}
}

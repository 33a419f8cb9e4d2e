/*
 * Runs the summon scene. A footer of five buttons opens modal dialogs for treatment, skill use,
 * summoning, partner change and scene moves, and most lists are built in one shared ListDialog
 * whose cells are sized first and filled once the dialog is shown. The private isBtnLock flag is
 * the shared guard: most actions set it and clear it in the callback that ends them, often a
 * dialog close, so a second tap in between is ignored. Tutorial mode is chosen when no partner is
 * set. In that mode every footer action except summoning returns early, until the first new summon
 * becomes the partner. While the treatment list is open, a UTC time fetched through GameManager is
 * advanced each frame to count down rest timers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class SummonScene : MonoBehaviour {

	/// <summary>
	/// Seconds for each of the fade-in and fade-out phases of summonAnime; the ratio time /
	/// FADE_INTERVAL drives the alpha from 0 to 1 and back.
	/// </summary>
	private const float FADE_INTERVAL = 1.0f;
	/// <summary>
	/// Seconds the summon texture stays fully visible between the two fades, so the animation lasts
	/// about 1 + 3 + 1 = 5 seconds plus frame overshoot.
	/// </summary>
	private const float WAIT_TIME = 3f;

	public ParticleSystem touchEffect;
	public GameObject canvas;
	public StandCharacter standCharacter;
	/// <summary>
	/// Set in Start when the save has partnerId 0 and cleared only in summonResult after the first
	/// new summon; footer actions other than summoning return early while it is true.
	/// </summary>
	private bool isTutorial;
	public Header header;

	// footer
	public Button footerBtn1;
	public Button footerBtn2;
	public Button footerBtn3;
	public Button footerBtn4;
	public Button footerBtn5;

	// list
	public ListDialog listDialog;

	// summon
	public GameObject summonDialog;
	public Button summonBtn;
	public Image summonBtnImage;
	public Button summonItemBtn;
	public Text summonItemName;
	public Image summonAnimeTexture;
	public ParticleSystem summonParticle;
	public GameObject SummonResultDialog;
	public StandCharacter summonResultCharacter;
	public Text summonResultText;

	/// <summary>
	/// Shared re-entry guard for button and list-cell handlers. A handler that sets it must clear
	/// it on every exit path, including early returns and dialog close callbacks, or later taps are
	/// all ignored.
	/// </summary>
	private bool isBtnLock = false;
	/// <summary>
	/// Chosen in onClickSummonItemBtn and passed to GameManager.summon in summonResult, which then
	/// resets it to null along with the summon button.
	/// </summary>
	private ItemTable selectSummonItem;

	/// <summary>
	/// Shown while the UTC time request is pending so taps cannot reach other controls.
	/// </summary>
	public Button loadingLockBtn;
	/// <summary>
	/// Non-null only from a successful fetch in footerBtnAction1 until the treatment list closes.
	/// Update treats it as a running clock, and showRestListDialog and rest read its Value.
	/// </summary>
	private DateTime? ntpTime;

	/// <summary>
	/// Cells of members still under treatment; Update refreshes them once per second and drops them
	/// when done, and they are also removed on cancel or when the list closes.
	/// </summary>
	private List<ImageTextButtonListCell> trippingCellList = new List<ImageTextButtonListCell>();

	// Use this for initialization
	void Start () {
		
		// Footer
		footerBtn1.onClick.AddListener(footerBtnAction1);
		footerBtn2.onClick.AddListener(footerBtnAction2);
		footerBtn3.onClick.AddListener(footerBtnAction3);
		footerBtn4.onClick.AddListener(footerBtnAction4);
		footerBtn5.onClick.AddListener(footerBtnAction5);

		summonBtn.onClick.AddListener(summonBtnAction);
		summonItemBtn.onClick.AddListener(summonItemBtnAction);

		// The summon button stays disabled and dimmed until an item is picked in
		// onClickSummonItemBtn, and summonResult returns it to this state.
		summonBtn.enabled = false;
		summonBtnImage.color = new Color(0.5f,0.5f,0.5f,0.5f);

		// messageStartAction locks the footer and header and messageEndAction unlocks them; in the
		// tutorial the unlock lights only the summon button.
		standCharacter.messageStartAction = (()=>{
			setBtnLock(true);
		});
		standCharacter.messageEndAction = (()=>{
			setBtnLock(false);
		});
		header.beforeTransferAction = (()=>{
			listDialog.clearListDialog();
		});

		// A partnerId of 0 means there is no partner yet, so the scene runs as the tutorial: the
		// header menu is hidden, the intro messages are queued, and the lock set here is released
		// by messageEndAction once they finish.
		if (GameManager.Instance.nowData.partnerId == 0) {// チュートリアル
			isTutorial = true;
			setBtnLock(true);
			header.menuBtn.gameObject.SetActive(false);
			standCharacter.messageList.Add("あの、もしかして、教会から派遣された召喚師の方ですか…？");

			standCharacter.messageList.Add("やっぱり！\nわたし、この村のゲート管理をしているエインといいます！");

			standCharacter.messageList.Add("ご存知とは思いますが、今、世界各地で魔物による事件が急増しています…。");
			standCharacter.messageList.Add("この村も例外ではなくて、召喚師さんには近隣の魔物の主を討伐していただきたいのです。");
			standCharacter.messageList.Add("ただ、召喚師さんが魔物と戦うにはパートナーとなる神霊が必要ですよね。");
			standCharacter.messageList.Add("3種類の召喚書を用意しておきましたので、お好きなもので召喚してみてください！");

			standCharacter.CharacterBtnAction(0.2f);

		} else {
			isTutorial = false;
			setMessage("あ、おかえりなさい！\n調子はいかがです？");
			header.setHeaderStatus();
		}
	}

	/// <summary>
	/// Random.Range(0, 2) with ints excludes the upper bound, so it yields 0 or 1, and 1 takes the
	/// default branch.
	/// </summary>
	private void setMessage() {
		string m = string.Empty;
		// Add random message
		switch (UnityEngine.Random.Range(0, 2)) {
		case 0:
			m = "怪我をした子の治療も忘れちゃダメですよ！";
			break;
		default:
			m = "パートナー以外の子もしっかり育てましょう！";
			break;
		}
		setMessage(m);
	}

	/// <summary>
	/// Queues the message and makes every balloon close queue another random line. The idle chatter
	/// repeats until balloonCloseAction is set to null, as footerBtnAction5 does.
	/// </summary>
	private void setMessage(string message) {
		standCharacter.messageList.Add(message);
		standCharacter.balloonCloseAction = (()=>{
			// Add random message
			setMessage();
		});
	}

	// Update is called once per frame
	void Update () {

		// 治療中のパーティを更新
		if (ntpTime != null) {
			// t keeps the time before this frame's advance so the two Second fields can be
			// compared. Cells refresh only when the clock crosses a whole second: for example,
			// 10.98 s plus 0.03 s reaches 11.01 s and triggers one refresh.
			DateTime t = ntpTime.Value;
			ntpTime = ntpTime.Value.AddSeconds(Time.deltaTime);
			DateTime now = ntpTime.Value;
			if (!now.Second.Equals(t.Second)) {
				List<ImageTextButtonListCell> finishList = new List<ImageTextButtonListCell>();
				foreach(ImageTextButtonListCell cell in trippingCellList) {
					CharacterModel chara = GameManager.Instance.loadMember(cell.id);
					// Remaining seconds are measured against the advanced fetched clock, the same
					// one used to set the trip end in rest.
					long remainTime = chara.tripRemainSecond(ntpTime.Value);
					if (chara.isRestTrip) {
						if (remainTime > 0) {
							cell.detail.SetText("\n    <size=28><color=#088>治療中 @" + this.secondToStr(remainTime) + "</color></size>");
						} else {
							cell.detail.SetText("\n    <size=28><color=#070>治療完了！</color></size>");
							// A finished cell gets the completion action, so a tap applies
							// restResult. It is queued for removal rather than removed here,
							// because changing trippingCellList inside its own foreach would
							// throw.
							cell.setCellBtnAction(
								(ImageTextButtonListCell cellComp)=>{
								this.restResult(chara, cell);
							}
							);
							finishList.Add(cell);
						}
					}
				}
				if (finishList.Count > 0) {
					foreach(ImageTextButtonListCell cell in finishList) {
						trippingCellList.Remove(cell);
					}
				}	
			}
		}
		// Plays the touch particle at each press; a z of 5 places the point five units in front of
		// the main camera for ScreenToWorldPoint.
		if (Input.GetMouseButtonDown(0)) {
			touchEffect.Clear();
			touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5));
			touchEffect.Play();
		}

	}

	/** フッター1    治療 */
	private void footerBtnAction1() {
		// Blocked in the tutorial. The lock stays on until the time callback finishes, because the
		// treatment list needs the fetched time.
		if (isBtnLock || isTutorial) {
			return;	
		}
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		loadingLockBtn.gameObject.SetActive(true);
		GameManager.Instance.startLoadingIndicator();
		// On success the fetched time both feeds showRestListDialog and starts the per-second
		// countdown in Update. On null only an error dialog shows, and ntpTime stays null.
		GameManager.Instance.getUTCDateTime((DateTime? dateTime)=>{
			this.ntpTime = dateTime;
			GameManager.Instance.stopLoadingIndicator();
			loadingLockBtn.gameObject.SetActive(false);

			if (ntpTime != null) {
				showRestListDialog();
			} else {
				GameManager.Instance.showMessageDialog(canvas, gameObject, "遠征時間の取得に失敗しました。\n\n遠征には\nインターネット接続が必要です。");
			}
			isBtnLock = false;
		});
	}
	/** フッター2    スキル */
	private void footerBtnAction2() {
		// Opens showSummonList, the member skill list. The lock is released right after the dialog
		// is requested, and taps inside the list are guarded by onClickSummonDemi.
		if (isBtnLock || isTutorial) {
			return;
		}
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		showSummonList();
		isBtnLock = false;
	}
	/** フッター3    召喚 */
	private  void footerBtnAction3() {
		// The only footer action allowed during the tutorial, since summoning is how the first
		// partner is obtained.
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(canvas, gameObject, summonDialog, "【召喚】")
		);

		isBtnLock = false;
	}
	/** フッター4    パートナー交代 */
	private void footerBtnAction4() {
		// Partner change is refused while the current partner is on a trip that is not a
		// treatment, that is, tripEndTime is set and isRestTrip is false.
		if (isBtnLock || isTutorial) {
			return;	
		}
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		CharacterModel chara = GameManager.Instance.loadPartner();
		if (chara.tripEndTime != null && !chara.isRestTrip) {
			GameManager.Instance.showMessageDialog(canvas, gameObject, chara.demiName + "は\n現在遠征中です。");
		} else {
			showPartnerListDialog();
		}

		isBtnLock = false;
	}
	/** フッター5    移動 */
	private void footerBtnAction5() {
		if (isBtnLock || isTutorial) {
			return;	
		}
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// The move dialog is taken from PrefabManager and handed back in the close callback. That
		// callback also clears the lock and restarts the random idle messages.
		GameObject dialogPrefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MoveDialog"), Vector3.zero, Quaternion.identity);
			
		MoveDialog moveDialog = dialogPrefab.GetComponent<MoveDialog>();
		moveDialog.canvas = canvas;
		moveDialog.setButtonOnClick(MoveDialog.SceneType.Summon);
		moveDialog.beforeTransferAction = (()=>{
			listDialog.clearListDialog();
		});

		// Clearing the close action and the message queue stops the idle chatter while the move
		// menu is open.
		standCharacter.balloonCloseAction = null;
		standCharacter.clearMessage();
		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(canvas, gameObject, dialogPrefab, "【移動メニュー】"),
			()=>{
				PrefabManager.Instance.ReleaseGameObject(dialogPrefab);
				isBtnLock = false;
				this.setMessage();
			}
		);
	}

	/// <summary>
	/// 治療中／負傷中　リスト表示
	/// </summary>
	private void showRestListDialog() {
		// Cells are created and measured now so the dialog height can be set before showing, but
		// their content is filled by cellSetAction in showedAction. Each closure captures that
		// iteration's chara, cell, detail and action. ntpTime must already be set, as
		// footerBtnAction1 ensures before calling.
		float listHeightSum = 0;
		listDialog.clearListDialog();
		List<Action> cellSetAction = new List<Action>();
		foreach(CharacterModel p in GameManager.Instance.nowData.memberList()) {
			CharacterModel chara = GameManager.Instance.loadMember(p.id);
			CharacterTable charaTable = chara.getTable();

			GameObject dialogItem = null;
			ImageTextButtonListCell cellComponent = null;
			UnityAction<ImageTextButtonListCell> cellAction = null;
			string detail = string.Empty;
			// For members under treatment, those with time left are tracked for the countdown and
			// a tap cancels, while finished ones apply restResult on tap. Injured members not on a
			// trip can start treatment via rest, and all others get no cell.
			if (p.tripEndTime != null && p.isRestTrip) {
					dialogItem = listDialog.addImageTextButtonListCell(listHeightSum);
					cellComponent = dialogItem.GetComponent<ImageTextButtonListCell>();

					long remainTime = p.tripRemainSecond(ntpTime.Value);
					if (remainTime > 0) {
					this.trippingCellList.Add(cellComponent);
						detail = "\n    <size=28><color=#088>治療中 @" + this.secondToStr(remainTime) + "</color></size>";
						cellAction = this.cancelRest;							
					} else {
						detail = "\n    <size=28><color=#070>治療完了！</color></size>";
						cellAction = (ImageTextButtonListCell cellComp)=>{
							this.restResult(chara, cellComponent);
						};							
					}
			} else if (p.getConditionType() == CharacterModel.CONDITION_TYPE.INJURY) { // 負傷中
					dialogItem = listDialog.addImageTextButtonListCell(listHeightSum);
					cellComponent = dialogItem.GetComponent<ImageTextButtonListCell>();
					cellAction = this.rest;
					detail = "\n    <size=28><color=#f00>負傷中</color></size>";
			} else {
				continue;
			}

			cellSetAction.Add (
				()=>{
					cellComponent.initCellParameter(
						chara.id,
						chara.demiName + "  (Lv " + chara.level + ")",
						detail,
						CharacterModel.getTypeName(charaTable.type),
						charaTable.image,
						cellAction
					);
				}
			);
			listHeightSum += ((RectTransform)dialogItem.transform).sizeDelta.y;
		}

		// Closing the dialog, or finding nobody, empties the tracked cells and nulls ntpTime,
		// which stops the countdown in Update until the next fetch.
		UnityAction clearCell = (()=>{
			this.trippingCellList.Clear();
			this.ntpTime = null;
		});

		// Only members that got a cell add height, so a sum of 0 means nobody is injured or under
		// treatment.
		if (listHeightSum <= 0) { // 治療中がいない
			clearCell();
			GameManager.Instance.showMessageDialog(canvas, gameObject, "治療が必要な娘がいません。");
		} else {
			// 表示リストの大きさを適正化
			RectTransform listDialogRect = (RectTransform)listDialog.gameObject.transform;
			listDialogRect.sizeDelta=new Vector3(listDialogRect.sizeDelta.x, listHeightSum, 0f);

			ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "【治療封印】");
			modalDialog.showedAction = (()=>{
				foreach(Action a in cellSetAction) {
					a();
				}
			});
			GameManager.Instance.showDialog(modalDialog, clearCell);
		}
	}
		
	/// <summary>
	/// キャンセル：治療封印を解く
	/// </summary>
	private void cancelRest(ImageTextButtonListCell cell) {

		// Confirming closes the topmost modal, which is the confirmation itself. It then clears
		// the trip, cancels the scheduled notification and resets its id to 0, and turns the row
		// back into an injured cell whose tap calls rest.
		CharacterModel chara = GameManager.Instance.loadMember(cell.id);
		ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog( chara.demiName + "の\n治療封印を解除しますか？", "封印解除");

		UnityAction closedConfirmAct = ()=>{
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};

		// 確認ダイアログ
		confirmDialog.singleBtn.onClick.AddListener(()=>{

			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

			// 確認ダイアログを閉じる
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(
				()=>{
					closedConfirmAct();
					// 治療を解除
					trippingCellList.Remove(cell);
					chara.trip(null);
					SA_Singleton<UM_NotificationController>.instance.CancelLocalNotification(chara.notifyId);
					chara.setNotifyId(0);
					cell.detail.SetText("\n    <size=28><color=#f00>負傷中</color></size>");
					cell.setCellBtnAction(rest);
					header.setHeaderStatus();
				}
			);
		});

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, null),
			closedConfirmAct
		);
	}


	/// <summary>
	/// 治療にかかる時間（sec）
	/// </summary>
	private long getRestTripSecond(CharacterModel member) {
		// Treatment time grows linearly with level: level 5 gives 600 seconds, which secondToStr
		// shows as 00:10:00.
		return member.level * 120;
	}

	/// <summary>
	/// secondをStringに整形
	/// </summary>
	private string secondToStr(long sec) {
		// Splits seconds into hh:mm:ss. For example, 3725 gives hour 1, minuteWk 62, minute 62 -
		// 60 = 2 and seconds 3725 - 3720 = 5, so "01:02:05". The {0:00} format pads to two digits
		// but never cuts, so 100 hours prints as "100:00:00".
		long hour = sec / 3600;
		long minuteWk = sec / 60;
		long minute = minuteWk - (hour * 60);
		string retStr = string.Format("{0:00}", hour) + ":" + string.Format("{0:00}", minute) + ":" + string.Format("{0:00}", sec - ((hour * 3600) + (minute * 60)));
		return retStr;
	}

	/** 治療開始 */
	private void rest(ImageTextButtonListCell cell) {

		// Confirming sets the trip end to the fetched time plus getRestTripSecond, with the rest
		// flag, and may schedule a local notification after the same number of seconds. The cell
		// then counts down, a tap on it calls cancelRest, and it joins trippingCellList for
		// Update. closedConfirmAct clears the lock whichever way the confirmation closes.
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		CharacterModel chara = GameManager.Instance.loadMember(cell.id);
		ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog( chara.demiName + 
			"を\n治療のために封印しますか？" + "\n\n" + "所要時間  " + secondToStr(getRestTripSecond(chara)),
			"治療封印"
		);

		UnityAction closedConfirmAct = ()=>{
			isBtnLock = false;
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};

		confirmDialog.singleBtn.onClick.AddListener(()=>{

			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

			long restSecond = getRestTripSecond(chara);
			chara.trip(ntpTime.Value.AddSeconds(restSecond), true);
			// 通知を登録
			if (GameManager.Instance.RestNotifySetting()) {
				// The returned id is stored on the member so cancelRest can cancel this exact
				// notification.
				int notifyId = SA_Singleton<UM_NotificationController>.instance.ScheduleLocalNotification("治療完了",
					chara.demiName + "の治療が完了しました。",
					(int)restSecond
				);
				chara.setNotifyId(notifyId);
			}

			// リスト行に反映
			cell.detail.SetText("\n    <size=28><color=#088>治療中 @" + this.secondToStr(restSecond) + "</color></size>");
			cell.setCellBtnAction(this.cancelRest);
			// 治療中リストに追加
			trippingCellList.Add(cell);
			header.setHeaderStatus();

			// 確認ダイアログを閉じる
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(
				()=>{ closedConfirmAct();} );
		});

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, null),
			closedConfirmAct
		);
	}

	/// <summary>
	/// 治療完了
	/// </summary>
	private void restResult(CharacterModel member, ImageTextButtonListCell cell) {

		member.setInjury(false);
		member.addTired(-100);
		member.addHp(member.maxHp);

		// 親愛度
		int loveUpValue = member.addLove(UnityEngine.Random.Range(5, 11));
		member.trip(null);

		string loveStr = string.Empty;
		if (loveUpValue > 0) {
			loveStr = "\n\n親愛度が" + loveUpValue + "回復しました。";
		}

		cell.detail.SetText(string.Empty);
		// The cell is dimmed and its action removed so the same completion cannot be applied
		// twice. It is no longer in trippingCellList, so Update leaves it alone.
		cell.disableCellColor(true);
		cell.setCellBtnAction(null);
		header.setHeaderStatus();

		GameManager.Instance.showMessageDialog(canvas, gameObject, member.demiName + "の治療が終わり、\n封印を解きました。" + loveStr);
	}

	/// <summary>
	/// 召喚　リスト表示
	/// </summary>
	private void showSummonList() {

		// With fewer than two members only the partner exists, and the partner is left out of this
		// list.
		if (GameManager.Instance.nowData.memberDict.Count < 2) {
			GameManager.Instance.showMessageDialog(canvas, gameObject, "召喚できる娘がいません。");
			return;	
		}

		float listHeightSum = 0;
		listDialog.clearListDialog();
		List<Action> cellSetAction = new List<Action>();
		foreach(CharacterModel p in GameManager.Instance.nowData.memberList()) {

			if (GameManager.Instance.nowData.partnerId == p.id) { // パートナーを除く
				continue;
			}

			CharacterModel chara = GameManager.Instance.loadMember(p.id);
			CharacterTable charaTable = p.getTable();


			GameObject dialogItem = listDialog.addImageTextButtonListCell(listHeightSum);
			ImageTextButtonListCell cellComponent = dialogItem.GetComponent<ImageTextButtonListCell>();

			SkillTable skill = p.getTable().skill;
			string detail = string.Empty;
			string title = string.Empty;
			UnityAction<ImageTextButtonListCell> cellAction = null;
			bool isDisable = false;
			// States are tested in order: injured, on a trip, no skill, then skill type. Only a
			// type 0 skill gets a tap action and every other row is shown disabled; the title
			// stays empty when there is no skill.
			if (p.injury) { // 怪我中
				detail = "\n    <size=28><color=#f00>負傷中</color></size>";
				isDisable = true;
			} else if (p.tripEndTime != null) { // 遠征中
				if (p.isRestTrip) { // 治療中
					detail = "\n    <size=28><color=#088>治療中</color></size>";	
				} else {
					detail = "\n    <size=28><color=#088>遠征中</color></size>";
				}
				isDisable = true;
			} else if (skill == null) { //　スキルなし
				detail = "\n    <size=28>スキル未修得</size>";
				isDisable = true;
			} else {
				detail = skill.detail;
				if (skill.type != 0) {
					// 回復ではないスキル
					isDisable = true;
				} else {
					cellAction = (ImageTextButtonListCell listCell)=>{
						this.onClickSummonDemi(listCell);
					};
				}
			}
			if (skill != null) {
				title = skill.name + "  (Lv " + chara.level + ")";
			}
			// Cell content is deferred to showedAction, as in showRestListDialog.
			cellSetAction.Add (
				()=>{
					cellComponent.initCellParameter(
						chara.id,
						title,
						detail,
						CharacterModel.getTypeName(charaTable.type),
						charaTable.image,
						cellAction,
						isDisable
					);
				}
			);
			listHeightSum += ((RectTransform)dialogItem.transform).sizeDelta.y;
		}

		// 表示リストの大きさを適正化
		RectTransform listDialogRect = (RectTransform)listDialog.gameObject.transform;
		listDialogRect.sizeDelta=new Vector3(listDialogRect.sizeDelta.x, listHeightSum, 0f);

		ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "【習得スキル】");
		modalDialog.showedAction = (()=>{
			foreach(Action a in cellSetAction) {
				a();
			}
		});
		GameManager.Instance.showDialog(modalDialog);

	}
	/** 召喚スキル：リスト上のアイテムが選択されたときの処理 */
	private void onClickSummonDemi(ImageTextButtonListCell cell) {

		// The heal costs a summon item. An owned SUMMON_BOOK is preferred and never consumed;
		// otherwise the first owned item matching the character type (good, neutral or bad) is
		// used. Only the first entry of each list is considered.
		if (isBtnLock) {
			return;
		}

		isBtnLock = true;

		CharacterModel chara = GameManager.Instance.loadMember(cell.id);
		CharacterTable cTable = chara.getTable();

		List<ItemModel> candidateSummonBookList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_BOOK);

		ItemModel summonItem = null;
		string confMessage = string.Empty;
		// レアの召喚書を持っているか
		if (candidateSummonBookList.Count > 0) {
			summonItem = candidateSummonBookList[0];
			confMessage = cTable.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable().name + "(無制限)";
		} else {
			if (cTable.type == (int)CharacterModel.TYPE.GOOD) {
				List<ItemModel> candidateSummonGoodList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_GOOD);
				if (candidateSummonGoodList.Count > 0) {
					summonItem = candidateSummonGoodList[0];
				}
			} else if (cTable.type == (int)CharacterModel.TYPE.NEUTRAL) {
				List<ItemModel> candidateSummonNeutralList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
				if (candidateSummonNeutralList.Count > 0) {
					summonItem = candidateSummonNeutralList[0];
				}
			} else if (cTable.type == (int)CharacterModel.TYPE.BAD) {
				List<ItemModel> candidateSummonBadList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_EVIL);
				if (candidateSummonBadList.Count > 0) {
					summonItem = candidateSummonBadList[0];
				}
			}
			if (summonItem != null && summonItem.haveCount > 0) {
				confMessage = cTable.name + "\nの力を召喚しますか？\n\n"+ 
					summonItem.getTable().name + "(残り" + summonItem.haveCount + "枚)";
			}
		}

		// 所持チェック
		if (summonItem == null || summonItem.haveCount <= 0) {
			// No usable item, so the lock is released before returning.
			isBtnLock = false;
			GameManager.Instance.showMessageDialog(canvas, gameObject, "召喚書を持っていません。");
			return;
		}

		// HP満タン
		if(GameManager.Instance.loadPartner().hp >= GameManager.Instance.loadPartner().maxHp) {
			// A partner at full HP would gain nothing, so the action stops before asking.
			isBtnLock = false;
			GameManager.Instance.showMessageDialog(canvas, gameObject, "回復の必要がありません。");
			return;
		}
		SkillTable skill = chara.getTable().skill;

		ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(confMessage, "召喚する");
		UnityAction closedAct = ()=>{
			isBtnLock = false;
			PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
		};

		// Confirming closes two dialogs in turn, each time the last entry of modalDialogList:
		// first the confirmation, then the skill list beneath it. Only then is
		// skill.getCure(chara.mag) added to the partner, the amount returned by addHp shown, and
		// one non-book item spent.
		confirmDialog.singleBtn.onClick.AddListener(()=>{
			// 確認ダイアログを閉じる
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
				// リストダイアログを閉じる
				GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
					closedAct();
					// スキルの効果音
					SoundManager.Instance.PlayOneShotSE(skill.sound);
					int curedHp = GameManager.Instance.loadPartner().addHp(skill.getCure(chara.mag));

					string resultMsg = "HPが" + "\n" + curedHp + "回復しました。";

					// 消費
					if (summonItem.getTable().type != (int)ItemModel.ITEM_TYPE.SUMMON_BOOK) {
						GameManager.Instance.addItem(summonItem.id, -1);
					}
					GameManager.Instance.showMessageDialog(canvas, gameObject, resultMsg);
					header.setHeaderStatus();
				});
			});
		});

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, null),
			closedAct
		);

	}

	/** 召喚アイテム選択ボタン */
	private void summonItemBtnAction() {
		if (isBtnLock) {
			return;
		}
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
		showSummonItemListDialog();
	}
	/** 召喚ボタン：召喚アイテム選択リストダイアログ */
	private void showSummonItemListDialog() {

		// Lists owned items of all four summon types; unlike the member lists, these cells are
		// filled right away instead of in showedAction.
		List<ItemModel.ITEM_TYPE> itemTypeList = new List<ItemModel.ITEM_TYPE>();
		itemTypeList.Add(ItemModel.ITEM_TYPE.SUMMON_GOOD);
		itemTypeList.Add(ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
		itemTypeList.Add(ItemModel.ITEM_TYPE.SUMMON_EVIL);
		itemTypeList.Add(ItemModel.ITEM_TYPE.SUMMON_BOOK);

		List<ItemModel> haveItemList = GameManager.Instance.getHaveItemList(itemTypeList);

		if (haveItemList == null || haveItemList.Count <= 0) {
			GameManager.Instance.showMessageDialog(canvas, gameObject, "召喚書を持っていません。");
			return;
		}

		listDialog.clearListDialog();
		float listHeightSum = 0;
		foreach (ItemModel item in haveItemList) {
			ItemTable itemTableData = item.getTable();

			string title = itemTableData.name;
			string detail = itemTableData.detail;
			GameObject dialogItem = listDialog.addImageTextButtonListCell(listHeightSum);
			ImageTextButtonListCell itemCellComponent = dialogItem.GetComponent<ImageTextButtonListCell>();
			itemCellComponent.initCellParameter(item.id, title, detail, "所持：" + item.haveCount + "個",
				itemTableData.getSprite(),
				this.onClickSummonItemBtn
			);
			listHeightSum += ((RectTransform)dialogItem.transform).sizeDelta.y;
		}

		// 表示リストの大きさを適正化
		RectTransform listDialogRect = (RectTransform)listDialog.gameObject.transform;
		listDialogRect.sizeDelta=new Vector3(listDialogRect.sizeDelta.x, listHeightSum, 0f);

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "【召喚アイテム選択】")
		);
	}
	/** リスト上のアイテムが選択されたときの処理 */
	private void onClickSummonItemBtn(ImageTextButtonListCell cell) {
		// Stores the chosen item's table and shows its name and the tapped cell's sprite on the
		// item button. It then enables the summon button at full color and closes the item list,
		// which is the top modal.
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		ItemModel item = GameManager.Instance.loadItem(cell.id);
		selectSummonItem = item.getTable();
		summonItemName.text = selectSummonItem.name;
		summonItemBtn.image.sprite = cell.image.sprite;

		summonBtn.enabled = true;
		summonBtnImage.color = new Color(1.0f,1.0f,1.0f,1.0f);
		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow();
		isBtnLock = false;
	}

	/** 召喚ボタン */
	private void summonBtnAction() {
		// The summon dialog is closed first and the animation starts in its close callback;
		// summonAnime sets the lock again at once.
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		standCharacter.clearMessage();
		// 召喚ダイアログを閉じる
		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
			isBtnLock = false;
			StartCoroutine(summonAnime());
		});
	}

	/// <summary>
	/// Runs the fade in, the hold and the fade out, then calls summonResult; each yield return 0
	/// waits one frame, so timing follows Time.deltaTime. The lock is held throughout, and outside
	/// the tutorial the result dialog's showedAction releases it.
	/// </summary>
	private IEnumerator summonAnime(){

		summonAnimeTexture.gameObject.SetActive(true);
		var em = summonParticle.emission;
		em.enabled = true;
		summonParticle.Play();
		isBtnLock = true;

		// fade in
		float time = 0f;
		while (time <= FADE_INTERVAL) {
			summonAnimeTexture.color = new Color(1f, 1f, 1f, Mathf.Lerp(0, 1, time / FADE_INTERVAL));
			time += Time.deltaTime;
			yield return 0;
		}

		// WAIT
		time = 0f;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-attack-holy1");
		while (time <= WAIT_TIME) {
			time += Time.deltaTime;
			yield return 0;
		}

		summonParticle.Stop();
		// In the tutorial the footer is locked with its dimmed colors, so it stays closed through
		// the result dialog and the messages after it.
		if (isTutorial) {
			setBtnLock(true);
		}

		// fade out
		time = 0f;
		while (time <= FADE_INTERVAL) {
			summonAnimeTexture.color = new Color(1f, 1f, 1f, Mathf.Lerp(1, 0, time / FADE_INTERVAL));
			time += Time.deltaTime;
			yield return 0;
		}
		summonAnimeTexture.gameObject.SetActive(false);

		summonResult();
	}

	/** 召喚結果 */
	private void summonResult() {

		// Comparing member counts before and after GameManager.summon separates the two cases.
		// With no growth the character was already owned, so it gets the re-summon line, 10 love,
		// and one level's exp if below Common.MAX_LEVEL. With growth it is a new member.
		int beforeCount = GameManager.Instance.nowData.memberDict.Count;
		CharacterModel summonedCharacter = GameManager.Instance.summon(selectSummonItem);

		summonItemName.text = "召喚書を選択";
		summonItemBtn.image.sprite = Resources.Load<Sprite>("image/mark_question");
		summonBtn.enabled = false;
		summonBtnImage.color = new Color(0.5f,0.5f,0.5f,0.5f);
		selectSummonItem = null;

		ModalDialog resultDialog = GameManager.Instance.createModalDialog(canvas, gameObject, SummonResultDialog, string.Empty);
			
		summonResultCharacter.charaImage.sprite = Resources.Load<Sprite>(summonedCharacter.getTable().image);
		summonResultCharacter.autoClearFlag = false;
		// The close button does nothing until the dialog is shown. After that, the first press
		// closes the dialog if no message is left, or otherwise advances the character message and
		// makes the next press close it.
		resultDialog.closeBtnAction = (()=>{});

		// Copied before isTutorial is cleared further down, so the showedAction callback keeps the
		// value from this summon and leaves the lock on in the tutorial.
		bool tutorial = isTutorial;
		resultDialog.showedAction = (()=>{
			resultDialog.closeBtnAction = (()=>{
				if (summonResultCharacter.isMessageStrEmpty()) {
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
					resultDialog.disShow();
				} else {
					summonResultCharacter.CharacterBtnAction();
					resultDialog.closeBtnAction = (()=>{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
						resultDialog.disShow();
					});
				}
			});
			if (!tutorial) {
				isBtnLock = false;
			}
		});

		if (beforeCount >= GameManager.Instance.nowData.memberDict.Count) {
			summonResultCharacter.messageList.Add(summonedCharacter.getTable().messageReSummon);

			// 親愛度
			int loveUpValue = summonedCharacter.addLove(10);

			string resultMessage;
			// 経験値
			if (summonedCharacter.level < Common.MAX_LEVEL) {
				summonedCharacter.addExp(summonedCharacter.nextLevelExp);
				resultMessage = summonedCharacter.getTable().name + "が召喚されて\nレベルアップしました！";
			} else {
				resultMessage = summonedCharacter.getTable().name + "が召喚されました。";
			}
			if (loveUpValue > 0) {
				resultMessage = resultMessage + "\n親愛度が" + loveUpValue + "上昇しました。";
			}
			summonResultText.text = resultMessage;
			GameManager.Instance.showDialog(resultDialog);
			header.setHeaderStatus();
		} else {
			summonResultCharacter.messageList.Add(summonedCharacter.getTable().messageSummon);
			if (isTutorial) {
				GameManager.Instance.setPartner(summonedCharacter);
			}
			summonResultText.text = summonedCharacter.getTable().name + "の召喚に\n成功しました！";

			// チュータリアルの召喚
			if (isTutorial) {
				// In the tutorial the new member becomes the partner, the header menu returns, and
				// two lines are queued to play after the result dialog closes. When they end,
				// messageEndAction runs with isTutorial now false, which unlocks and lights all
				// footer buttons.
				GameManager.Instance.setPartner(summonedCharacter);
				header.menuBtn.gameObject.SetActive(true);
				standCharacter.messageList.Add("す、すごいです召喚師さん！\nこんな高位の神霊をいきなり召喚してしまうなんて…。");
				standCharacter.messageList.Add("と、とにかく！\nすごい力を持ってる子ですから、大事に育ててあげてくださいね！");

				GameManager.Instance.showDialog(resultDialog, ()=>{
					standCharacter.CharacterBtnAction(0.1f);
				});
				isTutorial = false;
				header.setHeaderStatus();
			} else {
				GameManager.Instance.showDialog(resultDialog);
			}				
		}

		// Starts the result character's queued message inside the dialog.
		summonResultCharacter.CharacterBtnAction();
	}

	/** パートナー交代　リスト表示 */
	private void showPartnerListDialog() {

		// Same guard as showSummonList: with one member only the partner exists.
		if (GameManager.Instance.nowData.memberDict.Count < 2) {
			GameManager.Instance.showMessageDialog(canvas, gameObject, "交代できる娘がいません。");
			return;	
		}

		float listHeightSum = 0;
		listDialog.clearListDialog();

		List<Action> cellSetAction = new List<Action>();
		foreach(CharacterModel p in GameManager.Instance.nowData.memberList()) {

			if (GameManager.Instance.nowData.partnerId == p.id) { // パートナーを除く
				continue;
			}

			CharacterModel chara = GameManager.Instance.loadMember(p.id);
			CharacterTable cData = p.getTable();

			bool disableFlag = false;
			UnityAction<ImageTextButtonListCell> cellAction = null;
			string detailAdd = string.Empty;
			// Members on any trip are listed but disabled. Others show HP, MP and condition and
			// can be chosen.
			if (p.tripEndTime != null) {
				if (chara.isRestTrip) {
					detailAdd = "\n  状態  <color=#0BF>治療中</color>";
				} else {
					detailAdd = "\n  状態  遠征中";
				}
				disableFlag = true;
			} else {
				detailAdd = "\n  状態  <color=" + Common.getConditionColorHex(p) + ">" + Common.getConditionName(p) + "</color>";
				cellAction = this.onClickPartnerChange;
			}

			string detail = 
				"  HP " + p.hp + "/" + p.maxHp + 
				"   MP " + p.mp + "/" + p.maxMp +
				detailAdd;
			string image = cData.image;

			GameObject dialogItem = listDialog.addImageTextButtonListCell(listHeightSum);
			ImageTextButtonListCell cellComponent = dialogItem.GetComponent<ImageTextButtonListCell>();
			cellSetAction.Add (
				()=>{
					cellComponent.initCellParameter(
						chara.id,
						chara.demiName + "  (Lv " + chara.level + ")",
						detail,
						Common.getElementName(cData.element),
						image,
						cellAction,
						disableFlag
					);
				}
			);
			listHeightSum += ((RectTransform)dialogItem.transform).sizeDelta.y;
		}

		// 表示リストの大きさを適正化
		RectTransform listDialogRect = (RectTransform)listDialog.gameObject.transform;
		listDialogRect.sizeDelta=new Vector3(listDialogRect.sizeDelta.x, listHeightSum, 0f);
		ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, gameObject, listDialog.gameObject, "【パートナー交代】");
		modalDialog.showedAction = (()=>{
			foreach(Action a in cellSetAction) {
				a();
			}
		});
		GameManager.Instance.showDialog(modalDialog);
	}
	/** リスト上のアイテムが選択されたときの処理 */
	private void onClickPartnerChange(ImageTextButtonListCell cell) {

		// Closes the list first and sets the partner in its close callback, then refreshes the
		// header and clears the lock.
		if (isBtnLock) {
			return;
		}
		isBtnLock = true;
		GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(()=>{
			GameManager.Instance.setPartner(GameManager.Instance.loadMember(cell.id));
			header.setHeaderStatus();
			isBtnLock = false;
		});
	}

	/** フッタ状態 */
	public void setBtnLock(bool isBtnLock) {
		// The parameter shadows the field, hence this.isBtnLock. Locking dims all five footer
		// buttons and locks the header. Unlocking always lights the summon button and lights the
		// others only outside the tutorial. Only colors change here; the footer actions check
		// isBtnLock and isTutorial themselves.
		this.isBtnLock = isBtnLock;
		header.setBtnLock(isBtnLock);
		if (this.isBtnLock) {
			footerBtn1.image.color = new Color(1f, 1f, 1f, 0.4f);
			footerBtn2.image.color = new Color(1f, 1f, 1f, 0.4f);
			footerBtn3.image.color = new Color(1f, 1f, 1f, 0.4f);
			footerBtn4.image.color = new Color(1f, 1f, 1f, 0.4f);
			footerBtn5.image.color = new Color(1f, 1f, 1f, 0.4f);
		} else {
			footerBtn3.image.color = new Color(1f, 1f, 1f, 1f);
			if (isTutorial) {
				footerBtn1.image.color = new Color(1f, 1f, 1f, 0.4f);
				footerBtn2.image.color = new Color(1f, 1f, 1f, 0.4f);
				footerBtn4.image.color = new Color(1f, 1f, 1f, 0.4f);
				footerBtn5.image.color = new Color(1f, 1f, 1f, 0.4f);
			} else {
				footerBtn1.image.color = new Color(1f, 1f, 1f, 1f);
				footerBtn2.image.color = new Color(1f, 1f, 1f, 1f);
				footerBtn4.image.color = new Color(1f, 1f, 1f, 1f);
				footerBtn5.image.color = new Color(1f, 1f, 1f, 1f);
			}
		}
	}

}

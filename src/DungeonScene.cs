/*
 * Runs the dungeon exploration screen. Start loads the saved dungeon state and partner. If an
 * encounter is pending, it goes straight to battle; otherwise it wires the five footer buttons and
 * reports what the previous search found. The footer actions open status, summon, search, item and
 * return-to-town dialogs, and each confirm path closes the topmost modal with disShow before
 * running its effect. A shared isBtnLock flag, also driven by the partner's speech callbacks,
 * keeps taps from starting overlapping actions. Encounters go through transferBattle, after which
 * Update fills a mask, hands control to the battle scene and destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

public class DungeonScene : MonoBehaviour {

	public ParticleSystem touchEffect;
	public GameObject canvas;
	public Image background;

	public StandCharacter standCharacter;
	public GameObject charaEmit;

	public Header header;

	public Button footerBtn1;
	public Button footerBtn2;
	public Button footerBtn3;
	public Button footerBtn4;
	public Button footerBtn5;

	public GameObject statusDialog;
	public Text status;

	public Button skillBtn;

	public GameObject dropItemDialog;
	public Image dropItemImage;
	public HyphenationJpn dropItemText;

	public ListDialog listDialogComponent;

	/// <summary>
	/// Guard read by every footer action, item-use cell and summon cell, which return at once while
	/// it is true; setBtnLock also sets it while the partner's message is running.
	/// </summary>
	private bool isBtnLock = false;

	/// <summary>
	/// Saved exploration state from GameManager: pending monsterList, one-shot droppedItemId,
	/// search count and the partner model used for HP/MP changes.
	/// </summary>
	public DungeonDataModel dungeonData; 
	public DungeonTable dungeon;

	public GameObject dungeonMaterial;
	public Image battleSceneMask;
	public BattleScene battleScene;
	/// <summary>
	/// Set by the delayed step of transferBattle; while true, Update grows the mask fill every
	/// frame until it reaches 1.
	/// </summary>
	private bool toBattleScene;

	void Start () {

		dungeonData = GameManager.Instance.loadDungeonData();
		dungeon = new DungeonTable(dungeonData.dungeonId);
		background.sprite = Resources.Load<Sprite>(dungeon.image);

		header.setHeaderStatus ();
		// The list dialog is emptied before any header-driven transfer, as search and returnTown
		// also do before leaving the scene.
		header.beforeTransferAction = delegate() {
			this.listDialogComponent.clearListDialog();
		};

		CharacterTable ct = GameManager.Instance.loadPartner().getTable();
		standCharacter.setCharaImage(Resources.Load<Sprite>(ct.image));

		// The emitter object is only activated when the partner's love type is LOVE; otherwise it
		// is left as it is.
		if(GameManager.Instance.loadPartner().getLoveType() == CharacterModel.LOVE_TYPE.LOVE){
			charaEmit.SetActive(true);
		}

		this.skillBtn.onClick.AddListener (skillBtnAction);

		// While the standing character shows a message, footer and header are locked and dimmed
		// through setBtnLock, and unlocked when it ends.
		this.standCharacter.messageStartAction = delegate() {
			this.setBtnLock(true);
		};
		this.standCharacter.messageEndAction = delegate() {
			this.setBtnLock(false);
		};
		// A non-empty monsterList means an encounter was saved but not yet fought, so the scene
		// goes to battle after 0.2 s. In that case the footer buttons get no listeners and no
		// search result is shown.
		if (dungeonData.monsterList != null && dungeonData.monsterList.Count > 0) {
			GameManager.Instance.DelayAction (0.2f, delegate() {
				this.transferBattle ();
			});
		} else {

			setPartnerMessage ();

			this.footerBtn1.onClick.AddListener (footerBtnAction1);
			this.footerBtn2.onClick.AddListener (footerBtnAction2);
			this.footerBtn3.onClick.AddListener (footerBtnAction3);
			this.footerBtn4.onClick.AddListener (footerBtnAction4);
			this.footerBtn5.onClick.AddListener (footerBtnAction5);


			// droppedItemId is a one-shot result of the previous search: -1 means nothing was
			// found, a positive value is an item id, and 0 means there is nothing to report. It is
			// reset to 0 before the dialog appears so the result is reported only once.
			if (dungeonData.droppedItemId < 0) {
				dungeonData.setDroppedItemId (0);
				GameManager.Instance.showMessageDialog (canvas, gameObject, "探索しましたが\n何も見つかりませんでした。");
			} else if (dungeonData.droppedItemId > 0) {
				ItemTable it = new ItemTable (dungeonData.droppedItemId);
				dropItemImage.sprite = it.getSprite ();
				dropItemText.SetText ("\n" + it.name + "を発見しました！");
				dungeonData.setDroppedItemId (0);
                // The found item is added to the inventory, one piece, before its dialog is shown.
                GameManager.Instance.addItem(it.id,1);
				GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, dropItemDialog, "【アイテム発見！】"));
			}
		}
	}


	/// <summary>
	/// Picks the tired line when the partner is HUNGRY or VERY_HUNGRY and the normal dungeon line
	/// otherwise. The close callback is detached before clearing and reattached after adding, so
	/// each time the balloon closes the message is queued again.
	/// </summary>
	private void setPartnerMessage () {
		CharacterTable ct = dungeonData.partner.getTable ();
		string mes = string.Empty;
		switch(dungeonData.partner.getConditionType()){
		case CharacterModel.CONDITION_TYPE.HUNGRY:
		case CharacterModel.CONDITION_TYPE.VERY_HUNGRY:
			mes = ct.messageDungeonTired;
			break;
		default:
			mes = ct.messageDungeon;
			break;
		}
		standCharacter.balloonCloseAction = null;
		standCharacter.clearMessage ();
		standCharacter.messageList.Add (mes);
		standCharacter.balloonCloseAction = delegate () {
			this.setPartnerMessage();
		};

	}

	// Update is called once per frame
	void Update () {

		if (Input.GetMouseButtonDown (0)) { // タップされたとき処理
			this.touchEffect.Clear ();
			// A depth of 5 places the touch particle 5 units in front of the main camera, under
			// the tapped screen point.
			this.touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5.0f));
			this.touchEffect.Play ();
		}
		if (toBattleScene) {
            // The fill rises by 0.05 per frame, so from 0 it takes about 20 frames to cover the
            // screen. Only then is the battle scene started and this scene's object and background
            // destroyed.
            if (battleSceneMask.fillAmount < 1.0f){
                battleSceneMask.fillAmount += 0.05f;
            } else {
				toBattleScene = false;
                battleScene.initOnClick();

				Destroy(gameObject);
                Destroy(background.gameObject);
			}
		}
	}

	/** ステータス確認 */
	private void footerBtnAction1(){
		// Here the lock is held only while the method body runs and is released once the dialog is
		// shown, not when it is closed.
		if (this.isBtnLock) {
			return;
		}
		this.isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		CharacterModel partnerModel = dungeonData.partner;
		status.text = Common.getPartnerStatus (partnerModel);

		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,gameObject,statusDialog,"【ステータス】"));

		this.isBtnLock = false;
	}

	/** 召喚確認 */
	private void footerBtnAction2(){
		if (this.isBtnLock) {
			return;
		}
		this.isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        this.showSummonList();

		this.isBtnLock = false;
	}

	/** 探索ボタン */
	private void footerBtnAction3(){
		if (this.isBtnLock) {
			return;
		}
		this.isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		// closedAct returns the confirm dialog object to PrefabManager; it is handed to showDialog
		// and is also run directly after confirming, before search starts.
		ConfirmDialogView dialog = GameManager.Instance.createConfirmDialog ("ダンジョン内を探索しますか？","探索する");
		UnityAction closedAct = delegate () {
			PrefabManager.Instance.ReleaseGameObject (dialog.gameObject);
		};
		dialog.singleBtn.onClick.AddListener (delegate() {
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
			// The last entry of modalDialogList is taken as the topmost modal, which is the
			// confirm dialog just shown.
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate(){
				closedAct.Invoke();
				this.search();
			});
		});
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,gameObject,dialog.gameObject,null),closedAct);

		this.isBtnLock = false;
	}

	/** アイテム一覧確認 */
	private void footerBtnAction4(){
		if (this.isBtnLock) {
			return;
		}
		this.isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		List<ItemModel> itemList = ItemModel.getItemList();

		listDialogComponent.clearListDialog();

		// height accumulates each cell's RectTransform height and is passed as the next cell's
		// offset. For example, three 100-unit cells sit at 0, 100 and 200, and the list is sized
		// to 300. A total of 0 is read as an empty inventory.
		float height = 0;
		foreach (ItemModel model in itemList) {
			GameObject cellObject = listDialogComponent.addImageTextButtonListCell (height);
			ImageTextButtonListCell cellComponent = cellObject.GetComponent<ImageTextButtonListCell> ();
			ItemTable table = model.getTable ();

			UnityAction<ImageTextButtonListCell> action = null;
			bool isDisable = true;
			// Only items that canUseItem accepts get a click action; other cells are built
			// disabled with a null action.
			if (ItemModel.canUseItem(table)) {
				isDisable = false;
				action = delegate(ImageTextButtonListCell listCell) {
					if (this.isBtnLock) {
						return;
					}
					this.isBtnLock = true;
					
					// The item is reloaded by the cell's id at click time, so its count reflects
					// the current inventory rather than the moment the list was built.
					ItemModel useItem = GameManager.Instance.loadItem (listCell.id);
					ItemTable ut = useItem.getTable();
					
					ConfirmDialogView dialog = GameManager.Instance.createConfirmDialog (ut.name + "\nを使用しますか？","使用する");
					UnityAction closedAct = delegate () {
						// Unlike the footer actions, this lock is released only in closedAct, so
						// it stays held for the whole confirm flow.
						this.isBtnLock = false;
						PrefabManager.Instance.ReleaseGameObject (dialog.gameObject);
					};
					dialog.singleBtn.onClick.AddListener (delegate() {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
						GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate(){
							// haveCount is compared before and after use() to tell whether the
							// item was consumed. If it was, a second disShow also closes the item
							// list, then the partner is reloaded, the header refreshed and the
							// partner line rebuilt, since its condition may have changed.
							// Otherwise only the confirm dialog closes and the message is shown
							// over the list.
							int beforeItemCount = useItem.haveCount;
							string usedMessage = useItem.use();
							if(beforeItemCount != useItem.haveCount){
								GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate(){
									closedAct.Invoke();
									GameManager.Instance.showMessageDialog(canvas,gameObject,usedMessage);

									dungeonData.partner = GameManager.Instance.loadPartner();
									this.header.setHeaderStatus (dungeonData.partner);
									standCharacter.messageList.Clear();
									this.setPartnerMessage();

								});
							}else{
								closedAct.Invoke();
								GameManager.Instance.showMessageDialog(canvas,gameObject,usedMessage);
							}
						});
					});
					GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,gameObject,dialog.gameObject,null),closedAct);
				};
			}

			cellComponent.initCellParameter (model.id, table.name, table.detail, "所持：" + model.haveCount.ToString() + "個",table.getSprite(),action,isDisable);
			height += cellObject.transform.GetComponent<RectTransform> ().sizeDelta.y;
		}

		if (height == 0) {

			//アイテムを持っていない
			GameManager.Instance.showMessageDialog (canvas, gameObject, "アイテムを持っていません。");
		} else {
			// The list dialog is resized to the summed cell height before it is wrapped in a
			// modal.
			RectTransform rt = (RectTransform)listDialogComponent.gameObject.transform;
			rt.sizeDelta = new Vector3 (rt.sizeDelta.x, height, 0);
			GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, listDialogComponent.gameObject, "【アイテム】"));
		}
		this.isBtnLock = false;
	}

	private void footerBtnAction5(){
		if (this.isBtnLock) {
			return;
		}
		this.isBtnLock = true;

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		ConfirmDialogView dialog = GameManager.Instance.createConfirmDialog ("探索を終えて村に戻りますか？","村に戻る");
		UnityAction closedAct = delegate () {
			PrefabManager.Instance.ReleaseGameObject (dialog.gameObject);
		};
		dialog.singleBtn.onClick.AddListener (delegate() {
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
			GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate(){
            	closedAct.Invoke();
				returnTown();
			});
		});
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,gameObject,dialog.gameObject,null),closedAct);

		this.isBtnLock = false;
	}

	private void showSummonList(){
		
		// A member count below 2 leaves no one besides the partner to list.
		if (GameManager.Instance.nowData.memberDict.Count < 2) {
			//スターターデミ以外を所持していない
			GameManager.Instance.showMessageDialog (this.canvas, this.gameObject, "召喚できる娘がいません。");
		} else {

			float height = 0;
			this.listDialogComponent.clearListDialog ();

			List<UnityAction> cellSetAction = new List<UnityAction> ();

			// The current partner is skipped. Status flags come from the listed model, while
			// chara, loaded by id, supplies the id and level shown in the cell.
			foreach (CharacterModel model in GameManager.Instance.nowData.memberList()) {

				if (GameManager.Instance.nowData.partnerId == model.id) {
					continue;
				}

				CharacterModel chara = GameManager.Instance.loadMember (model.id);
				CharacterTable ct = model.getTable ();

				GameObject cellObject = this.listDialogComponent.addImageTextButtonListCell (height);
				ImageTextButtonListCell cellComponent = cellObject.GetComponent<ImageTextButtonListCell> ();


				SkillTable skillTable = model.getTable ().skill;

				string detail = string.Empty;
				string title = string.Empty;
				UnityAction<ImageTextButtonListCell> cellAction = null;
				bool isDisable = false;
				// The checks run in a fixed order: injury first, then a running trip (rest or
				// expedition), then a missing skill, then a skill whose type is not 0. Only a
				// type-0 skill gets a click action. The title is still filled whenever a skill
				// exists, even on a disabled cell.
				if (model.injury) {
					detail = "\n    <size=28><color=#f00>負傷中</color></size>";
					isDisable = true;
				} else {
					if (model.tripEndTime != null) {
						if (model.isRestTrip) {
							detail = "\n    <size=28><color=#088>治療中</color></size>";
						} else {
							detail = "\n    <size=28><color=#088>遠征中</color></size>";
						}
						isDisable = true;
					} else {
						if (skillTable == null) {
							detail = "\n    <size=28>スキル未修得</size>";
							isDisable = true;
						} else {
							detail = skillTable.detail;
							if (skillTable.type != 0) {
								isDisable = true;
							} else {
								cellAction = delegate (ImageTextButtonListCell listCell) {
									this.onClickSummonDemi(listCell);
								};
							}
						}
					}
				}
				if (skillTable != null) {
					title = skillTable.name + "  (Lv " + chara.level.ToString () + ")";
				}

				// The cell parameters are applied later, in the modal's showedAction, while
				// positions and total height are computed now. Each delegate captures locals
				// declared inside the loop body, so every cell keeps its own values.
				cellSetAction.Add (delegate() {
					cellComponent.initCellParameter (chara.id, title, detail, CharacterModel.getTypeName (ct.type), ct.image,cellAction,isDisable);
				});
            	height += cellObject.transform.GetComponent<RectTransform> ().sizeDelta.y;

        	}
			RectTransform rt = (RectTransform)this.listDialogComponent.gameObject.transform;
			rt.sizeDelta = new Vector3 (rt.sizeDelta.x, height, 0);
			ModalDialog md = GameManager.Instance.createModalDialog (this.canvas, this.gameObject, this.listDialogComponent.gameObject, "【習得スキル】");
			md.showedAction = delegate() {
				foreach(UnityAction act in cellSetAction){
					act.Invoke();
				}
			};
			GameManager.Instance.showDialog (md);
		}
	}

	private void onClickSummonDemi(ImageTextButtonListCell cell){

		if (this.isBtnLock) {
			return;
		}
		this.isBtnLock = true;

        CharacterModel chara = GameManager.Instance.loadMember(cell.id);
        CharacterTable ct = chara.getTable();

        List<ItemModel> summonBooks = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_BOOK);
		ItemModel summonItem = null;

		string message = string.Empty;
		// A summon book is chosen before type-matching items and is never used up (shown as
		// unlimited); otherwise the character type chooses good, neutral or evil summon items.
		if (summonBooks.Count > 0) {
			summonItem = summonBooks [0];
			message = ct.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable ().name + "(無制限)";
		} else {
			if (ct.type == (int)CharacterModel.TYPE.GOOD) {
				List<ItemModel> summonGoods = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_GOOD);
				if (summonGoods.Count > 0) {
					summonItem = summonGoods [0];
				}
			} else if (ct.type == (int)CharacterModel.TYPE.NEUTRAL) {
				List<ItemModel> summonNeutrals = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_NEUTRAL);
				if (summonNeutrals.Count > 0) {
					summonItem = summonNeutrals [0];
				}
			} else if (ct.type == (int)CharacterModel.TYPE.BAD) {
				List<ItemModel> summonEvils = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.SUMMON_EVIL);
				if (summonEvils.Count > 0) {
					summonItem = summonEvils [0];
				}
			}
			// A found item with a count of 0 leaves the message empty and is rejected by the next
			// check.
			if (summonItem != null && summonItem.haveCount > 0) {
				message = ct.name + "\nの力を召喚しますか？\n\n" + summonItem.getTable ().name + "(残り" + summonItem.haveCount.ToString() + "枚)";
			}
		}
		// Both early exits release the lock themselves, because closedAct is only set up further
		// down.
		if (summonItem == null || summonItem.haveCount <= 0) {
			this.isBtnLock = false;
			GameManager.Instance.showMessageDialog(canvas,gameObject,"召喚書を持っていません。");
			return;
		}
		// A partner already at or above maxHp is refused before any confirm dialog, so no item is
		// spent.
		if (dungeonData.partner.hp >= dungeonData.partner.maxHp) {
			this.isBtnLock = false;
			GameManager.Instance.showMessageDialog (canvas, gameObject, "回復の必要がありません。");
			return;
		}
		SkillTable st = chara.getTable().skill;
        ConfirmDialogView dialog = GameManager.Instance.createConfirmDialog(message, "召喚する");
        UnityAction closedAct = delegate () {
            this.isBtnLock = false;
            PrefabManager.Instance.ReleaseGameObject(dialog.gameObject);
        };
        dialog.singleBtn.onClick.AddListener(delegate () {
            // The first disShow closes the confirm dialog and the second closes the summon list
            // beneath it; the heal runs after both have closed.
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate () {
                GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate () {
                    closedAct.Invoke();

                    SoundManager.Instance.PlayOneShotSE(st.sound);

                    // The heal amount comes from the summoned member's mag, not the partner's. The
                    // value addHp returns is what gets reported, and no MP is spent here.
                    int cureHp = dungeonData.partner.addHp(st.getCure(chara.mag));

                    string result = "HPが\n" + cureHp.ToString() + "回復しました。";

                    // A summon book is not used up.
                    if(summonItem.getTable().type != (int)ItemModel.ITEM_TYPE.SUMMON_BOOK){
                        GameManager.Instance.addItem(summonItem.id, -1);
                    }

                    GameManager.Instance.showMessageDialog(canvas, gameObject, result);

                    this.header.setHeaderStatus(dungeonData.partner);
                });
            });
        });
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, dialog.gameObject, null), closedAct);
    }

	/** パートナーが覚えているスキルを発動（探索の体力回復） */
	private void skillBtnAction(){
		
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

		SkillTable st = GameManager.Instance.loadPartner().getTable().skill;
		if (st == null) {
			GameManager.Instance.showMessageDialog (canvas, gameObject, "スキルを覚えていません。");
		} else {
			string message = st.detail + "\n(消費MP:" + st.getUseMp (GameManager.Instance.loadPartner ()).ToString () + ")";

			if (st.type != 0) {
				GameManager.Instance.showMessageDialog (canvas, gameObject, message, "固有スキル【" + st.name + "】");
			} else {
				ConfirmDialogView dialog = GameManager.Instance.createConfirmDialog (message, "スキル使用");
				UnityAction closedAct = delegate () {
					PrefabManager.Instance.ReleaseGameObject (dialog.gameObject);
				};
				// With too little MP the button is relabelled and greyed and gets no listener, so
				// pressing it does nothing beyond what the dialog itself does.
				if (dungeonData.partner.mp < st.getUseMp (dungeonData.partner)) {
					dialog.singleBtnText.text = "MP不足";
					dialog.singleBtn.image.color = new Color (0.6f, 0.6f, 0.6f, 1.0f);
				} else {
					dialog.singleBtn.onClick.AddListener (delegate() {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
						GameManager.Instance.modalDialogList [GameManager.Instance.modalDialogList.Count - 1].disShow (delegate() {
							closedAct.Invoke ();
							// Full HP is checked only after confirming; in that case no MP is
							// spent.
							if (dungeonData.partner.hp >= dungeonData.partner.maxHp) {
								GameManager.Instance.showMessageDialog (canvas, gameObject, "回復の必要がありません。");
							} else {
								SoundManager.Instance.PlayOneShotSE(st.sound);

								// The cure uses the freshly loaded partner's mag, while HP and MP
								// are applied to dungeonData.partner. MP is subtracted after
								// healing, using getUseMp at that moment.
								int cureHp = dungeonData.partner.addHp (st.getCure (GameManager.Instance.loadPartner ().mag));
								dungeonData.partner.addMp (-(st.getUseMp (dungeonData.partner)));

								GameManager.Instance.showMessageDialog (canvas, gameObject, "HPが\n" + cureHp.ToString () + "回復しました。");
								header.setHeaderStatus (dungeonData.partner);
							}	
						});
					});
				}
				GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, dialog.gameObject, "固有スキル【" + st.name + "】"), closedAct);
			}
		}
	}

	private void search(){
		
		this.standCharacter.balloonCloseAction = null;
		this.standCharacter.clearMessage ();

		// The count is raised before the rolls, so searchBossBattle sees the updated value.
		dungeonData.incrementSearchCount ();
		// Range(0, 10) yields 0 to 9, so this branch has a 2-in-10 chance. It stores -1, and the
		// next Start reports that nothing was found.
		if (UnityEngine.Random.Range (0, 10) < 2) {

            //ドロップはモンスター出現イベントの排他処理になる
            dungeonData.setDroppedItemId(-1);
			this.listDialogComponent.clearListDialog();
            SceneManager.Instance.transferDungeon(canvas, this.dungeon);
        } else {
			List<MonsterModel> monsterList = new List<MonsterModel> ();

			if(this.searchBossBattle()){
				monsterList.Add(new MonsterModel(dungeon.bossId));
				dungeonData.encountMonster (monsterList);
				transferBattle();
			} else if (UnityEngine.Random.Range (0, 10) < 1) {
				//交換石は、敵ではなくアイテム
                ItemTable tradeStone = ItemTable.getTradeStone();
                if(tradeStone != null){
					dungeonData.setDroppedItemId(tradeStone.id);
					this.listDialogComponent.clearListDialog();
                    SceneManager.Instance.transferDungeon(canvas, this.dungeon);
                }
            } else if (this.dungeon.id != 18 && UnityEngine.Random.Range (0, 10) < 1) {
				MonsterModel mm = new MonsterModel (117);
				mm.spd = dungeonData.partner.spd;
				monsterList.Add (mm);

				mm = new MonsterModel (117);
				mm.spd = dungeonData.partner.spd;
				monsterList.Add (mm);

				mm = new MonsterModel (117);
				mm.spd = dungeonData.partner.spd;
				monsterList.Add (mm);

				dungeonData.encountMonster (monsterList);
				transferBattle ();
			} else {
				// Range(1, 4) yields 1 to 3 monsters, each drawn uniformly from the dungeon's
				// monster list.
				int monsterCount = UnityEngine.Random.Range (1, 4);
				for (int ix = 0; ix < monsterCount; ix++) {
					monsterList.Add (new MonsterModel (dungeon.monsterList [UnityEngine.Random.Range (0, dungeon.monsterList.Count)]));
				}
				dungeonData.encountMonster (monsterList);
				transferBattle ();
			}
		}
	}

	private bool searchBossBattle(){
		// A boss that has already been killed never appears again.
		if (GameManager.Instance.existKilledMonster (dungeon.bossId)) {
			return false;
		}
		// The percent chance is n*(n-3) for search count n: n ≤ 3 gives 0, n=4 gives 4, n=5 gives
		// 10, n=10 gives 70, and from n=12 (108) the boss always appears.
		if (UnityEngine.Random.Range (0, 100) < dungeonData.dungeonSearchCount * (dungeonData.dungeonSearchCount - 3)) {
			return true;
		}
		return false;
	}

	private void transferBattle(){

		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/iainuki1");

		//現在の背景画像と、戦闘完了後の背景画像レイヤーを入れ替える
		//次の戦闘背景を設置するレイヤー
		background.transform.SetParent (battleScene.canvas.transform);
        background.transform.localScale = new Vector3(1.0f, 1.0f);
        // A zero sizeDelta makes the background's size match the rectangle of its anchors in the
        // battle canvas.
        background.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0,0);
		//現在のStandCharacter,Header,Footerは背景よりも手前、
		background.transform.SetAsFirstSibling ();

		//背景用スプライトを次の戦闘スプライトに差し替える
		battleSceneMask.sprite = Resources.Load<Sprite>(dungeon.image + "_stage");

		//戦闘シーンをアクティブに
		battleScene.gameObject.SetActive (true);

		//バトルシーンへ遷移トリガを起動
		//バトルデータを初期化（最初のシーン表示の1フレーム前）
        string bgm = String.Empty;
        // Dungeon 18 always uses initBossBattleData, with only the music depending on whether the
        // boss is present. Elsewhere the boss decides between boss and normal battle data.
        if (this.dungeon.id == 18){
            if (this.isBossBattle()){
                bgm = "sound/pocketSound/night_loop";
                battleScene.initBossBattleData(this);
            } else {
                bgm = "sound/ontama/kisyu";
                battleScene.initBossBattleData(this);
            }
        } else if (this.isBossBattle()){
            bgm = "sound/ontama/kisyu";
            battleScene.initBossBattleData(this);
        } else {
            bgm = "sound/pocketSound/mission";
            battleScene.initBattleData(this);
        }

		// After 0.2 s the dungeon material is hidden, the music faded in and the header moved
		// under the mask. The fill is then reset to 0 and toBattleScene set, so Update starts the
		// wipe.
		GameManager.Instance.DelayAction(0.2f, delegate() {
			//戦闘シーン時BGMを呼び出す
			this.dungeonMaterial.SetActive (false);
			SoundManager.Instance.fadeStartBGM (bgm);
			//ヘッダを戦闘背景レイヤーの構造下へ
			this.header.menuBtn.gameObject.SetActive(false);
			this.header.gameObject.transform.SetParent(battleSceneMask.gameObject.transform);
			//トリガ画像を戦闘背景と入力完全に隠す
			battleSceneMask.fillAmount = 0.0f;
			//トリガtrue
			toBattleScene = true;

			this.header.setHeaderStatus(this.dungeonData.partner);
		});
	}
	/// <summary>
	/// Returns true when any monster in the saved encounter has the dungeon's boss id; monsterList
	/// must not be null here.
	/// </summary>
	private bool isBossBattle(){
		foreach(MonsterModel mm in this.dungeonData.monsterList){
			if (mm.id == this.dungeon.bossId){
				return true;
			}
		}
		return false;
	}

	private void returnTown(){

		// Clearing the saved dungeon state before leaving adds 10 tiredness to the partner on
		// every return to town.
		GameManager.Instance.setDungeonData(null);

        GameManager.Instance.loadPartner().addTired(10);

		this.listDialogComponent.clearListDialog();

		SceneManager.Instance.transfer (canvas, "OfficeScene", "2DFantasyArt/background/background_12");
	}

	/// <summary>
	/// Propagates the lock to the header and dims the footer buttons to 40% alpha. The dimming is
	/// only visual; the handlers themselves check isBtnLock.
	/// </summary>
	public void setBtnLock(bool isBtnLock){
		this.isBtnLock = isBtnLock;
		this.header.setBtnLock (isBtnLock);
		if (this.isBtnLock) {
			this.footerBtn1.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			this.footerBtn2.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			this.footerBtn3.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			this.footerBtn4.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
			this.footerBtn5.image.color = new Color (1.0f, 1.0f, 1.0f, 0.4f);
		} else {
			this.footerBtn1.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			this.footerBtn2.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			this.footerBtn3.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			this.footerBtn4.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			this.footerBtn5.image.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		}
	}
}

/*
 * Runs the office screen. On start it loads the partner character, wires the footer, skill and
 * character-message callbacks, and shows either the partner's portrait with a random speech line
 * or an empty stand while the partner is away on a trip. One isBtnLock flag is shared by every
 * button handler and list-cell callback to stop overlapping taps while dialogs open; each flow
 * clears it on the path that ends it. Trip flows fetch UTC time through GameManager into ntpTime,
 * and Update advances that time by frame delta to refresh a live countdown. Finishing, cancelling
 * or starting a trip ends by transferring back to this same scene, which rebuilds the screen from
 * saved state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OfficeScene : MonoBehaviour {

    /// <summary>
    /// Shared tap guard. Handlers and cell callbacks return at once while it is true. Each flow
    /// sets it on entry and clears it in whichever callback ends the flow. setBtnLock also drives
    /// it while the character is speaking.
    /// </summary>
    private bool isBtnLock;

    public ParticleSystem touchEffect;
    public GameObject canvas;

    public StandCharacter standCharacter;//キャラクター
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
    public Button debugBtn;
    public ListDialog listDialogComponent;

    /// <summary>
    /// Loaded once in Start, and most handlers act on this instance. footerBtnAction1 and parts of
    /// skillBtnAction call loadPartner again instead.
    /// </summary>
    private CharacterModel partner;//パートナー

    /// <summary>
    /// Null unless a trip flow has fetched network time. Update advances it every frame. The
    /// dungeon list close callback, the countdown dialog close callback and the finished-trip
    /// branch set it back to null, which stops the countdown.
    /// </summary>
    private DateTime? ntpTime;

    /// <summary>
    /// Together with trippingBtn, this is set only while the countdown dialog is open, so Update
    /// can rewrite that dialog's message and disable its button. The dialog's close callback clears
    /// both.
    /// </summary>
    private HyphenationJpn trippingText;
    private Button trippingBtn;

    public Button loadingLockBtn;

    void Start() {
        debugBtn.gameObject.SetActive(false);
        // A partner loaded with HP at or below zero is given one HP before the screen is built.
        partner = GameManager.Instance.loadPartner();
        if (partner.hp <= 0) {
            partner.addHp(1);
        }

        header.setHeaderStatus();
        // Clears the list dialog's cells before the header moves to another scene, as the move
        // menu and the trip flows also do.
        header.beforeTransferAction = delegate {
            listDialogComponent.clearListDialog();
        };

        //フッターアクション設定
        footerBtn1.onClick.AddListener(footerBtnAction1);
        footerBtn2.onClick.AddListener(footerBtnAction2);
        footerBtn3.onClick.AddListener(footerBtnAction3);
        footerBtn4.onClick.AddListener(footerBtnAction4);
        footerBtn5.onClick.AddListener(footerBtnAction5);

        //スキルボタンアクション設定
        skillBtn.onClick.AddListener(skillBtnAction);

        //キャラクターボタンアクション設定
        standCharacter.messageStartAction = delegate {
            // While the character is showing a message, all buttons are locked and dimmed; they
            // are unlocked when the message ends.
            setBtnLock(true);
        };
        standCharacter.messageEndAction = delegate {
            setBtnLock(false);
        };

        //キャラクター設定
        if (partner.tripEndTime == null) {//遠征中でない
            CharacterTable pt = partner.getTable();
            standCharacter.setCharaImage(Resources.Load<Sprite>(pt.image));
            // The emit effect object is switched on only for the LOVE type; it is never switched
            // off here because the scene is rebuilt on every transfer.
            if (partner.getLoveType() == CharacterModel.LOVE_TYPE.LOVE) {
                charaEmit.SetActive(true);
            }
            setPartnerMessage();
        } else {//遠征中のとき
            standCharacter.setCharaImage(null);
            standCharacter.balloonCloseAction = null;
            standCharacter.clearMessage();
        }
    }

    /// <summary>
    /// An injured partner always gets the injury line. Otherwise the integer Random.Range(0, 3)
    /// returns 0, 1 or 2 (upper bound exclusive), choosing one of three lines. The method registers
    /// itself as balloonCloseAction, so each time the balloon closes a fresh line is queued, and
    /// this repeats until another flow detaches the callback.
    /// </summary>
    private void setPartnerMessage() {
        CharacterTable partnerTable = partner.getTable();
        string message;
        if (partner.injury) {
            message = partnerTable.messageInjury;
        } else {
            switch (UnityEngine.Random.Range(0, 3)) {
                case 0:
                    message = partnerTable.message1;
                    break;
                case 1:
                    message = partnerTable.message2;
                    break;
                default:
                    message = partnerTable.message3;
                    break;
            }
        }
        // The close callback is detached before the message list is cleared, and reattached only
        // after the new line is queued.
        standCharacter.balloonCloseAction = null;
        standCharacter.clearMessage();
        standCharacter.messageList.Add(message);
        standCharacter.balloonCloseAction = delegate {
            setPartnerMessage();
        };
    }

    /// <summary>
    /// ntpTime is kept current by adding frame time rather than refetching it, and the countdown
    /// text is redrawn only when the whole-second part changes. For example, 12:00:05.9 plus a 0.2
    /// s frame gives 12:00:06.1; the second changes from 5 to 6, so the text refreshes once.
    /// </summary>
    void Update() {
        //遠征中表示
        if (ntpTime != null) {
            DateTime preTime = ntpTime.Value;
            ntpTime = ntpTime.Value.AddSeconds(Time.deltaTime);
            if (trippingText != null) {
                if (!ntpTime.Value.Second.Equals(preTime.Second)) {
                    long time = partner.tripRemainSecond(ntpTime.Value);
                    trippingText.SetText(trippingTextStr(time));
                    // Once the trip has run out while the countdown is open, the cancel button is
                    // dimmed to 40% alpha and loses its listeners, so the trip can no longer be
                    // cancelled. The dialog's close callback restores full alpha.
                    if (time <= 0 && trippingBtn != null) {
                        trippingBtn.image.color = new Color(1f, 1f, 1f, 0.4f);
                        trippingBtn.onClick.RemoveAllListeners();
                    }
                }
            }
        }

        //マウス左クリックエフェクト発動
        if (Input.GetMouseButtonDown(0)) {
            touchEffect.Clear();
            // The z of 5 sets how far in front of the camera the screen point is placed when
            // converted to world space.
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
            touchEffect.Play();
        }
    }

    /// <summary>
    /// The status dialog opens without waiting for input, so the lock is set and released within
    /// this one call.
    /// </summary>
    private void footerBtnAction1() {//ステータス表示
        if (isBtnLock) {
            return;
        }
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        status.text = Common.getPartnerStatus(GameManager.Instance.loadPartner());
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, statusDialog, "【ステータス】"));
        isBtnLock = false;
    }

    private void footerBtnAction2() {
        if (isBtnLock) {
            return;
        }
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        showEquipItemList();
        isBtnLock = false;
    }

    /// <summary>
    /// Unlike the other footer handlers, this one leaves isBtnLock set. checkTrip clears it on each
    /// of its branches, including inside the asynchronous time callbacks.
    /// </summary>
    private void footerBtnAction3() {
        if (isBtnLock) {
            return;
        }
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        checkTrip();
    }

    private void footerBtnAction4() {
        if (isBtnLock) {
            return;
        }
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        showUseItemList();
        isBtnLock = false;
    }

    /// <summary>
    /// The lock stays set until the move menu closes. Its close callback releases the pooled
    /// prefab, unlocks the buttons and restarts the partner's messages, which are stopped while the
    /// menu is open.
    /// </summary>
    private void footerBtnAction5() {
        if (isBtnLock) {
            return;
        }
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MoveDialog") as GameObject, Vector3.zero, Quaternion.identity);
        MoveDialog moveDialogComponent = prefab.GetComponent<MoveDialog>();
        moveDialogComponent.canvas = canvas;
        moveDialogComponent.setButtonOnClick(MoveDialog.SceneType.Office);
        moveDialogComponent.beforeTransferAction = delegate {
            listDialogComponent.clearListDialog();
        };
        standCharacter.balloonCloseAction = null;
        standCharacter.clearMessage();
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, prefab, "【移動メニュー】"),
            delegate {
                PrefabManager.Instance.ReleaseGameObject(prefab);
                isBtnLock = false;
                setPartnerMessage();
            });
    }

    /// <summary>
    /// There are two states. At home, a very hungry or injured partner is refused; otherwise
    /// network time is fetched and the dungeon list is shown. Away, a rest trip only reports
    /// treatment. Any other trip fetches time, then shows a live countdown if time remains, or
    /// grants the result if it has run out. A failed fetch offers to cancel the trip without
    /// checking it.
    /// </summary>
    private void checkTrip() {
        if (partner.tripEndTime == null) {
            CharacterModel.CONDITION_TYPE conditionType = partner.getConditionType();
            if (conditionType.Equals(CharacterModel.CONDITION_TYPE.VERY_HUNGRY)) {
                isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, gameObject, partner.demiName + "は空腹状態です。\n遠征には行かせられません。");
            } else if (conditionType.Equals(CharacterModel.CONDITION_TYPE.INJURY)) {
                isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, gameObject, partner.demiName + "は負傷しています。\n遠征には行かせられません。");
            } else {
                // The loading lock button covers the screen while the time request is pending, and
                // the callback hides it again before it branches.
                loadingLockBtn.gameObject.SetActive(true);
                GameManager.Instance.startLoadingIndicator();
                GameManager.Instance.getUTCDateTime(delegate (DateTime? dateTime) {
                    ntpTime = dateTime;
                    GameManager.Instance.stopLoadingIndicator();
                    loadingLockBtn.gameObject.SetActive(false);

                    if (ntpTime == null) {
                        GameManager.Instance.showMessageDialog(canvas, gameObject, "遠征時間の取得に失敗しました。\n\n遠征には\nインターネット接続が必要です。");
                        isBtnLock = false;
                    } else {
                        showDungeonList();
                        isBtnLock = false;
                    }
                });
            }
        } else {
            if (partner.isRestTrip) {
                isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, gameObject, partner.demiName + "は治療中です。");
            } else {
                loadingLockBtn.gameObject.SetActive(true);
                GameManager.Instance.startLoadingIndicator();
                GameManager.Instance.getUTCDateTime(delegate (DateTime? dateTime) {
                    ntpTime = dateTime;
                    GameManager.Instance.stopLoadingIndicator();
                    loadingLockBtn.gameObject.SetActive(false);
                    if (ntpTime == null) {
                        // If network time is not available, the player can still abort the trip.
                        // cancelTrip gets null because there is no countdown state to tear down.
                        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("遠征時間の取得に失敗しました。\n\n遠征状況を確認せずに\nダンジョン探索を中止しますか？", "探索中止");
                        confirmDialog.singleBtn.onClick.AddListener(delegate {
                            cancelTrip(null);
                        });
                        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, string.Empty));
                        isBtnLock = false;
                    } else {
                        long time = partner.tripRemainSecond(ntpTime.Value);
                        if (time > 0) {
                            ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(trippingTextStr(time), "探索中止");
                            // Hands the dialog's text and button to Update so the countdown keeps
                            // ticking while the dialog is open.
                            trippingText = confirmDialog.messageText;
                            trippingBtn = confirmDialog.singleBtn;
                            // This runs when the countdown dialog closes, and cancelTrip also
                            // calls it first when cancelling. It restores the button colour,
                            // releases the dialog and clears the countdown fields. If the trip ran
                            // out while the dialog was open, it grants the result, and finally it
                            // stops the clock by nulling ntpTime.
                            UnityAction closedConfirmAct = delegate {
                                trippingText = null;
                                trippingBtn.image.color = new Color(1f, 1f, 1f, 1f);
                                trippingBtn = null;
                                PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                                if (partner.tripRemainSecond(ntpTime.Value) <= 0) {
                                    tripResult();
                                }
                                ntpTime = null;
                            };
                            confirmDialog.singleBtn.onClick.AddListener(delegate {
                                cancelTrip(closedConfirmAct);
                            });
                            // The same teardown is given as the dialog's close callback, so
                            // closing without cancelling also checks for a finished trip.
                            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedConfirmAct);
                        } else {
                            // No time remains, so the rewards are granted at once without the
                            // countdown dialog.
                            ntpTime = null;
                            tripResult();
                        }
                        isBtnLock = false;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Closes the topmost modal, the last entry in modalDialogList, and only after it has closed
    /// runs the optional teardown. It then clears the trip, adds 100 tiredness, cancels the
    /// scheduled return notification by its stored id and resets that id to 0. The follow-up
    /// message's close callback keeps the lock set and reloads this scene.
    /// </summary>
    private void cancelTrip(UnityAction closedConfirmAct) {
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
            if (closedConfirmAct != null) {
                closedConfirmAct();
            }
            partner.trip(null);
            partner.addTired(100);
            SA_Singleton<UM_NotificationController>.instance.CancelLocalNotification(partner.notifyId);
            partner.setNotifyId(0);
            header.setHeaderStatus();
            MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(partner.demiName + "\nの遠征を中止させました。");
            UnityAction act = delegate {
                PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);
                isBtnLock = true;
                listDialogComponent.clearListDialog();
                SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
            };
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, messageDialog.gameObject), act);
        });
    }

    /// <summary>
    /// Returns null when the partner is not on a trip. Otherwise it builds the countdown message,
    /// with the remaining time formatted by secondToStr inside a size-35 rich-text tag.
    /// </summary>
    private string trippingTextStr(long remainTime) {
        if (partner.tripEndTime == null) {
            return null;
        } else {
            return partner.demiName + "は\nダンジョン探索中です。\n\n<size=35>帰還まで  " + secondToStr(remainTime) + "</size>";
        }
    }

    /// <summary>
    /// The base trip length is 1200 seconds per dungeon id. For example, id 3 gives 3600 s. If the
    /// partner has a trip item equipped, the length is halved to 1800 s.
    /// </summary>
    private int getTripSecond(int dungeonId) {
        int sec = dungeonId * 1200;
        ItemModel item = partner.getEquippedItem();
        if (item != null) {
            switch (item.getTable().type) {
                //スピードを上げる
                case (int)ItemModel.ITEM_TYPE.TRIP_GOOD:
                case (int)ItemModel.ITEM_TYPE.TRIP_NEUTRAL:
                case (int)ItemModel.ITEM_TYPE.TRIP_EVIL:
                    // Only the three trip item types halve the time, and integer division rounds
                    // down: id 1 gives 1200 s, then 600 s. Any other equipped item type leaves sec
                    // unchanged.
                    sec = sec / 2;
                    break;
            }
        }
        return sec;
    }

    /// <summary>
    /// Negative input is clamped to zero, so an overdue trip shows 00:00:00. For example, 3725 s
    /// gives hour 1, minute 62 - 60 = 2 and second 3725 - 3720 = 5, which is 01:02:05. Hours are
    /// not wrapped at 24: 90000 s shows 25:00:00.
    /// </summary>
    private string secondToStr(long sec) {
        if (sec < 0) {
            sec = 0;
        }
        long hour = sec / 3600;
        long minute = sec / 60 - hour * 60;
        long second = sec - (hour * 3600 + minute * 60);
        return string.Format("{0:00}", hour) + ":" + string.Format("{0:00}", minute) + ":" + string.Format("{0:00}", second);
    }

    /// <summary>
    /// Rows are read in table order, and the loop stops at the first dungeon whose boss has not
    /// been killed. So only the leading run of cleared dungeons is listed. Each cell's height is
    /// added to curY to place the next cell and size the dialog; a total of zero means nothing was
    /// listed.
    /// </summary>
    private void showDungeonList() {
        listDialogComponent.clearListDialog();
        float curY = 0f;
        DataTable dungeonDT = SQLiteManager.Instance.getDataTable("dungeon");
        foreach (DataRow row in dungeonDT.Rows) {
            DungeonTable dungeon = new DungeonTable(row);
            if (!GameManager.Instance.existKilledMonster(dungeon.bossId)) {
                break;
            }
            GameObject cellObj = listDialogComponent.addImageTextButtonListCell(curY);
            ImageTextButtonListCell cellComponent = cellObj.GetComponent<ImageTextButtonListCell>();
            cellComponent.initCellParameter(dungeon.id, dungeon.name, dungeon.detail, "所要時間 " + secondToStr(getTripSecond(dungeon.id)),
                dungeon.image + "_icon", delegate (ImageTextButtonListCell listCell) {
                // A cell tap is ignored while locked. The lock is released again right after the
                // confirm dialog is shown, so that dialog's own button can act.
                if (isBtnLock) {
                    return;
                }
                isBtnLock = true;
                DungeonTable selectDungeon = new DungeonTable(listCell.id);
                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(selectDungeon.name + "\nを探索して貰いますか？\n\n所要時間 " + secondToStr(getTripSecond(selectDungeon.id)), "遠征出発");
                UnityAction closedAct = delegate {
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };
                // Confirming departure locks the buttons for the rest of the flow, since the scene
                // is reloaded at the end.
                confirmDialog.singleBtn.onClick.AddListener(delegate {
                    isBtnLock = true;
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                    int tripSecond = getTripSecond(selectDungeon.id);
                    // The end time is measured from network time, while the notification delay
                    // below is relative to the device. Both use the same tripSecond.
                    partner.trip(ntpTime.Value.AddSeconds(tripSecond), false, dungeon.id);
                    // A return notification is scheduled only when the player's setting allows it.
                    // Its id is stored on the partner so cancelTrip can withdraw it.
                    if (GameManager.Instance.TripNotifySetting()) {
                        int notifyId = SA_Singleton<UM_NotificationController>.instance.ScheduleLocalNotification("遠征帰還", partner.demiName + "がダンジョン探索から戻りました。", tripSecond);
                        partner.setNotifyId(notifyId);
                    }
                    standCharacter.balloonCloseAction = null;
                    standCharacter.clearMessage();
                    // The two nested disShow calls close the confirm dialog and then the dungeon
                    // list below it, top first. Only then is the confirm prefab released and the
                    // scene reloaded.
                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                            closedAct();
                            isBtnLock = true;
                            listDialogComponent.clearListDialog();
                            SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
                        });
                    });
                });
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                isBtnLock = false;
            });
            curY += cellObj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }
        if (curY == 0) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, "攻略済みのダンジョンが\nありません。");
        } else {
            RectTransform listDialogRect = listDialogComponent.gameObject.transform as RectTransform;
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, curY);
            // Closing the dungeon list without choosing a dungeon drops the fetched time, so a
            // later trip check fetches it again.
            UnityAction closedAct = delegate () {
                ntpTime = null;
            };
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, "遠征先"), closedAct);
        }
    }

    /// <summary>
    /// The reward level is the dungeon id times five, with a minimum of 1. For id 2, dropLv is 10,
    /// experience is monsterExp(10) times 10 and gold is 2000. The trip is then cleared and 100
    /// tiredness is added, as on cancel.
    /// </summary>
    private void tripResult() {
        int dropLv = partner.tripDungeonId * 5;
        if (dropLv <= 0) {
            dropLv = 1;
        }
        long exp = MonsterModel.monsterExp(dropLv) * 10;
        partner.addExp(exp);
        int gold = dropLv * 200;
        GameManager.Instance.addMoney(gold);
        partner.trip(null);
        partner.addTired(100);
        // Random.Range(0, 10) - 5 yields -5 to 4. Only 1 to 4 grant stones, so four of the ten
        // outcomes bring any back, and a lookup that returns no stone item adds nothing.
        int ts = UnityEngine.Random.Range(0, 10) - 5;
        string tradeStoneSt = string.Empty;
        if (ts > 0) {
            ItemTable tradeStone = ItemTable.getTradeStone();
            if (tradeStone != null) {
                GameManager.Instance.addItem(tradeStone.id, ts);
                tradeStoneSt = "\n" + tradeStone.name + "を" + ts.ToString() + "個持ち帰りました。";
            }
        }
        MessageDialogView messageDialog = GameManager.Instance.createMessageDialog(partner.demiName + "が戻りました。\n\n経験値を" + exp.ToString() + "入手しました。"
            + tradeStoneSt + "\n" + gold.ToString() + "Gを取得しました。");
        // Closing the result message keeps the lock set and reloads the scene, so the header and
        // stand are rebuilt from the updated partner.
        UnityAction act = delegate {
            PrefabManager.Instance.ReleaseGameObject(messageDialog.gameObject);
            isBtnLock = true;
            listDialogComponent.clearListDialog();
            SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_12");
        };
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, messageDialog.gameObject), act);
    }

    /// <summary>
    /// Every owned item is listed, but a cell gets a tap action only when the partner is at home
    /// and canUseItem allows the item; all other cells are disabled. If the list has no cells, a
    /// no-items message is shown instead.
    /// </summary>
    private void showUseItemList() {
        float curY = 0f;
        List<ItemModel> useList = ItemModel.getItemList();
        listDialogComponent.clearListDialog();
        for (int i = 0; i < useList.Count; i++) {
            ItemModel item = useList[i];
            GameObject cellObj = listDialogComponent.addImageTextButtonListCell(curY);
            ImageTextButtonListCell cellComponent = cellObj.GetComponent<ImageTextButtonListCell>();
            ItemTable itemTable = item.getTable();
            UnityAction<ImageTextButtonListCell> onClickAct = null;
            bool disabled = true;
            if (partner.tripEndTime == null) {
                if (ItemModel.canUseItem(itemTable)) {
                    disabled = false;
                    onClickAct = delegate (ImageTextButtonListCell listCell) {
                        if (isBtnLock) {
                            return;
                        }
                        isBtnLock = true;
                        ItemModel useItem = GameManager.Instance.loadItem(listCell.id);
                        ItemTable useItemTable = useItem.getTable();
                        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(useItemTable.name + "\nを使用しますか？", "使用する");
                        // Runs both when the confirm dialog is dismissed and on the confirm path,
                        // releasing the dialog and unlocking in either case.
                        UnityAction closedAct = delegate {
                            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                            isBtnLock = false;
                        };
                        confirmDialog.singleBtn.onClick.AddListener(delegate {
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                            // Closes the confirm dialog, then the item list beneath it, before the
                            // item is used.
                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                                GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                                    closedAct();
                                    int beforeCnt = useItem.haveCount;
                                    string message = useItem.use();
                                    // A change in the held count is taken to mean the item was
                                    // consumed, so the header and the partner's line are
                                    // refreshed. Otherwise only the returned message is shown.
                                    if (beforeCnt != useItem.haveCount) {
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, message);
                                        header.setHeaderStatus();
                                        setPartnerMessage();
                                    } else {
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, message);
                                    }

                                });
                            });
                        });
                        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                    };
                }
            }
            cellComponent.initCellParameter(item.id, itemTable.name, itemTable.detail, "所持：" + item.haveCount.ToString() + "個", itemTable.getSprite(), onClickAct, disabled);
            curY += cellObj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }
        if (curY == 0) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, "アイテムを持っていません。");
        } else {
            RectTransform listDialogRect = listDialogComponent.gameObject.transform as RectTransform;
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, curY);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, "【アイテム】"));
        }
    }

    /// <summary>
    /// A null or empty equipment list shows a message and opens no list. Every cell is disabled
    /// while the partner is away. When the partner already wears an item, tapping it offers to
    /// unequip it; any other item can be tapped only if its type fits the partner type.
    /// </summary>
    private void showEquipItemList() {
        float curY = 0f;
        List<ItemModel> equipList = ItemModel.getEquipItemList();
        if (equipList == null || equipList.Count <= 0) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, "装備可能なアイテムを\n持っていません。");
        } else {
            listDialogComponent.clearListDialog();
            foreach (ItemModel item in equipList) {
                GameObject cellObj = listDialogComponent.addImageTextButtonListCell(curY);
                ImageTextButtonListCell cellComponent = cellObj.GetComponent<ImageTextButtonListCell>();
                ItemTable itemTable = item.getTable();
                string desc = itemTable.detail;
                string equipDemiSt = string.Empty;
                // equippedDemiId is compared with zero, and any value of zero or more is treated
                // as a member id whose name is shown after "E:".
                if (item.equippedDemiId >= 0) {
                    equipDemiSt = "E:" + GameManager.Instance.loadMember(item.equippedDemiId).demiName;
                }
                UnityAction<ImageTextButtonListCell> onClickAct = null;
                bool disabled = false;
                if (partner.tripEndTime != null) {
                    disabled = true;
                } else {
                    if (partner.id == item.equippedDemiId) {
                        onClickAct = delegate (ImageTextButtonListCell listCell) {
                            if (isBtnLock) {
                                return;
                            }
                            isBtnLock = true;
                            ItemModel equipItem = GameManager.Instance.loadItem(listCell.id);
                            ItemTable equipItemTable = equipItem.getTable();
                            ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(equipItemTable.name + "\nを外しますか？", "装備を外す");
                            UnityAction closedAct = delegate {
                                isBtnLock = false;
                                PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                            };
                            confirmDialog.singleBtn.onClick.AddListener(delegate {
                                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                                GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                                        closedAct();
                                        // The item is unequipped only after both dialogs have
                                        // closed, and the lock was already released by closedAct.
                                        equipItem.unEquip();
                                        GameManager.Instance.showMessageDialog(canvas, gameObject, "装備を外しました。");
                                    });
                                });
                            });
                            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                        };
                    } else {
                        // Each partner type may equip just the trip item of its own type: GOOD
                        // takes TRIP_GOOD, NEUTRAL takes TRIP_NEUTRAL and BAD takes TRIP_EVIL.
                        // Items equipped by other members stay selectable and are moved to the
                        // partner.
                        if (partner.getTable().type == (int)CharacterModel.TYPE.GOOD) {
                            if (itemTable.type == (int)ItemModel.ITEM_TYPE.TRIP_NEUTRAL || itemTable.type == (int)ItemModel.ITEM_TYPE.TRIP_EVIL) {
                                disabled = true;
                            }
                        } else if (partner.getTable().type == (int)CharacterModel.TYPE.NEUTRAL) {
                            if (itemTable.type == (int)ItemModel.ITEM_TYPE.TRIP_GOOD || itemTable.type == (int)ItemModel.ITEM_TYPE.TRIP_EVIL) {
                                disabled = true;
                            }
                        } else if (partner.getTable().type == (int)CharacterModel.TYPE.BAD) {
                            if (itemTable.type == (int)ItemModel.ITEM_TYPE.TRIP_NEUTRAL || itemTable.type == (int)ItemModel.ITEM_TYPE.TRIP_GOOD) {
                                disabled = true;
                            }
                        }
                        if (!disabled) {
                            onClickAct = delegate (ImageTextButtonListCell listCell) {
                                if (isBtnLock) {
                                    return;
                                }
                                isBtnLock = true;
                                ItemModel equipItem = GameManager.Instance.loadItem(listCell.id);
                                ItemTable equipItemTable = equipItem.getTable();
                                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(equipItemTable.name + "\nを装備しますか？", "装備する");
                                UnityAction closedAct = delegate {
                                    isBtnLock = false;
                                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                                };
                                confirmDialog.singleBtn.onClick.AddListener(delegate {
                                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                                            closedAct();
                                            // equip is called with the partner id for items that
                                            // are unequipped or worn by another member.
                                            equipItem.equip(partner.id);
                                            GameManager.Instance.showMessageDialog(canvas, gameObject, equipItemTable.name + "\nを装備しました。");
                                        });
                                    });
                                });
                                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject), closedAct);
                            };
                        }
                    }
                }
                cellComponent.initCellParameter(item.id, itemTable.name, desc, equipDemiSt, itemTable.getSprite(), onClickAct, disabled);
                curY += cellObj.transform.GetComponent<RectTransform>().sizeDelta.y;
            }
            RectTransform listDialogRect = listDialogComponent.gameObject.transform as RectTransform;
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, curY);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, listDialogComponent.gameObject, "【装備アイテム】"));
        }
    }

    /// <summary>
    /// This handler does not check or set isBtnLock. A skill whose type is not 0 only shows its
    /// description. Type 0, as the inline comment marks, opens a confirm dialog. That dialog's
    /// button is greyed with no listener while the partner is away or lacks the MP cost, and its
    /// label shows the reason.
    /// </summary>
    private void skillBtnAction() {
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        SkillTable skill = GameManager.Instance.loadPartner().getTable().skill;
        if (skill == null) {
            GameManager.Instance.showMessageDialog(canvas, gameObject, "スキルを覚えていません。");
        } else {
            string message = skill.detail + "\n(消費MP:" + skill.getUseMp(GameManager.Instance.loadPartner()).ToString() + ")";
            if (skill.type != 0) {//全体回復じゃない時
                GameManager.Instance.showMessageDialog(canvas, gameObject, message, "固有スキル【" + skill.name + "】");
            } else {//全体回復のとき
                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(message, "スキル使用");
                UnityAction closedAct = delegate {
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };
                if (partner.tripEndTime != null) {
                    if (partner.isRestTrip) {
                        confirmDialog.singleBtnText.text = "治療中";
                    } else {
                        confirmDialog.singleBtnText.text = "遠征中";
                    }
                    confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
                } else if (partner.mp < skill.getUseMp(partner)) {
                    confirmDialog.singleBtnText.text = "MP不足";
                    confirmDialog.singleBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1f);
                } else {
                    confirmDialog.singleBtn.onClick.AddListener(delegate {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(delegate {
                            closedAct();
                            // At full HP the skill is refused before any MP is spent. Otherwise
                            // the heal amount comes from the reloaded partner's mag, the HP
                            // actually gained is reported, and MP drops by the skill's cost.
                            if (partner.hp >= partner.maxHp) {
                                GameManager.Instance.showMessageDialog(canvas, gameObject, "回復の必要がありません。");
                            } else {
                                SoundManager.Instance.PlayOneShotSE(skill.sound);
                                int cure = partner.addHp(skill.getCure(GameManager.Instance.loadPartner().mag));
                                partner.addMp(-skill.getUseMp(partner));
                                GameManager.Instance.showMessageDialog(canvas, gameObject, "HPが\n" + cure.ToString() + "回復しました。");
                                header.setHeaderStatus(partner);
                            }
                        });
                    });
                }
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, confirmDialog.gameObject, "固有スキル【" + skill.name + "】"), closedAct);
            }
        }
    }

    /// <summary>
    /// Locks or unlocks the header buttons and dims the footer to 40% alpha while locked. The
    /// colour is only visual; taps are blocked by the isBtnLock checks in each handler.
    /// </summary>
    public void setBtnLock(bool isBtnLock) {
        this.isBtnLock = isBtnLock;
        //ヘッダボタン
        header.setBtnLock(this.isBtnLock);
        //フッターボタン
        if (this.isBtnLock) {
            footerBtn1.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn2.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn3.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn4.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn5.image.color = new Color(1f, 1f, 1f, 0.4f);
        } else {
            footerBtn1.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn2.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn3.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn4.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn5.image.color = new Color(1f, 1f, 1f, 1f);
        }
    }

}

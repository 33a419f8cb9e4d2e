/*
 * Runs the village bar screen, where a standing character talks and five footer buttons open the
 * meal menu, the daily kill-quest list, dungeon hints, the collection books and the move menu.
 * Every handler shares one flag, isBtnLock, which it checks first and sets while it works, so a
 * second tap is ignored until the flag is cleared. Meal, quest and collection lists all reuse the
 * single listDialogComponent: each is cleared, filled with cells stacked from the top, resized to
 * the total cell height, and then shown as a modal on canvas. The character's talk is a chain:
 * each time its balloon closes, the close action queues another random idle line.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// MonoBehaviour for the bar scene; its inspector fields must all be assigned, since Start and the
/// handlers use them without null checks.
/// </summary>
public class BarScene : MonoBehaviour {

    /// <summary>
    /// Particle effect that Update moves to each click or tap and replays.
    /// </summary>
    public ParticleSystem touchEffect;
    /// <summary>
    /// Parent canvas passed to every modal and message dialog this scene creates.
    /// </summary>
    public GameObject canvas;

    public StandCharacter standCharacter;
    public Header header;

    /// <summary>
    /// The five footer buttons, wired in Start to footerBtnAction1 through footerBtnAction5 in the
    /// same order.
    /// </summary>
    public Button footerBtn1;
    public Button footerBtn2;
    public Button footerBtn3;
    public Button footerBtn4;
    public Button footerBtn5;
    /// <summary>
    /// Panel that holds the three collection-book buttons; footerBtnAction4 shows it as a modal.
    /// </summary>
    public GameObject collectDialog;
    public Button demiCollectBtn;
    public Button enemyCollectBtn;
    public Button itemCollectBtn;
    /// <summary>
    /// Shared list panel that the meal menu, the quest list and the three collection books all
    /// clear and refill before showing it.
    /// </summary>
    public ListDialog listDialogComponent;
    /// <summary>
    /// Overlay turned on only while footerBtnAction2 waits for the network time.
    /// </summary>
    public Button loadingLockBtn;

    /// <summary>
    /// Shared input guard that every handler and meal cell checks first; setBtnLock also dims the
    /// footer when it changes this flag.
    /// </summary>
    private bool isBtnLock = false;

    //料理の種類
    private enum MealType {
        BREAD = 0,
        WINE = 1,
        MEAT = 2,
        PIZZA = 3
    }

    /// <summary>
    /// Selects which master table, title and ownership check showCollectListDialog and existCollect
    /// use.
    /// </summary>
    private enum CollectListType {
        DEMI = 0,
        ENEMY = 1,
        ITEM = 2
    }

    // Use this for initialization
    void Start () {
        // Fills the header with current status before any interaction can change money or love.
        this.header.setHeaderStatus();

        // Empties the shared list panel before the header starts a scene transfer.
        this.header.beforeTransferAction = delegate () {
            this.listDialogComponent.clearListDialog();
        };

        this.footerBtn1.onClick.AddListener(this.footerBtnAction1);
        this.footerBtn2.onClick.AddListener(this.footerBtnAction2);
        this.footerBtn3.onClick.AddListener(this.footerBtnAction3);
        this.footerBtn4.onClick.AddListener(this.footerBtnAction4);
        this.footerBtn5.onClick.AddListener(this.footerBtnAction5);
        this.demiCollectBtn.onClick.AddListener(this.demiCollectBtnAction);
        this.enemyCollectBtn.onClick.AddListener(this.enemyCollectBtnAction);
        this.itemCollectBtn.onClick.AddListener(this.itemCollectBtnAction);

        //メッセージ開始動作（ボタンをロックする）
        this.standCharacter.messageStartAction = delegate () {
            this.setBtnLock(true);
        };
        //メッセージ終了動作（ボタンをアンロックする）
        this.standCharacter.messageEndAction = delegate () {
            this.setBtnLock(false);
        };

        // A returning player gets one greeting that then chains into idle lines; a first visit
        // plays four intro lines with the footer locked.
        if(GameManager.Instance.nowData.isVisitedBar) {
            this.setMessage("あら、いらっしゃい。\n何か食べてく？");
        } else {
            // Locked up front so the footer cannot be used during the intro, before any
            // message-start callback has had a chance to run.
            this.setBtnLock(true);
            this.standCharacter.messageList.Add("いらっしゃい。\n食事？それとも宿泊かしら？");
            this.standCharacter.messageList.Add("あぁ、あなたがエインの言ってた召喚師なのね。");
            this.standCharacter.messageList.Add("私はミア。\n見てのとおり、この村で酒場をやってるわ。");
            this.standCharacter.messageList.Add("あなたの行くダンジョンの情報も集めておくから、食事がてら顔出すようにしてね。");
            // Runs after the last intro balloon: saves the visited flag so the intro plays only
            // once, then starts the idle-line chain.
            this.standCharacter.balloonCloseAction = delegate () {
                GameManager.Instance.nowData.isVisitedBar = true;
                GameManager.Instance.saveGameData();
                this.setMessage();
            };

            this.standCharacter.CharacterBtnAction(0.2f);
        }
    }

    //標準メッセージの設定
    private void setMessage () {
        // Random.Range with int arguments excludes the maximum, so it returns only 0 or 1; the
        // default label shares case 1 and is never chosen.
        string message = string.Empty;
        switch (UnityEngine.Random.Range(0, 2)) {
            case 0:
                message = "お客も少ないし、ゆっくりしてていいわよ。";
                break;
            case 1:
            default:
                message = "ダンジョンの情報が必要かしら？";
                break;
        }

        // The overload below queues the line and re-arms balloonCloseAction to call back here, so
        // idle lines keep coming one per balloon close.
        this.setMessage(message);
    }

    //メッセージの設定
    private void setMessage (string message) {
        // Queues one line and sets the close action to pick the next random line, so each call
        // continues the chain; a handler that wants to stop it nulls balloonCloseAction.
        this.standCharacter.messageList.Add(message);
        this.standCharacter.balloonCloseAction = delegate () {
            this.setMessage();
        };
    }

    // Update is called once per frame
    void Update () {
        // Mouse button 0 also reports single touches on mobile, so this fires for taps as well.
        if (Input.GetMouseButtonDown(0)) {
            // Clear removes the previous burst so particles do not linger at the old position when
            // the effect is moved.
            this.touchEffect.Clear();
            // With ScreenToWorldPoint, z is the distance in front of the camera, so the effect is
            // placed 5 units out under the pointer.
            this.touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5.0f));
            this.touchEffect.Play();
        }
    }

    /// <summary>
    /// Meal button: if the partner is away, shows why; otherwise opens the meal menu.
    /// </summary>
    private void footerBtnAction1 () {
        if(this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        CharacterModel demi = GameManager.Instance.loadPartner();
        // A non-null tripEndTime means the partner is out; isRestTrip separates treatment from an
        // expedition.
        if (demi.tripEndTime != null) {
            if(demi.isRestTrip) {
                //治療の場合
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, demi.demiName + "は\n現在治療中です。");

            } else {
                //遠征の場合
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, demi.demiName + "は\n現在遠征中です。");
            }

        } else {
            //料理メニュー
            this.showMealMenu();
        }

        // Cleared as soon as the dialog is open; the meal cells set and clear the same flag
        // themselves when tapped.
        this.isBtnLock = false;
    }

    /// <summary>
    /// Quest button: fetches UTC time from the network, refreshes the daily quests if the day in
    /// UTC+9 has changed, then lists them.
    /// </summary>
    private void footerBtnAction2 () {
        if (this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        //クエストの更新にネット接続が必須なため、時間取得処理でロック中であることを示す
        this.loadingLockBtn.gameObject.SetActive(true);

        //読み込み中のインジケーターを表示
        GameManager.Instance.startLoadingIndicator();

        //現在時刻を取得して、今日のクエストを表示
        GameManager.Instance.getUTCDateTime((DateTime? dateTime) => {
            //読み込み中のインジケーターを閉じる
            GameManager.Instance.stopLoadingIndicator();

            // Runs in the callback on success and failure alike, so the overlay never stays on
            // after the time request answers.
            this.loadingLockBtn.gameObject.SetActive(false);
            if (dateTime != null) {
                // Adding 9 hours and keeping only the Date gives midnight of the current UTC+9
                // day; for example 16:30 UTC becomes 01:30 on the next day, so the quest day rolls
                // over at 15:00 UTC.
                DateTime utcTime = dateTime.Value;

                //日本時間を取得する
                DateTime jstTime = utcTime.AddHours(9.0d);

                //日付が変わっていた場合、討伐クエストを更新
                jstTime = jstTime.Date;
                // Refreshes when there are no quests yet or when today's midnight is strictly
                // later than the stored refresh date; the same day compares equal and keeps the
                // old list.
                if(GameManager.Instance.nowData.killQuestList.Count <= 0 ||
                    jstTime.CompareTo(GameManager.Instance.nowData.killQuestRefreshDate) > 0) {
                    MessageDialogView refreshMsgDialog = GameManager.Instance.createMessageDialog("本日の討伐依頼を確認しました。");
                    ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, refreshMsgDialog.gameObject, string.Empty);
                    // The refresh and the list are deferred to the dialog's close callback, so the
                    // player sees the notice before the list replaces it.
                    GameManager.Instance.showDialog(modalDialog, delegate () {
                        PrefabManager.Instance.ReleaseGameObject(refreshMsgDialog.gameObject);
                        GameManager.Instance.refreshKillQuestList(jstTime);
                        this.showDailyQuestList();
                    });

                } else {
                    this.showDailyQuestList();
                }

            } else {
                //時刻の取得に失敗したため、ネットに繋がれていないメッセージを表示する
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, "時間の取得に失敗しました。\n\nクエスト確認には\nインターネット接続が必要です。");
            }
        });

        // Reached as soon as getUTCDateTime returns; if that call answers later, the overlay is
        // what blocks input while the time is fetched.
        this.isBtnLock = false;
    }

    /// <summary>
    /// Hint button: the character speaks about the first dungeon, in table order, whose boss has
    /// not been killed yet.
    /// </summary>
    private void footerBtnAction3 () {
        if(this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        //現在受注可能なダンジョンを取得する
        DataTable dataTable = SQLiteManager.Instance.getDataTable("dungeon");
        DungeonTable nowPossibleDungeon = null;
        // Scans rows in the order the table returns them and stops at the first dungeon whose
        // bossId is not in the killed-monster record.
        foreach(DataRow dataRow in dataTable.Rows) {
            DungeonTable dungeonTable = new DungeonTable (dataRow);
            if(!GameManager.Instance.existKilledMonster(dungeonTable.bossId)) {
                nowPossibleDungeon = dungeonTable;
                break;
            }
        }

        // The close action is dropped before the queue is cleared, so no earlier chain step stays
        // attached while the hint lines are queued.
        this.standCharacter.balloonCloseAction = null;
        this.standCharacter.clearMessage();
        if (nowPossibleDungeon != null) {
            this.standCharacter.messageList.Add(nowPossibleDungeon.info1);
            this.standCharacter.messageList.Add(nowPossibleDungeon.info2);

        } else {
            //ダンジョンデータを一巡したが受注可能なものが見つからなかった場合（マスターデータを全て回収した状態）
            this.standCharacter.messageList.Add("あなたがあの魔導書を回収してからは、新しい魔物の報告は特に無くなったわね。");
            this.standCharacter.messageList.Add("とはいえ、暴れてる魔物は残ってるものね。\nまだまだよろしく頼むわよ♪");
        }

        // Once the hint balloon closes, the chain goes back to random idle lines.
        this.standCharacter.balloonCloseAction = delegate() {
            this.setMessage();
        };

        // isBtnLock stays true when this method returns; it is cleared through setBtnLock, which
        // Start wires to the character's message-end action.
        this.standCharacter.CharacterBtnAction(0.2f);
    }

    /// <summary>
    /// Collection button: shows the panel holding the three book buttons; each book button has its
    /// own handler below.
    /// </summary>
    private void footerBtnAction4 () {
        if(this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, this.collectDialog, "【図鑑選択】");
        GameManager.Instance.showDialog(modalDialog);

        this.isBtnLock = false;
    }

    /// <summary>
    /// Move button: shows a pooled MoveDialog; the lock is held until that dialog closes.
    /// </summary>
    private void footerBtnAction5 () {
        if(this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // The prefab is taken from PrefabManager's pool, so the close callback below must give it
        // back with ReleaseGameObject.
        GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MoveDialog") as GameObject, Vector3.zero, Quaternion.identity);
        MoveDialog moveDialog = prefab.GetComponent<MoveDialog>();
        moveDialog.canvas = this.canvas;
        moveDialog.setButtonOnClick(MoveDialog.SceneType.Bar);
        // Same cleanup as the header's transfer: the shared list panel is emptied before leaving
        // the scene.
        moveDialog.beforeTransferAction = delegate () {
            this.listDialogComponent.clearListDialog();
        };

        //移動メニュー表示前に、現在動作中のバルーンと会話を解除する
        this.standCharacter.balloonCloseAction = null;
        this.standCharacter.clearMessage();

        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, prefab, "【移動メニュー】");
        GameManager.Instance.showDialog(modalDialog, delegate () {
            //オブジェクトを破棄する
            PrefabManager.Instance.ReleaseGameObject(prefab);

            //ミア動作終了時イベントを再設定
            this.isBtnLock = false;
            // Clearing the messages above ended the idle chain, so it is restarted here when the
            // menu closes without a transfer.
            this.setMessage();
        });
    }

    //メニューリストの表示
    private void showMealMenu () {
        // Removes cells left from a previous quest, meal or collection list before the four meal
        // cells are added.
        this.listDialogComponent.clearListDialog();

        // Running top offset of the next cell; each cell adds its RectTransform height, so with
        // four 120-high cells the rows start at 0, 120, 240 and 360.
        float posY = 0.0f;

        //1つめの料理
        GameObject gameObject1 = this.listDialogComponent.addImageTextButtonListCell(posY);
        ImageTextButtonListCell imageTextButtonListCell1 = gameObject1.GetComponent<ImageTextButtonListCell>();
        int mealCost1 = 100;
        // Each meal cell repeats one flow: check the lock, check money, ask for confirmation, then
        // on confirm apply effects, charge the cost and refresh the header.
        imageTextButtonListCell1.initCellParameter((int)MealType.BREAD, "ライ麦パン", "シンプルなパン。\n味気ないがお腹は満たせる。", "価格：" + mealCost1 + "G", "DiWoLootIcons/rye_bread", delegate (ImageTextButtonListCell listCell) {
            if (this.isBtnLock) {
                return;
            }
            this.isBtnLock = true;

            // Money is checked when the cell is tapped; the charge happens only after the confirm
            // button is pressed and the dialog closes.
            if (GameManager.Instance.nowData.money >= mealCost1) {
                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("パートナーにパンを\n食べさせますか？", "注文する [" + mealCost1 + "G]");

                // Shared close step: clears the lock and returns the confirm view to the pool. It
                // is given to showDialog and also run from the confirm path.
                UnityEngine.Events.UnityAction closedAct = delegate() {
                    this.isBtnLock = false;
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };

                confirmDialog.singleBtn.onClick.AddListener(delegate () {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                    // The last entry in modalDialogList is taken as the confirm modal opened just
                    // below, so disShow closes that modal before the effects run.
                    ModalDialog topDialog = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1];
                    topDialog.disShow(delegate () {
                        //確認メッセージのクローズ処理を実行
                        closedAct.Invoke();

                        CharacterModel demi = GameManager.Instance.loadPartner();
                        int addLove = 0;
                        // The love bonus (2 for bread) applies only when the partner is HUNGRY or
                        // VERY_HUNGRY; every meal lowers tiredness by 100 regardless of condition.
                        if (demi.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY || demi.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
                            addLove = demi.addLove(2);
                        }
                        demi.addTired(-100);
                        string addLoveText = string.Empty;
                        if (addLove > 0) {
                            // addLove's return value is used as the gained amount, so love minus
                            // it is the old value; with love now 12 and a gain of 2 the line reads
                            // 親愛:10 => 12.
                            addLoveText = "\n親愛:" + (demi.love - addLove) + " => " + demi.love;
                        }

                        // The cost is taken as a negative addMoney, after the partner's stats have
                        // been updated.
                        GameManager.Instance.addMoney(-1 * mealCost1);
                        this.header.setHeaderStatus();

                        GameManager.Instance.showMessageDialog(canvas, this.gameObject, "ライ麦パンを\nお腹いっぱい食べました。" + addLoveText);
                    });
                });

                ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject, null);
                GameManager.Instance.showDialog(modalDialog, closedAct);

            } else {
                this.isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, "お金が足りません。");
            }
        });

        //リストを下げる
        posY += gameObject1.transform.GetComponent<RectTransform>().sizeDelta.y;


        //2つめの料理
        GameObject gameObject2 = this.listDialogComponent.addImageTextButtonListCell(posY);
        ImageTextButtonListCell imageTextButtonListCell2 = gameObject2.GetComponent<ImageTextButtonListCell>();
        int mealCost2 = 200;
        // Pizza: 200G, love bonus 3 when hungry, and HP restored by asking addHp for the full
        // maxHp.
        imageTextButtonListCell2.initCellParameter((int)MealType.PIZZA, "ピザ", "酒場で定番のチーズピザ。\nHPが全快復する。", "価格：" + mealCost2 + "G", "DiWoLootIcons/pizza", delegate (ImageTextButtonListCell listCell) {
            if (this.isBtnLock) {
                return;
            }
            this.isBtnLock = true;

            if (GameManager.Instance.nowData.money >= mealCost2) {
                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("パートナーにピザを\n食べさせますか？", "注文する [" + mealCost2 + "G]");

                UnityEngine.Events.UnityAction closedAct = delegate() {
                    this.isBtnLock = false;
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };

                confirmDialog.singleBtn.onClick.AddListener(delegate () {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                    ModalDialog topDialog = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1];
                    topDialog.disShow(delegate () {
                        //確認メッセージのクローズ処理を実行
                        closedAct.Invoke();

                        CharacterModel demi = GameManager.Instance.loadPartner();
                        int addLove = 0;
                        if (demi.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY || demi.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
                            addLove = demi.addLove(3);
                        }
                        demi.addTired(-100);
                        // addHp's return is treated as the HP actually gained; if it returns 50
                        // and hp is now 80, the line reads HP:30 => 80, and a return of 0 adds no
                        // HP line.
                        int addHp = demi.addHp(demi.maxHp);
                        string addHpText = string.Empty;
                        if (addHp > 0) {
                            addHpText = "\nHP:" + (demi.hp - addHp) + " => " + demi.hp;
                        }
                        string addLoveText = string.Empty;
                        if (addLove > 0) {
                            addLoveText = "\n親愛:" + (demi.love - addLove) + " => " + demi.love;
                        }

                        GameManager.Instance.addMoney(-1 * mealCost2);
                        this.header.setHeaderStatus();

                        GameManager.Instance.showMessageDialog(canvas, this.gameObject, "ピザを\nお腹いっぱい食べました。" + addHpText + addLoveText);
                    });
                });

                ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject, null);
                GameManager.Instance.showDialog(modalDialog, closedAct);

            } else {
                this.isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, "お金が足りません。");
            }
        });

        //リストを下げる
        posY += gameObject2.transform.GetComponent<RectTransform>().sizeDelta.y;


        //3つめの料理
        GameObject gameObject3 = this.listDialogComponent.addImageTextButtonListCell(posY);
        ImageTextButtonListCell imageTextButtonListCell3 = gameObject3.GetComponent<ImageTextButtonListCell>();
        int mealCost3 = 250;
        // Hot wine: 250G, love bonus 4 when hungry, and MP restored the same way through addMp
        // with maxMp.
        imageTextButtonListCell3.initCellParameter((int)MealType.WINE, "ホットワイン", "村の名物でもある赤ワイン。\nMPが全快復する。", "価格：" + mealCost3 + "G", "DiWoLootIcons/hot_wine", delegate (ImageTextButtonListCell listCell) {
            if (this.isBtnLock) {
                return;
            }
            this.isBtnLock = true;

            if (GameManager.Instance.nowData.money >= mealCost3) {
                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("パートナーにワインを\n飲ませますか？", "注文する [" + mealCost3 + "G]");

                UnityEngine.Events.UnityAction closedAct = delegate() {
                    this.isBtnLock = false;
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };

                confirmDialog.singleBtn.onClick.AddListener(delegate () {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                    ModalDialog topDialog = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1];
                    topDialog.disShow(delegate () {
                        //確認メッセージのクローズ処理を実行
                        closedAct.Invoke();

                        CharacterModel demi = GameManager.Instance.loadPartner();
                        int addLove = 0;
                        if (demi.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY || demi.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
                            addLove = demi.addLove(4);
                        }
                        demi.addTired(-100);
                        // The MP line appears only when addMp reports a positive gain, built the
                        // same way as the HP line.
                        int addMp = demi.addMp(demi.maxMp);
                        string addMpText = string.Empty;
                        if (addMp > 0) {
                            addMpText = "\nMP:" + (demi.mp - addMp) + " => " + demi.mp;
                        }
                        string addLoveText = string.Empty;
                        if (addLove > 0) {
                            addLoveText = "\n親愛:" + (demi.love - addLove) + " => " + demi.love;
                        }

                        GameManager.Instance.addMoney(-1 * mealCost3);
                        this.header.setHeaderStatus();

                        GameManager.Instance.showMessageDialog(canvas, this.gameObject, "ホットワインを\nいっぱい飲みました。" + addMpText + addLoveText);
                    });
                });

                ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject, null);
                GameManager.Instance.showDialog(modalDialog, closedAct);

            } else {
                this.isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, "お金が足りません。");
            }
        });

        //リストを下げる
        posY += gameObject3.transform.GetComponent<RectTransform>().sizeDelta.y;


        //4つめの料理
        GameObject gameObject4 = this.listDialogComponent.addImageTextButtonListCell(posY);
        ImageTextButtonListCell imageTextButtonListCell4 = gameObject4.GetComponent<ImageTextButtonListCell>();
        int mealCost4 = 350;
        // Meat dish: 350G, love bonus 5 when hungry, restoring both HP and MP; its message joins
        // HP, MP and love lines in that order.
        imageTextButtonListCell4.initCellParameter((int)MealType.MEAT, "肉料理", "看板メニューの日替わり料理。\nHP/MPが全快復する。", "価格：" + mealCost4 + "G", "DiWoLootIcons/ram_meat", delegate (ImageTextButtonListCell listCell) {
            if (this.isBtnLock) {
                return;
            }
            this.isBtnLock = true;

            if (GameManager.Instance.nowData.money >= mealCost4) {
                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("パートナーに肉料理を\n食べさせますか？", "注文する [" + mealCost4 + "G]");

                UnityEngine.Events.UnityAction closedAct = delegate() {
                    this.isBtnLock = false;
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };

                confirmDialog.singleBtn.onClick.AddListener(delegate () {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                    ModalDialog topDialog = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1];
                    topDialog.disShow(delegate () {
                        //確認メッセージのクローズ処理を実行
                        closedAct.Invoke();

                        CharacterModel demi = GameManager.Instance.loadPartner();
                        int addLove = 0;
                        if (demi.getConditionType() == CharacterModel.CONDITION_TYPE.HUNGRY || demi.getConditionType() == CharacterModel.CONDITION_TYPE.VERY_HUNGRY) {
                            addLove = demi.addLove(5);
                        }
                        demi.addTired(-100);
                        int addHp = demi.addHp(demi.maxHp);
                        string addHpText = string.Empty;
                        if (addHp > 0) {
                            addHpText = "\nHP:" + (demi.hp - addHp) + " => " + demi.hp;
                        }
                        int addMp = demi.addMp(demi.maxMp);
                        string addMpText = string.Empty;
                        if (addMp > 0) {
                            addMpText = "\nMP:" + (demi.mp - addMp) + " => " + demi.mp;
                        }
                        string addLoveText = string.Empty;
                        if (addLove > 0) {
                            addLoveText = "\n親愛:" + (demi.love - addLove) + " => " + demi.love;
                        }

                        GameManager.Instance.addMoney(-1 * mealCost4);
                        this.header.setHeaderStatus();

                        GameManager.Instance.showMessageDialog(canvas, this.gameObject, "肉料理を\nお腹いっぱい食べました。" + addHpText + addMpText + addLoveText);
                    });
                });

                ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject, null);
                GameManager.Instance.showDialog(modalDialog, closedAct);

            } else {
                this.isBtnLock = false;
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, "お金が足りません。");
            }
        });

        //リストを下げる
        posY += gameObject4.transform.GetComponent<RectTransform>().sizeDelta.y;

        //ダイアログの高さを調整する
        RectTransform dialogRect = this.listDialogComponent.gameObject.transform as RectTransform;
        // The panel height is set to the summed cell heights so the modal fits all four cells
        // exactly.
        dialogRect.sizeDelta = new Vector3(dialogRect.sizeDelta.x, posY, 0.0f);

        //メニュー一覧を表示
        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, this.listDialogComponent.gameObject, "【食事メニュー】");
        GameManager.Instance.showDialog(modalDialog);
    }

    //本日の討伐クエスト一覧を表示する
    private void showDailyQuestList () {
        // Builds one cell per stored quest; finished quests are dimmed and get no tap action.
        this.listDialogComponent.clearListDialog();

        float posY = 0.0f;

        //クエスト一覧の各リスト作成
        foreach(KillQuestModel killQuest in GameManager.Instance.nowData.killQuestList) {
            // Each quest's cell is placed at the running offset, and the offset grows by that
            // cell's height after it is filled.
            GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(posY);
            ImageTextButtonListCell imageTextButtonListCell = cellObj.GetComponent<ImageTextButtonListCell>();

            UnityEngine.Events.UnityAction<ImageTextButtonListCell> btnAction = null;
            bool isDisableCellColor = false;
            if(killQuest.status == (int)KillQuestModel.QuestStatus.ACCOMPLISHED) {
                //クリアしていたらボタンを押しても何も動作しない
                isDisableCellColor = true;
            } else {
                //クリアしていない場合は、クエストの確認ボタンが各行にある状態
                btnAction = delegate (ImageTextButtonListCell listCell) {
                    // listCell.id is the quest's id, passed to initCellParameter below, used here
                    // as a list index; this relies on each quest's id matching its position in
                    // killQuestList.
                    KillQuestModel tmpKillQuest = GameManager.Instance.nowData.killQuestList[listCell.id];

                    //ダイアログ表示
                    tmpKillQuest.showQuestRewardDialog(canvas, this.gameObject);

                    //詳細列の内容更新
                    listCell.detail2.text = tmpKillQuest.getDetail2();

                    //前回の報酬受け取り時の処理で、進行度が更新する場合があるのでここで判定
                    //判定含め、クエストクリア後、クエストリストをタップした場合はこの処理が動作する
                    if (tmpKillQuest.status == (int)KillQuestModel.QuestStatus.ACCOMPLISHED) {
                        //クリアしていたらボタンを押しても何も動作しないように、ボタンのイベント削除と、行の色を暗くする処理を実行
                        listCell.disableCellColor(true);
                        // Removing the action as well as dimming means later taps on a finished
                        // quest do nothing, matching cells built already finished.
                        listCell.setCellBtnAction(null);
                    }

                    //ヘッダー更新（金額と親愛）
                    this.header.setHeaderStatus();
                };
            }

            //リストセルを作成し、ステータスに応じた動作を割りあてる
            imageTextButtonListCell.initCellParameter(killQuest.id, killQuest.getTarget().name, killQuest.getDetail(), killQuest.getDetail2(), killQuest.getTarget().image, btnAction, isDisableCellColor);

            // リストに加算する
            posY += cellObj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        //一覧の総合高さを補正
        RectTransform dialogRect = this.listDialogComponent.gameObject.transform as RectTransform;
        // Resized to the summed height, as in the meal menu; with no quests the panel gets a
        // height of 0.
        dialogRect.sizeDelta = new Vector3(dialogRect.sizeDelta.x, posY, 0.0f);

        //パネルを生成し、モーダル表示
        string title = GameManager.Instance.nowData.killQuestRefreshDate.ToString("【討伐依頼(M月d日)】");
        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, this.listDialogComponent.gameObject, title);
        GameManager.Instance.showDialog(modalDialog);
    }

    //モン娘図鑑の動作
    private void demiCollectBtnAction () {
        if (this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        this.showCollectListDialog(CollectListType.DEMI);

        this.isBtnLock = false;
    }

    //モンスター図鑑の動作
    private void enemyCollectBtnAction () {
        if (this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        this.showCollectListDialog(CollectListType.ENEMY);

        this.isBtnLock = false;
    }


    //アイテム図鑑の動作
    private void itemCollectBtnAction () {
        if (this.isBtnLock) {
            return;
        }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        this.showCollectListDialog(CollectListType.ITEM);

        this.isBtnLock = false;
    }

    //図鑑のリストダイアログの表示
    private void showCollectListDialog (CollectListType listType) {
        // Builds one row per master-table record, showing the real entry only if the player has
        // collected it.
        this.listDialogComponent.clearListDialog();

        //図鑑タイプ別にデータとタイトルの変数を作成する
        string title = string.Empty;
        // Only the table and title change with the book type; the row loop below is shared by all
        // three books.
        DataTable dataTable;
        if (listType == CollectListType.DEMI) {
            //モン娘図鑑のデータテーブル、タイトルを作成
            dataTable = SQLiteManager.Instance.getDataTable("character");
            title = "【モン娘図鑑】";

        } else if (listType == CollectListType.ENEMY) {
            //モンスター図鑑のデータテーブル、タイトルを作成
            dataTable = SQLiteManager.Instance.getDataTable("monster");
            title = "【モンスター図鑑】";

        } else {
            //アイテム図鑑のデータテーブル、タイトルを作成
            dataTable = SQLiteManager.Instance.getDataTable("item");
            title = "【アイテム図鑑】";
        }

        float dialogHeight = 0.0f;
        List<UnityEngine.Events.UnityAction> cellSetAction = new List<UnityEngine.Events.UnityAction>();
        foreach(DataRow dataRow in dataTable.Rows) {
            string cellImage;
            string cellTitle;
            string cellDetail;
            string cellDetail2 = string.Empty;

            // Ownership is checked against the row's id through existCollect, so the check depends
            // on the book type.
            if (this.existCollect(listType, (int)dataRow["id"])) {
                //モン娘、モンスター、アイテムのいずれかの図鑑を取得済みの場合、画像とプロフィールを表示する
                cellImage = (string)dataRow["image"];
                cellTitle = (string)dataRow["name"];
                cellDetail = (string)dataRow["detail"];

                // Character and monster rows add a type name and use the image path plus "_icon";
                // item rows keep the image path as stored.
                if (listType == CollectListType.DEMI || listType == CollectListType.ENEMY) {
                    //モン娘図鑑、モンスター図鑑では種族も表示する
                    cellDetail2 = CharacterModel.getTypeName((int)dataRow["type"]);

                    //モン娘図鑑、モンスター図鑑のアイコン指定
                    cellImage += "_icon";
                }

            } else {
                //モン娘、モンスター、アイテムのいずれかの図鑑が未取得の場合、？？？状態にして画像も非表示にする
                cellImage = "image/mark_question";
                cellTitle = "？？？";
                cellDetail = "？？？？？？";
            }

            //セルを生成し、リストに加算する
            GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(dialogHeight);

            //キャッシュから取得した画像を設定するアクションを一旦リストに格納し、ダイアログのshowedActionで実行する
            cellSetAction.Add(delegate () {
                // Each delegate captures its own loop-local cellObj and cell strings, so every
                // deferred action fills the cell it was created for.
                ImageTextButtonListCell imageTextButtonListCell = cellObj.GetComponent<ImageTextButtonListCell>();
                imageTextButtonListCell.initCellParameter(cellTitle, cellDetail, cellDetail2, cellImage, null);
            });

            //リストに加算する
            dialogHeight += cellObj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        //ダイアログの高さを補正する
        RectTransform dialogRect = this.listDialogComponent.gameObject.transform as RectTransform;
        dialogRect.sizeDelta = new Vector3(dialogRect.sizeDelta.x, dialogHeight, 0.0f);

        //パネルを生成し、モーダル表示
        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas, this.gameObject, this.listDialogComponent.gameObject, title);
        // Runs every deferred fill, in row order, once the modal reports it is fully shown.
        modalDialog.showedAction = delegate () {
            //ダイアログの起動が完了したら、一旦リストに格納したセルの設定処理を実行する
            foreach(UnityEngine.Events.UnityAction cellSetActionItem in cellSetAction) {
                cellSetActionItem();
            }
        };
        GameManager.Instance.showDialog(modalDialog);
    }

    //図鑑データが収集済みかの状態を返す 引数は図鑑種別、キャラID
    private bool existCollect (CollectListType listType, int id) {
        if(listType == CollectListType.DEMI) {
            return GameManager.Instance.existMember(id);
        } else if(listType == CollectListType.ENEMY) {
            return GameManager.Instance.existKilledMonster(id);
        } else if (listType == CollectListType.ITEM) {
            return GameManager.Instance.existCollectItem(id);
        } else {
            return false;
        }
    }

    //ボタンロックを設定する 引数はボタンロック状態
    public void setBtnLock (bool isBtnLock) {
        // Buttons stay interactable; the dimming is visual only, and each handler's own isBtnLock
        // check is what ignores taps.
        this.isBtnLock = isBtnLock;
        this.header.setBtnLock(this.isBtnLock);

        if (this.isBtnLock) {
            this.footerBtn1.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            this.footerBtn2.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            this.footerBtn3.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            this.footerBtn4.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            this.footerBtn5.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);

        } else {
            this.footerBtn1.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            this.footerBtn2.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            this.footerBtn3.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            this.footerBtn4.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            this.footerBtn5.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }
}

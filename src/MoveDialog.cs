/*
 * Shows the move dialog that sends the player to the office, summon, shop or bar scene, or opens a
 * dungeon list. setButtonOnClick must be called with the current scene to wire the buttons. Each
 * scene button plays a sound, closes the dialog through GameManager, runs beforeTransferAction,
 * clears the shared ListDialog and asks SceneManager to change scene. The dungeon button checks
 * the partner's state first, then replaces this dialog with a dungeon list built from the dungeon
 * table, where a confirm dialog leads to transferDungeon. isBtnLock is shared by all handlers and
 * list cells.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 移動ダイアログ
/// </summary>
public class MoveDialog : MonoBehaviour {

    public Button barBtn;
    public Button officeBtn;
    public Button summonSceneBtn;
    public Button shopBtn;
    public Button dungeonBtn;

    public GameObject canvas;
    public ListDialog listDialogComponent;

    /// <summary>
    /// Close callback of the dialog that was on top when the dungeon button was pressed;
    /// dungeonBtnAction stores it and showDungeonList runs it when the dungeon list is closed.
    /// </summary>
    private UnityEngine.Events.UnityAction closedAction;
    public UnityEngine.Events.UnityAction beforeTransferAction;     // 画面遷移前アクション

	void Start () {
    }

    /// <summary>
    /// ボタンアクションの設定
    /// </summary>
    /// <param name="scene"></param>
    public void setButtonOnClick(SceneType scene) {
        // Listeners are removed first so that calling this again for another scene does not stack
        // handlers; the dungeon button is rewired the same way for every scene.
        officeBtn.onClick.RemoveAllListeners();
        summonSceneBtn.onClick.RemoveAllListeners();
        shopBtn.onClick.RemoveAllListeners();
        barBtn.onClick.RemoveAllListeners();
        dungeonBtn.onClick.RemoveAllListeners();
        dungeonBtn.onClick.AddListener(dungeonBtnAction);

        officeBtn.image.color = new Color(1, 1, 1, 1);
        summonSceneBtn.image.color = new Color(1, 1, 1, 1);
        shopBtn.image.color = new Color(1, 1, 1, 1);
        barBtn.image.color = new Color(1, 1, 1, 1);
        dungeonBtn.image.color = new Color(1, 1, 1, 1);

        // ボタン設定
        switch (scene) {
            case SceneType.Office:
                summonSceneBtn.onClick.AddListener(summonBtnAction);
                shopBtn.onClick.AddListener(shopBtnAction);
                barBtn.onClick.AddListener(barBtnAction);
                officeBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1);
                break;
            case SceneType.Summon:
                officeBtn.onClick.AddListener(officeBtnAction);
                shopBtn.onClick.AddListener(shopBtnAction);
                barBtn.onClick.AddListener(barBtnAction);
                summonSceneBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1);
                break;
            case SceneType.Shop:
                officeBtn.onClick.AddListener(officeBtnAction);
                summonSceneBtn.onClick.AddListener(summonBtnAction);
                barBtn.onClick.AddListener(barBtnAction);
                shopBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1);
                break;
            case SceneType.Bar:
                officeBtn.onClick.AddListener(officeBtnAction);
                summonSceneBtn.onClick.AddListener(summonBtnAction);
                shopBtn.onClick.AddListener(shopBtnAction);
                barBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1);
                break;
        }
    }

    /// <summary>
    /// Re-entry guard shared by every button action and by the dungeon list's cell and confirm
    /// callbacks: each returns early while it is set, sets it on entry and clears it when done.
    /// </summary>
    private bool isBtnLock = false;

    /// <summary>
    /// 事務所へ移動するボタンアクション
    /// </summary>
    private void officeBtnAction() {

        if (isBtnLock) {
            return;
        }

        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // The callback given to disShowDialog runs beforeTransferAction first, then clears the
        // shared list and releases this dialog object to PrefabManager, and only then requests
        // OfficeScene with its background path.
        GameManager.Instance.disShowDialog(() => {

            if (this.beforeTransferAction != null) {
                this.beforeTransferAction();
            }

            this.listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);

            SceneManager.Instance.transfer(this.canvas, "OfficeScene", "2DFantasyArt/background/background_12");
        });

        isBtnLock = false;
    }

    /// <summary>
    /// バーへ移動するボタンアクション
    /// </summary>
    private void barBtnAction() {

        if (isBtnLock) {
            return;
        }
        
        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // Same sequence as officeBtnAction, ending in a transfer to BarScene with its own
        // background.
        GameManager.Instance.disShowDialog(() => {

            if (this.beforeTransferAction != null) {
                this.beforeTransferAction();
            }

            this.listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);

            SceneManager.Instance.transfer(this.canvas, "BarScene", "2DFantasyArt/background/background_11");
        });

        isBtnLock = false;
    }

    /// <summary>
    /// 召喚へ移動するボタンアクション
    /// </summary>
    private void summonBtnAction() {
        if (isBtnLock) {
            return;
        }

        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // Same sequence as officeBtnAction, ending in a transfer to SummonScene with its own
        // background.
        GameManager.Instance.disShowDialog(() => {

            if (this.beforeTransferAction != null) {
                this.beforeTransferAction();
            }

            this.listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);

            SceneManager.Instance.transfer(this.canvas, "SummonScene", "2DFantasyArt/background/background_29");
        });

        isBtnLock = false;
    }

    /// <summary>
    /// お店へ移動するボタンアクション
    /// </summary>
    private void shopBtnAction() {
        if (isBtnLock) {
            return;
        }

        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // Same sequence as officeBtnAction, ending in a transfer to ShopScene with its own
        // background.
        GameManager.Instance.disShowDialog(() => {
            if (this.beforeTransferAction != null) {
                this.beforeTransferAction();
            }

            this.listDialogComponent.clearListDialog();

            PrefabManager.Instance.ReleaseGameObject(this.gameObject);

            SceneManager.Instance.transfer(this.canvas, "ShopScene", "2DFantasyArt/background/background_34");
        });

        isBtnLock = false;
    }

    /// <summary>
    /// ダンジョン一覧を開くボタンアクション
    /// </summary>
    private void dungeonBtnAction() {
        
        if (isBtnLock) {
            return;
        }

        isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // The partner decides whether the list opens. A non-null tripEndTime means the partner is
        // away, reported as treatment when isRestTrip is true and as an expedition otherwise. An
        // INJURY condition also blocks. In both cases a message is shown over canvas and this
        // dialog stays open.
        CharacterModel partner = GameManager.Instance.loadPartner();
        CharacterModel.CONDITION_TYPE conditionType = partner.getConditionType();

        if (partner.tripEndTime != null) {
            if (partner.isRestTrip) {
                GameManager.Instance.showMessageDialog(this.canvas, null, partner.demiName + "は\n現在治療中です。");
            }  else {
                GameManager.Instance.showMessageDialog(this.canvas, null, partner.demiName + "は\n現在遠征中です。");
            }
        } else if (conditionType.Equals(CharacterModel.CONDITION_TYPE.INJURY)) {
            GameManager.Instance.showMessageDialog(this.canvas, null, partner.demiName + "は負傷しています。\nダンジョンに出発できません。");
        } else {

            // The last entry of modalDialogList, the dialog currently on top, is read before
            // disShowDialog is called; its close callback is handed on to the dungeon list so it
            // still runs when that list is closed.
            this.closedAction = GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].closedAction;
            GameManager.Instance.disShowDialog(() => {
                PrefabManager.Instance.ReleaseGameObject(this.gameObject);
                this.showDungeonList();
            });
        }

        isBtnLock = false;
    }

    /// <summary>
    /// ダンジョンリストの表示
    /// </summary>
    private void showDungeonList() {

        // The shared ListDialog is activated and emptied, then filled with one cell per listed
        // dungeon row; height sums the cell heights so the dialog can be sized to fit afterwards.
        this.listDialogComponent.gameObject.SetActive(true);
        this.listDialogComponent.clearListDialog();

        float height = 0f;

        DataTable dungeonTable = SQLiteManager.Instance.getDataTable("dungeon");
        foreach (DataRow record in dungeonTable.Rows) {

            DungeonTable data = new DungeonTable(record);

            GameObject cell = this.listDialogComponent.addImageTextButtonListCell(height);
            ImageTextButtonListCell itbCell = cell.GetComponent<ImageTextButtonListCell>();

            string killedMonster = string.Empty;
            if (GameManager.Instance.existKilledMonster(data.bossId)) {
                killedMonster = "ボス討伐済";
            }

            // The cell's click handler builds a confirm dialog for the chosen dungeon id. Its
            // closedAct releases the confirm object and serves both as the modal's close callback
            // and as the first step of the depart path.
            itbCell.initCellParameter(data.id, data.name, data.detail, killedMonster, data.image + "_icon", (listCell) => {

                if (this.isBtnLock) {
                    return;
                }

                isBtnLock = true;
                DungeonTable dungeon = new DungeonTable(listCell.id);

                ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(dungeon.name + "\nに向かいますか？", "出発する");
                UnityEngine.Events.UnityAction closedAct = () => {
                    PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                };
                // Departing closes the top modal dialog and, inside that callback, the new top
                // one: the confirm dialog, then the dungeon list beneath it. Only after both does
                // it release the confirm object, run beforeTransferAction, hide the list, store a
                // DungeonDataModel for the id in GameManager and call transferDungeon.
                confirmDialog.singleBtn.onClick.AddListener(() => {

                    isBtnLock = true;
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {

                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {

                            closedAct();

                            if (this.beforeTransferAction != null) {
                                this.beforeTransferAction();
                            }
                            this.listDialogComponent.clearListDialog();
                            this.listDialogComponent.gameObject.SetActive(false);

                            DungeonDataModel model = new DungeonDataModel(listCell.id);
                            GameManager.Instance.setDungeonData(model);

                            SceneManager.Instance.transferDungeon(this.canvas, dungeon);

                            isBtnLock = false;
                        });
                    });
                });

                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, null, confirmDialog.gameObject, null), closedAct);

                isBtnLock = false;

            });
            // Heights accumulate per cell; three cells of 100 units each give a list height of
            // 300.
            height += cell.GetComponent<RectTransform>().sizeDelta.y;

            // ボスを倒していなければループを抜ける
            if (!GameManager.Instance.existKilledMonster(data.bossId)) {
                // The cell is added before this check, so the list shows every dungeon in table
                // order up to and including the first whose boss is not killed; with rows A
                // (cleared), B (not cleared) and C, only A and B appear.
                break;
            }
        }

        GameObject dungeonDialog = this.listDialogComponent.gameObject;
        RectTransform dialog = (RectTransform)dungeonDialog.transform;
        // The list dialog keeps its width and takes the summed cell height.
        dialog.sizeDelta = new Vector3(dialog.sizeDelta.x, height, 0);

        // Closing the list hides the ListDialog again and then runs the closedAction captured in
        // dungeonBtnAction, if there is one.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, dungeonDialog, "ダンジョン一覧"), ()=>{
            this.listDialogComponent.gameObject.SetActive(false);
            if (this.closedAction != null) {
                this.closedAction();
            }
        });
    }

    /// <summary>
    /// シーンタイプ
    /// </summary>
    public enum SceneType {
        /// <summary>
        /// There is no dungeon entry; setButtonOnClick wires the dungeon button the same way for
        /// every scene.
        /// </summary>
        Office,
        Summon,
        Shop,
        Bar
    }
}

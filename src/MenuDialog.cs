/*
 * Runs the in-game menu: help, settings, return to title, rewarded ad video and restoring
 * purchases. Each button plays a sound and opens a modal through GameManager. The isBtnLock field
 * stops a second dialog from opening until the first one's close callback clears the lock.
 * Returning to title asks for confirmation, closes the modal list's last entry, closes this menu's
 * dialog, runs beforeTransferAction and then changes scene. Restoring either checks products right
 * away or first waits for the billing connection callback. startLoading and stopLoading cover the
 * screen with loadingLock during that work.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;

public class MenuDialog : MonoBehaviour
{
    public ModalDialog dialog;

    public Button helpBtn;
    public Button settingBtn;
    public Button titleBtn;
    public Button restoreBtn;
    public Button movieBtn;

    public GameObject canvas;
    // 復元ボタンを感知するの用
    public Button loadingLock;

    /// <summary>
    /// Optional hook run just before the scene change to StartScene.
    /// </summary>
    public UnityAction beforeTransferAction;

    /// <summary>
    /// Set by the help, settings, title and ad handlers and cleared by their close or result
    /// callbacks. While it is true, button presses do nothing.
    /// </summary>
    private bool isBtnLock = false;

	// Use this for initialization
	void Start ()
    {
        this.helpBtn.onClick.AddListener(this.helpBtnAction);
        this.settingBtn.onClick.AddListener(this.settingBtnAction);
        this.titleBtn.onClick.AddListener(this.titleBtnAction);
        this.restoreBtn.onClick.AddListener(this.restoreAction);
    }

    /// <summary>
    /// Initializes the ad service on each call and then attaches the movie handler only if it is
    /// ready. Otherwise the button is greyed to 0.6 and has no listener. Listeners are removed
    /// first, so repeated calls never stack handlers.
    /// </summary>
    public void setMovieBtnAction()
    {
        Advertisement.Initialize("YOUR_GAME_ID");
        movieBtn.onClick.RemoveAllListeners();
        if (Advertisement.isInitialized)
        {
            movieBtn.onClick.AddListener(this.movieBtnAction);
            movieBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        else
        {
            movieBtn.image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
        }
    }

    private void helpBtnAction()
    {
        if (this.isBtnLock) { return; }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // The dialog object comes from the pool. closedAct returns it to the pool and releases the
        // lock when the modal finishes closing.
        GameObject helpDialog = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/HelpDialog"), Vector3.zero, Quaternion.identity);
        UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(helpDialog);
            this.isBtnLock = false;
        };

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, null, helpDialog, "ヘルプ"), closedAct);
    }

    private void settingBtnAction()
    {
        if (this.isBtnLock) { return; }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        GameObject settingDialogObj = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/GameSettingDialog"), Vector3.zero, Quaternion.identity);
        SettingDialog settingDialog = settingDialogObj.GetComponent<SettingDialog>();
        // Gives the settings dialog the same canvas, so dialogs it opens appear on this menu's
        // canvas.
        settingDialog.canvas = this.canvas;

        UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(settingDialogObj);
            this.isBtnLock = false;
        };

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, null, settingDialogObj, "ゲーム設定"), closedAct);
    }

    private void titleBtnAction()
    {
        if (this.isBtnLock) { return; }
        this.isBtnLock = true;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("タイトル画面に戻りますか？", "タイトルへ戻る");

        // モーダルが閉じた時の処理
        UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
            this.isBtnLock = false;
        };

        confirmDialog.singleBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            // Closes the last dialog in GameManager's modal list. Cleanup, closing this menu and
            // the scene change run only in the callback after that close.
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                // Closes this menu's own modal so it does not stay open during the transfer.
                this.dialog.disShow();
                if (this.beforeTransferAction != null)
                {
                    beforeTransferAction();
                }
                SceneManager.Instance.transfer(this.canvas, "StartScene", "2DFantasyArt/background/background_8");
            });
        });

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, null, confirmDialog.gameObject, null), closedAct);
    }

    private void movieBtnAction()
    {
        // The lock is checked here but only set after the init check. This way the early return
        // for an uninitialized ad service does not leave the menu locked.
        if (this.isBtnLock) { return; }

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        if (!Advertisement.isInitialized)
        {
            GameManager.Instance.showMessageDialog(this.canvas, null, "広告動画の取得に失敗しました。");
            // Tries to initialize again and refreshes the button state, so a later press can
            // succeed.
            setMovieBtnAction();
            return;
        }

        this.isBtnLock = true;
        if (Advertisement.IsReady("rewardedVideoZone"))
        {
            Advertisement.Show("rewardedVideoZone", new ShowOptions
            {
                resultCallback = result =>
                {
                    // The reward is given only when the video finishes. Skipped or failed results
                    // grant nothing but still release the lock.
                    if (result == ShowResult.Finished)
                    {
                        // Unity's integer Random.Range excludes the maximum, so addCount is 2 to
                        // 5.
                        int addCount = Random.Range(2, 6);
                        ItemTable item = ItemTable.getTradeStone();
                        if (item != null)
                        {
                            GameManager.Instance.addItem(item.id, addCount);
                            GameManager.Instance.showMessageDialog(this.canvas, null, "動画視聴の報酬として\n稀鉱石を" + addCount.ToString() + "個入手しました。");
                        }
                    }
                    // Runs for every result, so the menu unlocks whether or not a reward was
                    // given.
                    this.isBtnLock = false;
                }
            });
        }
        else
        {
            // Unlocks before showing the message, because no result callback will come when the ad
            // is not ready.
            this.isBtnLock = false;
            GameManager.Instance.showMessageDialog(this.canvas, null, "広告動画の取得に失敗しました。");
            setMovieBtnAction();
        }
    }

    private void restoreAction()
    {
        // Unlike the other handlers, this path neither sets nor clears isBtnLock.
        if (this.isBtnLock) return;

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("購入済の課金アイテムを\n復元しますか？", "復元する");

        // モーダルが閉じた時の処理
        UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };

        confirmDialog.singleBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            // Same pattern as the title flow: the restore starts only after the confirm modal has
            // finished closing and been released.
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                restore();
            });
        });

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, null, confirmDialog.gameObject, null), closedAct);
    }

    private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        // Unsubscribes first, so this handler runs once for each Init call made by restore().
        UM_InAppPurchaseManager.OnBillingConnectFinishedAction -= OnBillingConnectFinishedAction;
        if (result.isSuccess)
        {
            // Calls restore() again now that the connection succeeded, so the check of purchased
            // products happens on this second pass.
            restore();
        }
        else
        {
            GameManager.Instance.showMessageDialog(this.canvas, null, "通信エラーが発生しました。");
        }
        stopLoading();
    }

    private void OnPurchasesRestoreFinishedAction(UM_BaseResult result)
    {
        // Unsubscribes itself in the same way as the billing connect handler, so it runs once for
        // each subscription.
        UM_InAppPurchaseManager.OnPurchasesRestoreFinishedAction -= OnPurchasesRestoreFinishedAction;
        if (result != null && result.IsSucceeded)
        {
            List<ItemTable> tableList = ItemTable.getIABShopItemList();
            foreach(ItemTable item in tableList)
            {
                if (UM_InAppPurchaseManager.instance.IsProductPurchased(item.productId))
                {
                    ItemModel itemModel = GameManager.Instance.loadItem(item.id);
                    // Adds one unit only when the item is missing or its count is 0, so an item
                    // the player already holds is not granted twice.
                    if (itemModel == null || itemModel.haveCount == 0)
                    {
                        GameManager.Instance.addItem(item.id, 1);
                    }
                }
            }
            GameManager.Instance.showMessageDialog(this.canvas, null, "購入済の課金アイテムを\n復元しました。");
        }
        else
        {
            GameManager.Instance.showMessageDialog(this.canvas, null, "購入済の課金アイテムを\n復元できませんでした。");
        }
        stopLoading();
    }

    private void restore()
    {
        startLoading();
        // When billing is not yet set up, this only starts Init. The loading overlay stays up
        // until OnBillingConnectFinishedAction reports the result.
        if (!UM_InAppPurchaseManager.instance.IsInited)
        {
            UM_InAppPurchaseManager.OnBillingConnectFinishedAction += OnBillingConnectFinishedAction;
            UM_InAppPurchaseManager.instance.Init();
        }
        else
        {
            List<ItemTable> tableList = ItemTable.getIABShopItemList();

            bool isRestore = false;
            foreach (ItemTable item in tableList)
            {
                ItemModel itemModel = GameManager.Instance.loadItem(item.id);
                if (UM_InAppPurchaseManager.instance.IsProductPurchased(item.productId))
                {
                    // A purchased product is restored only when the player has none of it.
                    // isRestore then chooses between the restored message and the
                    // nothing-to-restore message.
                    if (itemModel == null || itemModel.haveCount <= 0)
                    {
                        GameManager.Instance.addItem(item.id, 1);
                        isRestore = true;
                    }
                }
            }
            if (isRestore)
            {
                GameManager.Instance.showMessageDialog(this.canvas, null, "購入済の課金アイテムを\n復元しました。");
            }
            else
            {
                GameManager.Instance.showMessageDialog(this.canvas, null, "復元する購入済課金アイテムがありません。");
            }
            stopLoading();
        }
    }

    private void startLoading()
    {
        // Moves the lock button onto the canvas, centres it and makes it the last sibling, so it
        // draws above everything and catches input during the restore.
        this.loadingLock.transform.SetParent(this.canvas.transform);
        this.loadingLock.transform.localPosition = new Vector3(0, 0, 0);
        this.loadingLock.gameObject.SetActive(true);
        this.loadingLock.transform.SetAsLastSibling();
        GameManager.Instance.startLoadingIndicator();
    }

    private void stopLoading()
    {
        this.loadingLock.gameObject.SetActive(false);
        GameManager.Instance.stopLoadingIndicator();
    }
}

/*
 * Runs the shop screen. A shopkeeper character speaks from a message queue, and five footer
 * buttons open the gold shop, ore exchange, in-app store, sell and move menus. Each menu fills the
 * one shared listDialogComponent with cells, sizes it to the sum of their heights and shows it as
 * a modal through GameManager. Each cell callback opens a confirm dialog, and that dialog's close
 * callback applies the money and item changes. The isBtnLock flag is the shared gate: footer and
 * cell handlers return early while it is set, and the dialog callbacks clear it. In-app purchases
 * go through UM_InAppPurchaseManager, which is initialised on first use; the store list is rebuilt
 * once its connection event arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopScene : MonoBehaviour
{
    /// <summary>
    /// Moved to each left-click position and replayed by Update.
    /// </summary>
    public ParticleSystem touchEffect;
    public GameObject canvas;
    public StandCharacter standCharacter;
    public Header header;
    public Button footerBtn1;
    public Button footerBtn2;
    public Button footerBtn3;
    public Button footerBtn4;
    public Button footerBtn5;
    /// <summary>
    /// One list dialog is reused by every menu. Each menu clears it before adding cells, and scene
    /// transfers clear it through their beforeTransferAction hooks.
    /// </summary>
    public ListDialog listDialogComponent;
    /// <summary>
    /// Count dialog state shared by the buy and sell flows. confirmCount is the chosen quantity,
    /// confirmCountMax its upper bound and selectItemPrice the unit price: the gold cost when
    /// buying, sellPrice when selling. Each cell callback overwrites all three before showing
    /// confirmCountDialog.
    /// </summary>
    int confirmCount = 1;
    bool isConfirmCountDialog = false;
    int confirmCountMax;
    int selectItemPrice;
    /// <summary>
    /// Shared quantity dialog. Its icon, texts, button caption and button listener are rewritten by
    /// whichever buy or sell cell opened it.
    /// </summary>
    public GameObject confirmCountDialog;
    public Image confirmCountItemIcon;
    public Text confirmCountItemNameText;
    public Text confirmCountTitleText;
    public InputField confirmCountField;
    public Text confirmCountText;
    public Text priceText;
    public Button confirmCountDialogBtn;
    public Text confirmCountDialogBtnText;
    /// <summary>
    /// Set while a speech sequence or a shop dialog is in progress. Every footer and list-cell
    /// handler checks it first and returns without acting when it is set.
    /// </summary>
    bool isBtnLock = false;
    /// <summary>
    /// Kept in a field so the lambda built for a purchase can remove exactly the same delegate
    /// instance from the manager's static event when it fires.
    /// </summary>
    Action<UM_PurchaseResult> OnPurchaseFlowFinishedAction;
    /// <summary>
    /// Shown by startLoading and hidden by stopLoading while a store call is pending.
    /// </summary>
    public Button loadingLock;

    // Use this for initialization
    void Start()
    {
        // Refreshes the header on entry; the buy and sell callbacks call this again after money
        // changes.
        header.setHeaderStatus();
        //前のシーンに行く前にのアクションを設定
        header.beforeTransferAction = () =>
        {
            this.listDialogComponent.clearListDialog();
        };
        footerBtn1.onClick.AddListener(footerBtnAction1);
        footerBtn2.onClick.AddListener(footerBtnAction2);
        footerBtn3.onClick.AddListener(footerBtnAction3);
        footerBtn4.onClick.AddListener(footerBtnAction4);
        footerBtn5.onClick.AddListener(footerBtnAction5);
        // Validates and clamps the typed quantity on every edit. Parsing as long lets an entry
        // such as 99999999999 parse and simply be clamped. The int cast then stays in range,
        // because Math.Min caps the value at confirmCountMax. Example: with confirmCountMax 33 and
        // a unit price of 30, typing 50 rewrites the field to 33, sets confirmCount to 33 and
        // shows a total of 990G.
        confirmCountField.onValueChanged.AddListener((text) =>
        {
            // Empty, non-numeric, zero or negative input blanks the total and greys the confirm
            // button. confirmCount keeps its previous value, but the confirm button's own handler
            // re-parses the field and returns on the same inputs.
            if (Common.IsNullOrWhiteSpace(this.confirmCountField.text) || !long.TryParse(this.confirmCountField.text, out long count) || count <= 0)
            {
                this.priceText.text = string.Empty;
                this.confirmCountDialogBtn.image.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            }
            else
            {
                this.confirmCountDialogBtn.image.color = new Color(1f, 1f, 1f);
                this.confirmCount = (int)Math.Min(count, this.confirmCountMax);
                if (this.confirmCountMax < count)
                {
                    this.confirmCountField.text = this.confirmCountMax.ToString();
                    this.confirmCount = int.Parse(this.confirmCountField.text);
                }
                this.priceText.text = "合計：" + (this.selectItemPrice * this.confirmCount).ToString() + "G";
            }
        });

        //キャラクターのメッセージを設定
        this.standCharacter.messageStartAction = () =>
        {
            // Locks the shop while the character is speaking, so the footer buttons and the header
            // cannot be used mid-message.
            setBtnLock(true);
        };
        this.standCharacter.messageEndAction = () =>
        {
            setBtnLock(false);
        };

        // A returning visitor gets one greeting. A first visit queues an introduction and grants a
        // one-time gift when its balloon closes.
        if (GameManager.Instance.nowData.isVisitedShop)
        {
            setMessage("いらっしゃーい。\nいっぱい買って行ってね♪");
        }
        else
        {
            // Locked up front so nothing can be pressed before the introduction starts; the lock
            // is released when StandCharacter invokes messageEndAction.
            setBtnLock(true);
            this.standCharacter.messageList.Add("いらっしゃーい。\n冒険者さんかな？");
            this.standCharacter.messageList.Add("おお！召喚師さんなんですね！\n色々と置いてるのでゆっくり見て行ってくださいな。");
            this.standCharacter.messageList.Add("回復薬なんかはゴールドでいいんですけど、貴重なアイテムは稀砿石との交換としてますね。");
            this.standCharacter.messageList.Add("あ、異界の装備品に関しては異界の通貨での支払いをお願いしますね！");
            this.standCharacter.messageList.Add("あ、そうだ！\nお近づきの印にこちら貰ってくださいな♪");
            //吹き出し閉じた時のアクション設定
            this.standCharacter.balloonCloseAction = () =>
            {
                //プレゼント
                GameManager.Instance.nowData.isVisitedShop = true;
                // Saving the visited flag here sends later visits down the greeting branch, so
                // this gift handler is never installed again.
                GameManager.Instance.saveGameData();
                GameManager.Instance.addItem(4, 5);
                GameManager.Instance.addItem(7, 2);
                GameManager.Instance.addItem(10, 1);
                GameManager.Instance.showMessageDialog(canvas, this.gameObject, "よろず屋の店主から\n回復アイテムを貰いました。");

                //メッセージを通常のメッセージに戻す
                setMessage();

                //吹き出し閉じた時のアクション設定を通常のアクションに戻す
                this.standCharacter.balloonCloseAction = () =>
                {
                    setMessage();
                };
            };
            this.standCharacter.CharacterBtnAction(0.2f);
        }
    }

    /// <summary>
    /// Picks one of two idle lines with equal chance, because Random.Range with int arguments
    /// excludes the upper bound 2. The line is then queued through the overload below.
    /// </summary>
    void setMessage()
    {
        string message = string.Empty;
        switch (UnityEngine.Random.Range(0, 2))
        {
            case 0:
                message = "仕入れ先はナイショかな♪\nあ、悪いことはしてないよ！";
                break;
            default:
                message = "何をお求めです？";
                break;
        }
        this.setMessage(message);
    }

    /// <summary>
    /// Queues a line and makes the next balloon close queue another random line. The character
    /// therefore keeps cycling idle lines for as long as this balloonCloseAction stays in place;
    /// footerBtnAction5 clears it to stop the cycle while the move menu is open.
    /// </summary>
    void setMessage(string message)
    {
        this.standCharacter.messageList.Add(message);
        this.standCharacter.balloonCloseAction = () =>
        {
            setMessage();
        };
    }

    // Update is called once per frame
    void Update()
    {//マウスをクリックした時
        // Converts the click to world space at depth 5 from the camera so the effect appears in
        // front of it. Clearing before Play restarts the burst instead of layering it on particles
        // that are still alive.
        if (Input.GetMouseButtonDown(0))
        {
            //パーティクルを止める。
            touchEffect.Clear();
            //クリックしたところにパーティクルシステムを移動し
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
            //パーティクルを再生させる。
            touchEffect.Play();
        }
    }

    /// <summary>
    /// The footer handlers hold isBtnLock only around a synchronous call, so it guards only against
    /// re-entry during that call. The dialogs they open set and clear the lock from their own
    /// callbacks.
    /// </summary>
    void footerBtnAction1()
    {
        if (this.isBtnLock == true)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.showBuyNormalItemList();
        this.isBtnLock = false;
    }

    void footerBtnAction2()
    {
        if (this.isBtnLock == true)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.showTradeItemList();
        this.isBtnLock = false;
    }

    void footerBtnAction3()
    {
        if (this.isBtnLock == true)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        // The age and parent confirmations appear only until setIsConfirmIAB(true) is recorded;
        // after that, this button goes straight to the store list.
        if (GameManager.Instance.nowData.isConfirmIAB)
        {
            this.showBuyIABItemList();
        }
        else
        {
            this.showConfirmAdult();
        }
        this.isBtnLock = false;
    }

    void footerBtnAction4()
    {
        if (this.isBtnLock == true)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.showSellItemList();
        this.isBtnLock = false;
    }

    void footerBtnAction5()
    {
        if (this.isBtnLock == true)
        {
            return;
        }
        this.isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        // Opens the move menu from a pooled prefab. Unlike the other footer buttons, the lock
        // stays set until the modal's close callback runs. The character's balloon action is
        // cleared and its queue emptied so no idle line appears behind the menu.
        GameObject prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MoveDialog"), Vector3.zero, Quaternion.identity);
        MoveDialog moveDialogComponent = prefab.GetComponent<MoveDialog>();
        moveDialogComponent.canvas = this.canvas;
        moveDialogComponent.setButtonOnClick(MoveDialog.SceneType.Shop);
        // Clears the shared list before a scene transfer, the same hook the header gets in Start.
        moveDialogComponent.beforeTransferAction = () =>
        {
            this.listDialogComponent.clearListDialog();
        };
        this.standCharacter.balloonCloseAction = null;
        this.standCharacter.clearMessage();
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, prefab, "【移動メニュー】"), () =>
        {
            // Returns the prefab to the pool, unlocks, and restarts the idle-line cycle that was
            // stopped above.
            PrefabManager.Instance.ReleaseGameObject(prefab);
            this.isBtnLock = false;
            this.setMessage();
        });
    }

    /// <summary>
    /// Builds the gold shop list. Each cell is placed at the running height, and the list dialog is
    /// then resized to the total. The height also serves as the empty check: with zero cells it
    /// stays 0, and a message is shown instead of the dialog.
    /// </summary>
    void showBuyNormalItemList()
    {
        //配置できる通常の消費アイテムリストを取得
        List<ItemTable> normalConsumptionItemTableList = ItemTable.getNormalShopItemList();
        float height = 0;
        this.listDialogComponent.clearListDialog();
        foreach (ItemTable item in normalConsumptionItemTableList)
        {
            GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(height);
            ImageTextButtonListCell listCell = cellObj.GetComponent<ImageTextButtonListCell>();
            listCell.initCellParameter(
                        item.id,
                        item.name,
                        item.detail,
                        "価格：" + item.price.ToString() + "G",
                        item.getSprite(),
                        (cell) =>
                        {
                            // Cell handler. It works out how many the player can afford, fills the
                            // shared count dialog, wires its confirm button and shows it.
                            if (isBtnLock == true)
                            {
                                return;
                            }
                            this.isBtnLock = true;
                            ItemTable selectItem = new ItemTable(cell.id);
                            this.selectItemPrice = selectItem.price;
                            // Integer division gives the affordable count: 95G at 30G each gives
                            // 3, while 20G gives 0 and the not-enough-money message. A count above
                            // 999 is capped, so 50000G at 30G gives 1666, shown as 999.
                            this.confirmCountMax = GameManager.Instance.nowData.money / this.selectItemPrice;
                            if (this.confirmCountMax <= 0)
                            {
                                this.isBtnLock = false;
                                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "お金が足りません。");
                                return;
                            }
                            else
                            {
                                if (this.confirmCountMax > 999)
                                {
                                    this.confirmCountMax = 999;
                                }
                            }
                            this.confirmCountItemIcon.sprite = selectItem.getSprite();
                            this.confirmCountItemNameText.text = selectItem.name;
                            this.confirmCountTitleText.text = "購入数";
                            this.confirmCountField.text = "1";
                            this.confirmCount = 1;
                            this.confirmCountText.text = "/ " + this.confirmCountMax.ToString();
                            this.priceText.text = "合計：" + (this.selectItemPrice * this.confirmCount).ToString() + "G";
                            // The same confirm button serves buying and selling, so
                            // RemoveAllListeners is needed; without it, listeners added by earlier
                            // cells would also run on the next press.
                            this.confirmCountDialogBtn.onClick.RemoveAllListeners();
                            this.confirmCountDialogBtnText.text = "購入する";
                            this.confirmCountDialogBtn.onClick.AddListener(() =>
                            {
                                // Re-validated at press time because the field can hold text that
                                // onValueChanged rejected. The charge then uses confirmCount,
                                // which onValueChanged has already clamped.
                                if (Common.IsNullOrWhiteSpace(this.confirmCountField.text) || !int.TryParse(this.confirmCountField.text, out int count) || count <= 0)
                                {
                                    return;
                                }
                                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                                // Closes the topmost modal, which is the count dialog shown below.
                                // Only in its finish callback does it unlock, deduct price times
                                // count, add the items and refresh the header gold.
                                GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                                {
                                    this.isBtnLock = false;
                                    GameManager.Instance.addMoney(-(selectItem.price * this.confirmCount));
                                    GameManager.Instance.addItem(selectItem.id, this.confirmCount);
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "を\n" + this.confirmCount.ToString() + "個購入しました。");
                                    header.setHeaderStatus();
                                });
                            });
                            // Closing the count dialog without buying also clears the lock.
                            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmCountDialog), () =>
                            {
                                this.isBtnLock = false;
                            });
                        }
            );
            height += ((RectTransform)cellObj.transform).sizeDelta.y;
        }
        if (height <= 0)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "購入可能なアイテムがありません。");
        }
        else
        {
            RectTransform t = (RectTransform)this.listDialogComponent.gameObject.transform;
            t.sizeDelta = new Vector3(t.sizeDelta.x, height);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.listDialogComponent.gameObject, "アイテム購入"));
        }
    }

    /// <summary>
    /// Builds the ore exchange list. The first owned TRADE_STONE entry is captured once here and
    /// used for every cell's affordability check. Null means no stone is owned, and every cell then
    /// reports its full price as missing.
    /// </summary>
    void showTradeItemList()
    {
        //持っている稀鉱石アイテムを取得する
        ItemModel tradeItem;
        List<ItemTable> itemTableList = ItemTable.getTradeShopItemList();
        float height = 0;
        this.listDialogComponent.clearListDialog();
        List<ItemModel> haveTradeItemList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.TRADE_STONE);
        if ((haveTradeItemList != null) && (haveTradeItemList.Count > 0))
        {
            tradeItem = haveTradeItemList[0];
        }
        else
        {
            tradeItem = null;
        }
        foreach (ItemTable item in itemTableList)
        {
            GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(height);
            ImageTextButtonListCell listCell = cellObj.GetComponent<ImageTextButtonListCell>();
            bool isDisableColor = false;
            string detail = string.Empty;
            UnityAction<ImageTextButtonListCell> act = null;
            ItemModel equipItem = GameManager.Instance.loadItem(item.id);
            // Items of the five EQUIP_ types that are already owned are shown greyed as obtained,
            // with a null action, so they cannot be exchanged twice. All other items stay
            // available whatever count is held.
            if ((equipItem != null) && (equipItem.haveCount > 0)
                && ((item.type == (int)ItemModel.ITEM_TYPE.EQUIP_ATK) || (item.type == (int)ItemModel.ITEM_TYPE.EQUIP_DEF) || (item.type == (int)ItemModel.ITEM_TYPE.EQUIP_SPD) || (item.type == (int)ItemModel.ITEM_TYPE.EQUIP_MAG) || (item.type == (int)ItemModel.ITEM_TYPE.EQUIP_GOODS)))
            {
                isDisableColor = true;
                detail = "入手済";
            }
            else
            {
                detail = "稀鉱石：" + item.price.ToString() + "個";
                act = (cell) =>
                       {
                           if (isBtnLock == true)
                           {
                               return;
                           }
                           ItemTable selectItem = new ItemTable(cell.id);
                           // Shortfall example: a price of 10 with 3 stones held reports 7
                           // missing. The lock is not taken on either early return.
                           if (tradeItem == null)
                           {
                               GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "稀鉱石が" + selectItem.price.ToString() + "個足りません。");
                               return;
                           }
                           else if (tradeItem.haveCount < selectItem.price)
                           {
                               GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "稀鉱石が" + (selectItem.price - tradeItem.haveCount).ToString() + "個足りません。");
                               return;
                           }
                           else
                           {
                               this.isBtnLock = true;
                               ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("稀鉱石" + selectItem.price.ToString() + "個と\n" + selectItem.name + "を交換しますか？\n\n所持稀鉱石  " + tradeItem.haveCount + "個", "交換する");
                               // Shared by the confirm path and the dialog close callback: it
                               // unlocks and returns the pooled confirm dialog.
                               UnityAction closedAct = () =>
                               {
                                   this.isBtnLock = false;
                                   PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                               };
                               confirmDialog.singleBtn.onClick.AddListener(() =>
                               {
                                   SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                                   GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                                       {
                                           closedAct();
                                           GameManager.Instance.addItem(selectItem.id, 1);
                                           // Adds one of the chosen item and removes price stones
                                           // by passing a negative count for the captured stone
                                           // id.
                                           GameManager.Instance.addItem(tradeItem.id, -selectItem.price);
                                           if ((selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_ATK) || (selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_DEF) || (selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_SPD) || (selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_MAG) || (selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_GOODS))
                                           {
                                               //品物の場合は、ボタンを押す前と見た目を変えて、タップ出来なくもする。
                                               listCell.detail2.text = "入手済";
                                               listCell.disableCellColor(true);
                                               listCell.setCellBtnAction(null);
                                           }
                                           GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "を\n" + "受け取りました。");
                                       });
                               });
                               GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject), closedAct);
                           }
                       };
            }
            listCell.initCellParameter(
                        item.id,
                        item.name,
                        item.detail,
                        detail,
                        item.getSprite(),
                        act,
                        isDisableColor);
            height += ((RectTransform)cellObj.transform).sizeDelta.y;
        }
        // Zero height means the exchange table produced no cells.
        if (height <= 0)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "交換可能なアイテムがありません。");
        }
        else
        {
            RectTransform t = (RectTransform)this.listDialogComponent.gameObject.transform;
            t.sizeDelta = new Vector3(t.sizeDelta.x, height);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.listDialogComponent.gameObject, "鉱石交換"));
        }
    }

    /// <summary>
    /// 課金画面への導入ダイアログ
    /// </summary>
    void showConfirmAdult()
    {
        // First confirmation. The left button answers no and leads to the parent-permission
        // dialog. The right button answers yes, opens the store list and records the confirmation
        // so footerBtnAction3 skips this next time.
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("20歳未満の方が課金アイテムを購入する場合、親権者（お父さんやお母さん）の許可が必要です。\n\nあなたは20歳以上ですか？", "いいえ", "はい");
        // Returns the pooled dialog. It runs both when a button's close finishes and when the
        // modal is closed directly.
        UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        confirmDialog.leftBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                this.showConfirmParent();
            });
        });
        confirmDialog.rightBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                this.showBuyIABItemList();
                GameManager.Instance.setIsConfirmIAB(true);
            });
        });
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject), closedAct);
    }

    /// <summary>
    /// Second confirmation. No shows a reminder message and records nothing, so the next press of
    /// footer button 3 starts again at showConfirmAdult. Yes behaves like the yes branch of
    /// showConfirmAdult.
    /// </summary>
    void showConfirmParent()
    {
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog("必ず親・保護者の許可をもらってから購入して下さい。\n\n許可はもらいましたか？", "いいえ", "はい");
        UnityAction closedAct = () =>
        {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        };
        confirmDialog.leftBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "課金アイテムを購入するときは、親・保護者に許可をもらってから、購入してください。");
            });
        });
        confirmDialog.rightBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
            {
                closedAct();
                this.showBuyIABItemList();
                GameManager.Instance.setIsConfirmIAB(true);
            });
        });
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmDialog.gameObject), closedAct);
    }

    /// <summary>
    /// One-shot handler for the store connection. It unsubscribes itself first, so a later Init
    /// cannot trigger it twice. On success it re-enters showBuyIABItemList, which now takes the
    /// initialised branch. The loading overlay is hidden on both outcomes.
    /// </summary>
    void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        UM_InAppPurchaseManager.OnBillingConnectFinishedAction -= OnBillingConnectFinishedAction;

        if (result.isSuccess)
        {
            Debug.Log("Connected");
            this.showBuyIABItemList();
        }
        else
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "通信エラーが発生しました。\n\n装備品の購入には\nインターネット接続が必要です。");
        }
        stopLoading();
    }
    void showBuyIABItemList()
    {
        // Until the store manager is initialised, nothing is listed: the overlay is shown, and the
        // list is built from OnBillingConnectFinishedAction once the connection result arrives.
        if (SA_Singleton<UM_InAppPurchaseManager>.instance.IsInited == false)
        {
            startLoading();
            UM_InAppPurchaseManager.OnBillingConnectFinishedAction += OnBillingConnectFinishedAction;
            SA_Singleton<UM_InAppPurchaseManager>.instance.Init();
        }
        else
        {
            List<ItemTable> IABItemTableList = ItemTable.getIABShopItemList();
            float height = 0;
            this.listDialogComponent.clearListDialog();
            foreach (ItemTable item in IABItemTableList)
            {
                // A table item gets no cell if no store product matches it, or if its product's
                // description is empty or whitespace.
                UM_InAppProduct product = this.getInAppProduct(item);
                if (product == null || Common.IsNullOrWhiteSpace(product.Description))
                {
                    continue;
                }
                GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(height);
                ImageTextButtonListCell listCell = cellObj.GetComponent<ImageTextButtonListCell>();
                ItemModel iabHaveItem = GameManager.Instance.loadItem(item.id);
                string detail = string.Empty;
                UnityAction<ImageTextButtonListCell> act = null;
                bool isDisableColor;
                // Three cell states. An item owned locally is greyed with no action. An item the
                // store reports as purchased but not owned locally offers a restore that adds one
                // copy without charging. Otherwise the localized store price is shown with a
                // purchase action.
                if ((iabHaveItem != null) && (iabHaveItem.haveCount > 0))
                {
                    detail = "購入済";
                    isDisableColor = true;
                }
                else if (SA_Singleton<UM_InAppPurchaseManager>.instance.IsProductPurchased(item.productId))
                {
                    isDisableColor = false;
                    detail = "購入済(復元)";
                    act = (cell) =>
                    {
                        startLoading();
                        // Closes the topmost modal, the list this cell sits in, before applying
                        // the restore.
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                        {
                            ItemTable selectItem = new ItemTable(cell.id);
                            GameManager.Instance.addItem(selectItem.id, 1);
                            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "\nを復元しました。");
                            stopLoading();
                        });
                    };
                }
                else
                {
                    isDisableColor = false;
                    detail = "価格：" + product.LocalizedPrice;
                    act = (cell) =>
                    {
                        startLoading();
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                        {
                            ItemTable selectItem = new ItemTable(cell.id);
                            UM_InAppProduct selectProduct = this.getInAppProduct(selectItem);
                            // Built for each purchase and stored in the field. When it fires, it
                            // detaches itself and waits 0.3 seconds, then adds the item or shows
                            // the failure message, and hides the overlay either way.
                            this.OnPurchaseFlowFinishedAction = (result) =>
                            {
                                UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction -= this.OnPurchaseFlowFinishedAction;
                                GameManager.Instance.DelayAction(0.3f, () =>
                                {
                                    if (result.isSuccess)
                                    {
                                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                                        GameManager.Instance.addItem(selectItem.id, 1);
                                        GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "\nを購入しました。");
                                    }
                                    else
                                    {
                                        GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "アイテムを購入できませんでした。");
                                    }
                                    stopLoading();
                                });
                            };
                            UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction += this.OnPurchaseFlowFinishedAction;
                            // Uses the product looked up again from the cell id. The overlay stays
                            // up until the flow-finished event arrives.
                            SA_Singleton<UM_InAppPurchaseManager>.instance.Purchase(selectProduct.id);
                        });
                    };
                }
                listCell.initCellParameter(
                    item.id,
                    item.name,
                    item.detail,
                    detail,
                    item.getSprite(),
                    act,
                    isDisableColor);
                height += ((RectTransform)cellObj.transform).sizeDelta.y;
            }
            // Height stays 0 when every table entry was skipped for lacking a store product.
            if (height <= 0)
            {
                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "購入可能なアイテムがありません。");
            }
            else
            {
                RectTransform t = (RectTransform)this.listDialogComponent.gameObject.transform;
                t.sizeDelta = new Vector3(t.sizeDelta.x, height);
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.listDialogComponent.gameObject, "装備品購入"));
            }
        }
    }

    /// <summary>
    /// Linear search of the manager's product list by productId; returns the first match, or null
    /// if none matches.
    /// </summary>
    UM_InAppProduct getInAppProduct(ItemTable item)
    {
        foreach (UM_InAppProduct product in SA_Singleton<UM_InAppPurchaseManager>.instance.InAppProducts)
        {
            if (item.productId == product.id)
            {
                return product;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the sell list from owned sellable items. Unlike the buy list, it checks for an empty
    /// source list before clearing the shared list dialog. Cells carry the ItemModel id, which the
    /// handler reloads to read the current count.
    /// </summary>
    void showSellItemList()
    {
        float height = 0f;
        List<ItemModel> sellModelList = ItemModel.getSellItemList();
        if ((sellModelList == null) || (sellModelList.Count <= 0))
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "売却可能なアイテムを\n持っていません。");
            return;
        }
        this.listDialogComponent.clearListDialog();
        foreach (ItemModel model in sellModelList)
        {
            GameObject cellObj = this.listDialogComponent.addImageTextButtonListCell(height);
            ImageTextButtonListCell listCell = cellObj.GetComponent<ImageTextButtonListCell>();
            ItemTable item = model.getTable();
            listCell.initCellParameter(
                        model.id,
                        item.name,
                        item.detail,
                        "価格：" + item.sellPrice.ToString() + "G",
                        item.getSprite(),
                        (cell) =>
                        {
                            if (isBtnLock == true)
                            {
                                return;
                            }
                            this.isBtnLock = true;
                            ItemModel selectModel = GameManager.Instance.loadItem(cell.id);
                            ItemTable selectItem = selectModel.getTable();
                            // The maximum is the owned count, with no 999 cap. For example,
                            // holding 12 allows selling 1 to 12, for at most 12 times sellPrice.
                            this.confirmCountMax = selectModel.haveCount;
                            this.confirmCountItemIcon.sprite = selectItem.getSprite();
                            this.confirmCountItemNameText.text = selectItem.name;
                            this.confirmCountTitleText.text = "売却数";
                            this.confirmCountField.text = "1";
                            this.confirmCount = 1;
                            this.selectItemPrice = selectItem.sellPrice;
                            this.confirmCountText.text = "/ " + this.confirmCountMax.ToString();
                            this.priceText.text = "合計：" + (this.selectItemPrice * this.confirmCount).ToString() + "G";
                            this.confirmCountDialogBtn.onClick.RemoveAllListeners();
                            this.confirmCountDialogBtnText.text = "売却する";
                            this.confirmCountDialogBtn.onClick.AddListener(() =>
                            {
                                if (Common.IsNullOrWhiteSpace(this.confirmCountField.text) || !int.TryParse(this.confirmCountField.text, out int count) || count <= 0)
                                {
                                    return;
                                }
                                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                                // Calls disShow on the topmost modal, the count dialog. Once that
                                // finishes, it calls disShow on the topmost modal again, the sell
                                // list beneath it. Only then do the gold and the item count
                                // change.
                                GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                                {
                                    GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() =>
                                    {
                                        this.isBtnLock = false;
                                        // Pays sellPrice times the clamped count and removes that
                                        // many by passing a negative count.
                                        GameManager.Instance.addMoney((selectItem.sellPrice * confirmCount));
                                        GameManager.Instance.addItem(selectModel.id, -this.confirmCount);
                                        GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "を\n" + this.confirmCount.ToString() + "個売却しました。");
                                        header.setHeaderStatus();
                                    });
                                });
                            });
                            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, confirmCountDialog), () =>
                            {
                                this.isBtnLock = false;
                            });
                        }
            );
            height += ((RectTransform)cellObj.transform).sizeDelta.y;
        }
        // Only reached with at least one sellable item, so this path makes no zero-height check.
        RectTransform t = (RectTransform)this.listDialogComponent.gameObject.transform;
        t.sizeDelta = new Vector3(t.sizeDelta.x, height);
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.listDialogComponent.gameObject, "【売却アイテム】"));
    }

    /// <summary>
    /// startLoading and stopLoading pair the loadingLock object with GameManager's indicator. Each
    /// store path that starts loading stops it again in its own callback.
    /// </summary>
    void startLoading()
    {
        this.loadingLock.gameObject.SetActive(true);
        GameManager.Instance.startLoadingIndicator();
    }

    void stopLoading()
    {
        this.loadingLock.gameObject.SetActive(false);
        GameManager.Instance.stopLoadingIndicator();
    }

    /// <summary>
    /// Sets the shared lock and passes it on to the header. Footer buttons are dimmed to 40%
    /// opacity while locked and restored to full opacity when released. Only the image colour
    /// changes, so presses still reach the handlers, which rely on isBtnLock to ignore them.
    /// </summary>
    public void setBtnLock(bool isBtnLock)
    {
        this.isBtnLock = isBtnLock;
        this.header.setBtnLock(isBtnLock);
        if (this.isBtnLock == true)
        {
            this.footerBtn1.image.color = new Color(1f, 1f, 1f, 0.4f);
            this.footerBtn2.image.color = new Color(1f, 1f, 1f, 0.4f);
            this.footerBtn3.image.color = new Color(1f, 1f, 1f, 0.4f);
            this.footerBtn4.image.color = new Color(1f, 1f, 1f, 0.4f);
            this.footerBtn5.image.color = new Color(1f, 1f, 1f, 0.4f);
        }
        else
        {
            this.footerBtn1.image.color = new Color(1f, 1f, 1f, 1f);
            this.footerBtn2.image.color = new Color(1f, 1f, 1f, 1f);
            this.footerBtn3.image.color = new Color(1f, 1f, 1f, 1f);
            this.footerBtn4.image.color = new Color(1f, 1f, 1f, 1f);
            this.footerBtn5.image.color = new Color(1f, 1f, 1f, 1f);
        }
    }
}

/*
 * Top bar showing money, the partner's name with its condition, a level/HP/MP line, and a menu
 * button. A menu tap, unless blocked by setBtnLock, takes a MenuDialog from PrefabManager and
 * hands it this canvas and the before-transfer callback. It then wraps the MenuDialog in a modal
 * dialog and releases it back to PrefabManager when that dialog closes. The text changes only when
 * setHeaderStatus is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Header : MonoBehaviour
{

    // 所持金
    public Text money;

    // デミ名
    public Text demiName;

    // ステータス系
    public Text status;

    // メニューボタン
    public Button menuBtn;

    // キャンバス
    public GameObject canvas;

    #region フィールド
    /// <summary>
    /// While true, menu taps are ignored; it is set through setBtnLock, which also dims the button.
    /// </summary>
    private bool isBtnLock = false;
    /// <summary>
    /// メニューから画面遷移する前に実行する処理
    /// </summary>
    public UnityAction beforeTransferAction;
    #endregion

    void Start()
    {
        // メニューボタンタップ
        menuBtn.onClick.AddListener(() =>
        {
            // ボタンロックされていない場合
            if (!isBtnLock)
            { 
				SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
				var prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MenuDialog"),
                    Vector3.zero, Quaternion.identity);
                var scr = prefab.GetComponent<MenuDialog>();
                scr.setMovieBtnAction();
                scr.canvas = this.canvas;
                // The callback is passed through so the menu can run it before moving to another
                // screen.
                scr.beforeTransferAction = beforeTransferAction;
				var dialog = GameManager.Instance.createModalDialog(canvas, null, prefab, string.Empty);
                scr.dialog = dialog;
                dialog.closedAction = () =>
                {
                    // The loading lock is moved back under the prefab before release, so it goes
                    // back together with the prefab.
                    scr.loadingLock.transform.SetParent(prefab.transform);
                    PrefabManager.Instance.ReleaseGameObject(prefab);
                };
                dialog.show();
            }
        });
    }
    /// <summary>
    /// ヘッダーのステータスの表示を最新のものに書き換える(所持金、ステータスetc)
    /// </summary>
    public void setHeaderStatus()
    {
        // Refreshes the header using the partner loaded from GameManager.
        setHeaderStatus(GameManager.Instance.loadPartner());
    }

    public void setHeaderStatus(CharacterModel partner)
    {
        money.text = "所持金 " + GameManager.Instance.nowData.money + "G";

        var conditionText = string.Empty;
        // Trip state takes precedence over condition, as in getConditionName, and only the
        // non-trip label is colored.
        if (partner.tripEndTime != null)
        {
            if (partner.isRestTrip)
            {
                conditionText = "   <size=26>[状態 : 治療中]</size>";
            }
            else
            {
                conditionText = "   <size=26>[状態 : 遠征中]</size>";
            }
        }
        else
        {
            conditionText = "   <size=26><color=" + Common.getConditionColorHex(partner) + ">[状態 : " +
                Common.getConditionName(partner) + "]</color></size>";
        }

        demiName.text = partner.demiName + conditionText;
        status.text = "Lv " + partner.level + "  HP " + partner.hp + "/" + partner.maxHp + "  MP " + partner.mp
            + "/" + partner.maxMp;
    }

    public void setBtnLock(bool isBtnLock)
    {
        this.isBtnLock = isBtnLock;
        if (this.isBtnLock)
        {
            // Alpha 0.4 dims the button while it is locked, and 1.0 restores it.
            menuBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
        }
        else
        {
            menuBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }
}

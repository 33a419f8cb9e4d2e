/*
 * Opens and closes a modal panel by growing or shrinking its background height over several
 * frames. show() measures the content, picks a target height, starts at 20 units and sets the OPEN
 * state. Update() then advances dialogAnimation until the target is reached and showedAction runs.
 * disShow() sets the CLOSE state. When shrinking finishes, the content panel is moved back to
 * rootObject, the dialog is returned to the pool, it is removed from GameManager's list, and
 * closedAction runs after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ModalDialog : MonoBehaviour
{
    private enum ANIMATION_STATUS
    {
        NONE,
        OPEN,
        CLOSE
    }

    /// <summary>
    /// Each frame changes the height by targetDialogHeight / 7. For a target of 700 the step is
    /// 100: opening goes 20, 120 … 620 and then snaps to 700; closing goes 700, 600 … 100 and then
    /// finishes because 100 − 100 ≤ 20.
    /// </summary>
    private const float ANIMATION_FRAME = 7f;

    public GameObject dialogBG;
    public GameObject dialogContents;
    public GameObject scrollPanel;
    public GameObject rootObject;
    public GameObject mainContentsPanel;
    public ScrollRect scrollRect;
    public Button closeBtn;
    public Text titleText;

    /// <summary>
    /// Stays zero until the first show(), which copies the prefab's background size into it.
    /// </summary>
    private Vector2 defaultDialogBGSize = Vector2.zero;
    private RectTransform dialogBGRect;
    private ANIMATION_STATUS animeState;

    public UnityAction showedAction;
    public UnityAction closeBtnAction;
    public UnityAction closedAction;

    /// <summary>
    /// Set by show() and used as the per-frame step base for both opening and closing.
    /// </summary>
    private float targetDialogHeight;
    
    // Use this for initialization
	void Start ()
    {
    }
	
    // Update is called once per frame
    void Update ()
    {
        if (this.animeState != ANIMATION_STATUS.NONE)
        {
            this.dialogAnimation();
        }
    }

    // 各状況に応じて、ダイアログのアニメーション操作
    private void dialogAnimation()
    {
        float nowSize_y = this.dialogBGRect.sizeDelta.y;

        switch(this.animeState)
        {
            // モーダルオープン
            case ANIMATION_STATUS.OPEN:
                // Ends when one more step would reach the target, then snaps to the exact
                // height.
                if (nowSize_y + (targetDialogHeight / ANIMATION_FRAME) >= targetDialogHeight)
                {
                    // 終了
                    this.animeState = ANIMATION_STATUS.NONE;
                    this.dialogBGRect.sizeDelta = new Vector2(this.dialogBGRect.sizeDelta.x, targetDialogHeight);
                    this.mainContentsPanel.transform.SetParent(this.scrollPanel.transform);
                    this.mainContentsPanel.transform.localPosition = new Vector3(0, 0, 0);
                    this.mainContentsPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                    this.mainContentsPanel.transform.localScale = new Vector3(1, 1, 1);
                    if (this.showedAction != null) GameManager.Instance.DelayAction(0.1f, this.showedAction);
                }
                else
                {
                    // 拡大
                    this.dialogBGRect.sizeDelta = new Vector2(this.dialogBGRect.sizeDelta.x, nowSize_y + (targetDialogHeight / ANIMATION_FRAME));
                }
                break;

            // モーダルクローズ
            case ANIMATION_STATUS.CLOSE:
                // Stops when one more step would reach the 20 unit starting height that show()
                // uses, rather than shrinking to zero.
                if (nowSize_y - (targetDialogHeight / ANIMATION_FRAME) <= 20)
                {
                    // 終了
                    this.animeState = ANIMATION_STATUS.NONE;
                    if (this.mainContentsPanel != null
                        && this.rootObject != null)
                        this.mainContentsPanel.transform.SetParent(this.rootObject.transform);
                    // The content panel has already been moved under rootObject, so it is not
                    // released to the pool together with this dialog.
                    PrefabManager.Instance.ReleaseGameObject(this.gameObject);
                    GameManager.Instance.removeDialogList();
                    // closedAction runs 0.1 seconds later through GameManager. showedAction is
                    // cleared so a pooled reuse does not run it again.
                    if (this.closedAction != null) GameManager.Instance.DelayAction(0.1f, this.closedAction);
                    this.showedAction = null;
                }
                else
                {
                    // 縮小
                    this.dialogBGRect.sizeDelta = new Vector2(this.dialogBGRect.sizeDelta.x, nowSize_y - (targetDialogHeight/ ANIMATION_FRAME));
                }
                break;

            // 通常
            case ANIMATION_STATUS.NONE:
            default:
                break;
        }
    }

    public void show()
    {
        this.dialogBGRect = this.dialogBG.transform.GetComponent<RectTransform>();
        RectTransform contentsRect = this.dialogContents.transform.GetComponent<RectTransform>();
        RectTransform scrollPanelRect = this.scrollPanel.transform.GetComponent<RectTransform>();

        // 初期サイズを保持する
        if (this.defaultDialogBGSize.Equals(Vector2.zero))
        {
            // Saved only once, because the animation changes sizeDelta. Reading it on a later
            // show() of a pooled dialog would pick up a shrunken height.
            this.defaultDialogBGSize = this.dialogBGRect.sizeDelta;
        }

        this.scrollRect.enabled = true;
        this.titleText.gameObject.SetActive(false);

        // ボタンのアクションをNULLに初期化
        this.closeBtn.onClick.RemoveAllListeners();
        
        // スクロールエリア開始位置を調整
        float titleSizeY = 0;
        // When a title is shown, the scroll area is moved down by the title's height so the two do
        // not overlap.
        if (!string.IsNullOrEmpty(this.titleText.text))
        {
            this.titleText.gameObject.SetActive(true);
            titleSizeY = this.titleText.rectTransform.sizeDelta.y;
            scrollPanelRect.anchoredPosition = new Vector2(0, titleSizeY * -1);
        }
        else
        {
            scrollPanelRect.anchoredPosition = new Vector2(0, 0);
        }

        // 表示すべきサイズを計算する（スクロール不要なダイアログのサイズ）
        float add_y = this.mainContentsPanel.transform.GetComponent<RectTransform>().sizeDelta.y - (this.defaultDialogBGSize.y + contentsRect.sizeDelta.y - titleSizeY);
        if (add_y < 0)
        {
            this.targetDialogHeight = this.defaultDialogBGSize.y + add_y;
        }
        else
        {
            this.targetDialogHeight = this.defaultDialogBGSize.y;
        }
        scrollPanelRect.sizeDelta = new Vector2(0, -titleSizeY);

        this.dialogBGRect.sizeDelta = new Vector2(this.defaultDialogBGSize.x, 20);
        // Sets the vertical anchored position to half the final height, so the expanding
        // background lines up with the size it will end at.
        this.dialogBGRect.anchoredPosition = new Vector2(0, this.targetDialogHeight/2);

        this.mainContentsPanel.transform.SetParent(this.scrollPanel.transform);
        this.mainContentsPanel.transform.localPosition = new Vector3(0, 0, 0);
        this.mainContentsPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        this.mainContentsPanel.transform.localScale = new Vector3(1, 1, 1);

        this.animeState = ANIMATION_STATUS.OPEN;
        if (this.closeBtnAction != null)
        {
            this.closeBtn.onClick.AddListener(() =>
            {
                // Clicks are ignored while an open or close animation is running.
                if (this.animeState != ANIMATION_STATUS.NONE) return;
                this.closeBtnAction();
            });
        }
        else
        {
            this.closeBtn.onClick.AddListener(() =>
            {
                if (this.animeState != ANIMATION_STATUS.NONE) return;
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
                this.disShow();
            });
        }
    }

    public void disShow()
    {
        this.animeState = ANIMATION_STATUS.CLOSE;
        this.scrollRect.StopMovement();
        // Stops and disables scrolling so the content cannot move while the panel shrinks. show()
        // turns scrolling back on.
        this.scrollRect.enabled = false;
    }

    public void disShow(UnityAction closedAction)
    {
        // This action is kept on the dialog and run by dialogAnimation once the close finishes.
        this.closedAction = closedAction;
        this.disShow();
    }
}

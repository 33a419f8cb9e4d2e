/*
 * Sets up one reusable list row holding an image, a title, two detail texts and a button, and can
 * wipe it back to a blank state. Every initCellParameter overload fills in defaults and passes the
 * call on until it reaches the six-argument overload that takes a Sprite and isDisable, which does
 * the real work. Overloads that take an id store it first; the others leave the current id as it
 * is. A string imagePath is turned into a Sprite with Resources.Load. clear() and the full
 * initializer undo each other, which lets one pooled cell be filled, cleared and filled again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ImageTextButtonListCell : MonoBehaviour
{
    public int id;
    public Image image;
    public Text title;

    public HyphenationJpn detail;
    public Text detail2;
    public Button cellBtn;

	// Use this for initialization
	void Start ()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
	}

    /// <summary>
    /// Stores the id and passes an empty detail2. The button handler receives this cell, so it can
    /// read the id from it.
    /// </summary>
    public void initCellParameter(int id, string title, string detail, string imagePath, UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        this.id = id;
        initCellParameter(title, detail, string.Empty, imagePath, cellBtnAction);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, string imagePath, UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        this.id = id;
        initCellParameter(title, detail, detail2, Resources.Load<Sprite>(imagePath), cellBtnAction);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, Sprite sprite, UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        this.id = id;
        initCellParameter(title, detail, detail2, sprite, cellBtnAction);
    }

    // isDisableを追加した版
    public void initCellParameter(int id, string title, string detail, string detail2, string imagePath, UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable)
    {
        this.id = id;
        initCellParameter(title, detail, detail2, Resources.Load<Sprite>(imagePath), cellBtnAction, isDisable);
    }

    public void initCellParameter(int id, string title, string detail, string detail2, Sprite sprite, UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable)
    {
        this.id = id;
        initCellParameter(title, detail, detail2, sprite, cellBtnAction, isDisable);
    }

    /// <summary>
    /// Overloads without an id set detail2 to an empty string and isDisable to false when the
    /// caller leaves them out.
    /// </summary>
    public void initCellParameter(string title, string detail, string imagePath, UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        initCellParameter(title, detail, string.Empty, imagePath, cellBtnAction);
    }

    public void initCellParameter(string title, string detail, string detail2, string imagePath, UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        initCellParameter(title, detail, detail2, imagePath, cellBtnAction, false);
    }

    public void initCellParameter(string title, string detail, string detail2, Sprite sprite, UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        initCellParameter(title, detail, detail2, sprite, cellBtnAction, false);
    }

    // isDisableを追加した版
    public void initCellParameter(string title, string detail, string detail2, string imagePath, UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable)
    {
        initCellParameter(title, detail, detail2, Resources.Load<Sprite>(imagePath), cellBtnAction, isDisable);
    }

    // isDisableを追加した版
    public void initCellParameter(string title, string detail, string detail2, Sprite sprite, UnityAction<ImageTextButtonListCell> cellBtnAction, bool isDisable)
    {
        // Sets the tint before the listener. The listener is added whatever isDisable is, so a
        // disabled-looking cell still runs cellBtnAction when clicked.
        disableCellColor(isDisable);
        setCellBtnAction(cellBtnAction);
        this.title.text = title;
        this.detail.SetText(detail);
        this.detail2.text = detail2;
        this.image.sprite = sprite;
        // Sets alpha back to 1 because clear() leaves the image fully transparent.
        this.image.color = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// Only changes the button's ColorBlock tint. It does not touch whether the button can be
    /// clicked. When disabled, every state uses black at 0.2 alpha, a constant dim overlay. When
    /// enabled, the button is invisible except for black at 0.15 alpha while pressed.
    /// </summary>
    public void disableCellColor(bool isDisable)
    {
        ColorBlock cb;

        // ColorBlock is a struct, so the copy is changed here and assigned back to the button at
        // the end.
        cb = this.cellBtn.colors;
        if (isDisable)
        {
            cb.normalColor = new Color(0f, 0f, 0f, 0.2f);
            cb.highlightedColor = new Color(0f, 0f, 0f, 0.2f);
            cb.pressedColor = new Color(0f, 0f, 0f, 0.2f);
            cb.disabledColor = new Color(0f, 0f, 0f, 0.2f);
        }
        else
        {
            cb.normalColor = new Color(0f, 0f, 0f, 0f);
            cb.highlightedColor = new Color(0f, 0f, 0f, 0f);
            cb.pressedColor = new Color(0f, 0f, 0f, 0.15f);
            cb.disabledColor = new Color(0f, 0f, 0f, 0f);
        }
        this.cellBtn.colors = cb;

        return;
    }

    public void setCellBtnAction(UnityAction<ImageTextButtonListCell> cellBtnAction)
    {
        // Clears listeners first so a pooled or re-initialised cell does not also fire the handler
        // from an earlier use. A null action leaves the button with no listener.
        this.cellBtn.onClick.RemoveAllListeners();
        if (cellBtnAction != null)
        {
            this.cellBtn.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                // Passes this cell to the handler so one shared handler can tell which row was
                // clicked.
                cellBtnAction(this);
            });
        }
    }

    public void clear()
    {
        this.cellBtn.onClick.RemoveAllListeners();
        this.title.text = string.Empty;
        this.detail.SetText(string.Empty);
        this.detail2.text = string.Empty;
        this.image.sprite = null;
        // Sets alpha to 0 together with a null sprite so an empty cell shows nothing instead of a
        // blank white box.
        this.image.color = new Color(1f, 1f, 1f, 0f);
    }

}

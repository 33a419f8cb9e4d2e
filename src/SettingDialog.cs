/*
 * Binds the settings dialog's controls to GameManager: Start loads each stored value into its
 * control, then attaches a listener that saves changes. A display-quality change is applied under
 * an opaque black lock button laid over the canvas, which is taken away half a second later.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 設定ダイアログ
/// </summary>
public class SettingDialog : MonoBehaviour {

    public Toggle soundSettingToggle;                   // サウンド設定
    public Dropdown displayQualitySettingDropDown;      // 画面品質設定
    public Toggle tripNotifySettingToggle;              // 帰還通知
    public Toggle restNotifySettingToggle;              // 治療終了通知
    public Button lockButton;
    public GameObject canvas;

	void Start () {

        // Each control is set from the stored value before its listener is added, so the Unity
        // onValueChanged raised by that first assignment does not write the setting back.
        this.soundSettingToggle.isOn = GameManager.Instance.SoundSetting();

        this.soundSettingToggle.onValueChanged.AddListener((bool value) => {
            GameManager.Instance.setSoundSetting(value);
        });

        this.displayQualitySettingDropDown.value = GameManager.Instance.DisplayQualitySetting();

        this.displayQualitySettingDropDown.onValueChanged.AddListener((int value) => {

            // About 0.1 s after the change the lock is shown and the quality applied; 0.5 s later
            // the lock is removed.
            GameManager.Instance.DelayAction(0.1f, () => {
                this.setLockButtonActive(true);
                GameManager.Instance.setDisplayQualitySetting(value);
                GameManager.Instance.DelayAction(0.5f, () => {
                    this.setLockButtonActive(false);
                });
            });
        });

        this.tripNotifySettingToggle.isOn = GameManager.Instance.TripNotifySetting();

        this.tripNotifySettingToggle.onValueChanged.AddListener((bool value) => {
            GameManager.Instance.setTripNotifySetting(value);
        });

        this.restNotifySettingToggle.isOn = GameManager.Instance.RestNotifySetting();

        this.restNotifySettingToggle.onValueChanged.AddListener((bool value) => {
            GameManager.Instance.setRestNotifySetting(value);
        });
    }

    private void setLockButtonActive(bool flag) {

        if (flag) {
            // While shown, the button sits under canvas with a zero size delta and position, so it
            // matches its anchors. It is opaque black and last among siblings, so it draws over
            // the rest. When hidden it returns under this dialog.
            this.lockButton.transform.SetParent(canvas.transform);

            RectTransform transform = (RectTransform)this.lockButton.transform;
            transform.sizeDelta = new Vector2(0, 0);
            transform.anchoredPosition = new Vector2(0, 0);

            this.lockButton.gameObject.SetActive(true);
            this.lockButton.image.color = new Color(0, 0, 0, 1);
            this.lockButton.gameObject.transform.SetAsLastSibling();

        } else {
            this.lockButton.gameObject.SetActive(false);
            this.lockButton.transform.SetParent(this.gameObject.transform);
        }
    }
}

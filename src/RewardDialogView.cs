/*
 * Fills the reward dialog's label and image through init; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 報酬ダイアログ
/// </summary>
public class RewardDialogView : MonoBehaviour {

    public Text text;
    public UnityEngine.UI.Image image;
	
	void Start () {
	}
	
	void Update () {
	
	}

    public void init(string text, Sprite sprite) {
        this.text.text = text;
        this.image.sprite = sprite;
    }
}

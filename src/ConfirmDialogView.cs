using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds references to the message and to either one button or a left/right pair. It sets no
/// text or listeners itself.
/// </summary>
public class ConfirmDialogView : MonoBehaviour {
    // メッセージ
    public HyphenationJpn messageText;
    // 単一ボタン
    public Button singleBtn;
    // 単一ボタンテキスト
    public Text singleBtnText;
    // 左ボタン
    public Button leftBtn;
    // 左ボタンテキスト
    public Text leftBtnText;
    // 右ボタン
    public Button rightBtn;
    // 右ボタンテキスト
    public Text rightBtnText;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

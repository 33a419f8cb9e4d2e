/*
 * Debug panel whose buttons are wired in Start to GameManager calls. The close button destroys the
 * dialog. The other buttons add items or money, or give the partner the experience it needs for
 * its next level. The item and money buttons act only when current save data exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DebugDialog : MonoBehaviour
{

    // ログ文字列
    public Text debugLog;

    // 閉じるボタン
    public Button closeBtn;

    // デバッグ文字列を消すボタン
    public Button disableDebugBtn;

    // 交換石生成ボタン
    public Button tradeStoneBtn;

    // パートナーレベルアップボタン
    public Button lvUpBtn;

    // 金追加ボタン
    public Button goldBtn;

    // 召喚の護符アイテム追加ボタン
    public Button summonScrollBtn;

    void Start()
    {
        closeBtn.onClick.AddListener(() =>
        {
            // Destroys the whole dialog object, and its button listeners go with it.
            Destroy(gameObject);
        });

        tradeStoneBtn.onClick.AddListener(() =>
        {
            var gameData = GameManager.Instance.nowData;
            if (gameData != null)
            {
                GameManager.Instance.addItem(48, 1);
            }
        });

        lvUpBtn.onClick.AddListener(() =>
        {
            CharacterModel chara = GameManager.Instance.loadPartner();
            if (chara != null)
            {
                // Grants exactly the experience the partner reports as still needed for its next
                // level.
                chara.addExp(chara.nextLevelExp);
            }
        });

        goldBtn.onClick.AddListener(() =>
        {
            var gameData = GameManager.Instance.nowData;
            if (gameData != null)
            {
                GameManager.Instance.addMoney(10000);
            }
        });

        summonScrollBtn.onClick.AddListener(() =>
        {
            var gameData = GameManager.Instance.nowData;
            if (gameData != null)
            {
                // Each press adds one of each of these three item ids.
                GameManager.Instance.addItem(1, 1);
                GameManager.Instance.addItem(2, 1);
                GameManager.Instance.addItem(3, 1);
            }
        });
        
    }

    void Update()
    {
    }
}

/*
 * Shows a portrait with a speech balloon and steps through queued lines, consuming messageList
 * from the front. isTalking marks a conversation in progress, so the start and end actions fire
 * once per conversation. clearMessage ends a conversation at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 立ち絵のキャラクター。タップ（またはCharacterBtnAction）ごとにmessageListの次のセリフを吹き出しに出す。
/// 最初のセリフでmessageStartAction、最後のセリフの後に吹き出しを閉じてmessageEndAction、balloonCloseActionを呼ぶ。
/// </summary>
public class StandCharacter : MonoBehaviour
{
	public Image charaImage;
	public Button characterBtn;
	public GameObject balloon;
	public HyphenationJpn messageText;

	public List<string> messageList = new List<string>();

	// 吹き出しが閉じた時のアクション
	public UnityAction balloonCloseAction;
	// セリフ開始時のアクション
	public UnityAction messageStartAction;
	// セリフ終了時のアクション
	public UnityAction messageEndAction;
	// falseなら最後のセリフの後も吹き出しを残す
	public bool autoClearFlag = true;

	// 会話中かどうか
	private bool isTalking = false;

	void Start()
	{
		characterBtn.onClick.AddListener(CharacterBtnAction);
	}

	public void setCharaImage(Sprite sprite)
	{
		charaImage.sprite = sprite;
		// Hidden when null, since a UI Image without a sprite draws a plain rectangle.
		charaImage.enabled = sprite != null;
	}

	/// <summary>
	/// 次のセリフを表示する。残りがなければ吹き出しを閉じる。
	/// </summary>
	public void CharacterBtnAction()
	{
		// Ending needs one call more than there are lines. With two lines, the first call opens
		// the balloon and shows line one, the second shows line two, and the third closes.
		if (messageList.Count > 0)
		{
			if (!isTalking)
			{
				isTalking = true;
				balloon.SetActive(true);
				if (messageStartAction != null)
				{
					messageStartAction();
				}
			}
			messageText.SetText(messageList[0]);
			messageList.RemoveAt(0);
			return;
		}

		// Taps after the end do nothing, so the end actions do not fire twice.
		if (!isTalking)
		{
			return;
		}
		isTalking = false;
		if (autoClearFlag)
		{
			closeBalloon();
		}
		if (messageEndAction != null)
		{
			messageEndAction();
		}
		if (balloonCloseAction != null)
		{
			balloonCloseAction();
		}
	}

	/// <summary>
	/// 指定秒数後に次のセリフを表示する
	/// </summary>
	public void CharacterBtnAction(float delay)
	{
		// The line never shows if this object is deactivated before the delay ends, since
		// deactivation stops its coroutines.
		StartCoroutine(delayCharacterBtnAction(delay));
	}

	private IEnumerator delayCharacterBtnAction(float delay)
	{
		yield return new WaitForSeconds(delay);
		CharacterBtnAction();
	}

	/// <summary>
	/// セリフを全て消して吹き出しを閉じる
	/// </summary>
	public void clearMessage()
	{
		messageList.Clear();
		closeBalloon();
		if (isTalking)
		{
			isTalking = false;
			if (messageEndAction != null)
			{
				messageEndAction();
			}
		}
		if (balloonCloseAction != null)
		{
			balloonCloseAction();
		}
	}

	/// <summary>
	/// 残りのセリフがないかどうか
	/// </summary>
	public bool isMessageStrEmpty()
	{
		return messageList.Count == 0;
	}

	private void closeBalloon()
	{
		messageText.SetText(string.Empty);
		balloon.SetActive(false);
	}
}

/*
 * Runs the title screen. On the first launch of the app it loads prefabs and applies the saved
 * sound, display-quality and notification settings. Update then steps through startAnimeState: it
 * fades out the lock overlay, fades in the title and buttons, and from then on plays a particle
 * burst wherever the screen is tapped. Each button opens a modal dialog through GameManager. Start
 * and data-delete fill the shared listDialog with one row per save slot, 1 to 3. The flags
 * isFading and isBtnLock are shared by every handler, which returns at once while either one is
 * set.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;

/// <summary>
/// スタートシーン画面
/// </summary>
public class StartScene : MonoBehaviour {

	/// <summary>
	/// メニュー画像アニメーションインターバル1
	/// </summary>
	private const float MENU_IMAGE_ANIMATION_INTERVAL1 = 4.0f;

	/// <summary>
	/// メニュー画像アニメーションインターバル2
	/// </summary>
	private const float MENU_IMAGE_ANIMATION_INTERVAL2 = 0.5f;

	/// <summary>
	/// スタートアニメーションのステータス
	/// </summary>
	private enum START_ANIME : int {

		/// <summary>
		/// 開始前
		/// </summary>
		PRE_START = 0,

		/// <summary>
		/// FadeIn中
		/// </summary>
		FADEIN = 1,

		/// <summary>
		/// ストップ中
		/// </summary>
		STOP = 2
	}

	/// <summary>
	/// タッチエフェクト用ParticleSystem
	/// </summary>
	public ParticleSystem touchEffect;

	/// <summary>
	/// キャンバスゲームオブジェクト
	/// </summary>
	public GameObject canvas;

	/// <summary>
	/// リストダイアログ
	/// </summary>
	public ListDialog listDialog;

	/// <summary>
	/// 背景イメージ
	/// </summary>
	public Image backGround;

	/// <summary>
	/// ロックボタン
	/// </summary>
	public Button lockButton;

	/// <summary>
	/// タイトル
	/// </summary>
	public Image title;

	/// <summary>
	/// スタートテキスト
	/// </summary>
	public Text startText;

	/// <summary>
	/// スタートボタン
	/// </summary>
	public Button startBtn;

	/// <summary>
	/// メニューボタン
	/// </summary>
	public Button menuBtn;

	/// <summary>
	/// アニメーション指定時間
	/// </summary>
	private float delayAnimeTime;

	/// <summary>
	/// アニメーションのイメージ
	/// </summary>
	private int animeImageState;

	/// <summary>
	/// FadeIO中かどうかのフラグ
	/// </summary>
	private bool isFading;

	/// <summary>
	/// ボタンロック情報
	/// </summary>
	private bool isBtnLock;

	/// <summary>
	/// メニューダイアログ
	/// </summary>
	public GameObject menuDialog;

	/// <summary>
	/// セッティングボタン
	/// </summary>
	public Button settingBtn;

	/// <summary>
	/// クレジットボタン
	/// </summary>
	public Button creditBtn;

	/// <summary>
	/// 特定商取引ボタン
	/// </summary>
	public Button lawBtn;

	/// <summary>
	/// データ削除ボタン
	/// </summary>
	public Button deleteDataBtn;

	/// <summary>
	/// クレジットダイアログ
	/// </summary>
	public GameObject creditDialog;

	/// <summary>
	/// 特定商取引ダイアログ
	/// </summary>
	public GameObject lawDialog;

	/// <summary>
	/// ロード用ロックボタン
	/// </summary>
	public Button loadingLock;

	/// <summary>
	/// 課金処理終了アクション
	/// </summary>
	private Action<UM_PurchaseResult> OnPurchaseFlowFinishedAction;

	/// <summary>
	/// スタートアニメーションのステータス
	/// </summary>
	private START_ANIME startAnimeState = START_ANIME.STOP;

	/// <summary>
	/// スタート処理
	/// </summary>
	void Start () {

		// 端末による動作差異防止対策として、
		// アプリケーションのフレーム数を設定する
		Application.targetFrameRate = 60;

		// 広告準備
		UnityEngine.Advertisements.Advertisement.Initialize ("YOUR_UNITY_ADS_GAME_ID");

		// 初回起動処理
		if (!GameManager.Instance.isStartGame) {

			// The flag is set before the one-time setup below. When this scene is loaded again,
			// the setup is skipped and the else branch makes the lock overlay transparent at once.
			GameManager.Instance.isStartGame = true;

			// 各種Prefabロード処理
			PrefabManager.Instance.preLoad ();

			// 保存された音量設定を反映
			GameManager.Instance.setSoundSetting ();

			// 画面画質を反映
			GameManager.Instance.setDisplayQualitySetting ();

			// トリップ通知設定を反映
			GameManager.Instance.setTripNotifySetting ();

			// 休憩終了通知設定を反映
			GameManager.Instance.setRestNotifySetting ();

		} else {

			// ロックボタンを非表示
			lockButton.image.color = new Color (0.0f, 0.0f, 0.0f, 0.0f);
		}

		// 開始前
		startAnimeState = START_ANIME.PRE_START;

		// ボタンの処理を登録
		startBtn.onClick.AddListener (startAction);

		// Purchasing is initialised only when it is not yet inited, so coming back to this scene
		// does not run Init again.
		if (!SA_Singleton<UM_InAppPurchaseManager>.instance.IsInited) {
			// 初期化 課金処理
			SA_Singleton<UM_InAppPurchaseManager>.instance.Init ();
		}

		// ボタンの処理を登録
		menuBtn.onClick.AddListener (menuAction);

		// ボタンの処理を登録
		settingBtn.onClick.AddListener (settingBtnAction);

		// ボタンの処理を登録
		creditBtn.onClick.AddListener (creditAction);

		// ボタンの処理を登録
		lawBtn.onClick.AddListener (lawAction);

		// ボタンの処理を登録
		deleteDataBtn.onClick.AddListener (deleteDataAction);
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	void Update () {

		// Nothing moves while the splash screen shows, so the fade does not start behind it.
		if (Application.isShowingSplashScreen) {
			return;
		}

		// The states only move forward: PRE_START, then FADEIN, then STOP. Start sets PRE_START,
		// and STOP is also set when a slot's dungeon is entered.
		switch (startAnimeState) {

		// Each frame lowers the overlay's alpha by 0.02. At the 60 fps target set in Start, an
		// alpha of 1.0 takes about 50 frames, a little under a second. After a repeat visit the
		// alpha is already 0, so this state passes to FADEIN on the first frame.
		case START_ANIME.PRE_START:

			// ロックボタンが非表示になったら表示
			if (lockButton.image.color.a <= 0) {

				// BGM ランダム再生
				SoundManager.Instance.startBGM (SoundManager.Instance.getSceneBGM ("StartScene"));

				// The scene BGM starts only once, at the moment the overlay reaches alpha 0 or
				// below.
				startAnimeState = START_ANIME.FADEIN;

			} else {

				// だんだん非表示にしていく
				lockButton.image.color = new Color (0.0f, 0.0f, 0.0f, lockButton.image.color.a - 0.02f);
			}

			break;

		// Only menuBtn's alpha decides when the fade-in ends. The start button, title and start
		// text rise by the same 0.02 each frame, alongside it.
		case START_ANIME.FADEIN:

			// だんだんメニューとボタンを表示する
			if (menuBtn.image.color.a >= 1.0f) {

				// ロックボタンを非表示
				lockButton.gameObject.SetActive (false);

				// ストップ中
				startAnimeState = START_ANIME.STOP;

			} else {

				// だんだん表示していく
				menuBtn.image.color = new Color (1.0f, 1.0f, 1.0f, menuBtn.image.color.a + 0.02f);
				// The buttons get a white RGB each frame, while the title and start text keep
				// their own RGB and change only their alpha.
				startBtn.image.color = new Color (1.0f, 1.0f, 1.0f, startBtn.image.color.a + 0.02f);
				title.color = new Color (title.color.r, title.color.g, title.color.b, title.color.a + 0.02f);
				startText.color = new Color (startText.color.r, startText.color.g, startText.color.b, startText.color.a + 0.02f);
			}

			break;

		// Taps are handled here only after the fade-in has finished.
		case START_ANIME.STOP:

			// タッチされたら
			if (Input.GetMouseButtonDown (0)) {
				
				// Clear drops any particles still alive, so each tap shows a single fresh burst at
				// the new spot.
				touchEffect.Clear ();
				// A z of 5 puts the effect 5 world units in front of the main camera at the tapped
				// screen point.
				touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 5.0f));
				touchEffect.Play ();
			}

			break;
		}
	}

	void OnGUI () {
	}

	/// <summary>
	/// スタートボタンアクション
	/// </summary>
	private void startAction () {

		// フェード中、ボタンロック中なら何もしない
		if (isFading || isBtnLock) {
			return;
		}

		// The lock stays set only while the list is built and the dialog is created. Those calls
		// run in order within this method, so the lock is cleared again at its end.
		isBtnLock = true;

		// サウンド
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// ダイアログ初期化
		listDialog.clearListDialog ();

		// offsetY adds up the heights of the cells placed so far, and each new cell is placed at
		// that offset. With cells 100 high, the cells go at 0, 100 and 200, and the dialog becomes
		// 300 high.
		float offsetY = 0.0f;
		var listCell = listDialog.addImageTextButtonListCell (offsetY);
		var imageTextButtonListCell = listCell.GetComponent <ImageTextButtonListCell> ();

		// 1番目のセーブ
		GameDataModel gameData1 = GameManager.Instance.loadGameData (1);

		// A slot counts as played only when it loads and has a partnerId above 0. Otherwise it
		// gets a blank row with a question-mark image. That row still calls gameStart, which
		// creates new data for the slot.
		if (gameData1 != null && gameData1.partnerId > 0) {

			CharacterModel partner1 = GameManager.Instance.loadPartner ();

			// The label shows the partner's level and the member count of that slot. The icon path
			// is the partner table's image name with "_icon" appended.
			imageTextButtonListCell.initCellParameter (1, partner1.demiName, "   Lv  " + partner1.level + "\n   召喚数  " + gameData1.memberDict.Count + "体", "セーブデータ1", GameManager.Instance.loadPartner ().getTable ().image + "_icon", gameStart);

		} else {

			imageTextButtonListCell.initCellParameter (1, string.Empty, string.Empty, "セーブデータ1", "image/mark_question", gameStart);
		}

		// The height is read from the cell just added, so cells of different heights still stack
		// without overlap.
		offsetY += listCell.transform.GetComponent <RectTransform> ().sizeDelta.y;

		listCell = listDialog.addImageTextButtonListCell (offsetY);
		imageTextButtonListCell = listCell.GetComponent <ImageTextButtonListCell> ();

		// 2番目のセーブ
		GameDataModel gameData2 = GameManager.Instance.loadGameData (2);

		if (gameData2 != null && gameData2.partnerId > 0) {

			CharacterModel partner2 = GameManager.Instance.loadPartner ();

			imageTextButtonListCell.initCellParameter (2, partner2.demiName, "   Lv  " + partner2.level + "\n   召喚数  " + gameData2.memberDict.Count + "体", "セーブデータ2", GameManager.Instance.loadPartner ().getTable ().image + "_icon", gameStart);

		} else {

			imageTextButtonListCell.initCellParameter (2, string.Empty, string.Empty, "セーブデータ2", "image/mark_question", gameStart);
		}

		offsetY += listCell.transform.GetComponent <RectTransform> ().sizeDelta.y;

		listCell = listDialog.addImageTextButtonListCell (offsetY);
		imageTextButtonListCell = listCell.GetComponent <ImageTextButtonListCell> ();

		// 3番目のセーブ
		GameDataModel gameData3 = GameManager.Instance.loadGameData (3);

		if (gameData3 != null && gameData3.partnerId > 0) {

			CharacterModel partner3 = GameManager.Instance.loadPartner ();

			imageTextButtonListCell.initCellParameter (3, partner3.demiName, "   Lv  " + partner3.level + "\n   召喚数  " + gameData3.memberDict.Count + "体", "セーブデータ3", GameManager.Instance.loadPartner ().getTable ().image + "_icon", gameStart);

		} else {

			imageTextButtonListCell.initCellParameter (3, string.Empty, string.Empty, "セーブデータ3", "image/mark_question", gameStart);
		}

		offsetY += listCell.transform.GetComponent <RectTransform> ().sizeDelta.y;

		RectTransform listDialogrectTransform = listDialog.GetComponent <RectTransform> ();
		// The dialog's height is set to the summed height of its three cells, and its width is
		// kept as it was.
		listDialogrectTransform.sizeDelta = new Vector3 (listDialogrectTransform.sizeDelta.x, offsetY);

		// モーダルダイアログを生成しダイアログ表示の親を設定
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, listDialog.gameObject, "セーブデータ"));

		// Clearing the lock here lets the buttons respond again while the save dialog is open.
		isBtnLock = false;
	}

	/// <summary>
	/// ゲーム起動
	/// </summary>
	/// <param name="cell">セーブデータId格納セル</param>
	private void gameStart (ImageTextButtonListCell cell) {

		// isFading is set as soon as a slot is chosen and is not reset anywhere in this file, so
		// every button handler ignores taps from here on.
		isFading = true;

		// ゲームデータ新規作成
		GameDataModel gameData = GameManager.Instance.loadGameData (cell.id);

		// A missing slot, or one without a partner, is initialised before the scene change is
		// chosen.
		if (gameData == null || gameData.partnerId <= 0) {

			// After this call the slot counts as new data. The callback below sends data with no
			// partner to SummonScene.
			GameManager.Instance.initGameData (cell.id);
		}

		// モーダルダイアログ非表示
		GameManager.Instance.modalDialogList [GameManager.Instance.modalDialogList.Count - 1].disShow (() => {
			// ダイアログ初期化
			listDialog.clearListDialog ();

			// パートナーのいない新規データ
			if (GameManager.Instance.nowData.partnerId == 0) {

				// ガチャ画面へ遷移
				SceneManager.Instance.transfer (canvas, "SummonScene", "2DFantasyArt/background/background_29");

				// The return stops a new game from also checking for dungeon data.
				return;
			}

			// ダンジョンデータがあれば
			DungeonDataModel dungeonData = GameManager.Instance.loadDungeonData ();

			// Saved dungeon data takes priority over the office scene, so a run that was in
			// progress resumes in its dungeon.
			if (dungeonData != null) {
				// ステータス
				startAnimeState = START_ANIME.STOP;
				// ダンジョン移行
				SceneManager.Instance.transferDungeon (canvas, new DungeonTable (dungeonData.dungeonId));

			} else {

				// オフィス（炎呪の時計塔）へ遷移
				SceneManager.Instance.transfer (canvas, "OfficeScene", "2DFantasyArt/background/background_12");
			}
		});
	}

	/// <summary>
	/// メニューボタンアクション
	/// </summary>
	private void menuAction () {

		// フェード中、ボタンロック中なら何もしない
		if (isFading || isBtnLock) {
			return;
		}

		// The menu dialog is created and shown within this method, so the lock only covers these
		// few lines.
		isBtnLock = true;

		// サウンド
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// モーダルダイアログを生成
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, menuDialog, ""));

		isBtnLock = false;
	}

	/// <summary>
	/// セッティングボタンアクション
	/// </summary>
	private void settingBtnAction () {

		// フェード中、ボタンロック中なら何もしない
		if (this.isFading || this.isBtnLock) {
			return;
		}

		// Unlike the other dialogs, this lock is cleared only by closedAct when the settings
		// dialog closes. Until then, the other buttons stay blocked.
		isBtnLock = true;

		// サウンド
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// Prefab生成
		GameObject prefab = PrefabManager.Instance.GetGameObject ((GameObject)Resources.Load ("Prefabs/GameSettingDialog"), Vector3.zero, Quaternion.identity);
		// The dialog comes from PrefabManager rather than Instantiate. closedAct hands it back
		// with ReleaseGameObject, and it is created with a null parent.
		SettingDialog dialog = prefab.GetComponent <SettingDialog> ();

		// キャンバス設定ゲームオブジェクト
		dialog.canvas = canvas;

		// モーダルダイアログ非表示時のイベント登録
		UnityAction closedAct = () => {

			// ボタンロック中を解除
			isBtnLock = false;

			// プレハブを開放
			PrefabManager.Instance.ReleaseGameObject (prefab);
		};

		// モーダルダイアログを生成
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, null, prefab, "ゲーム設定"), closedAct);
	}

	/// <summary>
	/// クレジットアクション
	/// </summary>
	private void creditAction () {

		// フェード中、ボタンロック中なら何もしない
		if (isFading || isBtnLock) {
			return;
		}

		// The credit dialog is a GameObject already set up on this scene, shown inside a modal
		// with a title.
		isBtnLock = true;

		// サウンド
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// モーダルダイアログを生成
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, creditDialog, "ゲームクレジット"));

		isBtnLock = false;
	}

	/// <summary>
	/// 特定商取引アクション
	/// </summary>
	private void lawAction () {

		// フェード中、ボタンロック中なら何もしない
		if (isFading || isBtnLock) {
			return;
		}

		// The legal-notice dialog follows the same lock, sound and modal steps as the credit
		// dialog.
		isBtnLock = true;

		// サウンド
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// モーダルダイアログを生成
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, lawDialog, "特定商取引法に基づく表記"));

		isBtnLock = false;
	}

	/// <summary>
	/// データ削除アクション
	/// </summary>
	private void deleteDataAction () {

		// フェード中、ボタンロック中なら何もしない
		if (isFading || isBtnLock) {
			return;
		}

		// The list is built the same way as in startAction, but played slots call delete instead
		// of gameStart.
		isBtnLock = true;

		// サウンド
		SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

		// ダイアログ初期化
		listDialog.clearListDialog ();

		float offsetY = 0.0f;
		var listCell = listDialog.addImageTextButtonListCell (offsetY);
		var imageTextButtonListCell = listCell.GetComponent <ImageTextButtonListCell> ();

		// 1番目のセーブ
		GameDataModel gameData1 = GameManager.Instance.loadGameData (1);

		if (gameData1 != null && gameData1.partnerId > 0) {

			CharacterModel partner1 = GameManager.Instance.loadPartner ();

			imageTextButtonListCell.initCellParameter (1, partner1.demiName, "   Lv  " + partner1.level + "\n   召喚数  " + gameData1.memberDict.Count + "体", "セーブデータ1", GameManager.Instance.loadPartner ().getTable ().image + "_icon", delete);

		} else {

			// An empty slot gets no callback, so choosing it has nothing to delete.
			imageTextButtonListCell.initCellParameter (1, string.Empty, string.Empty, "セーブデータ1", "image/mark_question", null, true);
		}

		offsetY += listCell.transform.GetComponent <RectTransform> ().sizeDelta.y;

		listCell = listDialog.addImageTextButtonListCell (offsetY);
		imageTextButtonListCell = listCell.GetComponent <ImageTextButtonListCell> ();

		// 2番目のセーブ
		GameDataModel gameData2 = GameManager.Instance.loadGameData (2);

		if (gameData2 != null && gameData2.partnerId > 0) {

			CharacterModel partner2 = GameManager.Instance.loadPartner ();

			imageTextButtonListCell.initCellParameter (2, partner2.demiName, "   Lv  " + partner2.level + "\n   召喚数  " + gameData2.memberDict.Count + "体", "セーブデータ2", GameManager.Instance.loadPartner ().getTable ().image + "_icon", delete);

		} else {

			imageTextButtonListCell.initCellParameter (2, string.Empty, string.Empty, "セーブデータ2", "image/mark_question", null, true);
		}

		offsetY += listCell.transform.GetComponent <RectTransform> ().sizeDelta.y;

		listCell = listDialog.addImageTextButtonListCell (offsetY);
		imageTextButtonListCell = listCell.GetComponent <ImageTextButtonListCell> ();

		// 3番目のセーブ
		GameDataModel gameData3 = GameManager.Instance.loadGameData (3);

		if (gameData3 != null && gameData3.partnerId > 0) {

			CharacterModel partner3 = GameManager.Instance.loadPartner ();

			imageTextButtonListCell.initCellParameter (3, partner3.demiName, "   Lv  " + partner3.level + "\n   召喚数  " + gameData3.memberDict.Count + "体", "セーブデータ3", GameManager.Instance.loadPartner ().getTable ().image + "_icon", delete);

		} else {

			imageTextButtonListCell.initCellParameter (3, string.Empty, string.Empty, "セーブデータ3", "image/mark_question", null, true);
		}

		offsetY += listCell.transform.GetComponent <RectTransform> ().sizeDelta.y;

		RectTransform listDialogrectTransform = listDialog.GetComponent <RectTransform> ();
		// The height is the sum of the three cell heights, as in startAction.
		listDialogrectTransform.sizeDelta = new Vector3 (listDialogrectTransform.sizeDelta.x, offsetY);

		// モーダルダイアログを生成し、親に設定
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, gameObject, listDialog.gameObject, "セーブデータ"));

		// The lock is cleared here so that delete can run. delete returns early while isBtnLock is
		// set.
		isBtnLock = false;
	}

	/// <summary>
	/// セーブデータの削除
	/// </summary>
	/// <param name="cell">ImageTextButtonListCell</param>
	private void delete (ImageTextButtonListCell cell) {

		// フェード中、ボタンロック中なら何もしない
		if (isFading || isBtnLock) {
			return;
		}

		// This lock stays set until closedAct runs. closedAct is also handed to showDialog as the
		// action for when the confirm modal closes.
		isBtnLock = true;

		// 確認ダイアログ
		var dialog = GameManager.Instance.createConfirmDialog ("セーブデータ" + cell.id.ToString () + "を削除します。\n削除したデータは復旧できません。\n本当によろしいですか？", "削除する");

		// モーダルダイアログ非表示時の登録アクション
		UnityAction closedAct = () => {
			
			// ボタンロック解除
			isBtnLock = false;

			// プレハブを開放
			PrefabManager.Instance.ReleaseGameObject (dialog.gameObject);
		};

		// コンフィームOKボタンの押下アクション
		dialog.singleBtn.onClick.AddListener (() => {

			// サウンド
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");

			// モーダルダイアログ非表示
			GameManager.Instance.modalDialogList [GameManager.Instance.modalDialogList.Count - 1].disShow (() => {

				// モーダルダイアログ非表示
				GameManager.Instance.modalDialogList [GameManager.Instance.modalDialogList.Count - 1].disShow (() => {

					// ボタンロック中を解除
					closedAct ();

					// 削除
					GameManager.Instance.deleteGameData (cell.id);

					// The order is: close the confirm modal (the last in modalDialogList), then
					// close the save list under it, then unlock, delete the slot and report it.
					// The slot number from the cell is used in both the prompt and this message.
					GameManager.Instance.showMessageDialog (canvas, gameObject, "セーブデータ" + cell.id.ToString () + "を削除しました。");
				});
			});
		});

		// モーダルダイアログを生成し、親を設定
		GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, gameObject, dialog.gameObject, null), closedAct);
	}

	/// <summary>
	/// ローディング開始
	/// </summary>
	private void startLoading() {

		// 全画面ロック
		loadingLock.transform.SetAsLastSibling();
		// SetAsLastSibling draws the overlay after its siblings, so it covers them and catches
		// taps while the indicator runs.
		loadingLock.gameObject.SetActive(true);

		// インジケータ表示
		GameManager.Instance.startLoadingIndicator();
	}
	
	/// <summary>
	/// ローディング完了
	/// </summary>
	private void stopLoading() {
		
		// 全画面ロック解除
		loadingLock.gameObject.SetActive(false);

		// インジケータ非表示
		GameManager.Instance.stopLoadingIndicator();
	}
}

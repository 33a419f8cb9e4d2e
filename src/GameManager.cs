/*
 * Keeps one game manager alive across scenes that owns the current save slot's data and stores
 * settings and save slots in PlayerPrefs as base64 text of binary-serialized objects. Nearly every
 * mutator changes nowData and then calls saveGameData, so loadGameData or initGameData must run
 * first. It also builds pooled modal dialogs: showDialog pushes each one onto modalDialogList, and
 * disShowDialog closes the top entry. For network time, a worker thread and a polling coroutine
 * share udpClient and dateTimeTemp; the worker clears udpClient when it is done.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// 複数育成用のGameManager
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Maximum number of send/receive attempts in RequestUTCDateTime; each caught exception uses up
	/// one attempt.
	/// </summary>
	private const int RETRY_CNT = 3; // リトライ回数

	// 時刻を問い合わせるNTPサーバー
	public string ntpServerName = "ntp.jst.mfeed.ad.jp";

	/// <summary>
	/// Cached singleton, filled lazily by the Instance getter.
	/// </summary>
	private static GameManager instance;
	/// <summary>
	/// Data of the active save slot; null until loadGameData or initGameData sets it.
	/// </summary>
	public GameDataModel nowData = null;
	public bool isStartGame;
	/// <summary>
	/// Stack of shown modal dialogs; the last element is the topmost one.
	/// </summary>
	public List<ModalDialog> modalDialogList = new List<ModalDialog>();

	/// <summary>
	/// Native screen size, captured on the first quality change so every ratio is applied to the
	/// original size rather than to an already reduced one.
	/// </summary>
	private int defaultScreenWidth;
	private int defaultScreenHeight;

	/// <summary>
	/// Worker running RequestUTCDateTime; it is non-null while a time request is pending.
	/// </summary>
	private Thread dateTimeThread = null;
	/// <summary>
	/// Result written by the worker and read by WaitForRequest; it stays null when every attempt
	/// fails.
	/// </summary>
	private DateTime? dateTimeTemp = null;
	/// <summary>
	/// Also serves as the in-flight flag: the worker closes it and sets it to null when it
	/// finishes, which ends the wait in WaitForRequest.
	/// </summary>
	private UdpClient udpClient = null;

	// Singletonはアクセサから実態をnewして取得することしかできない。
	// MonoBehaviourはnewしちゃだめなので対応策としてFindObjectを代わりに使っている。

	public static GameManager Instance
	{
		get
		{
			if (null == instance)
			{
				// Finds an active GameManager in the loaded scenes. The first time it is found,
				// nowData is cleared, so save data has to be loaded again after that.
				instance = (GameManager)FindObjectOfType(typeof(GameManager));
				if (null == instance)
				{
					Debug.Log(" GameManager Instance Error ");
				}
				else
				{
					instance.nowData = null;
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		// Includes this object when it carries the tag, so a second copy (for example, from
		// reloading the scene that holds one) destroys itself and the first copy survives scene
		// loads.
		GameObject[] obj = GameObject.FindGameObjectsWithTag("GameManager");  
		if ( 1 < obj.Length )
		{
			// 削除
			Destroy( gameObject );
		}
		else
		{
			// 削除しない
			DontDestroyOnLoad( gameObject );
		}
	}

	// Use this for initialization
	void Start()
	{
		// ローカル通知を受け取る
		SA_Singleton<UM_NotificationController>.instance.OnNotificationReceived += OnLocalNotificationReceived;
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Serializes into memory with BinaryFormatter, then base64-encodes the bytes so they fit in a
	/// PlayerPrefs string. It returns false only when PlayerPrefs throws. It does not flush to
	/// disk, so callers follow it with PlayerPrefs.Save.
	/// </summary>
	private bool dataSave<T>(string prefKey, T serializableObject)
	{
		MemoryStream memoryStream = new MemoryStream ();
		BinaryFormatter binaryFormatter = new BinaryFormatter ();

		// シリアライズ
		binaryFormatter.Serialize (memoryStream, serializableObject);
		// シリアライズしたバイト配列を base64 でエンコード
		string postString = Convert.ToBase64String (memoryStream.ToArray ());

		// セーブ
		try
		{
			PlayerPrefs.SetString (prefKey, postString);
		}
		catch (PlayerPrefsException)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A missing key yields default(T): false for bool, 0 for int, and null for reference types.
	/// The cast throws if the stored object is of another type.
	/// </summary>
	private T dataLoad<T>(string prefKey)
	{
		if (!PlayerPrefs.HasKey (prefKey))
		{
			return default(T);
		}
		BinaryFormatter binaryFormatter = new BinaryFormatter ();
		// デシリアライズ
		string loadString = PlayerPrefs.GetString (prefKey);
		// デコード
		MemoryStream memoryStream = new MemoryStream (Convert.FromBase64String (loadString));
		// シリアライズされたクラスを復元して暗黙的に格納
		T serializableObject = (T)binaryFormatter.Deserialize (memoryStream);
		return serializableObject;
	}

	public bool SoundSetting()
	{
		// Returns false when the setting has never been saved.
		return dataLoad<bool>("SoundSetting");
	}

	/// <summary>
	/// Re-applies the stored value, or true on first run, and writes it back so the key exists
	/// afterwards.
	/// </summary>
	public void setSoundSetting()
	{
		if (!PlayerPrefs.HasKey("SoundSetting"))
		{
			setSoundSetting(true);
			return;
		}
		setSoundSetting(dataLoad<bool>("SoundSetting"));
	}

	public void setSoundSetting(bool value)
	{
		dataSave<bool>("SoundSetting", value);
		PlayerPrefs.Save();

		// Background music and sound effects are always muted or unmuted together.
		if (value)
		{
			SoundManager.Instance.bgm.mute = false;
			SoundManager.Instance.se.mute = false;
		}
		else
		{
			SoundManager.Instance.bgm.mute = true;
			SoundManager.Instance.se.mute = true;
		}
	}

	public int DisplayQualitySetting()
	{
		// Returns 0 (full resolution) when the setting has never been saved.
		return dataLoad<int>("DisplayQualitySetting");
	}

	public void setDisplayQualitySetting()
	{
		if (!PlayerPrefs.HasKey("DisplayQualitySetting"))
		{
			setDisplayQualitySetting(0);
			return;
		}
		setDisplayQualitySetting(dataLoad<int>("DisplayQualitySetting"));
	}

	public void setDisplayQualitySetting(int value)
	{
		dataSave<int>("DisplayQualitySetting", value);
		PlayerPrefs.Save();

		// Zero means the native size has not been captured yet, so it is recorded once before any
		// reduction.
		if (defaultScreenWidth == 0)
		{
			defaultScreenWidth = Screen.width;
			defaultScreenHeight = Screen.height;
		}

		float ratio = 1f;
		int width = defaultScreenWidth;
		int height = defaultScreenHeight;

		// Level 0 keeps full size, 1 gives 80%, 2 gives 60% and 3 gives 40%; any other value falls
		// through with ratio 1. Example: 1080x1920 at level 2 becomes 648x1152 after truncation.
		switch (value)
		{
			case 0:
			break;

			case 1:
			ratio = 0.8f;
			break;

			case 2:
			ratio = 0.6f;
			break;

			case 3:
			ratio = 0.4f;
			break;
		}

		width = (int)(width * ratio);
		height = (int)(height * ratio);
		// Sets fullscreen with a requested refresh rate of 15.
		Screen.SetResolution(width, height, true, 15);
	}

	public bool TripNotifySetting()
	{
		// Reading returns false when absent, while setTripNotifySetting() stores true as the
		// first-run default.
		return dataLoad<bool>("TripNotifySetting");
	}

	public void setTripNotifySetting()
	{
		if (!PlayerPrefs.HasKey("TripNotifySetting"))
		{
			setTripNotifySetting(true);
			return;
		}
		// Re-applies the stored value, or true on first run, so the key exists afterwards.
		setTripNotifySetting(dataLoad<bool>("TripNotifySetting"));
	}

	public void setTripNotifySetting(bool value)
	{
		dataSave<bool>("TripNotifySetting", value);
		PlayerPrefs.Save();
	}

	public bool RestNotifySetting()
	{
		// Reading returns false when absent, while setRestNotifySetting() stores true as the
		// first-run default.
		return dataLoad<bool>("RestNotifySetting");
	}

	public void setRestNotifySetting()
	{
		if (!PlayerPrefs.HasKey("RestNotifySetting"))
		{
			setRestNotifySetting(true);
			return;
		}
		// Re-applies the stored value, or true on first run, so the key exists afterwards.
		setRestNotifySetting(dataLoad<bool>("RestNotifySetting"));
	}

	public void setRestNotifySetting(bool value)
	{
		dataSave<bool>("RestNotifySetting", value);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// ゲームデータ初期化
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void initGameData(int id)
	{
		// A new slot starts with one each of items 1, 2 and 3. Each addItem already saves, and the
		// final save writes the finished state.
		nowData = new GameDataModel(id);
		addItem(1, 1);
		addItem(2, 1);
		addItem(3, 1);
		saveGameData();
	}

	/// <summary>
	/// ゲームデータ削除
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void deleteGameData(int id)
	{
		// Removes the slot's key and then re-initializes it, so the slot exists again at once with
		// fresh data in nowData.
		PlayerPrefs.DeleteKey("SaveData" + id);
		PlayerPrefs.Save();

		initGameData(id);
	}

	/// <summary>
	/// ゲームデータ保存
	/// </summary>
	public void saveGameData()
	{
		// The key is "SaveData" followed by the slot id; for example, slot 2 is stored under
		// "SaveData2".
		dataSave<GameDataModel>("SaveData" + nowData.id, nowData);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// ゲームデータ読込み
	/// </summary>
	public GameDataModel loadGameData(int id)
	{
		// When the slot is absent, nowData becomes null and null is returned; callers can use this
		// to decide whether to call initGameData.
		if (!PlayerPrefs.HasKey("SaveData" + id))
		{
			nowData = null;
		}
		else
		{
			nowData = dataLoad<GameDataModel>("SaveData" + id);
		}
		return nowData;
	}

	/// <summary>
	/// パートナー設定
	/// </summary>
	/// <param name="newPartner">New partner.</param>
	public void setPartner(CharacterModel newPartner)
	{
		nowData.partnerId = newPartner.id;
		saveGameData();
	}

	/// <summary>
	/// お金を増減
	/// </summary>
	/// <param name="money">Money.</param>
	public void addMoney(int money)
	{
		// The result is clamped to the range 0..999999. Example: 999500 + 1000 becomes 999999, and
		// 100 - 300 becomes 0.
		nowData.money += money;
		// MAXを越えない
		if (nowData.money > 999999) {
			nowData.money = 999999;
		}

		// 最少値を超えない
		if (nowData.money < 0)
		{
			nowData.money = 0;
		}

		saveGameData();
	}

	/// <summary>
	///  IAB課金確認の設定を行う
	/// </summary>
	public void setIsConfirmIAB(bool isConfirmIAB)
	{
		nowData.isConfirmIAB = isConfirmIAB;
		saveGameData();
	}

	/// <summary>
	/// 討伐クエストリスト再生成
	/// </summary>
	/// <param name="refreshDate">Refresh date.</param>
	public void refreshKillQuestList(DateTime refreshDate)
	{
		// Walks dungeon rows in table order, adding each dungeon's monsters, and stops after the
		// first dungeon whose boss has not been killed; that dungeon's monsters are still
		// included. Five quests with slots 0 to 4 are then drawn from this pool.
		nowData.killQuestRefreshDate = refreshDate; 
		nowData.killQuestList = new List<KillQuestModel>();  
		// 倒したいモンスターリスト作成
		List<int> monsterIdList = new List<int>(); 
		// 倒していないモンスターのダンジョン内の敵をリストに入れていく
		var listDungeonTable = SQLiteManager.Instance.getDataTable("dungeon");
		DungeonTable dungeonTable = null;
		foreach(DataRow data in listDungeonTable.Rows)
		{
			dungeonTable = new DungeonTable(data);
			monsterIdList.AddRange(dungeonTable.monsterList);
			if (!GameManager.Instance.existKilledMonster(dungeonTable.bossId))
			{
				break;
			}
		}

		// Integer Random.Range excludes its upper bound, so for a non-empty list the pick is a
		// valid position. List.Remove drops the first entry equal to the picked id, so the next
		// draw comes from the remaining entries.
		int index = monsterIdList[UnityEngine.Random.Range(0, monsterIdList.Count)];
		monsterIdList.Remove(index); 
		nowData.killQuestList.Add(new KillQuestModel(0, index));
		index = monsterIdList[UnityEngine.Random.Range(0, monsterIdList.Count)];
		monsterIdList.Remove(index);  
		nowData.killQuestList.Add(new KillQuestModel(1, index));
		index = monsterIdList[UnityEngine.Random.Range(0, monsterIdList.Count)];
		monsterIdList.Remove(index); 
		nowData.killQuestList.Add(new KillQuestModel(2, index));
		index = monsterIdList[UnityEngine.Random.Range(0, monsterIdList.Count)];
		monsterIdList.Remove(index); 
		nowData.killQuestList.Add(new KillQuestModel(3, index));
		index = monsterIdList[UnityEngine.Random.Range(0, monsterIdList.Count)];
		// This fifth pick is the last one, so nothing is removed after it.
		nowData.killQuestList.Add(new KillQuestModel(4, index));

		saveGameData();
	}

	public void setMember(CharacterModel member)
	{
		// Inserts a member or replaces an existing one with the same id.
		if (nowData.memberDict.ContainsKey(member.id))
		{
			nowData.memberDict[member.id] = member;
		}
		else
		{
			nowData.memberDict.Add(member.id, member);
		}

		saveGameData();
	}

	/// <summary>
	/// パーティーメンバーに追加
	/// </summary>
	/// <param name="charaId">Chara identifier.</param>
	public CharacterModel addMember(int charaId)
	{
		// An already owned character is returned unchanged; otherwise a default CharacterModel is
		// created and stored.
		CharacterModel chara = loadMember(charaId);
		if (chara != null)
		{
			return chara;
		}
		chara = new CharacterModel(charaId);
		setMember(chara);
		saveGameData();

		return chara;
	}

	/// <summary>
	/// パートナーの名前を変更する
	/// </summary>
	public void changePartnerName(string newName)
	{
		// The partner is edited in place inside memberDict, so saving writes the new name. It
		// requires partnerId to refer to an existing member.
		CharacterModel partner = loadPartner();
		partner.demiName = newName;
		saveGameData();
	}

	public CharacterModel loadPartner()
	{
		return loadMember(nowData.partnerId);
	}

	public CharacterModel loadMember(int id)
	{
		// Returns null for an id that is not owned.
		if (!nowData.memberDict.ContainsKey(id))
		{
			return null;
		}

		return nowData.memberDict[id];
	}

	public bool existMember(int charaId)
	{
		return loadMember(charaId) != null;
	}

	// 仲魔を召喚する
	public CharacterModel summon(ItemTable item)
	{
		// The summoned character is chosen from the item's type. If it is already owned, addMember
		// returns the existing member instead of resetting it.
		CharacterTable tmpChara = SQLiteManager.Instance.getSummonCharacter(item.type);
		CharacterModel chara = addMember(tmpChara.id);

		// 特殊アイテム以外は減らす
		if (item.type != (int)ItemModel.ITEM_TYPE.SUMMON_BOOK)
		{
			// Consumes one of the item unless it is a summon book.
			addItem(item.id, -1);
		}
		return chara;
	}

	/// <summary>
	/// A negative count decreases the stock, clamped at 0 for existing entries. A new entry is
	/// created with the count as given.
	/// </summary>
	public void addItem(int itemId, int count)
	{
		ItemModel itemModel = loadItem(itemId);
		if (itemModel != null)
		{
			itemModel.haveCount += count;
			if (itemModel.haveCount < 0)
			{
				itemModel.haveCount = 0;
			}
		}
		else
		{
			itemModel = new ItemModel(itemId, count);
			setItem(itemModel);
		}
		saveGameData();
	}

	public void setItem(ItemModel item)
	{
		if (nowData.itemDict.ContainsKey(item.id))
		{
			nowData.itemDict[item.id] = item;
		}
		else
		{
			nowData.itemDict.Add(item.id, item);
		}
		saveGameData();
	}

	public ItemModel loadItem(int itemId)
	{
		if (!nowData.itemDict.ContainsKey(itemId))
		{
			return null;
		}
		return nowData.itemDict[itemId];
	}

	public List<ItemModel> getHaveItemList(ItemModel.ITEM_TYPE itemType)
	{
		List<ItemModel.ITEM_TYPE> itemTypeList = new List<ItemModel.ITEM_TYPE>();
		itemTypeList.Add(itemType);
		return getHaveItemList(itemTypeList);
	}

	/// <summary>
	/// Skips null entries and entries with zero or negative stock. The break adds each item at most
	/// once, even when itemTypeList repeats a type.
	/// </summary>
	public List<ItemModel> getHaveItemList(List<ItemModel.ITEM_TYPE> itemTypeList)
	{
		List<ItemModel> haveItemList = new List<ItemModel>() ;
		foreach (ItemModel item in nowData.itemList())
		{
			if (item == null || item.haveCount <= 0)
			{
				continue;
			}

			foreach (ItemModel.ITEM_TYPE type in itemTypeList)
			{
				if ((int)type == item.getTable().type)
				{
					haveItemList.Add(item);
					break;
				}
			}
		}
		return haveItemList;
	}

	public bool existCollectItem(int itemId)
	{
		return loadItem(itemId) != null;
	}

	public void setKilledMonster(int killedMonsterId)
	{
		// Used as a set of killed monster ids; the value only repeats the key.
		if (nowData.killedMonsterIdDict.ContainsKey(killedMonsterId))
		{
			nowData.killedMonsterIdDict[killedMonsterId] = killedMonsterId;
		}
		else
		{
			nowData.killedMonsterIdDict.Add(killedMonsterId, killedMonsterId);
		}
		saveGameData();
	}

	public bool existKilledMonster(int killedMonsterId)
	{
		return nowData.killedMonsterIdDict.ContainsKey(killedMonsterId);
	}

	public void setDungeonData(DungeonDataModel dungeonData)
	{
		nowData.dungeon = dungeonData;
		saveGameData();
	}

	public DungeonDataModel loadDungeonData()
	{
		// A dungeonId of 0 or below counts as no dungeon in progress and is cleared in memory
		// only, without a save.
		if (nowData.dungeon != null)
		{
			if (nowData.dungeon.dungeonId <= 0)
			{
				nowData.dungeon = null;
			}
			// パートナーはdungeonDataModelでnewしてる関係上ここでデータを持ってこないといけない
			else
			{
				nowData.dungeon.partner = loadPartner();
			}
		}

		return nowData.dungeon;
	}

	/// <summary>
	/// モーダルダイアログを作る
	/// </summary>
	public ModalDialog createModalDialog(GameObject parentCanvas, GameObject rootObject, GameObject mainContents, string titleStr = null)
	{
		// 最初に一つ生成
		GameObject dialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ModalPanel") as GameObject, Vector3.zero, Quaternion.identity);
		// SetParent keeps world position by default, so the local scale, position and size below
		// are reset for the canvas. A sizeDelta of zero makes the rect exactly its anchor area.
		dialog.transform.SetParent(parentCanvas.transform);
		RectTransform dialogTransform = dialog.transform as RectTransform;
		dialogTransform.localScale = new Vector3(1, 1, 1);
		dialogTransform.localPosition = new Vector3(0, 0, -100);
		dialogTransform.sizeDelta = new Vector2(0, 0);
		// モデルを取得
		ModalDialog newDialog = dialog.GetComponent<ModalDialog>();

		// mainContents 設定
		RectTransform mainContentsTransform = mainContents.transform as RectTransform;
		mainContentsTransform.localPosition = new Vector3(0, 0, 0);
		mainContentsTransform.localScale = new Vector3(1, 1, 1);
		mainContentsTransform.anchoredPosition = new Vector2(0, 0);

		newDialog.closeBtnAction = null;
		// Pooled panels keep listeners and actions from earlier uses, so both are cleared.
		newDialog.closeBtn.onClick.RemoveAllListeners(); //既についてるリスナを全部削除 

		// scrollRect 設定
		newDialog.scrollRect.content = mainContentsTransform; 
		// mainContents設定する
		newDialog.mainContentsPanel = mainContents;
		// 生成したでデフォルトの設定
		newDialog.rootObject = rootObject;
		// A null title is accepted, as in showMessageDialog without a title.
		newDialog.titleText.text = titleStr;

		return newDialog;
	}

	/// <summary>
	/// タイトル テキスト OKボタンのみ メッセージダイアログを作る
	/// </summary>
	public MessageDialogView createMessageDialog(string message)
	{
		// メッセージダイアログになるモデルを生成
		GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MessageDialogView") as GameObject, Vector3.zero, Quaternion.identity);
		// メッセージ取得
		MessageDialogView dialogView = prefab.GetComponent<MessageDialogView>();
		// Returns only the view; the caller must wrap it in a modal and return it to the pool when
		// done.
		dialogView.messageText.SetText(message);

		return dialogView;
	}

	/// <summary>
	/// タイトルなし テキスト OKボタンのみのメッセージダイアログを作りモーダルを表示させるメソッド
	/// </summary>
	public void showMessageDialog(GameObject parentCanvas, GameObject rootObject, string message)
	{
		showMessageDialog(parentCanvas, rootObject, message, null);
	}

	/// <summary>
	/// タイトル テキスト OKボタンのみのメッセージダイアログを作り、モーダルを表示させるメソッド
	/// </summary>
	public void showMessageDialog(GameObject parentCanvas, GameObject rootObject, string message, string titleStr)
	{
		GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MessageDialogView") as GameObject, Vector3.zero, Quaternion.identity);
		MessageDialogView dialogView = prefab.GetComponent<MessageDialogView>();
		dialogView.messageText.SetText(message);

		// The view becomes the modal's content. After the dialog closes, the view goes back to the
		// pool for reuse.
		ModalDialog dialog = createModalDialog(parentCanvas, rootObject, prefab, titleStr);
		GameManager.Instance.showDialog(dialog, delegate() {
			// プレファブ 再利用可
			PrefabManager.Instance.ReleaseGameObject(prefab);
		});
	}

	public void showRewardDialog(GameObject parentCanvas, GameObject rootObject, string message, Sprite sprite)
	{
		GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/RewardDialogView") as GameObject, Vector3.zero, Quaternion.identity);
		RewardDialogView dialogView = prefab.GetComponent<RewardDialogView>();
		dialogView.init(message, sprite);
		// The title is fixed; the view shows the given message and sprite.
		ModalDialog dialog = createModalDialog(parentCanvas, rootObject, prefab, "報酬詳細");
		GameManager.Instance.showDialog(dialog, delegate() {
			// プレファブ 再利用可
			PrefabManager.Instance.ReleaseGameObject(prefab);
		});
	}

	/// <summary>
	/// タイトルなし テキストとボタン一つのメッセージダイアログを作る
	/// </summary>
	public ConfirmDialogView createConfirmDialog(string message, string btnText)
	{
		GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ConfirmDialogView") as GameObject, Vector3.zero, Quaternion.identity);
		ConfirmDialogView dialogView = prefab.GetComponent<ConfirmDialogView>();
		dialogView.messageText.SetText(message);
		// Pooled views may still be in two-button mode, so every button's active state is set
		// explicitly.
		dialogView.leftBtn.gameObject.SetActive(false);
		dialogView.rightBtn.gameObject.SetActive(false);
		dialogView.singleBtn.gameObject.SetActive(true);
		dialogView.singleBtn.image.color = new Color(1f, 1f, 1f, 1f); //無色
		dialogView.singleBtn.onClick.RemoveAllListeners();
		dialogView.singleBtnText.text = btnText;

		// さらに一番上にあるように調整
		dialogView.singleBtn.transform.SetAsLastSibling();

		return dialogView;
	}

	/// <summary>
	/// タイトルなし テキストと「はい」「いいえ」のメッセージダイアログを作る
	/// </summary>
	public ConfirmDialogView createConfirmDialog(string message, string leftBtnText, string rightBtnText)
	{  
		// 最初に一つ生成
		GameObject prefab = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ConfirmDialogView") as GameObject, Vector3.zero, Quaternion.identity);
		ConfirmDialogView dialogView = prefab.GetComponent<ConfirmDialogView>();
		dialogView.messageText.SetText(message);
		dialogView.leftBtn.gameObject.SetActive(true);
		dialogView.rightBtn.gameObject.SetActive(true);
		dialogView.singleBtn.gameObject.SetActive(false);
		dialogView.leftBtn.image.color = new Color(1f, 1f, 1f, 1f); //無色
		dialogView.rightBtn.image.color = new Color(1f, 1f, 1f, 1f); //無色
		dialogView.leftBtn.onClick.RemoveAllListeners();
		dialogView.leftBtnText.text = leftBtnText;
		dialogView.rightBtn.onClick.RemoveAllListeners();
		dialogView.rightBtnText.text = rightBtnText;
		// 一番下にあるように調整
		dialogView.singleBtn.transform.SetAsFirstSibling();

		return dialogView;
	}

	/// <summary>
	/// ダイアログを戻るキーやプラグインのアイテムの消費が失敗するなどして閉じていたら省く
	/// </summary>
	public void removeDialogList()
	{
		// Pops only the topmost entry and does nothing when the list is empty.
		if (modalDialogList.Count > 0)
		{
			modalDialogList.RemoveAt(modalDialogList.Count - 1);
		}
	}

	/// <summary>
	/// モーダルダイアログを表示
	/// </summary>
	public void showDialog(ModalDialog dialog)
	{
		showDialog(dialog, null);
	}

	public void showDialog(ModalDialog dialog, UnityAction closedAction)
	{
		// 配列リストに入れておけば 前に呼んだモーダルに呼び出し元を記憶しておけ
		modalDialogList.Add(dialog);
		// 閉じた時に呼ぶメソッドを登録する アニメーションが終わった時に呼ばれる
		dialog.closedAction = closedAction;
		dialog.show();
	}

	/// <summary>
	/// 一番上のモーダルダイアログを消す処理
	/// </summary>
	public void disShowDialog()
	{
		disShowDialog(null);
	}

	/// <summary>
	/// 一番上のモーダルダイアログを消す処理
	/// </summary>
	public void disShowDialog(UnityAction closedAction)
	{
		// Does nothing when no dialog is open. The entry is not removed from modalDialogList here.
		if (modalDialogList.Count > 0)
		{
			// 一番上のモーダルダイアログをかき消す
			if (closedAction != null)
			{
				modalDialogList[modalDialogList.Count - 1].closedAction = closedAction;
			}
			// 事前に登録した closeDialog を呼び出して呼び出し元に戻る
			modalDialogList[modalDialogList.Count - 1].disShow();
		} 
	}

	/// <summary>
	/// Runs as a coroutine on this object, so the action is dropped if the object is disabled or
	/// destroyed before waitTime elapses.
	/// </summary>
	public void DelayAction(float waitTime, UnityAction action)
	{
		// 指定時間経ってからactionをコールする処理を開始
		StartCoroutine(DelayMethod(waitTime, action));
	}

	// 指定時間経ってからコールされるメソッド
	IEnumerator DelayMethod(float waitTime, UnityAction action)
	{
		yield return new WaitForSeconds(waitTime);
		action();
	}

	IEnumerator LoadingIndicator()
	{
		// Uses the small native spinner; it keeps running until stopLoadingIndicator is called.
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
		Handheld.StartActivityIndicator();
		yield return new WaitForSeconds(0);
	}

	public void startLoadingIndicator()
	{
		StartCoroutine(LoadingIndicator());
	}

	public void stopLoadingIndicator()
	{
		Handheld.StopActivityIndicator();
	}
	/// <summary>
	/// ローカル通知と同時にタイトル、メッセージを受け取る
	/// </summary>
	public void OnLocalNotificationReceived( string title, string message ) {
		// In StartScene and BattleScene the notification is only logged; in every other scene a
		// popup is shown.
		if ( SceneManager.GetActiveScene().name == "StartScene" || SceneManager.GetActiveScene().name == "BattleScene") {
			// 起動シーンやバトルシーン中クエスト中はローカル通知のアイコン表示しない
			Debug.Log ("OnLocalNotificationReceived:" + SceneManager.GetActiveScene().name);
		} else {
			// ローカル通知と同時にタイトル、メッセージを受け取る
			Debug.Log ("OnLocalNotificationReceived:" + SceneManager.GetActiveScene().name);
			SA_Singleton<UM_NotificationController>.instance.ShowNotificationPoup(title, message);
		}
	}

	/// <summary>
	/// ネットから現在時刻を取得する
	/// </summary>
	public void getUTCDateTime(UnityAction<DateTime?> OnGetUTCDateTime)
	{
		// A call made while a request is pending does not start a new one. It aborts the worker,
		// closes the socket and reports null to this caller. The earlier request's coroutine then
		// sees udpClient as null and reports whatever dateTimeTemp holds.
		if (dateTimeThread != null || udpClient != null)
		{
			releaseThread();
			// 中断したスレッドは通信を閉じないので、ここで閉じて前の要求の待ちを終わらせる
			if (udpClient != null)
			{
				udpClient.Close();
				udpClient = null;
			}
			OnGetUTCDateTime(null);
			return;
		}
		// With up to three attempts and a 3000 ms receive wait each, an unreachable server is
		// given up after roughly nine seconds.
		udpClient = new UdpClient();
		//タイムアウト時間次第で、ネット取得不可の挙動が止まるまでかかる時間が決まる
		udpClient.Client.SendTimeout = 3000;
		udpClient.Client.ReceiveTimeout = 3000;

		// The blocking socket calls run on a worker thread so the main thread keeps rendering,
		// while the coroutine polls for completion.
		dateTimeThread = new Thread(RequestUTCDateTime);
		dateTimeThread.Start();

		StartCoroutine(WaitForRequest(OnGetUTCDateTime));
	}

	/// <summary>
	/// 変数名ntpData -：内容
	/// 0 -：Flags 8bit：0-1 ＝ うるう、2-4 ＝ バージョン、5-7 ＝ 動作モード
	/// 1 -：Stratum（階層）8bit
	/// 2 -：Polling（ポールパケット送信間隔） 8bit
	/// 3 -：Precision（クロック精度）8bit
	/// 4-7 -：Root Delay Time 32bit：符号1bit + 整数部15bit +小数部16bit
	/// 8-11 -：Root Dispersion（クロックのずれ） 32bit：符号のない固定小数点数
	/// 12-15 -：Reference Identifier 32bit：ASCII文字列で表現、Stratumによって異なる
	/// 16-23 -：Reference Timestamp（クロックが最後に更新された時刻） 64bit：整数部32bit ＋ 小数部32bit
	/// 24-31 -：Originate Timestamp（要求時刻） 64bit：整数部32bit ＋小数部32bit
	/// 32-39 -：Receive Timestamp（要求受信時刻） 64bit：整数部32bit + 小数部32bit
	/// 40-47 -：Transmit Timestamp（返答送信時刻） 64bit：整数部32bit + 小数部32bit
	/// </summary>
	private void RequestUTCDateTime()
	{
		// Cleared first so that a request where every attempt fails reports null.
		Instance.dateTimeTemp = null;
		var retryCnt = 0;

		while (retryCnt < RETRY_CNT)
		{
			bool isException = false;
			try
			{
				var ntpData = new byte[48];
				//Leap Indicator=0, Version Number=1, Mode=3 (Client Mode)
				ntpData[0] = 11; //0x0B
				// Port 123 is the standard NTP port.
				udpClient.Send(ntpData, ntpData.Length, ntpServerName, 123);
				var ep = new IPEndPoint(IPAddress.Any, 123);
				var recvBuff = Instance.udpClient.Receive(ref ep);
				// Bytes 40-43 hold the transmit seconds and 44-47 the fraction, both big-endian.
				// They are reversed so BitConverter reads them correctly on little-endian
				// machines.
				byte[] sendTimeAry = { recvBuff[43], recvBuff[42], recvBuff[41], recvBuff[40] };
				byte[] sendMsAry = { recvBuff[47], recvBuff[46], recvBuff[45], recvBuff[44] };

				// NTP timestamps count seconds from this origin, so the result is UTC.
				var origin = new DateTime(1900, 1, 1);
				var second = (double)BitConverter.ToUInt32(sendTimeAry, 0);
				var ms = (double)BitConverter.ToUInt32(sendMsAry, 0);
				// Scales the 32-bit fraction to the range 0..1 second; for example, 0x80000000
				// gives about 0.5.
				ms /= uint.MaxValue;
				Instance.dateTimeTemp = origin.AddSeconds(second + ms); //UTC date and time.
			}
			catch (Exception e)
			{
				Debug.Log("getUTCDateTime:" + e.ToString());
				retryCnt++;
				isException = true;
			}

			if (!isException)
			{
				break;
			}
		}

		// Reached after success or after all retries fail. Nulling udpClient is the signal that
		// releases WaitForRequest.
		if (Instance.udpClient != null)
		{
			Instance.udpClient.Close();
			Instance.udpClient = null;
		}
	}

	/// <summary>
	/// スレッド開始と終了制御
	/// </summary>
	private IEnumerator WaitForRequest(UnityAction<DateTime?> OnGetUTCDateTime)
	{
		// Polls once per frame until the worker nulls udpClient. The callback then receives
		// dateTimeTemp, which is null when all attempts failed.
		while(udpClient != null)
		{
			yield return 0;
		}
		if (OnGetUTCDateTime != null)
		{
			OnGetUTCDateTime(dateTimeTemp);
		}
		// Clears the thread reference so the next getUTCDateTime call is not treated as pending.
		releaseThread();
	}

	//アプリケーションを終了する時Socket通信中なら終了する
	private void OnApplicationQuit()
	{
		// Closing the socket also ends a Receive that is still blocking.
		releaseThread();
		if(udpClient != null)
			udpClient.Close();
	}

	//スレッドの中断と解放
	private void releaseThread()
	{
		if (dateTimeThread != null)
		{
			// Aborts the worker and drops the reference; callers close the socket themselves.
			dateTimeThread.Abort();
			dateTimeThread = null;
		}
	}
}

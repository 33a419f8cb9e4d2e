/*
 * Fades a background picture over a given canvas, then loads a scene and starts its music through
 * SoundManager, keeping one copy of itself across scene loads. transfer and transferDungeon only
 * start the fadeTransfer coroutine, and Instance finds the object lazily. The class shares the
 * name of Unity's SceneManager, so the engine calls are fully qualified.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 画面遷移の管理。背景画像をキャンバスにフェードインさせてからシーンを読み込み、そのシーンのBGMを流す。
/// </summary>
public class SceneManager : MonoBehaviour
{
	// フェードにかかる時間
	private const float FADE_TIME = 0.5f;

	private static SceneManager instance;

	public static SceneManager Instance
	{
		get
		{
			if (null == instance)
			{
				instance = (SceneManager)FindObjectOfType(typeof(SceneManager));
				if (null == instance)
				{
					Debug.Log(" SceneManager Instance Error ");
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		GameObject[] obj = GameObject.FindGameObjectsWithTag("SceneManager");
		// Counts tagged objects, this one included. On a later load the kept copy and the scene's
		// new one give 2, and only the new one runs Awake, so it removes itself.
		if (1 < obj.Length)
		{
			// 削除
			Destroy(gameObject);
		}
		else
		{
			// 削除しない
			DontDestroyOnLoad(gameObject);
		}
	}

	public static UnityEngine.SceneManagement.Scene GetActiveScene()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene();
	}

	public static void LoadScene(string sceneName)
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
	}

	/// <summary>
	/// 背景をフェードインさせてシーン遷移
	/// </summary>
	public void transfer(GameObject canvas, string sceneName, string background)
	{
		StartCoroutine(fadeTransfer(canvas, sceneName, background));
	}

	/// <summary>
	/// ダンジョンの背景でダンジョンへ遷移
	/// </summary>
	public void transferDungeon(GameObject canvas, DungeonTable dungeon)
	{
		transfer(canvas, "DungeonScene", dungeon.image);
	}

	private IEnumerator fadeTransfer(GameObject canvas, string sceneName, string background)
	{
		GameObject mask = new GameObject("TransferMask");
		Image maskImage = mask.AddComponent<Image>();
		maskImage.sprite = Resources.Load<Sprite>(background);
		maskImage.color = new Color(1f, 1f, 1f, 0f);
		mask.transform.SetParent(canvas.transform);
		// The last sibling is drawn above the canvas's other children.
		mask.transform.SetAsLastSibling();

		float time = 0f;
		while (time < FADE_TIME)
		{
			maskImage.color = new Color(1f, 1f, 1f, Mathf.Lerp(0, 1, time / FADE_TIME));
			time += Time.deltaTime;
			yield return 0;
		}

		LoadScene(sceneName);
		SoundManager.Instance.startBGM(SoundManager.Instance.getSceneBGM(sceneName));
	}
}

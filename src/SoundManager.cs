/*
 * Plays looping music and one-shot effects through two AudioSources set in the inspector, loading
 * clips by Resources path, and keeps one copy across scene loads as SceneManager does. startBGM
 * restarts music at full volume. fadeStartBGM lowers the volume over FADE_TIME in a coroutine and
 * then calls startBGM. Both stop this object's coroutines first, so the latest request wins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// BGMと効果音の管理。GameManagerと同じく各シーンに置かれ、最初の1つだけが残る。
/// </summary>
public class SoundManager : MonoBehaviour
{
	// BGMフェードアウトにかかる時間
	private const float FADE_TIME = 1.0f;

	private static SoundManager instance;

	public AudioSource bgm;
	public AudioSource se;

	// シーンごとのBGM（複数あるシーンはランダム）
	private static readonly Dictionary<string, string[]> sceneBGM = new Dictionary<string, string[]>
	{
		{ "StartScene", new string[] { "sound/pocketSound/title" } },
		{ "SummonScene", new string[] { "sound/ontama/village1", "sound/ontama/village2" } },
		{ "OfficeScene", new string[] { "sound/ontama/office" } },
		{ "ShopScene", new string[] { "sound/ontama/shop" } },
		{ "BarScene", new string[] { "sound/ontama/bar" } },
		{ "DungeonScene", new string[] { "sound/pocketSound/dungeon1", "sound/pocketSound/dungeon2" } },
	};

	public static SoundManager Instance
	{
		get
		{
			if (null == instance)
			{
				instance = (SoundManager)FindObjectOfType(typeof(SoundManager));
				if (null == instance)
				{
					Debug.Log(" SoundManager Instance Error ");
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		GameObject[] obj = GameObject.FindGameObjectsWithTag("SoundManager");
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

	/// <summary>
	/// 効果音を再生
	/// </summary>
	public void PlayOneShotSE(string path)
	{
		se.PlayOneShot(Resources.Load<AudioClip>(path));
	}

	/// <summary>
	/// BGMを最初から再生
	/// </summary>
	public void startBGM(string path)
	{
		// Without this, a running fadeBGM would later call startBGM with its older path and
		// replace this track.
		StopAllCoroutines();
		bgm.Stop();
		bgm.clip = Resources.Load<AudioClip>(path);
		bgm.loop = true;
		bgm.volume = 1f;
		bgm.Play();
	}

	/// <summary>
	/// シーンのBGMを取得
	/// </summary>
	public string getSceneBGM(string sceneName)
	{
		string[] list;
		if (!sceneBGM.TryGetValue(sceneName, out list))
		{
			return null;
		}
		// Random.Range with ints excludes the top value, so a two-track list gives index 0 or 1.
		// Scenes that are not listed give null.
		return list[Random.Range(0, list.Length)];
	}

	/// <summary>
	/// 今のBGMをフェードアウトしてから次のBGMを再生
	/// </summary>
	public void fadeStartBGM(string path)
	{
		StopAllCoroutines();
		StartCoroutine(fadeBGM(path));
	}

	private IEnumerator fadeBGM(string path)
	{
		while (bgm.volume > 0f)
		{
			// From volume 1 at 60 frames a second, this takes about 60 frames.
			bgm.volume -= Time.deltaTime / FADE_TIME;
			yield return 0;
		}
		startBGM(path);
	}
}

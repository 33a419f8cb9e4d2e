/*
 * Pools copies of prefabs, keyed by the source prefab, so dialogs and effects are reused instead
 * of being instantiated each time. A copy counts as free while it is a direct child of this
 * manager. GetGameObject reactivates a free copy or creates a new one; a caller that reparents the
 * copy elsewhere keeps it in use until ReleaseGameObject moves it back and deactivates it. preLoad
 * fills the pool ahead of time.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
	/// <summary>
	/// Cached singleton, filled lazily by the Instance getter.
	/// </summary>
	private static PrefabManager instance;
	/// <summary>
	/// Keyed by prefab instance ID. Each list holds every copy created from that prefab, whether in
	/// use or free.
	/// </summary>
	private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

	// Singletonはアクセサから実態をnewして取得することしかできない。
	// MonoBehaviourはnewしちゃだめなので対応策としてFindObjectを代わりに使っている。
	public static PrefabManager Instance
	{
		get
		{
			if (null == instance)
			{
				instance = (PrefabManager)FindObjectOfType(typeof(PrefabManager));

				if (null == instance)
				{
					Debug.Log(" PrefabManager Instance Error ");
				}
			}

			return instance;
		}
	}

	void Awake()
	{
		// Includes this object when tagged, so a second copy destroys itself and the first
		// survives scene loads.
		GameObject[] obj = GameObject.FindGameObjectsWithTag("PrefabManager");  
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

	/// <summary>
	/// forceCreate makes each listed entry produce a new copy even though the previous copy was
	/// just released. For example, the 45 cell entries leave 45 free cells, and the 2 panel entries
	/// leave 2 free panels.
	/// </summary>
	public void preLoad()
	{
		List<string> resourceNames = new List<string>();
		resourceNames.Add("Prefabs/MessageDialogView");
		resourceNames.Add("Prefabs/ConfirmDialogView");
		resourceNames.Add("Prefabs/ListDialog");
		for (int i = 0; i < 2; i++)
		{
			resourceNames.Add("Prefabs/ModalPanel");
		}
		for (int i = 0; i < 45; i++)
		{
			resourceNames.Add("Prefabs/ImageTextButtonListCell");
		}
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/heal_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/heal_LV2");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/heal_LV3");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/impact");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/shockSpark");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/slash1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/damageFlash");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/fire_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/fire_LV3");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/fire_LV5");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/ice_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/ice_LV3");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/ice_LV4");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/wind_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/wind_LV4");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/wind_LV5");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/thander_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/thander_LV4");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/thander_LV5");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/dark_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/dark_LV2");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/dark_LV3");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/shine_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/shine_LV2");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/shine_LV5");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/explosion_LV1");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/explosion_LV2");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/explosion_LV3");
		resourceNames.Add("KY_effects/QuestandRPGFX/prefab/bigban");
		for (int i = 0; i < 2; i++)
		{
			resourceNames.Add("Prefabs/PopupText");
		}
		foreach(string resourceName in resourceNames) {
			ReleaseGameObject(GetGameObject(Resources.Load(resourceName) as GameObject, Vector3.zero, Quaternion.identity, true));
		}
	}

	public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return GetGameObject(prefab, position, rotation, false);
	}

	public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation, bool forceCreate)
	{
		// Resources.Load returns the same asset each time, so repeated loads share one pool key.
		int objectId = prefab.GetInstanceID();

		if (!pooledGameObjects.ContainsKey(objectId))
		{
			pooledGameObjects.Add(objectId, new List<GameObject>());
		}

		List<GameObject> gos = pooledGameObjects[objectId];

		GameObject go = null;

		if (!forceCreate)
		{
			// Scans from the end and drops entries whose objects were destroyed. Because a copy is
			// free only while parented here, reuse depends on callers moving in-use copies
			// elsewhere.
			for (int i = gos.Count - 1; i >= 0; i--)
			{
				go = gos[i];

				if (go == null)
				{
					gos.RemoveAt(i);
				}
				else if (go.transform.parent == transform)
				{
					go.transform.position = position;
					go.transform.rotation = rotation;
					go.SetActive(true);
					return go;
				}
			}
		}

		// No free copy was found, or creation was forced. The new copy is parented here and
		// recorded in the pool.
		go = Instantiate(prefab, position, rotation) as GameObject;
		go.transform.SetParent(transform);
		gos.Add(go);
		return go;
	}

	public void ReleaseGameObject(GameObject go)
	{
		// Moving the copy back under the manager and deactivating it marks it as free for the next
		// GetGameObject.
		go.transform.SetParent(transform);
		go.SetActive(false);
	}
}

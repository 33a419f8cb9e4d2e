// Replacement for the plugin base class SA_Singleton<T>: one persistent T, made on first use.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instanceValue;

    public static T instance
    {
        get
        {
            if (instanceValue == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                instanceValue = go.AddComponent<T>();
            }
            return instanceValue;
        }
    }
}

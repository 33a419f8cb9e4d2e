/*
 * Floating Back button for a native feature preview. Create spawns it on a new GameObject, and
 * Awake keeps that object across scene loads and records the scene active at that moment. OnGUI
 * shows a green button only while a different scene is active, and pressing it loads the recorded
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// UWPのAPI検証用操作クラス
/// </summary>
public class WP8NativePreviewBackButton : WPNFeaturePreview
{
    #region フィールド
    /// <summary>
    /// Awake overwrites this with the name of the active scene.
    /// </summary>
    private string initialSceneName = "scene";
    #endregion

    #region メソッド
    public static WP8NativePreviewBackButton Create()
    {
        return new GameObject("BackButton").AddComponent<WP8NativePreviewBackButton>();
    }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        initialSceneName = SceneManager.GetActiveScene().name;
    }

    private void OnGUI()
    {
        var size = 120f;
        // On a screen 1080 wide with size 120, x is 936 and y is 24, giving a 120×48 button near
        // the top-right corner.
        var x = Screen.width - size * 1.2f;
        var y = size * 0.2f;
        if (!SceneManager.GetActiveScene().name.Equals(initialSceneName))
        {
            var oldColor = GUI.color;
            GUI.color = Color.green;
            if (GUI.Button(new Rect(x, y, size, size * 0.4f), "Back"))
            {
                SceneManager.LoadScene(initialSceneName);
            }
            // Restores the previous GUI color so later OnGUI drawing is not tinted green.
            GUI.color = oldColor;
        }
    }
    #endregion
}

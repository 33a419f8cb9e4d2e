// Stand-in for what the Unity player does around the scripts, and the small host API (not Unity's) that drives it:
// the player loop (1/60 s a frame), coroutines, scenes and prefabs built from the game's classes, Instantiate, and the
// commands a host uses to load a scene, run frames, press buttons, tap, list the screen and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    internal static int buildingAsset;
    internal static int suppressAwake;

    private static readonly List<GameObject> live = new List<GameObject>();
    private static readonly List<UnityEngine.Object> destroyQueue = new List<UnityEngine.Object>();
    private static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
    private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    private static Dictionary<string, string> prefabClasses;
    private static HashSet<string> effects;
    private static List<string[]> managers;
    private static HashSet<string> inactiveFields;
    private static Dictionary<string, float> startAlpha;
    private static Dictionary<string, string> placedIn;
    private static HashSet<string> offscreenFields;
    private static string pendingScene;
    private static string pendingGuiLabel;
    private static bool guiPressed;

    internal static string activeScene = string.Empty;
    internal static readonly List<string> guiLabels = new List<string>();

    /// <summary>Popups shown by the notification stand-in since the last screen print.</summary>
    public static readonly List<string> Popups = new List<string>();

    /// <summary>Starts a fresh engine: every object is gone and PlayerPrefs are read from the given file.</summary>
    public static void Reset(string prefsFile)
    {
        foreach (GameObject go in live.ToList()) DestroyNow(go);
        live.Clear();
        destroyQueue.Clear();
        coroutines.Clear();
        Popups.Clear();
        pendingScene = null;
        activeScene = string.Empty;
        Time.time = 0;
        Input.mouseDown = false;
        // Screen size is fixed at 1080 by 1920 here, while Unity reports the real window or device
        // size.
        UnityEngine.Screen.width = 1080;
        UnityEngine.Screen.height = 1920;
        UnityEngine.Advertisements.Advertisement.isInitialized = false;
        UM_InAppPurchaseManager.ResetEvents();
        PlayerPrefs.Open(prefsFile);
    }

    // ---- registry -------------------------------------------------------------------------------------------

    internal static void Register(GameObject go) { live.Add(go); }

    internal static IEnumerable<GameObject> LiveObjects() { return live.Where(g => !g.destroyed).ToList(); }

    /// <summary>Live objects in hierarchy order: roots in creation order, then each one's children in sibling order.</summary>
    public static List<GameObject> Hierarchy()
    {
        var result = new List<GameObject>();
        foreach (GameObject root in live.Where(g => !g.destroyed && g.transform.parentValue == null).ToList()) Walk(root.transform, result);
        return result;
    }

    private static void Walk(Transform t, List<GameObject> result)
    {
        result.Add(t.gameObject);
        foreach (Transform c in t.children.ToList()) Walk(c, result);
    }

    public static string PathOf(GameObject go)
    {
        var names = new List<string>();
        for (Transform t = go.transform; t != null; t = t.parentValue) names.Insert(0, t.gameObject.name);
        return string.Join("/", names);
    }

    internal static void QueueDestroy(UnityEngine.Object obj) { destroyQueue.Add(obj); }

    /// <summary>
    /// Nothing is sent to the removed behaviours, neither OnDisable nor OnDestroy, unlike Unity,
    /// which calls both. The same holds when BuildScene unloads the old scene.
    /// </summary>
    private static void DestroyNow(UnityEngine.Object obj)
    {
        GameObject go = obj as GameObject;
        if ((object)go == null)
        {
            var comp = (Component)obj;
            comp.destroyed = true;
            comp.gameObject?.components.Remove(comp);
            return;
        }
        if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
        MarkDestroyed(go.transform);
    }

    private static void MarkDestroyed(Transform t)
    {
        foreach (Transform c in t.children.ToList()) MarkDestroyed(c);
        GameObject go = t.gameObject;
        foreach (Component c in go.components) c.destroyed = true;
        go.destroyed = true;
        live.Remove(go);
    }

    // ---- messages ---------------------------------------------------------------------------------------------

    private static MethodInfo Message(Type type, string name)
    {
        if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (found != null) break;
        }
        messages[(type, name)] = found;
        return found;
    }

    private static void Send(MonoBehaviour b, string name)
    {
        MethodInfo m = Message(b.GetType(), name);
        if (m == null) return;
        try
        {
            object r = m.Invoke(b, null);
            if (r is IEnumerator e) StartCoroutine(b, e);
        }
        catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
    }

    /// <summary>Awake and OnEnable for every behaviour of an object (and its children) that is now active.</summary>
    internal static void Awaken(GameObject go)
    {
        if (go.isAsset || suppressAwake > 0 || !go.activeInHierarchy) return;
        foreach (Component c in go.components.ToList()) Awaken(c);
        foreach (Transform child in go.transform.children.ToList())
        {
            if (child.gameObject.activeSelfValue) Awaken(child.gameObject);
        }
    }

    internal static void Awaken(Component c)
    {
        var b = c as MonoBehaviour;
        if (b == null || b.gameObject.isAsset || suppressAwake > 0) return;
        if (!b.awoken)
        {
            b.awoken = true;
            Send(b, "Awake");
        }
        if (b.enabledValue && b.gameObject.activeInHierarchy && !b.destroyed)
        {
            Send(b, "OnEnable");
        }
    }

    // ---- player loop --------------------------------------------------------------------------------------------

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) Frame();
    }

    /// <summary>
    /// Runs that many game seconds. The first half second is paced at 2 ms a frame, which gives a request thread
    /// (the network time) real time to answer.
    /// </summary>
    public static void RunSeconds(float seconds)
    {
        int frames = (int)Math.Round(seconds * 60);
        for (int i = 0; i < frames; i++)
        {
            if (i < 30) Thread.Sleep(2);
            Frame();
        }
    }

    private static List<MonoBehaviour> Behaviours()
    {
        var result = new List<MonoBehaviour>();
        foreach (GameObject go in Hierarchy())
        {
            if (!go.activeInHierarchy) continue;
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour b) result.Add(b);
            }
        }
        return result;
    }

    /// <summary>
    /// Only Start, Update and OnGUI are sent. Unlike Unity, FixedUpdate and LateUpdate never run,
    /// and OnGUI is called once a frame where Unity calls it for each GUI event, layout and repaint
    /// at least.
    /// </summary>
    public static void Frame()
    {
        Time.time += Time.deltaTime;
        guiLabels.Clear();

        foreach (MonoBehaviour b in Behaviours())
        {
            if (Ready(b) && !b.started)
            {
                b.started = true;
                Send(b, "Start");
            }
        }
        foreach (MonoBehaviour b in Behaviours())
        {
            if (Ready(b) && b.started) Send(b, "Update");
        }
        foreach (Coroutine co in coroutines.ToList()) Step(co, false);
        guiPressed = false;
        foreach (MonoBehaviour b in Behaviours())
        {
            if (Ready(b) && b.started) Send(b, "OnGUI");
        }
        pendingGuiLabel = null;
        Input.mouseDown = false;
        EndOfFrame();
    }

    private static bool Ready(MonoBehaviour b)
    {
        return !b.destroyed && !b.pendingDestroy && !b.gameObject.pendingDestroy && b.awoken && b.enabledValue && b.gameObject.activeInHierarchy;
    }

    private static void EndOfFrame()
    {
        while (destroyQueue.Count > 0)
        {
            List<UnityEngine.Object> queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (UnityEngine.Object o in queue)
            {
                if (!o.destroyed) DestroyNow(o);
            }
        }
        coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        if (pendingScene != null)
        {
            string scene = pendingScene;
            pendingScene = null;
            BuildScene(scene);
        }
    }

    // ---- coroutines -----------------------------------------------------------------------------------------------

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        var co = new Coroutine { owner = owner };
        co.stack.Push(routine);
        Step(co, true);
        if (!co.done) coroutines.Add(co);
        return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner)
    {
        foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner)) co.done = true;
    }

    private static void Step(Coroutine co, bool first)
    {
        if (co.done) return;
        if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
        {
            co.done = true;
            return;
        }
        if (!first && Time.time + 1e-4f < co.resumeTime) return;
        try
        {
            while (true)
            {
                IEnumerator top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Only WaitForSeconds delays a coroutine here. Any other yielded object, such as
                // WaitForEndOfFrame or an AsyncOperation, resumes it on the next frame, while
                // Unity waits for what that object describes.
                co.resumeTime = y is WaitForSeconds w ? Time.time + w.seconds : 0;
                return;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            co.done = true;
        }
    }

    // ---- resources, prefabs and scenes ------------------------------------------------------------------------------

    private static void ReadResourceList()
    {
        if (prefabClasses != null) return;
        prefabClasses = new Dictionary<string, string>();
        effects = new HashSet<string>();
        managers = new List<string[]>();
        inactiveFields = new HashSet<string>();
        startAlpha = new Dictionary<string, float>();
        placedIn = new Dictionary<string, string>();
        offscreenFields = new HashSet<string>();
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "resources.txt");
        foreach (string raw in File.ReadAllLines(file))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            switch (p[0])
            {
                case "prefab": prefabClasses[p[1]] = p[2]; break;
                case "effect": effects.Add(p[1]); break;
                case "manager": managers.Add(p.Skip(1).ToArray()); break;
                case "inactive": inactiveFields.Add(p[1]); break;
                case "place": placedIn[p[1]] = p[2]; break;
                case "offscreen": offscreenFields.Add(p[1]); break;
                case "alpha": startAlpha[p[1]] = float.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture); break;
            }
        }
    }

    internal static Type FindType(string name)
    {
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type t = a.GetType(name, false);
            if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
        }
        return null;
    }

    /// <summary>Resources.Load of a prefab path: built once from the class the path names, or null.</summary>
    internal static GameObject LoadPrefab(string path)
    {
        ReadResourceList();
        if (assets.TryGetValue(path, out GameObject cached)) return cached;
        string name = path.Substring(path.LastIndexOf('/') + 1);
        GameObject prefab = null;
        buildingAsset++;
        try
        {
            if (effects.Contains(path))
            {
                prefab = new GameObject(name);
                Component listener = prefab.AddComponent(FindType("ParticleSystemListener"));
                listener.GetType().GetField("effectList").SetValue(listener, new List<ParticleSystem> { prefab.AddComponent<ParticleSystem>() });
                listener.GetType().GetField("animeTime").SetValue(listener, 0.5f);
            }
            else if (path.StartsWith("Prefabs/"))
            {
                string cls = prefabClasses.TryGetValue(path, out string mapped) ? mapped : name;
                if (cls == "-") prefab = new GameObject(name);
                else
                {
                    Type type = FindType(cls);
                    if (type != null) prefab = Build(type, name, null, new List<Component>());
                }
            }
        }
        finally { buildingAsset--; }
        assets[path] = prefab;
        return prefab;
    }

    /// <summary>
    /// An object carrying the component, whose null public fields of object or component type are filled with new
    /// children named after the field and built the same way (an ancestor of the field's type is used instead).
    /// </summary>
    internal static GameObject Build(Type type, string name, Transform parent, List<Component> ancestors)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (go.GetComponent(req.type) == null) go.AddComponent(req.type);
        }
        Component comp = go.AddComponent(type);
        if (type.Assembly == typeof(Host).Assembly) return go;
        var chain = new List<Component>(ancestors) { comp };
        foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.DeclaringType.Assembly == typeof(Host).Assembly || !ReferenceEquals(f.GetValue(comp), null)) continue;
            Type ft = f.FieldType;
            GameObject child = null;
            string key = type.Name + "." + f.Name;
            Transform at = go.transform;
            if (placedIn.TryGetValue(key, out string holder))
            {
                object h = type.GetField(holder).GetValue(comp);
                at = h is GameObject hg ? hg.transform : ((Component)h).transform;
            }
            if (ft == typeof(GameObject))
            {
                child = new GameObject(f.Name);
                child.transform.SetParent(at);
                f.SetValue(comp, child);
            }
            else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
            {
                Component ancestor = chain.LastOrDefault(ft.IsInstanceOfType);
                if (ancestor != null)
                {
                    f.SetValue(comp, ancestor);
                    continue;
                }
                child = Build(ft, f.Name, at, chain);
                f.SetValue(comp, child.GetComponent(ft));
            }
            else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Component).IsAssignableFrom(ft.GetGenericArguments()[0]))
            {
                f.SetValue(comp, Activator.CreateInstance(ft));
            }
            if (child == null) continue;
            if (inactiveFields.Contains(key)) child.activeSelfValue = false;
            if (offscreenFields.Contains(key)) child.offscreenHome = go.transform;
            if (startAlpha.TryGetValue(key, out float alpha))
            {
                Graphic g = child.GetComponent<Graphic>();
                g.color = new Color(g.color.r, g.color.g, g.color.b, alpha);
            }
        }
        return go;
    }

    internal static void LoadScene(string name) { pendingScene = name; }

    /// <summary>Loads a scene now: the objects not kept by DontDestroyOnLoad go, the managers and the scene are built.</summary>
    public static void LoadSceneNow(string name)
    {
        pendingScene = null;
        BuildScene(name);
    }

    private static void BuildScene(string name)
    {
        ReadResourceList();
        foreach (GameObject root in live.Where(g => !g.destroyed && g.transform.parentValue == null && !g.keepOnLoad).ToList()) DestroyNow(root);
        coroutines.RemoveAll(c => c.owner.destroyed);
        activeScene = name;
        var roots = new List<GameObject>();
        suppressAwake++;
        try
        {
            foreach (string[] m in managers)
            {
                GameObject go = Build(FindType(m[0]), m[0], null, new List<Component>());
                if (m.Length > 1) go.tag = m[1];
                roots.Add(go);
            }
            Type sceneType = FindType(name) ?? throw new ArgumentException("no scene class " + name);
            roots.Add(Build(sceneType, name, null, new List<Component>()));
        }
        finally { suppressAwake--; }
        foreach (GameObject root in roots) Awaken(root);
    }

    /// <summary>Instantiate: an independent copy of the object and its children, with references inside it remapped.</summary>
    internal static GameObject Clone(GameObject source, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
    {
        GameObject clone;
        suppressAwake++;
        try
        {
            clone = CloneTree(source, null, map);
            foreach (KeyValuePair<UnityEngine.Object, UnityEngine.Object> pair in map.ToList())
            {
                if (pair.Key is GameObject held && held.offscreenHome != null && map.TryGetValue(held.offscreenHome, out UnityEngine.Object home))
                {
                    ((GameObject)pair.Value).offscreenHome = (Transform)home;
                }
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
        }
        finally { suppressAwake--; }
        Awaken(clone);
        return clone;
    }

    private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
    {
        // Every copy keeps its source's name, while Unity's Instantiate appends (Clone) to the
        // name of the top copy.
        var go = new GameObject(source.name) { tag = source.tag, activeSelfValue = source.activeSelfValue };
        if (parent != null) go.transform.SetParent(parent);
        var st = (RectTransform)source.transform;
        var gt = (RectTransform)go.transform;
        gt.localPosition = st.localPosition;
        gt.rotation = st.rotation;
        gt.localScale = st.localScale;
        gt.sizeDelta = st.sizeDelta;
        gt.anchoredPosition = st.anchoredPosition;
        map[source] = go;
        map[st] = gt;
        foreach (Component c in source.components.Skip(1))
        {
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            go.Attach(copy);
            map[c] = copy;
        }
        foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
        return go;
    }

    private static void CopyFields(Component from, Component to, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
    {
        if (to is Behaviour tb) tb.enabledValue = ((Behaviour)from).enabledValue;
        for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
        {
            bool engineType = t.Assembly == typeof(Host).Assembly;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only public fields of the game's classes are copied. Unity also copies private
                // fields marked SerializeField, which here keep the values the constructor gave.
                if (!engineType && !f.IsPublic) continue;
                // UnityEvent fields are not copied, so a copy keeps the event its own constructor
                // made. Unity, by contrast, copies an event's persistent listeners.
                if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                object v = f.GetValue(from);
                if (v is UnityEngine.Object o) v = map.TryGetValue(o, out UnityEngine.Object m) ? m : o;
                else if (v is IList list && f.FieldType.IsGenericType && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                {
                    var copy = (IList)Activator.CreateInstance(f.FieldType);
                    foreach (object item in list) copy.Add(item is UnityEngine.Object io && map.TryGetValue(io, out UnityEngine.Object im) ? im : item);
                    v = copy;
                }
                // Values other than Unity objects and lists of them are assigned as they are, so a
                // List<string> ends up shared between source and copy. Unity gives the copy its
                // own deserialized list.
                f.SetValue(to, v);
            }
        }
    }

    // ---- host commands -------------------------------------------------------------------------------------------------

    private static IEnumerable<T> Active<T>(string name) where T : Behaviour
    {
        foreach (GameObject go in Hierarchy())
        {
            if (!OnScreen(go)) continue;
            T c = go.GetComponent<T>();
            if (c == null || !c.enabled) continue;
            if (name == null || go.name == name || PathOf(go).EndsWith("/" + name)) yield return c;
        }
    }

    /// <summary>
    /// Active and not held off screen: a panel waiting under its holder (the scene object, which in Unity sits outside
    /// the canvas) is not drawn until a modal dialog takes it.
    /// </summary>
    public static bool OnScreen(GameObject go)
    {
        if (!go.activeInHierarchy) return false;
        for (Transform t = go.transform; t != null; t = t.parentValue)
        {
            if (t.gameObject.offscreenHome != null && t.parentValue == t.gameObject.offscreenHome) return false;
        }
        return true;
    }

    /// <summary>The active, enabled buttons on screen in hierarchy order.</summary>
    public static List<Button> Buttons() { return Active<Button>(null).ToList(); }

    private static T Find<T>(string name, int k) where T : Behaviour
    {
        List<T> found = Active<T>(name).ToList();
        if (found.Count < k) throw new ArgumentException("no " + typeof(T).Name + " " + name + (k > 1 ? " #" + k : ""));
        return found[k - 1];
    }

    /// <summary>Presses the k-th active enabled button whose object name or path ends with the name.</summary>
    public static void Click(string name, int k = 1) { Find<Button>(name, k).Press(); }

    public static void Click(Button button) { button.Press(); }

    public static void TypeText(string name, string text) { Find<InputField>(name, 1).text = text; }

    public static void Toggle(string name) { Toggle t = Find<Toggle>(name, 1); t.isOn = !t.isOn; }

    public static void Select(string name, int value) { Find<Dropdown>(name, 1).value = value; }

    /// <summary>Presses an OnGUI button by its label during the next frame; true when such a button was drawn.</summary>
    public static bool PressGui(string label)
    {
        pendingGuiLabel = label;
        Frame();
        return guiPressed;
    }

    internal static bool GuiButton(string label)
    {
        guiLabels.Add(label);
        if (pendingGuiLabel != null && pendingGuiLabel == label)
        {
            pendingGuiLabel = null;
            guiPressed = true;
            return true;
        }
        return false;
    }

    /// <summary>A touch at a screen point, seen by Input during the next frame.</summary>
    public static void Tap(float x, float y)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        Input.mouseDown = true;
    }

    /// <summary>OnApplicationQuit for every behaviour, then the PlayerPrefs file is written.</summary>
    public static void Quit()
    {
        foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationQuit");
        PlayerPrefs.Save();
    }

    /// <summary>The active texts on screen with their paths, in hierarchy order.</summary>
    public static List<KeyValuePair<string, string>> Texts()
    {
        return Active<Text>(null).Where(t => !string.IsNullOrEmpty(t.text))
            .Select(t => new KeyValuePair<string, string>(PathOf(t.gameObject), t.text)).ToList();
    }

    /// <summary>What is on screen: scene, audio, texts, OnGUI buttons, popups and the numbered buttons.</summary>
    public static string Print()
    {
        var sb = new StringBuilder();
        sb.AppendLine("== scene: " + activeScene);
        foreach (GameObject go in Hierarchy())
        {
            AudioSource a = go.GetComponent<AudioSource>();
            if (a != null && a.clip != null) sb.AppendLine("audio " + go.name + ": " + a.clip.name + (a.isPlaying ? "" : " (stopped)") + (a.mute ? " (muted)" : ""));
        }
        foreach (KeyValuePair<string, string> t in Texts()) sb.AppendLine("text " + t.Key + ": " + t.Value.Replace("\n", "\\n"));
        foreach (string label in guiLabels) sb.AppendLine("gui button: " + label);
        foreach (string p in Popups) sb.AppendLine("popup: " + p.Replace("\n", "\\n"));
        Popups.Clear();
        List<Button> buttons = Buttons();
        for (int i = 0; i < buttons.Count; i++) sb.AppendLine("#" + (i + 1) + " " + PathOf(buttons[i].gameObject));
        return sb.ToString();
    }
}

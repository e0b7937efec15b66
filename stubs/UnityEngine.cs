// Plain stand-in for the Unity engine: only the members that this project's files use, and the
// frame loop (Engine) that the example drives in the engine's place. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {

public class Object {
    public string name;
    internal bool destroyed;
    internal bool keepOnLoad;

    /// <summary>
    /// Only a GameObject is destroyed, and at once, leaving the frame loop; Unity also destroys
    /// components and finishes destruction only after the current update.
    /// </summary>
    public static void Destroy(Object obj) {
        if (obj is GameObject g && !g.destroyed) {
            g.destroyed = true;
            Engine.objects.Remove(g);
            Engine.send(g, "OnDestroy");
        }
    }

    public static void DontDestroyOnLoad(Object obj) {
        obj.keepOnLoad = true;
    }
}

// The stand-in's own driver: runs frames as the engine would (Start, Update, coroutines, scaled time).
public static class Engine {
    public static List<GameObject> objects = new List<GameObject>();

    public static void send(GameObject g, string method, params object[] args) {
        foreach (var c in g.components.ToArray()) {
            send(c, method, args);
        }
    }

    public static object send(object target, string method, params object[] args) {
        var m = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null);
        return m == null ? null : m.Invoke(target, args);
    }

    // a new scene: every object of the old one is gone, without messages
    public static void reset() {
        objects.ForEach(g => g.destroyed = true);
        objects.Clear();
        Time.timeScale = 1;
        SceneManager.activated = null;
        SceneManager.loading = null;
    }

    public static void frame(float seconds) {
        Time.deltaTime = seconds * Time.timeScale;
        foreach (var g in objects.ToArray()) {
            foreach (var b in g.components.OfType<MonoBehaviour>().ToArray()) {
                if (!g.activeInHierarchy || g.destroyed) {
                    break;
                }
                if (b.enabled) {
                    if (!b.started) {
                        b.started = true;
                        send(b, "Start");
                    }
                    send(b, "Update");
                }
                b.stepCoroutines();
            }
        }
        Input.keys.Clear();
        SceneManager.step();
    }
}

public class GameObject : Object {
    internal List<Component> components = new List<Component>();
    public bool activeSelf { get; private set; } = true;
    public string tag = "Untagged";
    public Transform transform;

    public GameObject(string name = "GameObject") {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
        activeSelf = value;
    }

    public T GetComponent<T>() {
        return components.OfType<T>().FirstOrDefault();
    }

    public T AddComponent<T>() where T : Component, new() {
        return (T)add(new T());
    }

    internal Component add(Component c) {
        c.gameObject = this;
        if (c is Transform t) {
            if (transform != null) {
                t.parent = transform.parent;
                components.Remove(transform);
            }
            transform = t;
        }
        components.Add(c);
        Engine.send(c, "Awake");
        return c;
    }

    // a copy with copies of its components, as Instantiate makes; the copied transform replaces the new one, without a parent
    internal GameObject copy() {
        var g = new GameObject(name) { tag = tag };
        foreach (var c in components) {
            var clone = (Component)c.copyFields();
            if (clone is MonoBehaviour b) {
                b.started = false;
                b.coroutines = new List<Coroutine>();
            }
            g.add(clone);
        }
        return g;
    }

    /// <summary>
    /// Any tag string is accepted here; Unity throws for a tag that is not defined in the project.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) {
        return FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    public static GameObject[] FindGameObjectsWithTag(string tag) {
        return Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }
}

public class Component : Object {
    public GameObject gameObject;
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() {
        return gameObject.GetComponent<T>();
    }

    internal object copyFields() {
        return MemberwiseClone();
    }
}

public class Behaviour : Component {
    public bool enabled = true;
}

public class Coroutine {
    internal IEnumerator routine;
    internal string name;
    internal float wait;
}

public class MonoBehaviour : Behaviour {
    internal bool started;
    internal List<Coroutine> coroutines = new List<Coroutine>();

    public Coroutine StartCoroutine(IEnumerator routine) {
        return start(routine, null);
    }

    public Coroutine StartCoroutine(string methodName) {
        return start((IEnumerator)Engine.send(this, methodName), methodName);
    }

    public void StopCoroutine(string methodName) {
        coroutines.RemoveAll(c => c.name == methodName);
    }

    Coroutine start(IEnumerator routine, string name) {
        var c = new Coroutine { routine = routine, name = name };
        coroutines.Add(c);
        step(c);
        return c;
    }

    void step(Coroutine c) {
        if (!c.routine.MoveNext()) {
            coroutines.Remove(c);
        } else {
            c.wait = c.routine.Current is WaitForSeconds w ? w.seconds : 0;
        }
    }

    internal void stepCoroutines() {
        foreach (var c in coroutines.ToArray()) {
            c.wait -= Time.deltaTime;
            if (c.wait <= 0 && coroutines.Contains(c)) {
                step(c);
            }
        }
    }
}

public class WaitForSeconds {
    internal float seconds;

    public WaitForSeconds(float seconds) {
        this.seconds = seconds;
    }
}

public class WaitForEndOfFrame {
}

public class Transform : Component {
    /// <summary>
    /// A plain field here: moving a parent leaves its children where they are, unlike Unity, where
    /// world position follows the parent.
    /// </summary>
    public Vector3 position;
    public Vector3 localScale = new Vector3(1, 1, 1);
    public Transform parent;
}

public class RectTransform : Transform {
}

public struct Vector2 {
    public float x, y;

    public Vector2(float x, float y) {
        this.x = x;
        this.y = y;
    }

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
        return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    }
}

public struct Quaternion {
    public static Quaternion identity => new Quaternion();
}

public struct Bounds {
    public Vector3 size;
}

public class Renderer : Component {
    public Bounds bounds;
}

public class Animator : Behaviour {
    /// <summary>
    /// Does nothing here; Unity sets the named trigger parameter of the animator.
    /// </summary>
    public void SetTrigger(string name) {
    }
}

public class Canvas : Behaviour {
}

// orthographic camera looking along z
public class Camera : Behaviour {
    /// <summary>
    /// The screen is fixed at 720 by 1280 here; Unity reports the real size of the camera's target.
    /// </summary>
    public int pixelWidth = 720;
    public int pixelHeight = 1280;
    public float orthographicSize = 5;
    public float aspect => (float)pixelWidth / pixelHeight;

    public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

    public Vector3 ScreenToWorldPoint(Vector3 p) {
        var c = transform.position;
        return new Vector3(c.x + (p.x / pixelWidth - 0.5f) * 2 * orthographicSize * aspect,
            c.y + (p.y / pixelHeight - 0.5f) * 2 * orthographicSize, c.z + p.z);
    }
}

public static class RectTransformUtility {
    /// <summary>
    /// Always succeeds here; Unity returns false when the screen ray misses the rectangle's plane.
    /// </summary>
    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
        worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
        return true;
    }
}

public static class Time {
    public static float timeScale = 1;
    public static float deltaTime;
}

public static class Mathf {
    public static float Abs(float f) => Math.Abs(f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
}

public enum KeyCode { Escape }

public static class Input {
    internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();

    // the stand-in's own: a key goes down in the next frame
    public static void press(KeyCode key) {
        keys.Add(key);
    }

    public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
}

public static class Handheld {
    public static void Vibrate() {
        Console.WriteLine("[vibrate]");
    }
}

// PlayerPrefs kept in a file beside the program, so that progress outlives a restart
public static class PlayerPrefs {
    static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
    static Dictionary<string, int> values = File.Exists(file)
        ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
        : new Dictionary<string, int>();

    public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;

    public static void SetInt(string key, int value) {
        values[key] = value;
    }

    public static void DeleteAll() {
        values.Clear();
        Save();
    }

    public static void Save() {
        File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
    }
}

public static class Application {
    public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
}

public class AudioClip : Object {
}

public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool loop;

    public void Play() {
        Console.WriteLine("[music] " + clip.name + (loop ? " (loop)" : ""));
    }

    public void PlayOneShot(AudioClip clip) {
        Console.WriteLine("[sound] " + clip.name);
    }
}

// assets are files below Resources beside the program
public static class Resources {
    public static T Load<T>(string path) where T : Object, new() {
        var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
        var found = Directory.Exists(dir) && Directory.EnumerateFiles(dir, Path.GetFileName(path) + ".*").Any();
        // Gives a new, empty object named after the path whenever a matching file exists, not the
        // asset's content as Unity does.
        return found ? new T { name = Path.GetFileName(path) } : null;
    }

    /// <summary>
    /// Empty and returns nothing here; Unity's version unloads unused assets and returns an
    /// AsyncOperation.
    /// </summary>
    public static void UnloadUnusedAssets() {
    }
}

// a bundle is a zip archive of named assets
public class AssetBundle : Object {
    string[] assets;

    /// <summary>
    /// A missing file throws here; Unity returns null for a bundle it cannot load.
    /// </summary>
    public static AssetBundle LoadFromFile(string path) {
        using (var zip = ZipFile.OpenRead(path)) {
            return new AssetBundle { name = Path.GetFileName(path), assets = zip.Entries.Select(e => Path.GetFileNameWithoutExtension(e.Name)).ToArray() };
        }
    }

    public T LoadAsset<T>(string name) where T : Object, new() {
        return assets.Contains(name) ? new T { name = name } : null;
    }
}

public class Sprite : Object {
}

public class AsyncOperation {
    public float progress;
    public bool allowSceneActivation = true;
    internal string scene;
}

// sign-in stand-in: a signed-in local user; reports are printed and answered
public static class Social {
    public static class localUser {
        /// <summary>
        /// Signed in from the start here; in Unity a user counts as authenticated only after
        /// Authenticate succeeds.
        /// </summary>
        public static bool authenticated = true;
    }

    public static void ReportScore(long score, string board, Action<bool> callback) {
        Console.WriteLine("[social] score " + score + " to " + board);
        callback(true);
    }

    public static void ReportProgress(string achievement, double progress, Action<bool> callback) {
        Console.WriteLine("[social] achievement " + achievement + " " + progress + "%");
        callback(true);
    }
}
}

namespace UnityEngine.SceneManagement {

public static class SceneManager {
    internal static AsyncOperation loading;
    // the stand-in's own: the scene that was activated, which ends this screen
    public static string activated;

    public static AsyncOperation LoadSceneAsync(string scene) {
        return loading = new AsyncOperation { scene = scene };
    }

    internal static void step() {
        if (loading == null) {
            return;
        }
        // Here no scene is loaded: progress rises 0.3 a frame up to 0.9, and activation destroys
        // every object not kept and records the scene name.
        loading.progress = Math.Min(0.9f, loading.progress + 0.3f);
        if (loading.allowSceneActivation && loading.progress >= 0.9f) {
            loading.progress = 1;
            foreach (var g in Engine.objects.Where(g => !g.keepOnLoad).ToArray()) {
                Object.Destroy(g);
            }
            activated = loading.scene;
            loading = null;
        }
    }
}
}

namespace UnityEngine.UI {

public class Text : Behaviour {
    public string text = "";
}

public class Image : Behaviour {
    public Sprite sprite;
}

public class Slider : Behaviour {
    public float value;
}
}

namespace UnityEngine.EventSystems {

public class PointerEventData {
    public Vector2 position;
}

public interface IEndDragHandler {
    void OnEndDrag(PointerEventData eventData);
}
}

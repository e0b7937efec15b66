// The engine's part, as one short example: builds the gameplay screen's objects as its scene would,
// starts them, runs frames and turns typed commands into button clicks, taps and drags.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds a gameplay screen: each linkable GameManager field gets an object named after it, prefabs
/// and hidden panels start inactive, and run and show drive and report it one frame at a time.
/// </summary>
public class Scene {
    /// <summary>
    /// One frame in unscaled seconds; Engine.frame multiplies it by Time.timeScale, so at a time
    /// scale of 0 frames still run but no game time passes.
    /// </summary>
    public const float frameTime = 1 / 30f;
    public GameManager manager;
    public AdsManager ads;
    public Sdkbox.IAP iap;
    /// <summary>
    /// Only fields declared on GameManager itself, not inherited ones; the constructor fills those
    /// typed as a component or GameObject, and show lists the active GameObject ones.
    /// </summary>
    static readonly FieldInfo[] links = typeof(GameManager).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
    /// <summary>
    /// Every object made by make, keyed by name; making the same name again replaces the earlier
    /// entry.
    /// </summary>
    Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Deactivated once the screen is built; their children then count as hidden too, through
    /// activeInHierarchy.
    /// </summary>
    static readonly string[] hidden = ("game shop gameover pause timestop wonBg finalWave helpBg powerupsBg rewardPopup loading "
        + "freeLive watchVideoGameplay slide1 slide2 slide3 slide4 slide5 slide6 slide7").Split(' ');
    /// <summary>
    /// Each entry reads "parent: child child"; every name must already be in objects, or the
    /// constructor throws KeyNotFoundException.
    /// </summary>
    static readonly string[] children = {
        "prepare: prepareBg shop watchVideoPrepare freeCoins",
        "prepareBg: bombsCountMenu minesCountMenu timeCountMenu",
        "game: scoreText life1 life2 life3 progress minesPowerup bombsPowerup watchVideoGameplay timestop finalWave gameHeader bombsCountGame minesCountGame timeCountGame",
        "helpBg: slide1 slide2 slide3 slide4 slide5 slide6 slide7",
        "wonBg: wonHeader wonScore star1 star2 star3",
        "gameover: loseHeader freeLive",
        "coinsHolder: coinsCount"
    };
    /// <summary>
    /// Extra components that make adds by name; the prefabs need theirs because spawned copies are
    /// made from them.
    /// </summary>
    static readonly Dictionary<string, Type[]> components = new Dictionary<string, Type[]> {
        ["scoreText"] = new[] { typeof(Text) },
        ["background"] = new[] { typeof(Image) },
        ["progress"] = new[] { typeof(Slider) },
        ["star1"] = new[] { typeof(Animator) },
        ["star2"] = new[] { typeof(Animator) },
        ["star3"] = new[] { typeof(Animator) },
        ["loading"] = new[] { typeof(Slider), typeof(LoadingManager) },
        ["minesPowerup"] = new[] { typeof(DragAndDropMine) },
        ["bombsPowerup"] = new[] { typeof(DragAndDropBomb) },
        ["mainCanvas"] = new[] { typeof(RectTransform) },
        ["comboPrefab"] = new[] { typeof(ComboAI), typeof(Renderer), typeof(Text) },
        ["zombiePrefab"] = new[] { typeof(ZombieAI), typeof(Animator) }
    };

    /// <summary>
    /// Order matters: services and the sound player exist before GameManager, every link is set
    /// before the first frame sends Start, and the closing frame brings the screen to its opening
    /// state before show is first called.
    /// </summary>
    public Scene(int level) {
        Engine.reset();
        GlobalData.selectedLevel = level;
        // At z -10, a screen point given a depth of 10 lands on world z 0, which is where
        // SpawnManager places zombies.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        iap = service<Sdkbox.IAP>("iap");
        ads = service<AdsManager>("ads");
        service<AssetManager>("asset");
        // AudioSource goes on first because components get Awake as they are added, and
        // SoundManager's Awake looks the AudioSource up.
        new GameObject("sound").AddComponent<AudioSource>().gameObject.AddComponent<SoundManager>();
        manager = new GameObject("GameManager") { tag = "GameController" }.AddComponent<GameManager>();
        // A Transform field gets the object's own transform; any other component type is added
        // through add.
        foreach (var f in links.Where(f => typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(GameObject))) {
            var g = make(f.Name);
            f.SetValue(manager, f.FieldType == typeof(GameObject) ? g : f.FieldType == typeof(Transform) ? g.transform : add(g, f.FieldType));
        }
        // zombiePrefab is not among GameManager's fields, so it is made and linked here.
        manager.spawnManager.gameManager = manager;
        manager.spawnManager.zombiePrefab = make("zombiePrefab").transform;
        // Tags let tap and the tests find spawned copies; the prefabs themselves are deactivated
        // below, so tag searches skip them.
        objects["zombiePrefab"].tag = "zombie";
        objects["minePrefab"].tag = "mine";
        // Renderer bounds start at zero, so the combo text is given a size here.
        objects["comboPrefab"].GetComponent<Renderer>().bounds.size = new Vector3(1.5f, 0.6f, 0);
        foreach (var line in children) {
            var parts = line.Split(':');
            foreach (var child in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
                objects[child].transform.parent = objects[parts[0]].transform;
            }
        }
        // Only names that were actually made are visited, so a hidden name with no object is
        // ignored.
        foreach (var name in objects.Keys.Where(n => hidden.Contains(n) || n.EndsWith("Prefab"))) {
            objects[name].SetActive(false);
        }
        Engine.frame(frameTime);
    }

    /// <summary>
    /// The tag is the same as the object's name, so each service can be found by tag;
    /// DontDestroyOnLoad keeps it alive when activating a scene destroys the rest.
    /// </summary>
    T service<T>(string tag) where T : Component, new() {
        var g = new GameObject(tag) { tag = tag };
        UnityEngine.Object.DontDestroyOnLoad(g);
        return g.AddComponent<T>();
    }

    GameObject make(string name) {
        var g = objects[name] = new GameObject(name);
        // A name missing from components gets only its Transform.
        foreach (var type in components.GetValueOrDefault(name, new Type[0])) {
            add(g, type);
        }
        return g;
    }

    /// <summary>
    /// AddComponent is generic, so the runtime type is bound through reflection; a type without a
    /// parameterless constructor makes MakeGenericMethod throw.
    /// </summary>
    static Component add(GameObject g, Type type) {
        return (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(g, null);
    }

    /// <summary>
    /// Runs about seconds × 30 frames and stops early once a scene switch is asked for; unlike run,
    /// it adds no extra frame afterwards.
    /// </summary>
    public void wait(float seconds) {
        for (float t = 0; t < seconds && SceneManager.activated == null; t += frameTime) {
            Engine.frame(frameTime);
        }
    }

    // a typed command, then one frame
    public void run(string command) {
        // An empty command has no words[0] and throws, so Main skips blank lines.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words[0] == "wait") {
            wait(float.Parse(words[1], CultureInfo.InvariantCulture));
            return;
        } else if (words[0] == "escape") {
            // The key counts as down only during the frame at the end of run; Engine.frame clears
            // it afterwards.
            Input.press(KeyCode.Escape);
        } else if (words[0] == "background") {
            Engine.send(manager.gameObject, "OnApplicationPause", true);
        } else if (words[0] == "video") {
            // Any word except on turns videos off.
            ads.setVideoAvailable(words[1] == "on");
        } else if (words[0] == "tap") {
            // Counts from 1 over the active zombies in creation order, so "tap 1" hits the oldest
            // one left; a number out of range throws IndexOutOfRangeException.
            Engine.send(GameObject.FindGameObjectsWithTag("zombie")[int.Parse(words[1]) - 1], "OnMouseDown");
        } else if (words[0] == "drag") {
            // "drag bomb" finds bombsPowerup; the drop is skipped while its handler is disabled,
            // as a disabled component gets no drag events.
            var handler = objects[words[1] + "sPowerup"].GetComponent<IEndDragHandler>();
            if (((Behaviour)handler).enabled) {
                handler.OnEndDrag(new PointerEventData { position = new Vector2(float.Parse(words[2]), float.Parse(words[3])) });
            }
        } else {
            // Any other word names a public GameManager method, a button handler; an overloaded
            // name throws AmbiguousMatchException.
            var method = typeof(GameManager).GetMethod(words[0]) ?? throw new ArgumentException("no button " + words[0]);
            // Only the second word is passed, converted to the first parameter's type, as in
            // "buyIAP 80coins"; errors come back wrapped in TargetInvocationException.
            method.Invoke(manager, words.Length > 1 ? new[] { Convert.ChangeType(words[1], method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) } : null);
        }
        Engine.frame(frameTime);
    }

    // what the screen shows
    public string show() {
        // Once a scene switch is asked for, the screen is gone, so only the scene's name is
        // reported.
        if (SceneManager.activated != null) {
            return "scene asked for: " + SceneManager.activated;
        }
        var shown = links.Select(f => f.GetValue(manager) as GameObject)
            .Where(g => g != null && g.activeInHierarchy && !g.name.StartsWith("life") && !g.name.StartsWith("line"));
        // Texts are listed whether or not their object is shown; prefab texts are left out.
        var texts = objects.Values.Select(g => g.GetComponent<Text>()).Where(t => t != null && !t.gameObject.name.EndsWith("Prefab"));
        // Combo copies keep the prefab's Untagged tag; the inactive prefab itself is not found.
        var combos = GameObject.FindGameObjectsWithTag("Untagged").Select(g => g.GetComponent<ComboAI>()).Where(c => c != null);
        return "shown: " + string.Join(" ", shown.Select(g => g.name))
            + "\ntexts: " + string.Join(", ", texts.Select(t => t.gameObject.name + "=" + t.text))
            + "\nlives: " + new[] { manager.life1, manager.life2, manager.life3 }.Count(g => g.activeInHierarchy)
            + ", progress: " + manager.progress.GetComponent<Slider>().value.ToString("0.00", CultureInfo.InvariantCulture)
            + ", loading: " + manager.loading.GetComponent<Slider>().value.ToString("0.00", CultureInfo.InvariantCulture)
            + ", background: " + manager.background.GetComponent<Image>().sprite?.name
            + ", zombies: " + GameObject.FindGameObjectsWithTag("zombie").Length
            + ", combo: " + string.Join(" ", combos.Select(c => c.GetComponent<Text>().text))
            + ", time: " + Time.timeScale.ToString(CultureInfo.InvariantCulture);
    }
}

public static class Program {
    public static void Main(string[] args) {
        // The first argument picks the level, 1 by default; a non-number throws.
        var scene = new Scene(args.Length > 0 ? int.Parse(args[0]) : 1);
        Console.WriteLine(scene.show());
        string line;
        while (SceneManager.activated == null && (line = Console.ReadLine()) != null) {
            if (line.Trim() == "") {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            try {
                scene.run(line);
            } catch (Exception e) {
                // Reflection wraps errors from button methods, so the inner message is the one
                // that names the cause.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            Console.WriteLine(scene.show());
        }
    }
}

// The host: does Unity's part for the game. Builds the scene in code, runs frames of 1/30 s of game
// time and reads commands, one a line, from standard input. Tests reuse its scene and commands.
using Assets.Scripts.Game.Core;
using Assets.Scripts.Game.UI;
using FairyGUI;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// One game frame is 1/30 s, about 0.0333 s; LoadScene and Wait advance time only in these
    /// whole frames.
    /// </summary>
    public const float Frame = 1f / 30f;

    static void Main(string[] args)
    {
        // Only --seed N as the first two arguments sets the seed, and int.Parse throws on a
        // non-number. Without it the tick count seeds Random, so runs differ.
        int seed = args.Length > 1 && args[0] == "--seed" ? int.Parse(args[1]) : Environment.TickCount;
        LoadScene(seed);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                // With piped input each command is echoed after "> ", so the output reads as a
                // transcript of commands and their results.
                Console.WriteLine("> " + line);
            }
            if (!Command(line))
            {
                break;
            }
        }
    }

    // Rings of radius 6 round P1 (-4,0,0), the player's, and C2 (4,0,0) cross at x = 0; the straight
    // road runs along x = 0. Runs the first frame.
    public static void LoadScene(int seed)
    {
        Runtime.Load();
        UnityEngine.Random.InitState(seed);
        Runtime.Register("Enemy", Car("Enemy"));
        Runtime.Register("Model/Coins", Trigger<Coins>("Coins", 0, 0));

        Transform manager = new GameObject("GameManager").transform;
        // Every group sits at the origin with no turn, so each point below is in world
        // coordinates.
        Transform group = Point(manager, "EnemyCreatePoint", 0, 0, 0).transform;
        // E1 (10,0), E2 (4,6) and E3 (4,-6) are each 6 from C2 (4,0), so enemies start on its
        // ring. E2 and E3 face 90° and 270°.
        Point(group, "E1", 10, 0, 0);
        Point(group, "E2", 4, 6, 90);
        Point(group, "E3", 4, -6, 270);
        group = Point(manager, "PlayerCreatePoint", 0, 0, 0).transform;
        // P1 (-10,0) and P2 (-4,-6) are 6 from the player's centre (-4,0).
        Point(group, "P1", -10, 0, 0);
        Point(group, "P2", -4, -6, 90);
        group = Point(manager, "CreateCoinsPoint", 0, 0, 0).transform;
        // The coins lie on the player's ring too: C1 (-7,5.2) is √(3² + 5.2²) = √36.04 ≈ 6.003
        // from (-4,0), and C3 (-9.2,-3) is the same.
        Point(group, "C1", -7, 5.2f, 0);
        Point(group, "C2", -7, -5.2f, 0);
        Point(group, "C3", -9.2f, -3, 0);
        group = Point(manager, "EnemyLinePoint", 0, 0, 0).transform;
        // L1 (0,12) faces 180°, towards -z, and L2 (0,-12) faces 0°, towards +z. This road meets
        // both rings where x = 0, at z = ±√(36 − 16) ≈ ±4.47.
        Point(group, "L1", 0, 12, 180);
        Point(group, "L2", 0, -12, 0);
        // These direct children share names with points inside the groups: C2 and P1 here are the
        // ring centres (4,0) and (-4,0).
        Point(manager, "C2", 4, 0, 0);
        Point(manager, "P1", -4, 0, 0);
        // Added last, once every point and template exists; Unity runs a component's Awake as soon
        // as it is added to an active object.
        manager.gameObject.AddComponent<GameManager>();

        Car("Player");
        // Both score points are 6 from (-4,0): (-4,6) is the top of the player's ring, and (2,0)
        // is its rightmost point.
        Trigger<OtherScorePoint>("OtherScorePoint", -4, 6);
        Trigger<OtherScorePoint>("OtherScorePoint", 2, 0);
        // Order matters: MenuUI's Awake needs the package that MainUI's Awake loads.
        new GameObject("MainUI").AddComponent<MainUI>();
        new GameObject("MenuUI").AddComponent<MenuUI>();
        Runtime.Frame(Frame);
    }

    static GameObject Point(Transform parent, string name, float x, float z, float yaw)
    {
        GameObject obj = new GameObject(name);
        // Position and yaw are set before SetParent, which by default keeps world placement, so
        // the given numbers stay world coordinates under any parent.
        obj.transform.position = new Vector3(x, 0, z);
        obj.transform.eulerAngles = new Vector3(0, yaw, 0);
        if (parent != null)
        {
            obj.transform.SetParent(parent);
        }
        return obj;
    }

    static GameObject Trigger<T>(string name, float x, float z) where T : Component, new()
    {
        GameObject obj = Point(null, name, x, z, 0);
        // A root object with no turn; the BoxCollider is what lets T's OnTriggerEnter see cars.
        obj.AddComponent<BoxCollider>();
        obj.AddComponent<T>();
        return obj;
    }

    static GameObject Car(string name)
    {
        GameObject car = new GameObject(name);
        car.AddComponent<Rigidbody>();
        // This 1.2 × 1 × 1.2 box is what touches other cars, coins and score points.
        car.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1, 1.2f);
        car.AddComponent<MeshFilter>();
        car.AddComponent<MeshRenderer>();
        car.AddComponent<Enemy>();
        return car;
    }

    public static void Wait(float seconds)
    {
        // Rounds to whole frames: 1 s gives 30 frames, 0.5 s gives 15, and 0.01 s gives round(0.3)
        // = 0, so no frame runs.
        for (int i = (int)Math.Round(seconds / Frame); i > 0; i--)
        {
            Runtime.Frame(Frame);
        }
    }

    // The top-most visible object of that name.
    public static GObject Find(string name) => Find(GRoot.inst, name);

    static GObject Find(GComponent com, string name)
    {
        // Walks children from last to first and skips each invisible child together with
        // everything under it. Inside a visible component, a deeper match wins over the
        // component's own name.
        foreach (GObject child in Enumerable.Reverse(com.children).Where(c => c.visible))
        {
            GObject found = child is GComponent c ? Find(c, name) : null;
            if (found != null || child.name == name)
            {
                return found ?? child;
            }
        }
        return null;
    }

    // Runs one command; false on quit.
    public static bool Command(string line)
    {
        // Splits into at most three parts, so "type nameInput a b" keeps words[2] = "a b". An
        // empty line gives one empty word and falls through to the help text.
        string[] words = line.Trim().Split(' ', 3);
        // Any command with a second word, except wait, treats that word as a name and needs a
        // visible match before the switch runs.
        bool named = words.Length > 1 && words[0] != "wait";
        GObject target = named ? Find(words[1]) : null;
        if (named && target == null)
        {
            Console.WriteLine("no visible " + words[1]);
            return true;
        }
        switch (words[0])
        {
            case "wait":
                // Invariant culture makes 0.5 parse the same under any locale.
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                // The listeners are invoked directly, with no check that the object is a button.
                target.onClick.Call();
                break;
            case "press":
                // press and release are separate commands, so a held button such as fast or brake
                // can stay down across waits.
                target.onTouchBegin.Call();
                break;
            case "release":
                target.onTouchEnd.Call();
                break;
            case "type":
                target.text = words.Length > 2 ? words[2] : "";
                break;
            case "pause":
                // Sends OnApplicationPause with true, as Unity does when the app is paused.
                Runtime.Broadcast("OnApplicationPause", true);
                break;
            case "screen":
                Print(GRoot.inst, "");
                PrintGame();
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: wait S, click NAME, press NAME, release NAME, type NAME TEXT, pause, screen, quit");
                break;
        }
        return true;
    }

    static void Print(GComponent com, string indent)
    {
        foreach (Controller controller in com.controllers)
        {
            // Controllers print first as [name index], giving each one's selected page.
            Console.WriteLine(indent + "[" + controller.name + " " + controller.selectedIndex + "]");
        }
        foreach (GObject child in com.children.Where(c => c.visible))
        {
            if (child.name != null)
            {
                Console.WriteLine(indent + child.name + (string.IsNullOrEmpty(child.text) ? "" : ": " + child.text));
            }
            if (child is GComponent c)
            {
                // Unnamed components add no indent, so their children show at the level of the
                // nearest named parent.
                Print(c, child.name == null ? indent : indent + "  ");
            }
        }
    }

    static void PrintGame()
    {
        GameManager manager = GameManager.inst;
        // Reads GameManager and GameRole fields directly. It counts only coins whose _isRun is
        // set, which Coins clears on pickup.
        Console.WriteLine("state " + manager._gameState + (manager._isPause ? " (paused)" : "") + ", score " + GameRole.inst.GetScore()
            + ", coins " + GameRole.inst.GetCoinsCnt() + ", coins on the road " + manager._coinsList.Count(c => c._isRun));
        // The player comes first, then only running enemies, so only the player can carry the
        // stopped tag.
        foreach (Enemy car in manager._enemyList.Where(c => c._isRun).Prepend(manager._player))
        {
            Console.WriteLine((car._isPlayer ? "player " : car._moveType + " car ") + car.GetComponent<MeshFilter>().mesh.name
                + " at " + car._transform.position + (car._isRun ? "" : " stopped"));
        }
    }
}

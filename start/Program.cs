// The start: the game's scene file is not written, so this builds the objects the scripts look up
// and wires their public fields as the scene would, then runs frames from typed input and prints
// the screen as text after each line.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Scene
{
    public const float FrameTime = 1 / 30f;
    public mapdraw map;
    public GameObject player;
    public GameObject drill;
    public Transform action;
    public TextMeshProUGUI moneytext;
    public progress ox;
    public progress bat;
    public Image[] tools;

    /// <summary>
    /// The map with its inactive tile template, the player beside the 0xF0 tile at (-1, 1), the
    /// drill on the ground to its right, and the money text, bars and tool icons.
    /// </summary>
    public static Scene Build(string dataPath)
    {
        Engine.NewScene();
        Application.dataPath = dataPath;
        var scene = new Scene();
        var mapobject = new GameObject("map");
        scene.map = mapobject.AddComponent<mapdraw>();
        generator gen = mapobject.AddComponent<generator>();
        GameObject ground = Child(mapobject, "ground");
        ground.SetActive(false);
        ground.AddComponent<landtype>().map = scene.map;
        ground.AddComponent<AudioSource>().clip = new AudioClip { name = "break" };
        foreach (string look in new[] { "full", "diag" })
        {
            GameObject part = Child(ground, look);
            part.AddComponent<SpriteRenderer>();
            part.AddComponent<Collider2D>();
        }
        Bar(ground, "pbar");
        Bar(ground, "pbarr");

        scene.player = new GameObject("player");
        scene.player.transform.position = new Vector3(0, 0.95f, 0);
        plmove walker = scene.player.AddComponent<plmove>();
        Rigidbody2D body = scene.player.AddComponent<Rigidbody2D>();
        body.mass = 0.5f;
        body.drag = 1;
        scene.player.AddComponent<CapsuleCollider2D>().size = new Vector2(0.6f, 0.9f);
        scene.player.AddComponent<AudioSource>();
        mouse hands = scene.player.AddComponent<mouse>();
        scene.action = Child(scene.player, "action").transform;
        Camera.main = Child(scene.player, "camera").AddComponent<Camera>();

        scene.drill = new GameObject("drill");
        scene.drill.transform.position = new Vector3(3.5f, 2.5f, 0);
        scene.drill.AddComponent<Rigidbody2D>();
        Collider2D shell = scene.drill.AddComponent<Collider2D>();
        shell.size = new Vector2(2, 3);
        shell.offset = new Vector2(0, -0.5f);
        scene.drill.AddComponent<freezer>().player = scene.player.transform;

        var canvas = new GameObject("canvas");
        scene.moneytext = Child(canvas, "money").AddComponent<TextMeshProUGUI>();
        scene.ox = Bar(canvas, "ox");
        scene.bat = Bar(canvas, "bat");
        scene.tools = new[] { "digtool", "pipetool", "comptool" }.Select(name => Child(canvas, name).AddComponent<Image>()).ToArray();

        scene.map.player = walker;
        scene.map.gen = gen;
        gen.md = scene.map;
        gen.Player = scene.player.transform;
        hands.map = scene.map;
        hands.moneytext = scene.moneytext;
        hands.Drill = scene.drill.transform;
        hands.ox = scene.ox;
        hands.bat = scene.bat;
        hands.digtool = scene.tools[0];
        hands.pipetool = scene.tools[1];
        hands.comptool = scene.tools[2];
        hands.getmoney = new AudioClip { name = "getmoney" };
        hands.placetile = new AudioClip { name = "placetile" };
        hands.lowoxy = new AudioClip { name = "lowoxy" };
        return scene;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static progress Bar(GameObject parent, string name)
    {
        GameObject bar = Child(parent, name);
        Child(bar, "progress");
        return bar.AddComponent<progress>();
    }

    public static float Fill(progress bar)
    {
        return bar.transform.Find("progress").localScale.x;
    }

    /// <summary>
    /// Money, bars, lit tool, positions, and the tiles around the player as hex Data: the action
    /// marker's tile is marked *, the player's @.
    /// </summary>
    public string Screen()
    {
        var text = new StringBuilder();
        string[] names = { "dig", "pipe", "compressor" };
        string lit = string.Join(",", names.Where((name, i) => tools[i].color.a == 1));
        Vector3 at = player.transform.position;
        Vector3 drillat = drill.transform.position;
        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "money {0}  oxygen {1:0.000}  battery {2:0.000}  tool {3}",
            moneytext.text, Fill(ox), Fill(bat), lit));
        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "player {0:0.00},{1:0.00}  drill {2:0.00},{3:0.00}",
            at.x, at.y, drillat.x, drillat.y));
        int px = (int)Math.Round(at.x);
        int py = (int)Math.Round(at.y);
        for (int y = py + 4; y >= py - 5; y--)
        {
            text.Append(y.ToString().PadLeft(5)).Append(' ');
            for (int x = px - 8; x <= px + 8; x++)
            {
                GameObject tile = map.getat(x, y);
                char mark = ' ';
                if (action.gameObject.activeSelf && Math.Round(action.position.x) == x && Math.Round(action.position.y) == y)
                    mark = '*';
                else if (x == px && y == py)
                    mark = '@';
                text.Append(mark).Append(tile == null ? ".." : ((int)(tile.GetComponent(typeof(landtype)) as landtype).Data).ToString("X2"));
            }
            text.AppendLine();
        }
        return text.ToString();
    }
}

public static class Program
{
    /// <summary>
    /// Each input line is one frame, or N frames when it begins with N, holding the keys and
    /// buttons it names (w a s d e 1 2 3 mouse0 mouse1) and the mouse at x,y from the screen's
    /// centre.
    /// </summary>
    public static void Main(string[] args)
    {
        if (args.Length > 0)
            UnityEngine.Random.InitState(int.Parse(args[0]));
        Scene scene = Scene.Build(AppContext.BaseDirectory);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            if (words.Length > 0 && int.TryParse(words[0], out int count))
            {
                frames = count;
                words = words.Skip(1).ToArray();
            }
            Input.held.Clear();
            foreach (string word in words)
            {
                string[] xy = word.Split(',');
                if (xy.Length == 2)
                    Input.mousePosition = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
                else
                    Input.held.Add(word);
            }
            for (int i = 0; i < frames && SceneManager.loadedScene == null; i++)
                Engine.Frame(Scene.FrameTime);
            Console.Write(scene.Screen());
            if (SceneManager.loadedScene != null)
            {
                Console.WriteLine("scene " + SceneManager.loadedScene + " loaded: game over");
                return;
            }
        }
    }
}

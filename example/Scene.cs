/*
 * Load wires the game's components onto freshly built objects, registers each menu button under a
 * command word, then wakes every script and runs one frame. After that, Run turns each command
 * line into pointer state, a one-frame escape, frame steps or a direct button callback. Commands
 * that change input run a frame so the change is seen, while move and button clicks run none.
 * Buttons respond only while active in the hierarchy, and Status condenses the live scene into a
 * single line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using Object = UnityEngine.Object;

// The host's part: builds the objects of the game's scene (art and sounds are blank placeholders), loads them on
// the engine stand-in, runs frames and turns a player's commands into touches, button clicks and keys.
public class Scene
{
    public GroupCreator Creator;
    public HealthWatcher Health;
    public Joy2 Joystick;
    /// <summary>
    /// Keyed by command word; each entry pairs the object whose visibility gates the click with the
    /// callback to run. Registering a word twice keeps only the later entry.
    /// </summary>
    readonly Dictionary<string, (GameObject button, Action click)> buttons = new();

    /// <summary>
    /// Engine.Reset comes first, so a second Load discards the previous world and restarts frame
    /// and time at zero instead of mixing two scenes.
    /// </summary>
    public static Scene Load()
    {
        Engine.Reset();
        Scene scene = new Scene();
        GameObject cam = new GameObject("Main Camera");
        Camera.main = cam.AddComponent<Camera>();
        Camera.main.orthographicSize = 10;
        AutoCamera follow = cam.AddComponent<AutoCamera>();
        follow.camOffset = new Vector3(0, -8, -10);
        follow.UICamera = new GameObject("UI Camera").AddComponent<Camera>();

        // Objects made with new GameObject join the scene at once, but no Awake runs until
        // Engine.Load further down, so every reference assigned here is in place before any script
        // wakes.
        GroupCreator gc = scene.Creator = new GameObject("GroupCreator").AddComponent<GroupCreator>();
        gc.ScoreText = new GameObject("ScoreText").AddComponent<Text>();
        gc.IgScoreText = new GameObject("IgScoreText").AddComponent<Text>();
        gc.MainMenu = new GameObject("MainMenu");
        gc.PauseButton = scene.Button("pause", "PauseButton", null, gc.PauseGame);
        gc.HealthButton = new GameObject("HealthButton");
        scene.Health = gc.HealthButton.AddComponent<HealthWatcher>();
        gc.ResumeButton = scene.Button("resume", "ResumeButton", null, gc.ResumeGame);
        gc.OptionsMenu = new GameObject("OptionsMenu");
        // Sound and music are children of OptionsMenu, so Shown reports them hidden whenever that
        // menu is inactive, even though the buttons themselves are active.
        gc.SoundImg = scene.Button("sound", "Sound", gc.OptionsMenu, gc.Sound).AddComponent<Image>();
        gc.MusicImg = scene.Button("music", "Music", gc.OptionsMenu, gc.Music).AddComponent<Image>();
        GameObject stick = new GameObject("Joystick");
        gc.Controlls = scene.Joystick = stick.AddComponent<Joy2>();
        stick.AddComponent<Image>();
        gc.Controlls.rectTrans = stick.AddComponent<RectTransform>();
        gc.Controlls.JoyBG = Child(new GameObject("JoystickBG"), stick);
        gc.SoundOn = Art<Sprite>("SoundOn");
        gc.SoundOff = Art<Sprite>("SoundOff");
        gc.MusicOn = Art<Sprite>("MusicOn");
        gc.MusicOff = Art<Sprite>("MusicOff");

        GameObject sounds = new GameObject("SoundManager");
        SoundManager sm = sounds.AddComponent<SoundManager>();
        sm.audio = sounds.AddComponent<AudioSource>();
        sm.AttackSounds = new[] { Art<AudioClip>("Attack1"), Art<AudioClip>("Attack2") };
        sm.AoESounds = new[] { Art<AudioClip>("AoE") };
        sm.DieSound = Art<AudioClip>("Die");
        sm.LoseSound = Art<AudioClip>("Lose");
        sm.MagicSound = Art<AudioClip>("Magic");
        sm.RiseSound = Art<AudioClip>("Rise");
        sm.Music = Art<AudioClip>("Music");
        sm.MenuMusic = Art<AudioClip>("MenuMusic");

        EffectManager effects = new GameObject("EffectManager").AddComponent<EffectManager>();
        // Prefab objects stay out of the scene, so their scripts never run; only copies made by
        // Instantiate, which carry the TimedObjectDestructor too, are woken.
        effects.DieEffect = GameObject.Prefab("DieEffect");
        effects.DieEffect.AddComponent<TimedObjectDestructor>();
        effects.NecroEffect = GameObject.Prefab("NecroEffect");
        effects.NecroEffect.AddComponent<TimedObjectDestructor>();
        new GameObject("CursorController").AddComponent<CursorController>();
        TrashCreator trash = new GameObject("Trash").AddComponent<TrashCreator>();
        trash.RandomTrash = true;
        trash.Count = 100;
        trash.Trash = new[] { Art<Sprite>("Bones"), Art<Sprite>("Skull"), Art<Sprite>("Stone") };
        Ads ads = new GameObject("Ads").AddComponent<Ads>();
        // These three are reachable only while MainMenu is active.
        scene.Button("start", "Start", gc.MainMenu, gc.StartGame);
        scene.Button("multiplayer", "Multiplayer", gc.MainMenu, ads.Multiplayer);
        scene.Button("ads", "Ads", gc.MainMenu, ads.ShowAds);

        GameObject fireball = GameObject.Prefab("Fireball");
        fireball.AddComponent<Fireball>();
        fireball.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // The arguments after the attack type are health, attack, range, speed and power. For
        // example, the Brute gets 200 health, 12 attack, range 2, speed 0.8 and power 30.
        gc.EnemyPrefabs = new[]
        {
            Unit("Footman", AttackTypeEnum.Melee, 9, 3, 1.5f, 1, 1, fireball),
            Unit("Knight", AttackTypeEnum.Melee, 60, 8, 1.5f, 1, 10, fireball),
            Unit("Brute", AttackTypeEnum.AoE, 200, 12, 2, 0.8f, 30, fireball),
            Unit("Mage", AttackTypeEnum.Range, 30, 2, 6, 1, 10, fireball),
            Unit("Boss", AttackTypeEnum.AoE, 800, 30, 3, 0.7f, 90, fireball),
            Unit("Warlock", AttackTypeEnum.Range, 150, 6, 8, 0.8f, 30, fireball),
        };
        // Awake runs here for every script built so far, in creation order. The single frame that
        // follows runs Start and the first updates, so Status straight after Load shows frame 1
        // and time 0.02.
        Engine.Load();
        Frames(1);
        return scene;
    }

    /// <summary>
    /// A blank asset that carries only its name; Status prints that name for the current music
    /// clip.
    /// </summary>
    static T Art<T>(string name) where T : Object, new() => new T { name = name };

    /// <summary>
    /// Parenting goes through transform.parent, which keeps the child's world position. The child
    /// is returned so the call can sit inside an assignment.
    /// </summary>
    static GameObject Child(GameObject child, GameObject parent)
    {
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// With a null parent the button sits at the root, so only its own active flag decides whether
    /// Shown lets a click through.
    /// </summary>
    GameObject Button(string command, string name, GameObject parent, Action click)
    {
        GameObject button = new GameObject(name);
        if (parent != null)
        {
            Child(button, parent);
        }
        buttons[command] = (button, click);
        return button;
    }

    /// <summary>
    /// Builds an enemy template outside the scene. The root carries Enemy, a rigidbody and a
    /// collider of radius 0.5, and its children hold the animated, rotating Body, a hidden Helmet
    /// and a health bar.
    /// </summary>
    static GameObject Unit(string name, AttackTypeEnum type, float health, float attack, float range, float speed, int power, GameObject fireball)
    {
        GameObject unit = GameObject.Prefab(name);
        Enemy e = unit.AddComponent<Enemy>();
        unit.AddComponent<Rigidbody2D>();
        unit.AddComponent<CircleCollider2D>().radius = 0.5f;
        GameObject body = Child(GameObject.Prefab("Body"), unit);
        body.AddComponent<RotatingBody>();
        Animation anim = body.AddComponent<Animation>();
        anim.clips["Attack"] = anim.clips["Walk"] = anim.clips["Stay"] = 1;
        e.render = body.AddComponent<Renderer>();
        e.Helmet = Child(GameObject.Prefab("Helmet"), unit);
        e.Helmet.SetActive(false);
        GameObject line = Child(GameObject.Prefab("HealthLine"), unit);
        // Set after parenting, while the root sits at the origin, so the bar ends 0.8 above the
        // unit and keeps that local offset in every copy.
        line.transform.position = new Vector3(0, 0.8f, 0);
        e.healthLine = line.AddComponent<LineRenderer>();
        // Status counts visible bars by this enabled flag.
        e.healthLine.enabled = false;
        e.Fireball = fireball;
        e.AttackType = type;
        e.Health = health;
        e.Attack = attack;
        e.AttackRange = range;
        e.Speed = speed;
        e.EnemyPower = power;
        return unit;
    }

    public void Run(string line)
    {
        // Empty entries are dropped, so a blank or space-only line does nothing.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return;
        }
        // Numbers are parsed with the invariant culture, so 1.5 reads the same on any locale. Move
        // runs no frame, so the new position is seen only by the next command that runs one.
        if (w[0] == "press" || w[0] == "move")
        {
            Input.mousePosition = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), 0);
        }
        switch (w[0])
        {
            case "wait": Frames(int.Parse(w[1])); break;
            // Touch stays true until release. Each frame copies touch into Input.before at its
            // end, so only the frame run by press sees touch without before.
            case "press": Input.touch = true; Frames(1); break;
            case "move": break;
            case "release": Input.touch = false; Frames(1); break;
            // Each frame clears escape at its end, so one escape command lasts exactly one frame.
            case "escape": Input.escape = true; Frames(1); break;
            case "status": Console.WriteLine(Status()); break;
            case "health":
                if (Shown("health", Creator.HealthButton))
                {
                    // The word "down" sends pointer-down, and any other second word sends
                    // pointer-up. Neither runs a frame.
                    if (w[1] == "down") Health.OnPointerDown(new PointerEventData());
                    else Health.OnPointerUp(new PointerEventData());
                }
                break;
            default:
                if (!buttons.TryGetValue(w[0], out var b)) Console.WriteLine("unknown command: " + line);
                else if (Shown(w[0], b.button)) b.click();
                break;
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    static bool Shown(string command, GameObject button)
    {
        // activeInHierarchy requires the object and every ancestor to be active. A hidden button
        // is reported here and the caller skips it.
        if (!button.activeInHierarchy) Console.WriteLine(command + " is hidden");
        return button.activeInHierarchy;
    }

    /// <summary>
    /// Every count comes from FindObjectsOfType, which only sees objects active in the hierarchy,
    /// so deactivated units drop out of all figures. Band and enemies split living units by the
    /// Player flag; fallen counts non-player units still present but no longer Alive, and bosses
    /// counts living foes whose MaxHeatlth exceeds 500.
    /// </summary>
    public string Status()
    {
        GroupCreator gc = Creator;
        Enemy[] units = Object.FindObjectsOfType<Enemy>();
        Enemy[] band = units.Where(e => e.Player && e.Alive).ToArray();
        Enemy[] foes = units.Where(e => !e.Player && e.Alive).ToArray();
        // Only panels currently shown are printed, by name, in this fixed order.
        GameObject[] panels = { gc.MainMenu, gc.OptionsMenu, gc.PauseButton, gc.HealthButton, gc.ResumeButton };
        AudioSource music = Object.FindObjectOfType<SoundManager>().audio;
        // Clip plays are sorted by name, and CRLF in the score text becomes " | ", so the whole
        // status stays on one line; a null score text prints as empty quotes.
        return string.Join(" ",
            $"frame {Engine.frame} time {Time.time:0.00} {gc.gameState} pause {gc.Pause}",
            $"shown [{string.Join(",", panels.Where(p => p.activeInHierarchy).Select(p => p.name))}]",
            $"score \"{gc.ScoreText.text?.Replace("\r\n", " | ")}\" ig \"{gc.IgScoreText.text}\"",
            $"band {band.Length} enemies {foes.Length} fallen {units.Count(e => !e.Player && !e.Alive)} bosses {foes.Count(e => e.MaxHeatlth > 500)}",
            $"power {band.Sum(e => e.EnemyPower)} center {AutoCamera.Center} camera {Camera.main.transform.position} size {Camera.main.orthographicSize:0.00}",
            $"cursor {Object.FindObjectOfType<CursorController>().position}",
            $"bars {units.Count(e => e.healthLine.enabled)} sound {gc.SoundEnable} music {gc.MusicEnable}",
            $"musicclip {(music.clip == null ? "none" : music.clip.name)} playing {music.isPlaying}",
            $"plays [{string.Join(",", Engine.Plays.OrderBy(p => p.Key).Select(p => p.Key + ":" + p.Value))}]",
            $"fireballs {Object.FindObjectsOfType<Fireball>().Length} effects {Object.FindObjectsOfType<TimedObjectDestructor>().Length}",
            $"trash {Object.FindObjectsOfType<SpriteRenderer>().Length}");
    }
}

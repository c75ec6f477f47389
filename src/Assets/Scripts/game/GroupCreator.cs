/*
 * Runs the game flow: menus, pause state, scoring, enemy spawning and the per-frame driving of
 * every Enemy. Start leaves the game paused on the main menu and launches three coroutines that
 * idle while Pause is true. StartGame clears the field, spawns the player's group and the opening
 * enemies, then unpauses. The update coroutine drives live enemies and calls GameOver once no live
 * player unit remains, which pauses again. The creator coroutine tops enemies up to 100 every 15
 * seconds, sized from the player's total power. Best score and the sound toggles persist through
 * PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GroupCreator : MonoBehaviour
{
    /// <summary>
    /// Loaded in Start, and saved only when a finished game beats it.
    /// </summary>
    public static int BestScore;
    public static int CurrentScore;
    public Text ScoreText;
    public Text IgScoreText;
    public GameObject MainMenu;
    public GameObject PauseButton;
    public GameObject HealthButton;
    public GameObject ResumeButton;
    public GameObject OptionsMenu;
    public Joy2 Controlls;
    public Image SoundImg;
    public Image MusicImg;
    public Sprite SoundOn;
    public Sprite SoundOff;
    public Sprite MusicOn;
    public Sprite MusicOff;
    /// <summary>
    /// The slots of the count arrays passed to CreateGroup map to prefabs 0 footmen, 1 knights, 2
    /// brutes, 3 mages, 4 bosses and 5 warlocks. The creator coroutine therefore needs at least six
    /// entries.
    /// </summary>
    public GameObject[] EnemyPrefabs;

    public GameState gameState;
    /// <summary>
    /// While true, all three coroutines stall and update holds enemy velocities at zero.
    /// </summary>
    public bool Pause;
    public bool SoundEnable = true;
    public bool MusicEnable = true;
    /// <summary>
    /// Recomputed on each update pass as whether any live Enemy has Player set.
    /// </summary>
    private bool PlayerAlive;

    private void Start()
    {
        Pause = true;
        IgScoreText.text = string.Empty;
        BestScore = PlayerPrefs.GetInt("BestScore");

        // A missing key defaults to 1, so sound and music start enabled on first launch.
        SoundEnable = PlayerPrefs.GetInt("SoundEnable", 1) == 1;
        SoundImg.sprite = !SoundEnable ? SoundOff : SoundOn;

        MusicEnable = PlayerPrefs.GetInt("MusicEnable", 1) == 1;
        MusicImg.sprite = !MusicEnable ? MusicOff : MusicOn;

        CurrentScore = 0;
        SetScoreText();
        Controlls.Active = false;
        PauseButton.SetActive(false);
        HealthButton.SetActive(false);
        MainMenu.SetActive(true);
        OptionsMenu.SetActive(true);
        ResumeButton.SetActive(false);
        StartCoroutine(creator());
        StartCoroutine(update());
        StartCoroutine(updateGraph());
        SoundManager.PlayMenuMusic();
        gameState = GameState.MainMenu;
    }
    public void StartGame()
    {
        // Removes player and enemy units alike, so a new game starts on an empty field.
        foreach (Enemy e in FindObjectsOfType<Enemy>())
        {
            if (e != null)
            {
                Destroy(e.gameObject);
            }
        }

        // The player's group is five units of prefab 0 around the origin, spread over radius 3.
        CreateGroup(EnemyPrefabs, new int[] { 5, 0, 0, 0, 0, 0 }, Vector2.zero, 3, true);
        for (int i = 0; i < 10; i++)
        {
            Vector3 point = Random.insideUnitCircle * 30;
            // A point inside radius 30 pushed 10 further out, so each starter pair sits 10–40
            // units from the player.
            point += point.normalized * 10;
            CreateGroup(EnemyPrefabs, new int[] { 2, 0, 0, 0, 0 }, point, Mathf.Sqrt(2), false);
        }
        Vector3 point2 = Random.insideUnitCircle * 20;
        point2 += point2.normalized * 20;
        // One unit of prefab 0 and one of prefab 4, the boss slot, placed 20–40 units out with a
        // spread radius of 10.
        CreateGroup(EnemyPrefabs, new int[] { 1, 0, 0, 0, 1 }, point2, 10, false);
        CurrentScore = 0;
        HealthWatcher.ShowHealth = false;
        Pause = false;
        PlayerAlive = true;
        Controlls.Active = true;
        PauseButton.SetActive(true);
        HealthButton.SetActive(true);
        MainMenu.SetActive(false);
        OptionsMenu.SetActive(false);
        ResumeButton.SetActive(false);
        SoundManager.PlayMusic();
        gameState = GameState.InGame;
        // Calls a static method on an Android Java class.
        AndroidJavaClass adClass = new AndroidJavaClass("com.example.ucad.ADManager");
        adClass.CallStatic("ShowBanner");
    }
    public void GameOver()
    {
        SoundManager.PlayLose();
        gameState = GameState.MainMenu;
        foreach (Enemy r in FindObjectsOfType<Enemy>())
        {
            // Only the remaining player units are removed; enemies stay on the field behind the
            // menu.
            if (r != null && r.Player)
            {
                Destroy(r.gameObject);
            }
        }
        HealthWatcher.ShowHealth = false;
        if (CurrentScore > BestScore)
        {
            BestScore = CurrentScore;
            PlayerPrefs.SetInt("BestScore", BestScore);
        }

        IgScoreText.text = string.Empty;
        SetScoreText();
        Pause = true;
        Controlls.Active = false;
        PauseButton.SetActive(false);
        HealthButton.SetActive(false);
        MainMenu.SetActive(true);
        OptionsMenu.SetActive(true);
        ResumeButton.SetActive(false);
        ShowCPAD();
    }
    private void SetScoreText()
    {
        // D5 pads to five digits, so a score of 42 shows as 00042.
        ScoreText.text = "分数: " + CurrentScore.ToString("D5");
        ScoreText.text += "\r\n最高: " + BestScore.ToString("D5");
    }
    public void Sound()
    {
        SoundEnable = !SoundEnable;
        SoundImg.sprite = !SoundEnable ? SoundOff : SoundOn;
        // Stored as 0/1 to match how Start reads it back.
        PlayerPrefs.SetInt("SoundEnable", !SoundEnable ? 0 : 1);
    }
    public void Music()
    {
        MusicEnable = !MusicEnable;
        MusicImg.sprite = !MusicEnable ? MusicOff : MusicOn;
        PlayerPrefs.SetInt("MusicEnable", !MusicEnable ? 0 : 1);
    }
    public void PauseGame()
    {
        IgScoreText.text = string.Empty;
        Pause = true;
        Controlls.Active = false;
        PauseButton.SetActive(false);
        HealthButton.SetActive(false);
        MainMenu.SetActive(false);
        OptionsMenu.SetActive(true);
        ResumeButton.SetActive(true);
        gameState = GameState.Pause;
        ShowCPAD();
    }
    public void ResumeGame()
    {
        Pause = false;
        PlayerAlive = true;
        Controlls.Active = true;
        PauseButton.SetActive(true);
        HealthButton.SetActive(true);
        MainMenu.SetActive(false);
        OptionsMenu.SetActive(false);
        ResumeButton.SetActive(false);
        gameState = GameState.InGame;
        ShowCPAD();
    }

    void Update()
    {
        // Escape is the Android back key here; it calls a static Exit method on a Java class.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            AndroidJavaClass payClass = new AndroidJavaClass("com.example.ucpaysdk.PayManager");
            payClass.CallStatic("Exit");
        }
    }

    IEnumerator update()
    {
        yield return null;
        while (true)
        {
            // The snapshot is taken before the pause wait. Enemies spawned while paused, such as
            // by StartGame, are skipped until the next pass, and destroyed ones compare equal to
            // null and drop out.
            Enemy[] enemys = FindObjectsOfType<Enemy>();
            PlayerAlive = false;
            while (Pause)
            {
                foreach (Enemy e in enemys)
                {
                    if (e != null && e.Alive)
                    {
                        // Stops drift while paused, reapplied every third frame.
                        e.rigid.velocity = Vector2.zero;
                    }
                }
                yield return null;
                yield return null;
                yield return null;
            }

            IgScoreText.text = CurrentScore.ToString("D5");

            int Count = 0;
            foreach (Enemy e in enemys)
            {
                if (e != null && e.Alive)
                {
                    e.EnemyUpdate();
                    // Ends true if any live unit in the snapshot belongs to the player.
                    PlayerAlive = PlayerAlive || e.Player;
                    Count++;
                    // Yields one frame after every 101 live enemies, spreading a large pass over
                    // several frames.
                    if (Count > 100)
                    {
                        Count = 0;
                        yield return null;
                    }
                }
            }

            if (!PlayerAlive)
            {
                // GameOver sets Pause, so the next pass waits in the pause loop.
                GameOver();
            }
            yield return null;
        }
    }

    IEnumerator updateGraph()
    {
        while (Pause)
        {
            yield return null;
        }
        while (true)
        {
            while (Pause)
            {
                yield return null;
            }

            foreach (Enemy e in FindObjectsOfType<Enemy>())
            {
                // Only enemies that are alive and whose renderer is on screen get a graphics
                // update, once per frame.
                if (e != null && e.Alive && e.render.isVisible)
                {
                    e.GraphUpdate();
                }
            }

            yield return null;
        }
    }
    IEnumerator creator()
    {
        while (Pause)
        {
            yield return null;
        }
        while (true)
        {
            while (Pause)
            {
                yield return null;
            }

            int EnemyCount = 0;
            int PlayerPower = 0;
            int BossCount = 0;
            // Counts every Enemy object, alive or not. A non-player unit with MaxHeatlth above 500
            // counts as a boss, and PlayerPower sums the EnemyPower of player units.
            foreach (Enemy e in FindObjectsOfType<Enemy>())
            {
                if (!e.Player)
                {
                    EnemyCount++;
                    if (e.MaxHeatlth > 500)
                    {
                        BossCount++;
                    }
                }
                else
                {
                    PlayerPower += e.EnemyPower;
                }
            }

            // Groups are created until the non-player count reaches 100, so one pass may spawn
            // several.
            while (EnemyCount < 100)
            {
                int Footmen;
                int Knights;
                int Brutes;
                int Warlocks;
                int Bosses;
                int Mages;

                // Trace with PlayerPower 10: the budget is drawn from 7..20, say 15. That allows
                // no bosses, brutes or warlocks. The knight cap is 1 and Random.Range(0,2) gives,
                // say, 1, which drops Footmen to 5. A mage of 0 or 1 would come out of that
                // knight. The result is 5 footmen and 1 knight with radius √6≈2.45.
                Footmen = Mathf.RoundToInt(Random.Range(Mathf.Clamp(PlayerPower * 0.7f, 2, 300), Mathf.Clamp(PlayerPower * 2, 5, 900000)));

                // Each boss costs 90 of the budget, with at most two per group. A group that would
                // push the field past three bosses gets none.
                Bosses = Mathf.Clamp(Footmen / 90, 0, 2);
                Bosses = Random.Range(0, Bosses + 1);
                if (BossCount + Bosses > 3)
                {
                    Bosses = 0;
                }
                Footmen -= Bosses * 90;

                Brutes = Mathf.Clamp(Footmen / 30, 0, 30);
                Brutes = Random.Range(0, Brutes + 1);
                Footmen -= Brutes * 30;
                // Warlocks, and Mages below, are converted from brutes and knights, at most two
                // each, so those counts never go negative.
                Warlocks = Mathf.Clamp(Random.Range(0, Brutes + 1), 0, 2);
                Brutes -= Warlocks;

                Knights = Mathf.Clamp(Footmen / 10, 0, 30);
                // The lower bound Footmen/20 guarantees a minimum number of knights.
                Knights = Random.Range(Footmen / 20, Knights + 1);
                Footmen -= Knights * 10;
                Mages = Mathf.Clamp(Random.Range(0, Knights + 1), 0, 2);
                Knights -= Mages;

                if (Bosses > 0)
                {
                    // A boss group keeps only its bosses plus the footmen floor set next.
                    Brutes = Knights = Warlocks = Mages = Footmen = 0;
                }

                // Every group gets 2..20 footmen, so a boss group has exactly 2.
                Footmen = Mathf.Clamp(Footmen, 2, 20);

                // Only footmen, knights and brutes widen the spread.
                float Radius = Mathf.Sqrt(Footmen + Knights + Brutes);
                CreateGroup(EnemyPrefabs, new int[] {
                    Footmen,
                    Knights,
                    Brutes,
                    Mages,
                    Bosses,
                    Warlocks
                },
                FindPoint(Radius), Radius);
                EnemyCount += Footmen + Knights + Brutes + Warlocks + Bosses + Mages;
                BossCount += Bosses;
            }
            yield return new WaitForSeconds(15);
        }
    }
    /// <summary>
    /// Creates Count[i] copies of prefab[i], each at a random point within Radius of center. All
    /// members get the same List as MyGroup, so a change to that list is seen by the whole group.
    /// </summary>
    public void CreateGroup(GameObject[] prefab, int[] Count, Vector2 center, float Radius, bool Player = false)
    {
        List<Enemy> Enemys = new List<Enemy>();

        for (int i = 0; i < Count.Length; i++)
        {
            for (int j = 0; j < Count[i]; j++)
            {
                Enemy e = CreateEnemy(prefab[i], (center + Random.insideUnitCircle * Radius));
                e.SetPlayer(Player);
                Enemys.Add(e);
            }
        }

        foreach (Enemy e in Enemys)
        {
            e.MyGroup = Enemys;
        }
    }
    Vector2 FindPoint(float Radius)
    {
        Vector3 point = Random.insideUnitCircle * 40;
        // Tries up to 100 candidates within 40 units of the origin for one whose box is off
        // camera. If none passes, the last candidate is returned unchecked.
        for (int i = 0; i < 100; i++)
        {
            if (!CheckViwed(point, Radius))
            {
                break;
            }
            point = Random.insideUnitCircle * 40;
        }
        return point;
    }
    bool CheckViwed(Vector2 center, float Radius)
    {
        var planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

        // Bounds takes a full size, so the box reaches Radius/2 from center on x and y.
        var bounds = new Bounds(
            center, // Bounding box origin
            new Vector3(Radius, Radius, 3) // Bounding box size
        );

        return GeometryUtility.TestPlanesAABB(planes, bounds);
    }
    private Enemy CreateEnemy(GameObject prefab, Vector2 position)
    {
        GameObject e = Instantiate(prefab);
        e.transform.position = position;
        // GetComponent returns null if the prefab has no Enemy, and the caller then fails on
        // SetPlayer.
        return e.GetComponent<Enemy>();
    }

    /// <summary>
    /// Logs a marker and calls a static ShowInsert method on an Android Java class. It runs on game
    /// over, pause and resume.
    /// </summary>
    public static void ShowCPAD()
    {
        Debug.LogError("----ShowCPAD----");
        AndroidJavaClass adClass = new AndroidJavaClass("com.example.ucad.ADManager");
        adClass.CallStatic("ShowInsert");
    }
}

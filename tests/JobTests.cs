/*
 * Drives the game's scene through text commands such as start, wait, press, move, release, pause
 * and resume, and checks the resulting unit, camera, menu, sound and saved-score state. Play is
 * the single entry point: it sends each command to the scene, captures what the game writes to the
 * console, and adds it to the per-test log. Arena, Group and WaitFor build on Play to set up
 * fights and advance frames until a condition holds. Parallel runs are switched off because the
 * console, the static camera center, the sound counters in Engine.Plays and the prefs file are
 * shared by every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.Utility;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's jobs, played on the start's scene as a player would, then the rules they rest on.
public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh launch with
    /// saved prefs wiped. Tests that relaunch reassign this field.
    /// </summary>
    Scene scene = Launch(true);
    /// <summary>
    /// Holds the output of every Play in the test, so output printed during a WaitFor loop can
    /// still be searched afterwards.
    /// </summary>
    string log = "";

    static Scene Launch(bool fresh)
    {
        if (fresh)
        {
            // File.Delete does nothing when the file is absent. A relaunch with fresh false keeps
            // whatever SetInt calls or a game over saved earlier.
            File.Delete(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
        }
        return Scene.Load();
    }

    string Play(params string[] commands)
    {
        // The console writer is process-wide, so the original is kept and restored in the finally
        // block even if a command throws.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            foreach (string command in commands) scene.Run(command);
        }
        finally
        {
            Console.SetOut(console);
        }
        log += output;
        // Returns only this call's output, while the log keeps the whole test's output.
        return output.ToString();
    }

    /// <summary>
    /// Object.Destroy takes effect at the end of the frame, so the Alive filter does not hide a
    /// unit destroyed in the same frame. Arena waits a frame for that reason.
    /// </summary>
    static Enemy[] Units(bool player) => Object.FindObjectsOfType<Enemy>().Where(e => e.Player == player && e.Alive).ToArray();
    /// <summary>
    /// A clip that was never played counts as 0 instead of throwing.
    /// </summary>
    static int Plays(string clip) => Engine.Plays.GetValueOrDefault(clip);

    // Starts a game and clears the field, so that only the groups a test places meet the band.
    void Arena()
    {
        Play("start", "wait 1");
        foreach (Enemy e in Units(false)) Object.Destroy(e.gameObject);
        Play("wait 1");
    }

    // Places a group through the creator, by count of each prefab; a lone unit stands exactly at the point.
    List<Enemy> Group(Vector2 at, params int[] counts)
    {
        // Index i of counts is the number of units from prefab i. The tests use index 1 as a melee
        // foe, index 3 as a fireball caster and index 4 as the one with over 500 health. More than
        // one unit spreads by 0.5, and a lone unit gets a spread of 0.
        scene.Creator.CreateGroup(scene.Creator.EnemyPrefabs, counts, at, counts.Sum() > 1 ? 0.5f : 0);
        // Takes the newest enemy's MyGroup, which relies on the created units coming last in
        // FindObjectsOfType's order.
        return Object.FindObjectsOfType<Enemy>().Last().MyGroup;
    }

    void WaitFor(Func<bool> done, int frames = 1000)
    {
        // Checks once per frame, up to the limit (1000 by default), and then asserts, so a
        // condition that never holds fails the test instead of hanging.
        for (int i = 0; i < frames && !done(); i++) Play("wait 1");
        Assert.True(done());
    }

    [Fact]
    public void Launch_ShowsTheMenuWithTheSavedBestScoreAndSwitches()
    {
        PlayerPrefs.SetInt("BestScore", 42);
        PlayerPrefs.SetInt("MusicEnable", 0);
        // Relaunches without wiping, so the menu reads the two values just saved.
        GroupCreator gc = (scene = Launch(false)).Creator;
        Assert.True(gc.MainMenu.activeInHierarchy && gc.OptionsMenu.activeInHierarchy);
        Assert.False(gc.PauseButton.activeInHierarchy || gc.HealthButton.activeInHierarchy || gc.ResumeButton.activeInHierarchy);
        // The score and the best are padded to five digits: 0 shows as 00000 and 42 as 00042.
        Assert.Equal("分数: 00000\r\n最高: 00042", gc.ScoreText.text);
        Assert.Equal("MenuMusic", Object.FindObjectOfType<SoundManager>().audio.clip.name);
        Assert.Equal(("SoundOn", "MusicOff"), (gc.SoundImg.sprite.name, gc.MusicImg.sprite.name));
        Assert.Equal(100, Object.FindObjectsOfType<SpriteRenderer>().Length);
    }

    [Fact]
    public void StartGame_MakesTheBandAndStocksTheField()
    {
        // Starting writes the banner call of the Android shim to the console.
        Assert.Contains("AndroidJavaClass com.example.ucad.ADManager.ShowBanner", Play("start"));
        Enemy[] made = Object.FindObjectsOfType<Enemy>();
        // Straight after start, the band has 5 units and the field 22. Two frames later the field
        // holds at least 100, with exactly one unit above 500 health.
        Assert.Equal((5, 22), (made.Count(e => e.Player), made.Count(e => !e.Player)));
        Play("wait 2");
        // sqrMagnitude at most 9 means every band unit starts within 3 units of the origin.
        Assert.All(Units(true), e => Assert.True(e.EnemyPower == 1 && e.rigid.position.sqrMagnitude <= 9));
        Assert.True(Units(false).Length >= 100);
        Assert.Single(Units(false), e => e.MaxHeatlth > 500);
        GroupCreator gc = scene.Creator;
        Assert.True(gc.PauseButton.activeInHierarchy && gc.HealthButton.activeInHierarchy && !gc.MainMenu.activeInHierarchy);
        AudioSource music = Object.FindObjectOfType<SoundManager>().audio;
        Assert.True(music.clip.name == "Music" && music.isPlaying);
    }

    [Fact]
    public void Steer_TheJoystickLeadsTheBandAndFreeUnitsCloseInOnFoes()
    {
        Arena();
        CursorController cursor = Object.FindObjectOfType<CursorController>();
        float x = AutoCamera.Center.x;
        // A 100-pixel drag to the right gives the unit direction (1, 0) and holds the cursor 50
        // units ahead of the camera center.
        Play("press 300 300", "move 400 300", "wait 100");
        Assert.Equal(new Vector2(1, 0), scene.Joystick.Direction);
        Assert.True(Vector2.Distance(AutoCamera.Center + new Vector2(50, 0), cursor.position) < 0.1f);
        Assert.True(AutoCamera.Center.x > x + 1);
        Play("release", "wait 1");
        Assert.True(cursor.IsFree);
        Enemy foe = Group(AutoCamera.Center + new Vector2(0, 4), 0, 1)[0];
        Play("wait 1");
        Enemy[] band = Units(true);
        // High health keeps the band alive, so the gap is measured on the same units.
        foreach (Enemy e in band) e.Health = 1000;
        float Gap() => band.Average(e => Vector2.Distance(e.rigid.position, foe.rigid.position));
        float gap = Gap();
        Play("wait 100");
        Assert.True(Gap() < gap - 1);
    }

    [Fact]
    public void Steer_ATouchOnTheRightSixteenthIsIgnored()
    {
        // x 1250 lies in the ignored strip, so neither a direction nor the joystick background
        // appears.
        Play("start", "wait 1", "press 1250 300", "move 1270 200", "wait 20");
        Assert.Equal(Vector2.zero, scene.Joystick.Direction);
        Assert.False(scene.Joystick.JoyBG.activeInHierarchy);
        // but a drag that is let go there ends
        Play("release", "press 300 300", "move 400 300", "wait 1", "move 1270 300", "wait 1", "release");
        Assert.Equal(Vector2.zero, scene.Joystick.Direction);
        Assert.False(scene.Joystick.JoyBG.activeInHierarchy);
    }

    [Fact]
    public void Camera_FollowsTheBandAndZoomsToItsSpread()
    {
        Arena();
        Play("press 300 300", "move 300 400", "wait 150");
        Enemy[] band = Units(true);
        Vector2 mean = band.Aggregate(Vector2.zero, (sum, e) => sum + e.rigid.position) / band.Length;
        Assert.True(Vector2.Distance(mean, AutoCamera.Center) < 0.01f);
        // Precision 2 compares after rounding to two decimals. The spread is clamped to 4..10: a
        // farthest unit at 2.5 gives 4, and one at 12 gives 10.
        Assert.Equal(Mathf.Clamp(band.Max(e => Vector2.Distance(mean, e.rigid.position)), 4, 10), AutoCamera.MaxDst, 2);
        // The band was steered up, and the camera's y stays above mean.y minus 9.
        Assert.True(mean.y > 2 && Camera.main.transform.position.y > -8 + mean.y - 1);
        Assert.True(Math.Abs(Camera.main.orthographicSize - AutoCamera.MaxDst) < 2);
    }

    [Fact]
    public void Fight_AFallenEnemyDropsItsHelmetAndStops()
    {
        Arena();
        List<Enemy> group = Group(AutoCamera.Center, 1, 1);
        // Sends the second unit 30 up, so only the first meets the band.
        group[1].transform.position = new Vector3(0, 30, 0);
        WaitFor(() => group[0].InWar);
        // A unit in war is made kinematic.
        Assert.True(group[0].rigid.isKinematic);
        WaitFor(() => !group[0].Alive);
        Assert.True(group[0].Helmet.activeInHierarchy && !group[0].render.enabled);
        Assert.Equal((Vector2.zero, RigidbodyConstraints2D.FreezeAll), (group[0].rigid.velocity, group[0].rigid.constraints));
        Assert.True(Plays("Attack1") + Plays("Attack2") > 0 && Plays("Die") > 0);
    }

    [Fact]
    public void Fight_AMeleeUnitStrikesOncePerSwing()
    {
        Arena();
        Enemy foe = Group(AutoCamera.Center, 1)[0];
        foe.Health = 1000;
        Play("wait 100");
        // at most five footmen strike, 3 a strike, one strike in each swing of about nine frames
        Assert.InRange(1000 - foe.Health, 3, 5 * 3 * 12);
        // Each strike deals 3, so the total damage stays a multiple of 3.
        Assert.Equal(0, (1000 - foe.Health) % 3);
    }

    [Fact]
    public void Fight_AnAreaStrikeHitsEveryFoeInRangeAndPushesThemBack()
    {
        Arena();
        // a band brute that saw a foe within 5 leaves the war when the foe goes while the band is steered
        Vector2 at = AutoCamera.Center + new Vector2(0, -20);
        // The extra true argument places this brute on the band's side.
        scene.Creator.CreateGroup(scene.Creator.EnemyPrefabs, new[] { 0, 0, 1 }, at, 0, true);
        Enemy brute = Object.FindObjectsOfType<Enemy>().Last();
        Enemy gone = Group(at + new Vector2(0, 4), 1)[0];
        Play("wait 1", "press 300 300", "move 400 300", "wait 2");
        // Moves the foe out of reach while the joystick is held, which should end the brute's war
        // on the next frame.
        gone.rigid.position += new Vector2(0, 30);
        Play("wait 1");
        Assert.False(brute.InWar);
        Object.Destroy(brute.gameObject);
        Object.Destroy(gone.gameObject);
        Play("release", "wait 1");
        Enemy[] band = Units(true);
        Enemy boss = Group(AutoCamera.Center, 0, 0, 0, 0, 1)[0];
        Play("wait 1");
        for (int i = 0; i < band.Length; i++)
        {
            band[i].Health = 1000;
            // Lines the units up at x offsets −2..2, one unit above the boss. This assumes the
            // five units from the start.
            band[i].rigid.position = boss.rigid.position + new Vector2(i - 2, 1);
        }
        float[] before = band.Select(e => Vector2.Distance(e.rigid.position, boss.rigid.position)).ToArray();
        WaitFor(() => Plays("AoE") > 0);
        // One AoE play is counted for each unit hit, so the count equals the band size.
        Assert.Equal(band.Length, Plays("AoE"));
        // A single area hit takes 30: 1000 becomes 970 for every unit.
        Assert.All(band, e => Assert.Equal(970, e.Health));
        Assert.All(band, e => Assert.True(Vector2.Distance(e.rigid.position, boss.rigid.position) > before[Array.IndexOf(band, e)] + 1.5f));
    }

    [Fact]
    public void Fight_AFireballFliesAtTheFoesHurtsEachOnceNeverItsOwnSideAndVanishes()
    {
        Arena();
        Enemy[] band = Units(true);
        Vector2 at = AutoCamera.Center;
        // Stacks the band 0.1 apart in a column, so one fireball's path crosses every unit.
        for (int i = 0; i < band.Length; i++) band[i].rigid.position = at + new Vector2(0, i * 0.1f);
        Enemy mage = Group(at + new Vector2(6, 0), 0, 0, 0, 1)[0];
        Fireball fireball = null;
        WaitFor(() => (fireball = Object.FindObjectOfType<Fireball>()) != null, 200);
        Vector2 aim = (AutoCamera.Center - mage.rigid.position).normalized;
        Play("wait 1");
        // The fireball's heading must be within a squared distance of 0.05 of the line from the
        // mage to the band.
        Assert.True((fireball.GetComponent<Rigidbody2D>().velocity.normalized - aim).sqrMagnitude < 0.05f);
        Play("wait 60");
        // Every band unit ends at 4, meaning the fireball hit each unit exactly once.
        Assert.All(band, e => Assert.Equal(4, e.Health));
        // The caster keeps its 30 health, since a fireball skips its own side.
        Assert.Equal(30, mage.Health);
        Play("wait 100");
        Assert.True(fireball == null);
    }

    [Fact]
    public void Flock_AGroupSpreadsMovesAlignedAndTurnsAwayFromStrangers()
    {
        Arena();
        List<Enemy> flock = Group(new Vector2(30, 30), 2);
        flock[0].transform.position = new Vector3(30, 30, 0);
        // Starting 0.2 apart, after 150 frames the two units should sit between 1.2 and 2 apart.
        // Their velocities should match, at a squared speed above 0.5.
        flock[1].transform.position = new Vector3(30.2f, 30, 0);
        Play("wait 150");
        Assert.InRange(Vector2.Distance(flock[0].rigid.position, flock[1].rigid.position), 1.2f, 2);
        Assert.True((flock[0].velocity - flock[1].velocity).sqrMagnitude < 0.01f && flock[0].velocity.sqrMagnitude > 0.5f);
        // A unit from a different group, 0.6 above, makes the two sides move apart vertically
        // within one frame.
        Enemy stranger = Group(flock[0].rigid.position + new Vector2(0, 0.6f), 1)[0];
        Play("wait 1");
        Assert.True(flock[0].velocity.y < 0 && stranger.velocity.y > 0);
    }

    [Fact]
    public void Raise_OnlyTheLastFallOfAGroupRaisesItIntoTheBand()
    {
        Play("start", "wait 1");
        List<Enemy> group = Group(new Vector2(30, 30), 1, 1);
        Play("wait 1");
        // Killing one unit leaves its helmet behind, but the rest of the group stays hostile and
        // the score stays 0.
        group[0].GotDamage(9);
        Play("wait 1");
        Assert.True(!group[0].Alive && group[0].Helmet.activeInHierarchy && !group[1].Player && GroupCreator.CurrentScore == 0);
        group[1].GotDamage(60);
        Play("wait 1");
        // Once the last unit falls, the whole group joins the band at full health. The helmet has
        // been destroyed, so it compares equal to null.
        Assert.All(group, e => Assert.True(e.Player && e.Alive && e.Health == e.MaxHeatlth && e.Helmet == null));
        // Raising this group gives a score of 11, plays one Rise and leaves one NecroEffect per
        // unit.
        Assert.Equal((11, 1), (GroupCreator.CurrentScore, Plays("Rise")));
        Assert.Equal(2, Object.FindObjectsOfType<TimedObjectDestructor>().Count(t => t.gameObject.name == "NecroEffect"));
    }

    [Fact]
    public void Creator_RestocksTheFieldEveryFifteenSeconds()
    {
        Arena();
        // After 700 frames no foe is alive. Within 60 more frames the field holds at least 100
        // again.
        Play("wait 700");
        Assert.Empty(Units(false));
        Play("wait 60");
        Assert.True(Units(false).Length >= 100);
    }

    [Fact]
    public void Creator_NeverAddsAFourthBoss()
    {
        Play("start");
        // Raising the band's power right after start must still leave between one and three units
        // above 500 health.
        foreach (Enemy e in Object.FindObjectsOfType<Enemy>().Where(e => e.Player)) e.EnemyPower = 200;
        Play("wait 2");
        Assert.InRange(Units(false).Count(e => e.MaxHeatlth > 500), 1, 3);
    }

    [Fact]
    public void HealthBars_ShowWhileHealthIsHeld()
    {
        Play("start", "wait 1");
        Enemy hurt = Units(true)[0];
        // At 3 damage, the bar's red reads 1/3 and its green 2/3, with an alpha of 0.7.
        hurt.GotDamage(3);
        Play("health down", "wait 1");
        Assert.All(Units(true), e => Assert.True(e.healthLine.enabled));
        // Holding the health button shows only the band's bars.
        Assert.DoesNotContain(Units(false), e => e.healthLine.enabled);
        Color color = hurt.healthLine.startColor;
        Assert.Equal(1 / 3f, color.r, 4);
        Assert.Equal((2 / 3f, 0.7f), (color.g, color.a));
        Play("health up", "wait 1");
        Assert.DoesNotContain(Units(true), e => e.healthLine.enabled);
    }

    [Fact]
    public void Pause_StopsTheUnitsUntilResume()
    {
        Play("start", "wait 1", "press 300 300", "move 400 300", "wait 50");
        Assert.Contains("AndroidJavaClass com.example.ucad.ADManager.ShowInsert", Play("pause"));
        GroupCreator gc = scene.Creator;
        Assert.True(gc.ResumeButton.activeInHierarchy && gc.OptionsMenu.activeInHierarchy && !gc.PauseButton.activeInHierarchy);
        // Five frames are allowed for the pause to settle before the center is recorded.
        Play("wait 5");
        Vector2 at = AutoCamera.Center;
        Play("wait 50");
        Assert.Equal(at, AutoCamera.Center);
        Assert.All(Units(true), e => Assert.Equal(Vector2.zero, e.rigid.velocity));
        Play("resume", "wait 20");
        // The drag was never released, so resuming moves the band on to the right.
        Assert.True(!gc.Pause && AutoCamera.Center.x > at.x);
    }

    [Fact]
    public void Switches_SoundAndMusicGoQuietAndAreSaved()
    {
        Play("start", "wait 1", "pause", "sound", "music", "resume", "wait 2");
        GroupCreator gc = scene.Creator;
        Assert.Equal(("SoundOff", "MusicOff"), (gc.SoundImg.sprite.name, gc.MusicImg.sprite.name));
        Assert.False(Object.FindObjectOfType<SoundManager>().audio.isPlaying);
        Enemy foe = Group(AutoCamera.Center, 1)[0];
        // With sound off, raising a foe plays no attack, die or rise clip.
        WaitFor(() => foe.Player);
        Assert.Equal(0, Plays("Attack1") + Plays("Attack2") + Plays("Die") + Plays("Rise"));
        // Relaunching without wiping shows that both switches were saved.
        gc = (scene = Launch(false)).Creator;
        Assert.False(gc.SoundEnable || gc.MusicEnable);
        Assert.Equal(("SoundOff", "MusicOff"), (gc.SoundImg.sprite.name, gc.MusicImg.sprite.name));
    }

    [Fact]
    public void GameOver_SavesOnlyABetterScore()
    {
        Arena();
        Enemy foe = Group(AutoCamera.Center, 1)[0];
        // Raising one foe gives the score that is saved as the best, after which the boss ends the
        // game.
        WaitFor(() => foe.Player);
        Group(AutoCamera.Center, 0, 0, 0, 0, 1);
        WaitFor(() => scene.Creator.gameState == GameState.MainMenu);
        // Searches the log, because the insert call was printed inside WaitFor's Play calls.
        Assert.Contains("AndroidJavaClass com.example.ucad.ADManager.ShowInsert", log);
        Assert.True(Plays("Lose") == 1 && scene.Creator.MainMenu.activeInHierarchy);
        Assert.EndsWith("最高: 00001", (scene = Launch(false)).Creator.ScoreText.text);
        Play("start", "wait 1");
        // The second game raises nothing, so its score is not better and the saved best stays 1.
        Group(AutoCamera.Center, 0, 0, 0, 0, 1);
        WaitFor(() => scene.Creator.gameState == GameState.MainMenu);
        Assert.EndsWith("最高: 00001", Launch(false).Creator.ScoreText.text);
    }

    [Fact]
    public void BackKey_CallsThePaySdkExit()
    {
        Assert.Contains("AndroidJavaClass com.example.ucpaysdk.PayManager.Exit", Play("escape"));
    }

    [Fact]
    public void Effects_AFallenBandUnitLeavesAnEffectThatVanishes()
    {
        Play("start", "wait 1");
        Enemy fallen = Units(true)[0];
        fallen.GotDamage(9);
        Play("wait 1");
        // A fallen band unit is destroyed right away, and a destroyed object compares equal to
        // null.
        Assert.True(fallen == null);
        Assert.Single(Object.FindObjectsOfType<TimedObjectDestructor>(), t => t.gameObject.name == "DieEffect");
        Play("wait 55");
        // After 55 frames, every timed effect has destroyed itself.
        Assert.Empty(Object.FindObjectsOfType<TimedObjectDestructor>());
    }

    [Fact]
    public void MenuButtons_LogTheirMessages()
    {
        string output = Play("multiplayer", "ads");
        Assert.Contains("Multiplayer begin", output);
        // Splitting on the message gives one more piece than there are matches, so the two
        // commands print the ads line exactly twice.
        Assert.Equal(2, output.Split("Ads ShowAds").Length - 1);
    }
}

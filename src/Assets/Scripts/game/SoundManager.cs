/*
 * Plays game audio through a static instance set in Awake, so the static Play methods work only
 * after that Awake has run. Effects cycle through a ring of 25 3D AudioSources and are skipped
 * while GroupCreator.SoundEnable is off. Music uses the single audio source, which Update stops on
 * pause, restarts for looping clips and silences when music is disabled.
 */
using UnityEngine;
using UnityStandardAssets.Utility;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; every static method goes through it.
    /// </summary>
    private static SoundManager Inst;

    public AudioClip[] AttackSounds;
    public AudioClip[] AoESounds;
    public AudioClip DieSound;
    public AudioClip LoseSound;
    public AudioClip MagicSound;
    public AudioClip RiseSound;
    public AudioClip Music;
    public AudioClip MenuMusic;
    public AudioSource audio;

    /// <summary>
    /// The pool size caps overlapping effects at 25.
    /// </summary>
    AudioSource[] SoundSources = new AudioSource[25];
    int CurrentSound;

    GroupCreator gc;
    public static void PlayAttack(Vector3 point)
    {
        Inst.CreateSound(point, Inst.AttackSounds[Random.Range(0, Inst.AttackSounds.Length)]);
    }
    public static void PlayAoEAttack(Vector3 point)
    {
        Inst.CreateSound(point, Inst.AoESounds[Random.Range(0, Inst.AoESounds.Length)]);
    }
    public static void PlayDie(Vector3 point)
    {
        Inst.CreateSound(point, Inst.DieSound);
    }
    public static void PlayLose()
    {
        Inst.SetMusic(Inst.LoseSound, false);
    }
    public static void PlayMusic()
    {
        Inst.SetMusic(Inst.Music);
    }
    public static void PlayMenuMusic()
    {
        Inst.SetMusic(Inst.MenuMusic);
    }
    public static void PlayMagic(Vector3 point)
    {
        Inst.CreateSound(point, Inst.MagicSound);
    }
    public static void PlayRise(Vector3 point)
    {
        Inst.CreateSound(point, Inst.RiseSound);
    }
    private void Awake()
    {
        Inst = this;
        gc = FindObjectOfType<GroupCreator>();

        for (int i = 0; i < SoundSources.Length; i++)
        {
            GameObject obj = new GameObject("Audio_" + i);
            obj.transform.parent = transform;
            SoundSources[i] = obj.AddComponent<AudioSource>();
            SoundSources[i].spatialBlend = 1;
            // Full 3D blend with minDistance 150 keeps effects at full volume within 150 units of
            // the listener.
            SoundSources[i].minDistance = 150;
        }
    }
    void CreateSound(Vector3 point, AudioClip sound)
    {
        if (!gc.SoundEnable)
        {
            return;
        }
        // The index is advanced before use, so the first sound uses slot 1. The 26th wraps to slot
        // 1 again and cuts off whatever it was playing.
        CurrentSound++;
        CurrentSound %= SoundSources.Length;
        SoundSources[CurrentSound].transform.position = point;
        SoundSources[CurrentSound].Stop();
        SoundSources[CurrentSound].clip = sound;
        SoundSources[CurrentSound].Play();
    }
    private void SetMusic(AudioClip mus, bool loop = true)
    {
        audio.Stop();
        audio.clip = mus;
        audio.loop = loop;
        // Looping clips wait for Update to start them, so they respect MusicEnable and pause; the
        // one-shot lose clip starts here.
        if (!loop)
        {
            audio.Play();
        }

    }
    private void Update()
    {
        if (gc.gameState == GameState.Pause)
        {
            audio.Stop();
            return;
        }

        // The loop check keeps the lose clip from replaying after it ends. A stopped looping track
        // restarts from its beginning.
        if (gc.MusicEnable && !audio.isPlaying && audio.loop)
        {
            audio.Play();
        }
        // This also cuts the lose clip when music is off.
        if (!gc.MusicEnable && audio.isPlaying)
        {
            audio.Stop();
            return;
        }
    }
}

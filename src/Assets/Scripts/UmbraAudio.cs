/*
 * One audio manager lives for the whole game and is created before the first scene loads. It owns
 * looping sources for music, a crossfade partner, room noise, ambience and an alarm, plus a pool
 * of sixteen one-shot effect voices. Static entry points call Ensure so the manager exists, then
 * act on its shared fields. Scene loads reset pause, alarm and gameplay voices, then choose music
 * by scene. Update eases volumes toward target fields every frame, so callers set targets and fade
 * lengths rather than volumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Umbra
{
    public sealed class UmbraAudio : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake and cleared by OnDestroy; Ensure builds a fresh object whenever it is null.
        /// </summary>
        static UmbraAudio instance;
        /// <summary>
        /// Raised with the clip name after Play starts a voice, and with the alarm start and end
        /// markers from ComicPanel.
        /// </summary>
        public static event Action<string> CuePlayed;
        readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// The first four voices ignore listener pause and carry UI cues; the other twelve pause
        /// with the listener. Play only picks a voice whose flag already equals ui, so this split
        /// holds.
        /// </summary>
        readonly List<AudioSource> voices = new List<AudioSource>();
        AudioSource music, outgoingMusic, roomNoise, lunarAmbience, comicAlarm;
        const float MusicLevel = 0.72f;
        /// <summary>
        /// Update moves the volumes toward these targets; fadeTime over fadeDuration gives the
        /// crossfade progress from 0 to 1.
        /// </summary>
        float musicTarget, ambienceTarget, alarmTarget, fadeTime, fadeDuration;
        /// <summary>
        /// Volume of the outgoing source at swap time, which Update scales down linearly to zero.
        /// </summary>
        float outgoingVolume;
        bool paused, comic, comicTransition;
        /// <summary>
        /// hoverFrame starts far enough back that the first Update clears hoverId, and hoverAt of
        /// -1 lets the first rollover sound at once.
        /// </summary>
        int hoverFrame = -10, hoverId;
        float hoverAt = -1f;

        /// <summary>
        /// Clears statics on editor play-mode entry without a domain reload, so a destroyed
        /// instance and old subscribers are not carried over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            instance = null;
            CuePlayed = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Bootstrap() { Ensure(); }

        static UmbraAudio Ensure()
        {
            if (instance == null)
                instance = new GameObject("UMBRA Audio").AddComponent<UmbraAudio>();
            return instance;
        }

        void Awake()
        {
            // A second copy removes itself before creating sources or subscribing to scene loads.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            AudioListener.pause = false;
            AudioListener.volume = PlayerPrefs.GetFloat("Umbra.Volume", 1f);
            music = Source("Music", true, true);
            outgoingMusic = Source("Outgoing music", true, true);
            roomNoise = Source("Constant background noise", true, true);
            lunarAmbience = Source("Lunar ambience", true, true);
            comicAlarm = Source("Comic evacuation alarm", true, true);
            comicAlarm.clip = Clip("comic_alarm");
            comicAlarm.volume = 0f;
            roomNoise.clip = Clip("main_sound");
            roomNoise.volume = 0.018f;
            roomNoise.Play();
            lunarAmbience.clip = Clip("fon_sound");
            lunarAmbience.volume = 0f;
            lunarAmbience.Play();
            // Loop sources have priority 100 and effects 30; in Unity a lower number wins, so
            // effects keep their channels when voices run short.
            for (int i = 0; i < 16; i++)
                voices.Add(Source("Effect " + i, false, i < 4));
            // Warm clips before first use.
            foreach (string name in new[] { "move", "shadow", "first_polomka", "second_polomka",
                "win", "level_start", "UI_accept", "UI_click", "UI_navesti", "hint" })
                Clip(name);
            SceneManager.sceneLoaded += SceneLoaded;
        }

        AudioSource Source(string label, bool loop, bool ignorePause)
        {
            GameObject go = new GameObject(label);
            go.transform.SetParent(transform);
            AudioSource s = go.AddComponent<AudioSource>();
            s.playOnAwake = false;
            s.loop = loop;
            s.spatialBlend = 0f;
            s.ignoreListenerPause = ignorePause;
            s.priority = loop ? 100 : 30;
            return s;
        }

        AudioClip Clip(string name)
        {
            // A failed load is cached as null as well, so a missing clip is logged once and later
            // calls return null without reloading.
            if (!clips.TryGetValue(name, out AudioClip c))
            {
                c = Resources.Load<AudioClip>("Audio/" + name);
                clips[name] = c;
                if (c == null) Debug.LogError("UMBRA missing sound: " + name);
            }
            return c;
        }

        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            comic = comicTransition = false;
            comicAlarm.Stop();
            comicAlarm.volume = alarmTarget = 0f;
            SetPaused(false);
            hoverId = 0;
            // Only voices that pause with the listener are stopped; UI voices are left to finish.
            foreach (var v in voices)
                if (!v.ignoreListenerPause)
                    v.Stop();
            if (FindFirstObjectByType<AudioListener>() == null && Camera.main != null)
                Camera.main.gameObject.AddComponent<AudioListener>();
            // A scene with UmbraPrototype gets the gameplay theme and the menu path gets the menu
            // theme; any other scene keeps the current music and ambience target.
            if (FindFirstObjectByType<UmbraPrototype>() != null)
            {
                SetMusic("main_theme", MusicLevel, 1.4f);
                ambienceTarget = 0.035f;
                Play("level_start", 0.85f);
            }
            else if (scene.path == UmbraMainMenu.ScenePath)
            {
                SetMusic("main_menu", MusicLevel, 1.2f);
                ambienceTarget = 0.012f;
            }
        }

        void SetMusic(string name, float volume, float seconds, bool loop = true)
        {
            AudioClip clip = Clip(name);
            musicTarget = volume;
            // The same clip already playing only takes the new target, so it is not restarted.
            if (music.clip == clip && music.isPlaying) return;
            // Whatever was still fading out is cut off, then the current source becomes the
            // outgoing one and fades from its present volume.
            outgoingMusic.Stop();
            AudioSource swap = outgoingMusic;
            outgoingMusic = music;
            music = swap;
            outgoingVolume = outgoingMusic.volume;
            music.clip = clip;
            music.loop = loop;
            music.volume = 0f;
            music.Play();
            fadeTime = 0f;
            // The 0.1-second floor keeps the progress division in Update away from zero.
            fadeDuration = Mathf.Max(0.1f, seconds);
        }

        void Update()
        {
            // Unscaled time keeps fades running while Time.timeScale is 0; captureDeltaTime takes
            // over when a fixed capture rate is set.
            float delta = Time.captureDeltaTime > 0f ? Time.captureDeltaTime : Time.unscaledDeltaTime;
            fadeTime += delta;
            float progress = Mathf.Clamp01(fadeTime / Mathf.Max(0.1f, fadeDuration));
            float pause = paused ? 0.75f : 1f;
            // Target grows with progress, capped at 0.5 per second: in a 1.4-second fade at 0.7
            // seconds the target is 0.72 × 0.5 = 0.36, and 0.27 while paused.
            music.volume = Mathf.MoveTowards(music.volume, musicTarget * pause * progress, delta * 0.5f);
            outgoingMusic.volume = outgoingVolume * (1f - progress) * pause;
            if (progress >= 1f && outgoingMusic.isPlaying)
                outgoingMusic.Stop();
            lunarAmbience.volume = Mathf.MoveTowards(lunarAmbience.volume, ambienceTarget * pause, delta * 0.3f);
            comicAlarm.volume = Mathf.MoveTowards(comicAlarm.volume, alarmTarget, delta * 0.24f);
            // At 0.24 per second the alarm falls from 0.2 to silence in about 0.83 seconds before
            // it is stopped.
            if (alarmTarget == 0f && comicAlarm.volume == 0f && comicAlarm.isPlaying)
                comicAlarm.Stop();
            // Button refreshes hoverFrame while hovered; after two frames without it the id
            // clears, so returning to the same button sounds again.
            if (Time.frameCount - hoverFrame > 2)
                hoverId = 0;
        }

        /// <summary>
        /// Base level per clip, multiplied by the caller's volume; unlisted names get 0.24.
        /// </summary>
        static float Level(string name)
        {
            switch (name)
            {
                case "move": return 0.24f;
                case "shadow": return .2f;
                case "UI_navesti": return .12f;
                case "UI_click": return .18f;
                case "UI_accept": return .2f;
                case "hint": return .14f;
                case "first_polomka": return .24f;
                case "second_polomka": return .24f;
                default: return .24f;
            }
        }

        /// <summary>
        /// Non-UI cues are dropped while paused, and a cue is dropped when no idle voice of its
        /// kind exists. Example: "hint" at volume 1 plays at 0.14; "level_start" at 0.85 plays at
        /// 0.204.
        /// </summary>
        public static void Play(string name, float volume = 1f, bool ui = false, float pitch = 1f)
        {
            UmbraAudio a = Ensure();
            AudioClip clip = a.Clip(name);
            if (clip == null) return;
            if (a.paused && !ui) return;
            AudioSource s = a.voices.Find(v => !v.isPlaying && v.ignoreListenerPause == ui);
            if (s == null) return;
            s.clip = clip;
            s.ignoreListenerPause = ui;
            s.pitch = pitch;
            s.volume = Level(name) * Mathf.Clamp01(volume);
            s.Play();
            CuePlayed?.Invoke(name);
        }

        /// <summary>
        /// The flag blocks effect cues and lowers music and ambience to 75%; the listener pause
        /// halts every source not set to ignore it.
        /// </summary>
        public static void SetPaused(bool value)
        {
            Ensure().paused = value;
            AudioListener.pause = value;
        }

        public static void ResetLevel()
        {
            foreach (var v in Ensure().voices)
                if (!v.ignoreListenerPause)
                    v.Stop();
            Play("level_start", 0.65f);
        }

        public static bool Button(Rect rect, GUIContent content, GUIStyle style)
        {
            const string rollover = "UI_navesti";
            // The rollover check runs only on the Repaint event, with the mouse over an enabled
            // button. Each button is identified by its screen position and size, and a new id
            // sounds only if 0.07 seconds have passed since the last rollover.
            if (GUI.enabled && Event.current.type == EventType.Repaint && rect.Contains(Event.current.mousePosition))
            {
                UmbraAudio a = Ensure();
                int id = GUIUtility.GUIToScreenPoint(rect.position).GetHashCode() ^ rect.size.GetHashCode();
                a.hoverFrame = Time.frameCount;
                if (a.hoverId != id && Time.unscaledTime - a.hoverAt > .07f)
                {
                    a.hoverId = id;
                    a.hoverAt = Time.unscaledTime;
                    Play(rollover, 1f, true);
                }
            }
            bool pressed = GUI.Button(rect, content, style);
            if (pressed)
                Play("UI_click", 1f, true);
            return pressed;
        }

        /// <summary>
        /// The comic theme plays once, without looping, after a 0.7-second crossfade.
        /// </summary>
        public static void BeginComic()
        {
            UmbraAudio a = Ensure();
            a.comic = true;
            a.comicTransition = false;
            a.comicAlarm.Stop();
            a.comicAlarm.volume = a.alarmTarget = 0f;
            a.SetMusic("comic_theme", MusicLevel, .7f, false);
            a.ambienceTarget = .02f;
            Play("UI_accept", 1f, true);
        }

        public static void ComicPanel(int page, int panel)
        {
            UmbraAudio a = Ensure();
            // Panels are silent unless BeginComic ran since the last scene load.
            if (!a.comic) return;
            Play(panel == 0 ? "shadow" : "UI_click", panel == 0 ? .35f : .28f, true);
            if (page == 0 && panel == 2) Play("level_start", .55f, true);
            if (page == 2 && panel == 2) Play("UI_accept", .4f, true);
            // Restarts the alarm from silence each time this panel is reached, rising toward 0.2.
            if (page == 3 && panel == 0) { a.alarmTarget = .2f; a.comicAlarm.volume = 0f; a.comicAlarm.Play(); CuePlayed?.Invoke("comic_alarm"); }
            // comicTransition makes the alarm fade and the 2-second crossfade to the main theme
            // happen only on the first page-4 panel.
            if (page == 4 && !a.comicTransition)
            {
                a.comicTransition = true;
                a.alarmTarget = 0f;
                CuePlayed?.Invoke("comic_alarm_end");
                a.SetMusic("main_theme", MusicLevel, 2f);
            }
        }

        void OnDestroy()
        {
            // A copy destroyed in Awake never subscribed, so it leaves the live instance and the
            // listener pause untouched.
            if (instance != this) return;
            SceneManager.sceneLoaded -= SceneLoaded;
            AudioListener.pause = false;
            instance = null;
        }
    }
}

/*
 * Runs scene transitions on a lazily created persistent host object. With a splash name, the
 * splash scene is loaded additively, its Animator is shown, and every other scene is unloaded. The
 * target scene is then loaded additively and made active. After roughly half a second the splash
 * is hidden and everything except the target is unloaded. A static loading flag drops any switch
 * requested while one is running, and SwitchStarted and SwitchFinished bracket the work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Скрипт управляющий переходами между игровыми экранами (сценами). Привязан к игровому объекту.
/// </summary>
public class SceneSwitch : MonoBehaviour
{
    public const string ROOM_SCENE = "room"; // Помещение
    public const string LEVEL_SCENE = "level"; // Уровень
    public const string SPLASH_SCENE = "splash"; // заглушка
    public const string LEVEL_SPLASH = "levelSplash"; //при заходе в уровень
    /// <summary>
    /// Holds the same scene name as LEVEL_SPLASH, so both constants load one splash scene.
    /// </summary>
    public const string MAP_SPLASH = "levelSplash"; //при заходе в карту с комнаты

    /// <summary>
    /// Created on first access on a new GameObject kept by DontDestroyOnLoad, so coroutines started
    /// on it survive the scene unloads they trigger.
    /// </summary>
    private static SceneSwitch instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject();
                GameObject.DontDestroyOnLoad(go);

                go.name = nameof(SceneSwitch);

                go.AddComponent<SceneSwitch>();

                _instance = go.GetComponent<SceneSwitch>();
            }

            return _instance;
        }
    }
    private static SceneSwitch _instance = null;

    /// <summary>
    /// Запускает переход со сплеша на указанную игровую сцену.
    /// После перехода выгружает все сцены.
    /// </summary>
    /// <param name="splashName">Сцена заставки.</param>
    /// <param name="sceneName">Игровая сцена.</param>
    public static void SwitchWithSplashAndUnload(string splashName, string sceneName)
    {
        // Broadcast before any loading check, so it fires even for a request that is then dropped.
        Broadcaster.SendEvent("LoadSplash", null);
        // Runs on the persistent instance rather than on the caller, so it keeps going after the
        // caller's scene is unloaded.
        instance.StartCoroutine(SwitchingWithSplashAndUnload(splashName, sceneName));
    }

    // Событие вызывается при начале перехода между сценами
    public static event System.Action SwitchStarted;

    // Событие вызывается при окончании перехода между сценами
    public static event System.Action SwitchFinished;

    // Запущен процесс перехода между сценами
    private static bool loading = false;

    private static IEnumerator SwitchingWithSplashAndUnload(string splashName, string sceneName)
    {
        // Raised before the loading check, so listeners hear it even when the request is ignored.
        if (SwitchStarted != null)
        {
            SwitchStarted();
        }

        // A switch already in progress wins, and this request ends without loading anything.
        if (loading)
        {
            yield break;
        }

        loading = true;

        var started = DateTime.Now;

        Animator splashAnimator = null;
        
        // A null or empty splash name skips the splash and goes straight to the target scene.
        if (!String.IsNullOrEmpty(splashName))
        {
            yield return Preload(splashName);
            var splashScene = SceneManager.GetSceneByName(splashName);

            // Making the splash active means objects created from now on are placed in it, not in
            // a scene that is about to be unloaded.
            SceneManager.SetActiveScene(splashScene);
            var rgos = splashScene.GetRootGameObjects();
            // Only the first root object that has an Animator drives the splash.
            splashAnimator = rgos.Select(i => i.GetComponent<Animator>()).FirstOrDefault(i => i != null);

            if (splashAnimator != null)
            {
                splashAnimator.SetBool("show", true);
                // The old scenes are unloaded only once layer 0 reaches the state named show.
                yield return new WaitUntil(() => splashAnimator.GetCurrentAnimatorStateInfo(0).IsName("show"));
            }
            else
            {
                // Without an Animator, two frames pass before the unload.
                yield return null;
                yield return null;
            }

            
            yield return UnloadOther(splashName);
        }

        var eventSystem = GameObject.Find("/EventSystem");

        if (eventSystem != null)
        {
            // GameObject.Find only returns an active root object named EventSystem, and nothing in
            // this method turns it back on.
            eventSystem.SetActive(false);
        }

        // The splash stays loaded while the target loads alongside it.
        yield return Preload(sceneName);

        CustomPrefs.Compact();
        
        var scene = SceneManager.GetSceneByName(sceneName);
        SceneManager.SetActiveScene(scene);

        // Waits targetFrameRate/2 frames: with 60 that is 30 frames, and with a targetFrameRate of
        // -1 integer division gives 0, so no frames are waited.
        for (int i = 0; i < Application.targetFrameRate / 2; i++)
        {
            yield return null;
        }

        if (splashAnimator != null)
        {
            splashAnimator.SetBool("show", false);
            // The splash is unloaded only after layer 0 reaches the state named hide.
            yield return new WaitUntil(() => splashAnimator.GetCurrentAnimatorStateInfo(0).IsName("hide"));
        }

        // Removes the splash and any other scene, leaving the target and DontDestroyOnLoad loaded.
        yield return UnloadOther(sceneName);
        loading = false;
        if (SwitchFinished != null)
        {
            SwitchFinished();
        }
    }

    public static IEnumerator FadeInSplash(string splashSceneName)
    {
        var rgos = SceneManager.GetSceneByName(splashSceneName).GetRootGameObjects();

        foreach (var go in rgos)
        {
            // Each root object named Canvas must have a FadeEffect, and each fade is awaited in
            // turn: FadeIn(4) here and FadeOut(2) below.
            if ("Canvas".Equals(go.name))
            {
                yield return go.GetComponent<FadeEffect>().FadeIn(4);
            }
        }
    }

    public static IEnumerator FadeOutSplash(string sceneName)
    {
        var rgos = SceneManager.GetSceneByName(sceneName).GetRootGameObjects();

        foreach (var go in rgos)
        {
            if ("Canvas".Equals(go.name))
            {
                yield return go.GetComponent<FadeEffect>().FadeOut(2);
            }
        }
    }

    // Предварительная загрузка сцены
    public static IEnumerator Preload(string sceneName)
    {
        // Additive mode keeps the scenes that are already loaded, which is why the switch calls
        // UnloadOther afterwards.
        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Выгружает все прочие загруженные сцены (кроме указанной если она задана).
    /// </summary>
    public static IEnumerator UnloadOther(string sceneName)
    {
        // Scenes are collected first and then unloaded, so the scene list does not change under
        // the index loop.
        var needUnload = new List<Scene>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            // The scene named DontDestroyOnLoad is always kept. With a null sceneName, Equals is
            // false for every other scene, so all of them are unloaded.
            if (scene.name.Equals(sceneName) || scene.name.Equals("DontDestroyOnLoad"))
            {
                continue;
            }

            needUnload.Add(scene);
        }

        foreach (var s in needUnload)
        {
            // Root objects are captured before the unload, so any that still exist afterwards are
            // destroyed immediately. Unity's destroyed-object check skips the rest, and any
            // exception is swallowed.
            var objs = s.GetRootGameObjects();
            yield return SceneManager.UnloadSceneAsync(s.buildIndex);

            foreach (var c in objs)
            {
                try
                {
                    if (c)
                    {
                        DestroyImmediate(c);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        // Runs once after all scenes are gone. UnloadUnusedAssets is started without a yield, so
        // the coroutine ends before that operation completes.
        GlobalCacheFinder.Clean();

        System.GC.Collect();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}

/*
 * Keeps one persistent loader that runs async scene loads as coroutines. When a "Loading" object
 * exists, it stretches the "Loading/Line" bar along x by the load progress. The two-argument
 * overload keeps its operation in the static async field, so ActivateScene can release a load
 * started with activation held.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Scenes : MonoBehaviour
{
    public static Scenes instance;

    void Start()
    {
        // The first instance survives scene loads and later copies destroy themselves, so the
        // loading coroutines keep running across the switch.
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void LoadScene(string scene)
    {
        StartCoroutine(LoadScene_(scene));
    }

    // Loading all game scenes
    public static IEnumerator LoadScene_(string scene)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(scene);
        if (GameObject.Find("Loading"))
        {
            Transform line = GameObject.Find("Loading/Line").transform;
            while (!async.isDone)
            {
                line.localScale = new Vector3(async.progress, line.localScale.y, line.localScale.z);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    public static AsyncOperation async;

    public void LoadScene(string scene, bool allowSceneActivation)
    {
        StartCoroutine(LoadScene_(scene, allowSceneActivation));
    }

    public static IEnumerator LoadScene_(string scene, bool allowSceneActivation)
    {
        async = SceneManager.LoadSceneAsync(scene);
        // With activation held, progress stops at 0.9 and isDone stays false until ActivateScene
        // sets it true.
        async.allowSceneActivation = allowSceneActivation;
        if (GameObject.Find("Loading"))
        {
            Transform line = GameObject.Find("Loading/Line").transform;
            while (!async.isDone)
            {
                line.localScale = new Vector3(async.progress, line.localScale.y, line.localScale.z);
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            yield return async;
        }
    }

    public void ActivateScene()
    {
        async.allowSceneActivation = true;
    }
}

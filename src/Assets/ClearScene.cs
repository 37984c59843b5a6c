/*
 * On Awake, clears shared static and singleton state, reloads LoadingScene and forces garbage
 * collection.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClearScene : MonoBehaviour
{
    private void Awake()
    {
        ReusablePrefabContainer.ClearStatic();
        SingletonManager.DestroyAllSingletons();
        SceneManager.LoadScene("LoadingScene");
        GC.Collect();
    }
}

/*
 * Holds a callback set through SetupCallback and runs it in Finish only if one was set; the other
 * methods hide this object or play the FMOD emitter on it.
 */
using UnityEngine;
using System;
using FMODUnity;

public class Game_CutsceneIntro : MonoBehaviour
{
    private Action callback;

    public void SetupCallback(Action _callback)
    {
        callback = _callback;
    }

    void Finish()
    {
        if (callback != null)
            callback();
    }

    void DisableGameObject()
    {
        gameObject.SetActive(false);
    }

    void StartTheme()
    {
        GetComponent<StudioEventEmitter>().Play();
    }
}

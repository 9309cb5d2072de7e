using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Each method returns an enumerator that does nothing until passed to StartCoroutine.
/// </summary>
public class Timer
{

    public float time;


    /// <summary>
    /// start waits a specified number of seconds yield return Timer.start(5f, () => { }); use caallback for do something in future
    /// </summary>
    public static IEnumerator Start(float duration,System.Action callback)
    {
        return Start(duration, false, callback);
    }
    /// <summary>
    /// With repeat, the callback runs every duration seconds until the coroutine is stopped. It
    /// uses scaled time, so a timeScale of 0 pauses it.
    /// </summary>
    public static IEnumerator Start(float duration, bool repeat, System.Action callback)
    {
        do
        {
            yield return new WaitForSeconds(duration);
            if (callback != null)
                callback();
        } while (repeat);
    }



    /// <summary>
    /// As for start but waits in real time, independent of the time scale
    /// </summary>
    public static IEnumerator StartRealtime(float time, System.Action callback)
    {
        var start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }

        if (callback != null)
            callback();
    }
    /// <summary>
    /// The callback runs after the current frame has rendered.
    /// </summary>
    public static IEnumerator NextFrame(System.Action callback)
    {
        yield return new WaitForEndOfFrame();
        if (callback != null) callback();
    }


    public float ReturnRealtime()
    {
        return time;
    }



}

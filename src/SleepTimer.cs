/*
 * Quits the app after a number of minutes chosen on a slider, counting down in one-second steps
 * and writing the remaining whole minutes back to the slider and label. The button toggles the
 * countdown on and off, and moving the slider while it runs restarts the countdown from the new
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SleepTimer : MonoBehaviour
{
    public Button StartTimerB; 
    public Slider TimeSlider;
    public Text TextTime;
    IEnumerator timeCoroutine;
    float starttime;
    public void Start()
    {
        StartTimerB.onClick.AddListener(delegate() {StartTimer();  });
        TimeSlider.onValueChanged.AddListener(
            delegate(float t)
            {
                ShowTimeOfTimer();
            });
    }
    /// <summary>
    /// Slider minutes become seconds, so 5 gives 300. A second press stops the running countdown
    /// instead of starting one.
    /// </summary>
    void StartTimer()
    {

        float tim = TimeSlider.value * 60;
        if (timeCoroutine!=null)
        {
            StopCoroutine(timeCoroutine);
            timeCoroutine = null;
            Debug.Log(tim);
            StartTimerB.GetComponentInChildren<Text>().text = "Start";
        }
        else
        {
            timeCoroutine = Start(tim, () =>
            {
                Debug.Log("TIMER END");
                Application.Quit();
            });
            StartCoroutine(timeCoroutine);
            StartTimerB.GetComponentInChildren<Text>().text = "Stop";
        }

       
    }
    void ShowTimeOfTimer()
    {
        TextTime.text = TimeSlider.value.ToString() + " minutes";
        
        if (timeCoroutine!=null)
        {
            StopCoroutine(timeCoroutine);
            timeCoroutine = Start(TimeSlider.value * 60, () =>
            {
                Debug.Log("TIMER END");
                Application.Quit();
            });
            StartCoroutine(timeCoroutine);
        }
    }
    /// <summary>
    /// Unlike Start, this checks once a frame against unscaled real time and shows the elapsed
    /// minutes, not the remaining ones.
    /// </summary>
    public IEnumerator StartRealtime(float time, System.Action callback)
    {
        var start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            float elapsed = Time.realtimeSinceStartup - start;
            TextTime.text = (elapsed / 60).ToString()+" minutes";
            yield return null;
        }

        if (callback != null)
            callback();
    }
    /// <summary>
    /// Ticks once per second of scaled game time, lowering duration by one and showing the
    /// remaining minutes rounded up. With 300 s, after 60 ticks duration is 240 and ceil(240/60) =
    /// 4. Setting the slider to 4 fires onValueChanged, so ShowTimeOfTimer restarts the countdown
    /// at 240 s.
    /// </summary>
    public IEnumerator Start( float duration, System.Action callback)
    {
        starttime = duration;
        float couldown = 0;
        while (couldown<starttime)
        {
            couldown++;
            duration--;
            Debug.Log(duration+" "+(duration / 60));
            float dur =Mathf.Ceil(duration / 60);
          
            TimeSlider.value = dur;
            TextTime.text = TimeSlider.value + " minutes";
            yield return new WaitForSeconds(1);
        }
        if (callback != null)
            callback();
    }
}

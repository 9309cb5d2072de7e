// Stand-in for the UniRate rating plug-in, written for this project from the scripts' calls (not
// the plug-in's code): it counts events and opens its rating page URL; no store is reached.
using System;
using UnityEngine;

public class UniRate : MonoBehaviour
{
    public static UniRate Instance;
    public int eventCount;
    public int eventsUntilPrompt;
    public string ratePageUrl;
    public event Action OnPromptedForRating;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>Counts one event; prompts when canPrompt and the count has reached eventsUntilPrompt.</summary>
    public void LogEvent(bool canPrompt)
    {
        eventCount++;
        if (canPrompt && eventCount >= eventsUntilPrompt) OnPromptedForRating?.Invoke();
    }

    public void OpenRatePage()
    {
        Application.OpenURL(ratePageUrl);
    }
}

/*
 * Opens the rating page through UniRate from either the rate button or the popup's button, and
 * shows the popup when UniRate prompts for a rating.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateApp : MonoBehaviour
{
    public Button ButtonRateApp;
    [Header("PopUp menu")]
    public GameObject PopUp;
    public Button PopUpRateButton;
    // Use this for initialization
    void Start()
    {
        ButtonRateApp.onClick.AddListener(delegate
        {
            CallRateApp();
        });
        UniRate.Instance.OnPromptedForRating += Instance_OnPromptedForRating;
        PopUpRateButton.onClick.AddListener(
            delegate
            {
                CallRateApp();
            }
            );
    }

    private void Instance_OnPromptedForRating()
    {
        // The popup appears only for a prompt that arrives when the event count equals the prompt
        // threshold.
        if (UniRate.Instance.eventCount == UniRate.Instance.eventsUntilPrompt)
        {
            PopUp.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void CallRateApp()
    {
        UniRate.Instance.OpenRatePage();
        
    }


  
}

/*
 * Loads a StartApp ad at start. When Escape (the Android back key) is released, it quits unless
 * the StartApp wrapper's back handler returns true.
 */
using UnityEngine;

public class StartAppBackPlugin : MonoBehaviour
{
    void Start()
    {
      StartApp.StartAppWrapper.loadAd();
    }

    void Update()
    {
        // on back pressed
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (!StartApp.StartAppWrapper.onBackPressed(gameObject.name))
            {
                exit();
            }
        }
    }

    void exit()
    {
        // replace with desired callback
        Application.Quit();
    }
}

// Stand-in for the StartApp ad SDK, written for this project (not the SDK's code): it logs, and no
// exit ad is ever shown, so onBackPressed returns false.
using UnityEngine;

namespace StartApp
{
    public static class StartAppWrapper
    {
        public static void loadAd() => Debug.Log("StartApp: ad loaded");

        public static bool onBackPressed(string gameObjectName)
        {
            Debug.Log("StartApp: back pressed on " + gameObjectName);
            return false;
        }
    }
}

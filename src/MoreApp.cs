using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Button that opens a list of more apps; url is set in the Inspector.
/// </summary>
public class MoreApp : MonoBehaviour
{
    public string url;
    public Button ButtonOpenMoreApp;
    // Use this for initialization
    void Start()
    {
        ButtonOpenMoreApp.onClick.AddListener(() =>
               {
                   OpenMoreApp();
               });
    }


    // Update is called once per frame
    void Update()
    {

    }

    private void OpenMoreApp()
    {
        Application.OpenURL(url);
    }
}

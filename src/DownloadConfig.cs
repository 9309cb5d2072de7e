using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DownloadConfig : MonoBehaviour
{



    protected string url = "https://radioapp.example/test/test/Radio/config.json";
    // Use this for initialization
    public void Start()
    {

    }
    /// <summary>
    /// Coroutine; result gets the response text after the request finishes. A failed request is
    /// logged and result is not called.
    /// </summary>
    public IEnumerator Check(System.Action<string> result)
    {
        WWW w = new WWW(url);              //создаем подключение
        yield return w;
        Debug.Log("Found ... ==>" + w.text + "<==");
        if (string.IsNullOrEmpty(w.error))
            result(w.text);
        else
            Debug.LogWarning("Could not load the config: " + w.error);
        w.Dispose();
    }
}

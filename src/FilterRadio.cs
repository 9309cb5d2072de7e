using UnityEngine;
using UnityEngine.UI;

public class FilterRadio : MonoBehaviour
{
    public BaseManager Manager;

    Crosstales.Radio.RadioManager _RadioManager;
    // Use this for initialization
    void Start()
    {
        _RadioManager = Manager._RadioManager;

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Only applied once Start has taken the manager from BaseManager; calls made before that are
    /// ignored.
    /// </summary>
    public void FilterGenre(string filter)
    {
        if (_RadioManager != null)
        {
            _RadioManager.Filter.Genres = filter;
        }


    }

}

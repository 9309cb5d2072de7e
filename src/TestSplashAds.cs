/*
 * Sizes a rectangle to 320x250 snapped to the canvas pixel grid, and computes a banner height from
 * screen height and density.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestSplashAds : MonoBehaviour {
    public Image ADSimitator;
    Vector3 result;
    public RectTransform myRectT;
    public Canvas canvas;
	// Use this for initialization
	void Start () {
        Vector2 size = new Vector2(320, 250);
        Vector2 final = RectTransformUtility.PixelAdjustPoint(size, myRectT, canvas);
        myRectT.sizeDelta = final;
    }
	
	// Update is called once per frame
	void Update () {
		
	}
    /// <summary>
    /// The scale is dpi/160 rounded, so at 320 dpi it is 2. A 700 px high screen then gets 64, 1400
    /// px gets 100, 2000 px gets 180, and 3000 px gets 90 times round(320/240) = 90.
    /// </summary>
    int CalculateBannerHeight()
    {
        if (Screen.height <= 400 * Mathf.RoundToInt(Screen.dpi / 160f))
        {
            return 32 * Mathf.RoundToInt(Screen.dpi / 160f);
        }
        if (Screen.height <= 720 * Mathf.RoundToInt(Screen.dpi / 160f))
        {
            return 50 * Mathf.RoundToInt(Screen.dpi / 160f);
        }
        if (Screen.height < (2 * 1280))
        {
            Debug.Log(160);
            // If landscape height is less than 2x Android XHDPI height (1280)
            return 90 * Mathf.RoundToInt(Screen.dpi / 160f);
        }
        Debug.Log(240);
        return 90 * Mathf.RoundToInt(Screen.dpi / 240f);
    }
}

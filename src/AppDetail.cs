/*
 * Serializable pair of icon and URL strings for one promoted app.
 */
using UnityEngine;

[System.Serializable]
public class AppDetail
{
    public string app_icon;
    public string app_url;
}

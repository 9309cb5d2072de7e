/*
 * Cross-promotion settings: a show flag and promoted app entries.
 */
using UnityEngine;

[System.Serializable]
public class Promote {
	public bool ShowCrossPromote;
    public AppDetail[] AppDetail;
}

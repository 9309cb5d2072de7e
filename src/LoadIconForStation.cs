using UnityEngine;

/// <summary>
/// The type of RadioStatic's _LoadIconForStation field; nothing calls one.
/// </summary>
public class LoadIconForStation : MonoBehaviour
{
}

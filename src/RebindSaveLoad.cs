using UnityEngine;

/// <summary>
/// Key-rebinding component held by Tracker.rebindSaveLoad; nothing in the scripts calls it.
/// </summary>
public class RebindSaveLoad : MonoBehaviour
{
}

/*
 * Deactivates its game object as soon as it wakes, hiding it during play.
 */
using UnityEngine;

public class HideInGame : MonoBehaviour
{
    private void Awake ()
    {
        gameObject.SetActive (false);
    }
}

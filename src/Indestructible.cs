/*
 * Keeps one copy of a game object alive across scene loads, using a name with a suffix to mark
 * that a surviving copy already exists.
 */
using UnityEngine;

public class Indestructible : MonoBehaviour
{
    private string suffix = "_INDESTRUCTIBLE_";

    // Use this for initialization
    void Start ()
    {
        if (GameObject.Find (GetGameObjectBaseName () + suffix))
        {
            Destroy (gameObject);
        }
        else
        {
            DontDestroyOnLoad (gameObject);
            gameObject.name = GetGameObjectBaseName () + suffix;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private string GetGameObjectBaseName ()
    {
        // Removing the suffix gives the same base name whether or not this object was already
        // renamed.
        return gameObject.name.Replace (suffix, string.Empty);
    }
}

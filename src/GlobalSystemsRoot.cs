/*
 * Keeps this game object and all of its children alive across scene loads.
 */
using UnityEngine;

public class GlobalSystemsRoot : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}

/*
 * At scene start, keeps one Noodles object in the scene, chosen at random, and destroys every
 * other one.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class NoodleSpawner : MonoBehaviour
{
    private void Start()
    {
        Noodles[] noodles = FindObjectsByType<Noodles>(FindObjectsSortMode.None);

        // With no noodles, Range(0, 0) returns 0 and the loop does nothing.
        int keptIndex = Random.Range(0, noodles.Length);
        
        for (int i = 0; i < noodles.Length; i++)
        {   
            if (i != keptIndex)
            {
                Destroy(noodles[i].gameObject);
            }
        }
    }
}

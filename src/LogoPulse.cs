/*
 * Pulses the object's scale around its starting size; with the defaults the factor swings between
 * 0.95 and 1.05, completing one cycle every π seconds.
 */
using UnityEngine;

public class LogoPulse : MonoBehaviour
{
    public float speed = 2f;
    public float scaleAmount = 0.05f;

    private Vector3 startScale;

    void Start()
    {
        startScale = transform.localScale;
    }

    void Update()
    {
        float scale =
             1f +
             Mathf.Sin(
                 Time.time * speed
             ) * scaleAmount;

        transform.localScale =
            startScale * scale;
    }
}

/*
 * Points a particle force field along the player's horizontal movement, so particles are pushed
 * the way the player goes, with a strength that grows with speed. Each frame the field eases
 * toward a fixed offset above and ahead of it, turns toward the direction of movement, and eases
 * its strength toward speed times the multiplier, capped at maxStrength. Below minSpeed the
 * strength eases back to zero.
 */
using UnityEngine;

public class PlayerMovementWind : MonoBehaviour
{
    [Header("References")]
    public Rigidbody playerRigidbody;
    public ParticleSystemForceField forceField;
    
    [Header("Force Settings")]
    public float strengthMultiplier = 2f;
    public float maxStrength = 8f;
    public float minSpeed = 0.1f;
    
    [Header("Position")]
    public float forwardOffset = 1f;
    public float heightOffset = 0.5f;
    
    [Header("Smoothing")]
    public float smoothing = 10f;
    
    private float currentStrength;
    
    void Start()
    {
        if (playerRigidbody == null)
        {
            playerRigidbody = GetComponent<Rigidbody>();
        }
        
        if (forceField != null)
        {
            forceField.gravity = 0;
            forceField.drag = 0;
        }
    }
    
    void Update()
    {
        if (forceField == null || playerRigidbody == null)
            return;
        
        Vector3 velocity = playerRigidbody.linearVelocity;
        // Vertical speed is dropped so that jumping or falling adds no wind.
        velocity.y = 0; 
        float speed = velocity.magnitude;
        
        Vector3 targetLocalPosition = new Vector3(
            0,
            heightOffset,
            forwardOffset
        );
        
        // Lerp by deltaTime times smoothing acts as per-frame easing: at 60 fps with smoothing 10,
        // each frame covers about a sixth of the remaining gap.
        forceField.transform.localPosition = Vector3.Lerp(
            forceField.transform.localPosition, 
            targetLocalPosition, 
            Time.deltaTime * smoothing
        );
        
        if (speed < minSpeed)
        {
            currentStrength = Mathf.Lerp(currentStrength, 0, Time.deltaTime * smoothing);
            SetForce(Vector3.zero, currentStrength);
            return;
        }
        
        Vector3 direction = velocity.normalized;
        forceField.transform.rotation = Quaternion.Slerp(
            forceField.transform.rotation,
            Quaternion.LookRotation(direction, Vector3.up),
            Time.deltaTime * smoothing
        );
        
        // Example: a speed of 3 with multiplier 2 gives 6, while a speed of 5 gives 10, which is
        // clamped to 8.
        float targetStrength = Mathf.Clamp(speed * strengthMultiplier, 0, maxStrength);
        currentStrength = Mathf.Lerp(currentStrength, targetStrength, Time.deltaTime * smoothing);
        
        SetForce(Vector3.forward, currentStrength);
    }
    
    void SetForce(Vector3 direction, float strength)
    {
        forceField.directionX = direction.x * strength;
        forceField.directionY = direction.y * strength;
        forceField.directionZ = direction.z * strength;
    }
}

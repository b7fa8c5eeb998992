using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the exploders: once explosionTime has come, the explosion starts, tells the enabled
/// ExploderComponents and fires probeCount probes from the current position every frame for
/// explodeDuration seconds.
/// </summary>
public class Exploder : MonoBehaviour {
    public float explosionTime = 0;
    public float randomizeExplosionTime = 0;
    public float radius = 15;
    public float power = 1;
    public int probeCount = 150;
    public float explodeDuration = 0.5f;

    protected bool exploded = false;
    protected bool wasTrigger;

    protected void init() {
        // explosionTime counts from the moment the exploder starts, plus a random 0 to
        // randomizeExplosionTime seconds.
        explosionTime += Time.time;
        if (randomizeExplosionTime > 0.01f)
        {
            explosionTime += Random.Range(0, randomizeExplosionTime);
        }
    }

    void FixedUpdate() {
        if (Time.time > explosionTime && !exploded)
        {
            StartCoroutine("explode");
        }
    }

    public virtual IEnumerator explode() {
        // Set first so FixedUpdate does not start this coroutine again.
        exploded = true;

        foreach (ExploderComponent exploderComponent in GetComponents<ExploderComponent>())
        {
            if (exploderComponent.enabled)
                exploderComponent.onExplosionStarted(this);
        }

        while (explodeDuration > Time.time - explosionTime)
        {
            // The own collider lets the probes through while they are fired.
            disableCollider();
            for (int i = 0; i < probeCount; i++)
            {
                shootFromCurrentPosition();
            }
            enableCollider();
            yield return new WaitForEndOfFrame();
        }
    }

    public virtual void disableCollider() {
        if (GetComponent<Collider>())
        {
            wasTrigger = GetComponent<Collider>().isTrigger;
            GetComponent<Collider>().isTrigger = true;
        }
    }

    public virtual void enableCollider() {
        if (GetComponent<Collider>())
        {
            GetComponent<Collider>().isTrigger = wasTrigger;
        }
    }

    protected virtual void shootFromCurrentPosition() {
    }
}

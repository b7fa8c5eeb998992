/*
 * Runs a 3D explosion once its scheduled time passes. FixedUpdate starts explode, which notifies
 * each ExploderComponent and then, every frame until explodeDuration elapses, pushes rigidbodies
 * within radius. Start scales power and turns explosionTime into an absolute time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SphereExploder : Exploder {
    public override IEnumerator explode() {
        // Set first so that FixedUpdate does not start a second coroutine.
        exploded = true;

        foreach (ExploderComponent exploderComponent in GetComponents<ExploderComponent>())
        {
            exploderComponent.onExplosionStarted (this);
        }

        while (explodeDuration > Time.time - explosionTime)
        {
            GetComponent<Collider>().isTrigger = true;
            Vector3 explodePos = transform.position;

            Collider[] colliders = Physics.OverlapSphere(explodePos, radius);

            foreach (Collider hit in colliders)
            {
                if (hit	&& hit.GetComponent<Rigidbody>()) {
                    Rigidbody rb = hit.GetComponent<Rigidbody>();

                    // The force is applied once per frame, so it is scaled by deltaTime.
                    rb.AddExplosionForce(power*Time.deltaTime, explodePos, radius);
                }
                else if (hit.GetComponent<Collider>().gameObject.name == "MainCamera") {
                    // A camera without a rigidbody is jittered by up to 0.01 units to make it
                    // shake.
                    Vector3 offset = Random.onUnitSphere * 0.01f;
                    hit.transform.position = (hit.transform.position + offset);
                }
            }

            GetComponent<Collider>().isTrigger = false;
            yield return new WaitForEndOfFrame();
        }
    }
    void Start() {
        power *= 200;
        // explosionTime counts from the spawn, so an exploder instantiated later still pushes.
        explosionTime += Time.time;
        if (randomizeExplosionTime>0.01f)
        {
            explosionTime+=Random.Range(0, randomizeExplosionTime);
        }
    }

    void FixedUpdate() {
        if (Time.time>explosionTime && !exploded)
        {
            StartCoroutine("explode");
        }
    }
}

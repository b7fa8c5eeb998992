/*
 * Applies a 2D explosion by casting random rays from this object and pushing any rigidbody a ray
 * hits. Rays that hit a collider without a rigidbody bounce off it and carry on with the length
 * left over. disableCollider saves the trigger state so enableCollider can restore it, so
 * disableCollider must run first.
 */
using UnityEngine;

public class Exploder2D : Exploder {
    public override void disableCollider() {
        if (GetComponent<Collider2D>())
        {
            wasTrigger = GetComponent<Collider2D>().isTrigger;
            GetComponent<Collider2D>().isTrigger = true;
        }
    }
    public override void enableCollider() {
        if (GetComponent<Collider2D>())
        {
            GetComponent<Collider2D>().isTrigger = wasTrigger;
        }
    }
    protected override void shootFromCurrentPosition() {
        Vector2 direction = Random.insideUnitCircle;
        direction.Normalize ();

        Vector2 originV = new Vector2 (transform.position.x, transform.position.y);
        Ray2D testRay = new Ray2D (originV, direction);

        shootRay (testRay, radius);
    }
    void Start() {
        init();
        power *= 10;
    }

    void shootRay (Ray2D testRay, float estimatedRadius) {
        RaycastHit2D hit = Physics2D.Raycast(testRay.origin, testRay.direction, estimatedRadius);
        if (hit.collider!=null)
        {
            if (hit.rigidbody!=null)
            {
                // The push is split across probeCount rays and scaled by deltaTime.
                hit.rigidbody.AddForceAtPosition (power*Time.deltaTime*testRay.direction/probeCount, hit.point);
                estimatedRadius /= 2;
            }
            else
            {
                Vector2 newDirection = Random.insideUnitCircle.normalized;
                // Flips the direction into the side the surface normal faces, so the bounce leaves
                // the surface.
                if (Vector2.Dot (newDirection, hit.normal)<0)
                    newDirection*=-1;

                Ray2D newRay = new Ray2D (hit.point, newDirection);

                // 18 of the 20 integer values keep bouncing, and a ray of length 5 that hits a
                // wall at 2 leaves 3 for the next ray.
                if (Random.Range (0, 20)>1)
                    shootRay (newRay, estimatedRadius - hit.distance);
            }
        }
    }
}

/*
 * Each frame, eases the object toward facing transToTrack, with its yaw limited and its roll kept
 * at zero.
 */
using UnityEngine;

public class trackPlayer : MonoBehaviour
{
    public Transform transToTrack;
    void Update()
    {
        if (transToTrack == null)
            return;

        // With a parent, the target is moved into parent space so that the result can be assigned
        // to localRotation.
        Quaternion toRotation = Quaternion.LookRotation(transform.parent != null ? transform.parent.InverseTransformPoint(transToTrack.position) - transform.localPosition : transToTrack.position - transform.position);

        float y = toRotation.eulerAngles.y;
        float yLimitUnder = 270f;
        float yLimitOver = 80f;

        // Yaw between 80 and 270 snaps to the nearer limit, so 150 becomes 80 and 200 becomes 270.
        if (y > yLimitOver && y < yLimitUnder)
        {
            float distToUnder = Mathf.Abs(y - yLimitUnder);
            float distToOver = Mathf.Abs(y - yLimitOver);

            y = distToUnder < distToOver ? yLimitUnder : yLimitOver;
        }

        Quaternion to = Quaternion.Euler(toRotation.eulerAngles.x, y, 0f);
        float speed = 5f;
        transform.localRotation = Quaternion.Lerp(transform.localRotation, to, Time.deltaTime * speed);
    }
}

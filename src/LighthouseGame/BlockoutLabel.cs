/*
 * Shows a billboard label only when session help is on, no photo is being taken, the UI is not
 * hidden, the camera is within 6.5 units and 3 units vertically, and nothing solid lies between
 * them. Otherwise the renderer is disabled. Each frame the label also turns about the vertical
 * axis.
 */
using UnityEngine;

namespace LighthouseGame
{
    public class BlockoutLabel : MonoBehaviour
    {
        private Renderer label;
        private BlockoutSession session;
        void Awake() { label = GetComponent<Renderer>(); session = FindAnyObjectByType<BlockoutSession>(); }
        void LateUpdate()
        {
            if (!Camera.main) return;
            Vector3 toCam = transform.position - Camera.main.transform.position;
            // The ray stops 0.35 short of the label so the label's own collider does not block it.
            // The mask ~4 skips layer 2, and triggers are ignored.
            bool visible = session && session.HelpVisible && !session.TakingPhoto && !session.Player.UIHidden && toCam.magnitude < 6.5f && Mathf.Abs(toCam.y) < 3f &&
                !Physics.Raycast(Camera.main.transform.position, toCam.normalized, Mathf.Max(0, toCam.magnitude - .35f), ~4, QueryTriggerInteraction.Ignore);
            label.enabled = visible;
            // Flattening y keeps the label upright. When the camera is almost straight above or
            // below (horizontal distance under 0.1), the rotation is left unchanged to avoid a
            // zero look vector.
            toCam.y = 0;
            if (toCam.sqrMagnitude > .01f) transform.rotation = Quaternion.LookRotation(toCam);
        }
    }
}

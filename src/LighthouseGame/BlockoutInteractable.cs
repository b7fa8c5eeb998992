/*
 * A world station the player can use. Use toggles a door, whose swing Update animates, or pulses a
 * telescope's child motions and shows a hint. Every other kind is passed to the session's Work.
 * Lamp stations gain a BeaconRepairMechanism in Awake if they lack one.
 */
using UnityEngine;

namespace LighthouseGame
{
    public class BlockoutInteractable : MonoBehaviour
    {
        public enum Station { Door, Lamp, Radio, Bed, Telescope }
        public Station Kind;
        public string Label;
        /// <summary>
        /// Door text follows Open, Radio and Bed have fixed text, and Lamp and Telescope fall back
        /// to Label.
        /// </summary>
        public string Prompt => Kind == Station.Door ? (Open ? "F — закрыть дверь" : "F — открыть дверь") : Kind == Station.Radio ? "F — настроить радио" : Kind == Station.Bed ? "F — лечь спать" : "F — " + Label;

        public bool Open;
        private Quaternion closed;
        private float doorAngle;
        private void Awake()
        {
            // The swing is applied relative to this captured pose, so the door turns about world
            // up from wherever it was placed.
            closed = transform.rotation;
            if (Kind == Station.Lamp && !GetComponent<BeaconRepairMechanism>()) gameObject.AddComponent<BeaconRepairMechanism>();
        }
        private void Update()
        {
            if (Kind != Station.Door) return;
            // At 100 degrees per second a full swing to -100 takes one second, and toggling
            // mid-swing reverses from the current angle.
            doorAngle = Mathf.MoveTowards(doorAngle, Open ? -100 : 0, Time.deltaTime * 100);
            transform.rotation = Quaternion.AngleAxis(doorAngle, Vector3.up) * closed;
        }
        /// <summary>
        /// GetComponentsInChildren also includes a BlockoutMotion on this object itself.
        /// </summary>
        public void Animate(float seconds) { foreach (var m in GetComponentsInChildren<BlockoutMotion>()) m.Pulse(seconds); }
        public void Use(BlockoutSession session)
        {
            if (Kind == Station.Door) { Open = !Open; return; }
            if (Kind == Station.Telescope) { Animate(2); session.Notify("ПКМ — приблизить вид. ЛКМ — сделать снимок."); return; }
            session.Work(this);
        }
    }
}

/*
 * Places each traffic ship on its own circle around the world origin, starting from the direction
 * of the sea event. Each frame it turns the ships along those circles unless they are frozen or
 * the session is over or asleep. It also picks, among the ships a camera can see, the one worth
 * the most photo points.
 */
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>Moves the traffic ships along circles around the origin and picks the best one in a photo.</summary>
    [DefaultExecutionOrder(90)]
    public class MarineTraffic : MonoBehaviour
    {
        public BlockoutSession Session;
        public CoastalFleet[] Ships;
        private Vector3[] centers;
        private float[] angles, speeds, radii;
        public bool Frozen;
        public int Relocations { get; private set; }
        public int VisiblePopulation { get; private set; }

        private void Awake()
        {
            int count = Ships.Length;
            centers = new Vector3[count];
            angles = new float[count];
            speeds = new float[count];
            radii = new float[count];
            Vector3 seaward = Session
                ? new Vector3(Session.SeaEvent.position.x, 0, Session.SeaEvent.position.z).normalized
                : Vector3.back;
            for (int i = 0; i < count; i++)
            {
                Ships[i].Select(1 + i % 3);
                // Radii step out by 47 per ship from 140, with an integer jitter of -9 to 13.
                radii[i] = 140 + i * 47 + Random.Range(-9, 14);
                // Angles are in degrees: with the sea event along -Z, seaward gives 180, so ships
                // start at 97, 150, 203 and so on.
                angles[i] = Mathf.Atan2(seaward.x, seaward.z) * Mathf.Rad2Deg - 83 + i * 53;
                // Even-indexed ships turn one way and odd-indexed ships the other, at 0.32 to 0.52
                // degrees per second.
                speeds[i] = (i % 2 == 0 ? 1 : -1) * Random.Range(.32f, .52f);
                Position(i);
            }
        }

        private void Position(int i)
        {
            Vector3 direction = Quaternion.Euler(0, angles[i], 0) * Vector3.forward;
            // Direction of travel at this angle; the ship's forward is set opposite to it.
            Vector3 tangent = Quaternion.Euler(0, angles[i] + 90, 0) * Vector3.forward * Mathf.Sign(speeds[i]);
            centers[i] = direction * radii[i] + Vector3.up * .15f;
            Ships[i].transform.SetPositionAndRotation(centers[i], Quaternion.LookRotation(-tangent));
        }

        private void Update()
        {
            VisiblePopulation = 0;
            if (Ships == null) return;
            for (int i = 0; i < Ships.Length; i++) if (Ships[i])
            {
                VisiblePopulation++;
                // VisiblePopulation counts every present ship even when motion is stopped.
                if (Frozen || Session && (Session.GameOver || Session.Sleeping)) continue;
                angles[i] += speeds[i] * Time.deltaTime;
                Position(i);
            }
        }

        /// <summary>Picks the highest-scoring ship that is visible in the photo.</summary>
        public bool InPhoto(Camera camera) => TryPhotoTarget(camera, out _);
        public bool TryPhotoTarget(Camera camera, out CoastalFleet target)
        {
            target = null;
            if (Ships == null) return false;
            foreach (var boat in Ships)
                if (boat && (!target || boat.PhotoPoints > target.PhotoPoints) &&
                    PhotoEvidence.Vessel(camera, boat.transform)) target = boat;
            // UnityEngine.Object converts to bool, giving true when a ship was found.
            return target;
        }
    }
}

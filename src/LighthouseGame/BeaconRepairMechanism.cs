/*
 * On Awake it finds the pump lever, gauge face and needle among the lamp model's children. It adds
 * a brass housing with tick marks and re-parents the needle under a new pivot at the face center.
 * Present takes the pump position, a pressure value and whether a repair is running. It turns the
 * lever, eases the needle toward the pressure, and drives the movement loop and stop click from
 * how far the position moved since the last call. Finish plays ignition on success, and OnDisable
 * stops all three sounds.
 */
using UnityEngine;

namespace LighthouseGame
{
    public sealed class BeaconRepairMechanism : MonoBehaviour
    {
        Transform _lever, _needlePivot, _face;
        Quaternion _leverRest, _needleRest;
        AudioSource _movement, _click, _ignite;
        CoastalAmbience _ambience;
        float _previousPosition = -1f;
        float _pressure;

        /// <summary>
        /// Awake returns early when a named child is missing and leaves the pivot null, so Present
        /// then does nothing.
        /// </summary>
        public bool Ready => _lever && _needlePivot;
        public Vector3 ViewTarget => _face.position + Up * 0.12f + Right * 0.22f;
        public Vector3 ViewPosition => ViewTarget + Outward * 1.45f + Up * 0.28f + Right * 0.13f;

        /// <summary>
        /// These are the object's local forward, right and down axes in world space, so the model's
        /// local forward is treated as up.
        /// </summary>
        Vector3 Up => transform.TransformDirection(Vector3.forward).normalized;
        Vector3 Right => transform.TransformDirection(Vector3.right).normalized;
        Vector3 Outward => transform.TransformDirection(Vector3.down).normalized;

        void Awake()
        {
            Transform needle = null;
            // Inactive children are included, and if several children share a name the last one
            // found is kept.
            foreach (var child in GetComponentsInChildren<Transform>(true))
            {
                if (child.name == "ANIM_Pump")
                {
                    _lever = child;
                }
                if (child.name == "VIS_Gauge_Face")
                {
                    _face = child;
                }
                if (child.name == "VIS_Gauge_Needle")
                {
                    needle = child;
                }
            }
            if (!_lever || !_face || !needle)
            {
                Debug.LogError(
                    "Lamp repair requires ANIM_Pump, VIS_Gauge_Face and VIS_Gauge_Needle in the lamp model.",
                    this);
                return;
            }

            var motion = _lever.GetComponent<BlockoutMotion>();
            if (motion)
            {
                motion.enabled = false;
            }
            _leverRest = _lever.localRotation;

            // The gauge is pushed outward before the pivot is placed, so the pivot uses the moved
            // face center. It sits 0.019 in front of the face and looks along Outward, so turning
            // it about its local forward spins the needle in the face plane.
            MountGauge(needle);
            _needlePivot = new GameObject("Pressure needle pivot").transform;
            _needlePivot.SetParent(transform, false);
            var faceRenderer = _face.GetComponent<Renderer>();
            _needlePivot.SetPositionAndRotation(
                faceRenderer.bounds.center + Outward * 0.019f,
                Quaternion.LookRotation(Outward, Up));
            _needleRest = _needlePivot.localRotation;
            // Keeping the world position leaves the needle where it was and changes only its
            // parent.
            needle.SetParent(_needlePivot, true);

            _ambience = FindAnyObjectByType<CoastalAmbience>();
            _movement = CreateAudio("Pump movement", "stroke", true);
            _click = CreateAudio("Pump stop", "click", false);
            _ignite = CreateAudio("Burner ignition", "ignite", false);
        }

        void MountGauge(Transform needle)
        {
            const float proudness = 0.20f;
            var push = Outward * proudness;
            _face.position += push;
            needle.position += push;

            Material brass = null;
            Material iron = null;
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                if (renderer.name.StartsWith("VIS_Detail_Coast_Brass"))
                {
                    brass = renderer.sharedMaterial;
                }
                if (renderer.name.StartsWith("VIS_Detail_Coast_Iron"))
                {
                    iron = renderer.sharedMaterial;
                }
            }

            var housing = new GameObject("Pressure gauge housing").transform;
            housing.SetParent(transform, false);
            var faceCenter = _face.GetComponent<Renderer>().bounds.center;
            housing.SetPositionAndRotation(faceCenter, Quaternion.LookRotation(Outward, Up));
            // Inverting the parent's lossy scale lets the parts below be sized in world units
            // whatever the model's scale.
            var lossy = transform.lossyScale;
            housing.localScale = new Vector3(
                1f / Mathf.Abs(lossy.x),
                1f / Mathf.Abs(lossy.y),
                1f / Mathf.Abs(lossy.z));

            var ring = GaugePart(
                PrimitiveType.Cylinder, "Brass gauge housing", housing, brass);
            ring.localPosition = new Vector3(0f, 0f, -0.048f);
            ring.localRotation = Quaternion.Euler(90f, 0f, 0f);
            ring.localScale = new Vector3(0.322f, 0.044f, 0.322f);

            // Eleven ticks span -125 to 125 degrees in 25-degree steps, and ticks 0, 5 and 10 are
            // longer. Tick 5 has angle 0 and sits at (0, 0.112), straight up the housing's local
            // y.
            for (var tick = 0; tick <= 10; tick++)
            {
                var angle = (-125 + tick * 25) * Mathf.Deg2Rad;
                var radius = 0.112f;
                var mark = GaugePart(
                    PrimitiveType.Cube, "Pressure tick " + tick, housing, iron);
                mark.localPosition = new Vector3(
                    Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius, 0.011f);
                mark.localRotation = Quaternion.Euler(0f, 0f, -angle * Mathf.Rad2Deg);
                mark.localScale = new Vector3(0.004f, tick % 5 == 0 ? 0.024f : 0.016f, 0.002f);
            }
        }

        /// <summary>
        /// Shares the gauge's visual material. Parent scale is canceled by <see cref="MountGauge"/>.
        /// </summary>
        static Transform GaugePart(
            PrimitiveType primitive, string partName, Transform parent, Material material)
        {
            var part = GameObject.CreatePrimitive(primitive);
            part.name = partName;
            part.transform.SetParent(parent, false);
            // Removing the collider keeps the decorative part out of physics queries.
            Destroy(part.GetComponent<Collider>());
            part.GetComponent<Renderer>().sharedMaterial = material;
            return part.transform;
        }

        AudioSource CreateAudio(string sourceName, string clip, bool loop)
        {
            var source = new GameObject(sourceName).AddComponent<AudioSource>();
            source.transform.SetParent(transform, false);
            source.transform.position = _lever.position;
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            source.minDistance = 1f;
            source.maxDistance = 12f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.dopplerLevel = 0f;
            source.loop = loop;
            // Clips load from Resources under KeeperRepairAudio. A missing clip is logged, but the
            // source is still returned.
            source.clip = Resources.Load<AudioClip>("KeeperRepairAudio/" + clip);
            if (!source.clip)
            {
                Debug.LogError("Missing repair audio: " + clip, this);
            }
            return source;
        }

        public void Present(float position, float pressure, bool repairing)
        {
            if (!Ready)
            {
                return;
            }

            // Without a CoastalAmbience in the scene, a fixed gain of 0.75 is used.
            var gain = _ambience ? _ambience.EffectsGain : 0.75f;
            // Speed is position units per second since the previous call. At a speed of 3.6 or
            // more, the loop reaches full volume (0.38 times gain) and pitch 1.08.
            var speed = Time.deltaTime > 0f ? Mathf.Abs(position - _previousPosition) / Time.deltaTime : 0f;
            _movement.volume = Mathf.Clamp01(speed / 3.6f) * 0.38f * gain;
            _movement.pitch = Mathf.Lerp(0.82f, 1.08f, Mathf.Clamp01(speed / 3.6f));
            if (repairing && speed > 0.02f && !AudioListener.pause)
            {
                if (!_movement.isPlaying)
                {
                    _movement.Play();
                }
            }
            else
            {
                _movement.Stop();
            }
            // The click plays once, on the frame the position first reaches either stop, and not
            // while it rests there.
            if (repairing && Mathf.Abs(position) >= 1f && Mathf.Abs(_previousPosition) < 1f)
            {
                _click.volume = 0.38f * gain;
                _click.Play();
            }
            _previousPosition = position;

            // Position -1 to 1 maps to -29 to 29 degrees about the lever's local up, so 0 gives
            // the rest rotation.
            _lever.localRotation = _leverRest * Quaternion.AngleAxis(
                Mathf.Lerp(-29f, 29f, (position + 1f) * 0.5f),
                Vector3.up);

            // The needle moves at most 2 pressure units per second, so a jump from 0 to 1 takes
            // half a second. Pressure 0 shows -84 degrees and 1 shows 166.
            _pressure = Mathf.MoveTowards(_pressure, pressure, Time.deltaTime * 2f);
            _needlePivot.localRotation = _needleRest * Quaternion.AngleAxis(
                Mathf.Lerp(-84f, 166f, _pressure),
                Vector3.forward);
        }

        public void Finish(bool success)
        {
            if (_movement)
            {
                _movement.Stop();
            }
            // On success the click is left to finish.
            if (_click && !success)
            {
                _click.Stop();
            }
            if (success && _ignite)
            {
                _ignite.volume = 0.48f * (_ambience ? _ambience.EffectsGain : 0.75f);
                _ignite.Play();
            }
        }

        void OnDisable()
        {
            if (_movement)
            {
                _movement.Stop();
            }
            if (_click)
            {
                _click.Stop();
            }
            if (_ignite)
            {
                _ignite.Stop();
            }
        }
    }
}

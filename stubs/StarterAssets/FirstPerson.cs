// Stand-in for StarterAssets' first-person controller and its inputs, written from what the scripts
// call: UIPanelManager turns look off (canLook) and disables the controller while the panel is
// edited. Only looking around is kept: the mouse delta turns the body and pitches the camera target.
using UnityEngine;
using UnityEngine.InputSystem;

namespace StarterAssets
{
    public class StarterAssetsInputs : MonoBehaviour
    {
        public Vector2 look;

        /// <summary>While false, the look input stays zero.</summary>
        public bool canLook = true;

        private void Update()
        {
            Vector2 delta = canLook && Mouse.current != null ? Mouse.current.delta.ReadValue() : Vector2.zero;
            // Moving the mouse up looks up.
            look = new Vector2(delta.x, -delta.y);
        }
    }

    [RequireComponent(typeof(StarterAssetsInputs))]
    public class FirstPersonController : MonoBehaviour
    {
        /// <summary>The object the camera follows; it takes the pitch, the body the yaw.</summary>
        public GameObject CinemachineCameraTarget;

        /// <summary>Degrees per pixel of mouse movement.</summary>
        public float RotationSpeed = 0.1f;
        public float TopClamp = 90f;
        public float BottomClamp = -90f;

        private StarterAssetsInputs _input;
        private float _pitch;

        private void Start() => _input = GetComponent<StarterAssetsInputs>();

        private void LateUpdate()
        {
            _pitch = Mathf.Clamp(_pitch + _input.look.y * RotationSpeed, BottomClamp, TopClamp);
            CinemachineCameraTarget.transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
            transform.Rotate(Vector3.up * (_input.look.x * RotationSpeed));
        }
    }
}

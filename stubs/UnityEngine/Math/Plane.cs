// Stand-in for the Unity engine: plane as a unit normal and a distance, with Dot(normal, p) + distance == 0 on it.
namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        // The normal is normalized; d is used as given.
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }

        public Vector3 normal => m_Normal;
        public float distance => m_Distance;

        // Signed: positive on the side the normal points to.
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;
    }
}

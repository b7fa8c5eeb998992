// Stand-in for the Unity engine: 3D and 2D rays (origin plus unit direction).
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin, m_Direction;

        // The direction is normalized.
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;
    }

    public struct Ray2D
    {
        Vector2 m_Origin, m_Direction;

        // The direction is normalized.
        public Ray2D(Vector2 origin, Vector2 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector2 origin => m_Origin;
        public Vector2 direction => m_Direction;
    }
}

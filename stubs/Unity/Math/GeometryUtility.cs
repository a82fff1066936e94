// Stand-in for Unity's GeometryUtility: frustum planes from a matrix and box-in-frustum tests.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>Six inward-facing planes (left, right, bottom, top, near, far) of an OpenGL-style world-to-clip matrix.</summary>
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 row0 = Row(worldToProjectionMatrix, 0), row1 = Row(worldToProjectionMatrix, 1);
            Vector4 row2 = Row(worldToProjectionMatrix, 2), row3 = Row(worldToProjectionMatrix, 3);
            return new[]
            {
                ToPlane(row3 + row0), ToPlane(row3 - row0), ToPlane(row3 + row1),
                ToPlane(row3 - row1), ToPlane(row3 + row2), ToPlane(row3 - row2)
            };
        }

        /// <summary>The planes of a camera's view frustum.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        /// <summary>False only when the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (plane.GetDistanceToPoint(c) + reach < 0f) return false;
            }
            return true;
        }

        static Vector4 Row(Matrix4x4 m, int row) => new Vector4(m[row, 0], m[row, 1], m[row, 2], m[row, 3]);

        static Plane ToPlane(Vector4 v)
        {
            float length = new Vector3(v.x, v.y, v.z).magnitude;
            return new Plane { normal = new Vector3(v.x, v.y, v.z) / length, distance = v.w / length };
        }
    }
}

/*
 * Draws a glowing strip on the road from just ahead of the rider to the end of the running timed
 * segment, capped at Ahead metres. LateUpdate decides each frame whether the strip is wanted and
 * fades an alpha toward that. Ensure creates the GameObject, mesh and material once, when first
 * needed. Rebuild then refills the reused vertex lists and uploads them to the mesh. The segment
 * end and the colour only change while the strip is wanted, so a fade-out keeps showing the last
 * segment's end and pace colour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// Neon namalowany na asfalcie od rowera do końca odcinka (najwyżej Ahead m do przodu),
    /// w kolorze tempa względem rekordu. Shader GarvoRia/SegNeon dostaje w UV
    /// x = bok paska, y = metry trasy. Siatka jest przebudowywana co klatkę.
    public class SegNeon : MonoBehaviour
    {
        public SegmentLive live;

        /// <summary>
        /// Ahead caps the strip length in route metres, Step is the spacing between vertex pairs,
        /// HalfW is half the strip width, Lift raises it above the road surface and Glow scales the
        /// material colour.
        /// </summary>
        public const float Ahead = 45f;
        public const float Step = 1.25f;
        public const float HalfW = 0.75f;
        public const float Lift = 0.08f;
        public const float Glow = 2.4f;

        static readonly int ColorId = Shader.PropertyToID("_Color");

        RouteManager rm;
        GameObject go;
        Mesh mesh;
        Material mat;
        bool shaderMissing;

        readonly List<Vector3> verts = new List<Vector3>();
        readonly List<Vector2> uvs = new List<Vector2>();
        readonly List<Color> cols = new List<Color>();
        readonly List<int> tris = new List<int>();

        Color col = SegPace.Green;
        /// <summary>
        /// Fade level from 0 to 1, moved in LateUpdate with unscaled time, so it keeps fading while
        /// Time.timeScale is 0.
        /// </summary>
        float alpha;          // 0 = wygaszony.
        /// <summary>
        /// Route distance of the segment end, copied from Race.b only while the strip is wanted.
        /// </summary>
        float endD;
        LaneProfile prof;
        /// <summary>
        /// Remembers which path the cached LaneProfile belongs to, so GetComponent runs only when
        /// the current path changes.
        /// </summary>
        RoadPath profPath;

        void LateUpdate()
        {
            if (live == null) return;
            if (rm == null) rm = FindFirstObjectByType<RouteManager>(FindObjectsInactive.Include);
            RiderController rider = rm != null ? rm.rider : null;
            RoadPath path = rm != null ? rm.CurrentPath : null;

            SegmentLive.Race r = live.Current;
            bool want = r.on && SegPace.RideOn(live, 1.5f)
                        && rider != null && path != null
                        && rider.isActiveAndEnabled && path.TotalLength > 0f;

            float dt = Time.unscaledDeltaTime;
            // A full fade-in takes 0.4 s (rate 2.5 per second) and a full fade-out about 0.67 s
            // (rate 1.5 per second).
            alpha = Mathf.MoveTowards(alpha, want ? 1f : 0f, dt * (want ? 2.5f : 1.5f));

            // Hiding the object here also covers a fade-out that loses its rider or path, because
            // Rebuild needs both.
            if (alpha <= 0.001f || rider == null || path == null)
            {
                if (go != null && go.activeSelf) go.SetActive(false);
                return;
            }
            if (!Ensure()) return; // brak shadera — tylko brak neonu, reszta gry działa dalej

            // Skipped during fade-out, so endD and col keep the last race's values while the strip
            // dims.
            if (want)
            {
                endD = r.b;
                // Frame-rate independent smoothing: at 60 fps the step is 1 - e^(-0.05), about
                // 4.9% of the gap per frame.
                col = Color.Lerp(col, SegPace.For(r.ratio), 1f - Mathf.Exp(-dt * 3f));
            }

            if (!go.activeSelf) go.SetActive(true);
            Rebuild(path, rider);
            // The colour is multiplied by Glow and alpha, so at alpha 0.5 the material gets 1.2
            // times the pace colour, alpha channel included.
            mat.SetColor(ColorId, col * (Glow * alpha));
        }

        bool Ensure()
        {
            if (go != null) return true;
            // The flag is set once the shader lookup fails, so the lookup is not repeated every
            // frame.
            if (shaderMissing) return false;

            // Najpierw z Resources (Odcinki/SegNeon), potem po nazwie shadera.
            Shader sh = Resources.Load<Shader>("Odcinki/SegNeon");
            if (sh == null) sh = Shader.Find("GarvoRia/SegNeon");
            if (sh == null)
            {
                shaderMissing = true;
                Debug.LogWarning("[odcinki] brak shadera GarvoRia/SegNeon — neon wyłączony");
                return false;
            }

            go = new GameObject("OdcinekNeon");
            mesh = new Mesh { name = "OdcinekNeon" };
            // The mesh is marked dynamic because Rebuild replaces its contents every frame.
            mesh.MarkDynamic();
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mat = new Material(sh) { name = "OdcinekNeon" };
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            return true;
        }

        /// Pasek czworokątów wzdłuż drogi, od rowera do końca odcinka, na pasie jazdy.
        void Rebuild(RoadPath path, RiderController rider)
        {
            // The lists are fields reused every frame, so each rebuild starts by emptying them.
            verts.Clear(); uvs.Clear(); cols.Clear(); tris.Clear();

            float now = rider.VisualDistance;
            // The remaining length is clamped to 0..Ahead, e.g. endD 300 and now 280 give 20 m,
            // now 200 gives 45 m, and a rider past the end gives 0.
            float remain = Mathf.Clamp(endD - now, 0f, Ahead);
            // With under 2 m left, the mesh is emptied and nothing is drawn.
            if (remain < 2f) { mesh.Clear(); return; }

            if (profPath != path) { prof = path.GetComponent<LaneProfile>(); profPath = path; }
            // Obecne odchylenie zawodnika od pasa zanika na pierwszych 15 m neonu.
            float twin = rider.laneBase;
            float curLane = prof != null ? prof.Lane(now, twin) : twin;
            // Offset of the rider's actual lane from the profile lane at their current position.
            float ridePos = rider.LaneNow - curLane;

            // Vertex pair count, e.g. remain 20 gives 20/1.25 = 16, plus one gives 17 pairs. The
            // final sample is clamped to remain, so the strip ends exactly at the segment end.
            int n = Mathf.Max(2, Mathf.CeilToInt(remain / Step) + 1);
            for (int k = 0; k < n; k++)
            {
                float s = Mathf.Min(k * Step, remain);
                // Samples start 0.8 m ahead of the rider's visual distance.
                float d = now + 0.8f + s;
                path.Sample(d, out Vector3 pos, out Quaternion rot);
                Vector3 right = rot * Vector3.right;
                float lane = (prof != null ? prof.Lane(d, twin) : twin)
                             + ridePos * Mathf.Clamp01(1f - s / 15f);
                Vector3 mid = pos + right * lane + Vector3.up * Lift;
                verts.Add(mid - right * HalfW);
                verts.Add(mid + right * HalfW);

                // Wygaszenie tuż przy rowerze i przy końcu odcinka.
                float w = Mathf.Clamp01(s / 4f) * Mathf.Clamp01((remain - s) / 12f);
                Color c = new Color(1f, 1f, 1f, w);
                cols.Add(c); cols.Add(c);
                // U is 0 on the left edge and 1 on the right; V is the absolute route distance, so
                // a pattern in the shader stays fixed to the road.
                uvs.Add(new Vector2(0f, d));
                uvs.Add(new Vector2(1f, d));
                if (k > 0)
                {
                    // Even indices are left vertices and odd indices right ones. Each step adds
                    // two triangles joining pair k-1 to pair k.
                    int b = (k - 1) * 2;
                    tris.Add(b); tris.Add(b + 2); tris.Add(b + 1);
                    tris.Add(b + 1); tris.Add(b + 2); tris.Add(b + 3);
                }
            }

            // The mesh is cleared before new data is assigned, so old triangle indices never point
            // past a shorter vertex list.
            mesh.Clear();
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetColors(cols);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// The object, material and mesh are created at runtime by Ensure, so they are destroyed
        /// here along with this component.
        /// </summary>
        void OnDestroy()
        {
            if (go != null) Destroy(go);
            if (mat != null) Destroy(mat);
            if (mesh != null) Destroy(mesh);
        }
    }
}

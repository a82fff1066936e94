/*
 * Builds a placeholder rider under a given transform. It adds a BikeSync with two wheel nodes, a
 * chain of named bone transforms under an Animator root, and a sphere mesh on a
 * SkinnedMeshRenderer bound to the Head and head_Jaw bones. Zbuduj creates the nodes through Wezel
 * first, then MeshGlowy reads their finished positions for the sphere centre and bindposes, so the
 * bones must be placed before the mesh is made. Callers get the Postac root and reach the head by
 * the name Male_Head.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Zastępcza postać kolarza budowana w kodzie: rower z dwoma kołami (BikeSync), szkielet
    /// humanoidalny pod Animatorem (kości nazwane jak HumanBodyBones) i głowa "Male_Head"
    /// skinowana na kościach Head i head_Jaw, zgodna z Resources/Postac/Male_Head_usmiech.
    /// </summary>
    public static class PostacKolarza
    {
        /// <summary>Pierścienie i południki sfery głowy: 16 × 32 = 512 wierzchołków, jak mesh z uśmiechem.</summary>
        private const int Pierscienie = 16;
        private const int Poludniki = 32;
        private const float PromienGlowyM = 0.11f;
        private const float PromienKolaM = 0.335f;

        /// <summary>Buduje rower i postać pod transformem zawodnika; zwraca korzeń postaci.</summary>
        public static GameObject Zbuduj(Transform rider)
        {
            // Wheel centres sit one wheel radius above the rider origin, 0.5 m ahead and behind,
            // so the wheels rest on the origin's ground plane.
            BikeSync bike = rider.gameObject.AddComponent<BikeSync>();
            bike.wheels = new[]
            {
                Wezel("Wheel_F", rider, new Vector3(0f, PromienKolaM, 0.5f)),
                Wezel("Wheel_R", rider, new Vector3(0f, PromienKolaM, -0.5f)),
            };

            var postac = new GameObject("Postac", typeof(Animator));
            postac.transform.SetParent(rider, false);
            Transform hips = Wezel("Hips", postac.transform, new Vector3(0f, 0.95f, -0.3f));
            Transform spine = Wezel("Spine", hips, new Vector3(0f, 0.15f, 0.08f));
            Transform chest = Wezel("Chest", spine, new Vector3(0f, 0.2f, 0.12f));
            Transform neck = Wezel("Neck", chest, new Vector3(0f, 0.22f, 0.06f));
            Transform head = Wezel("Head", neck, new Vector3(0f, 0.1f, 0.06f));
            Transform jaw = Wezel("head_Jaw", head, new Vector3(0f, -0.04f, 0.05f));
            jaw.localRotation = Quaternion.Euler(-6f, 0f, 0f);

            var glowa = new GameObject("Male_Head").AddComponent<SkinnedMeshRenderer>();
            glowa.transform.SetParent(postac.transform, false);
            glowa.bones = new[] { head, jaw };
            glowa.rootBone = head;
            // Only head_Jaw is rotated, below Head, so the centre is the sum of the Hips-to-Head
            // offsets: (0, 1.62, 0.02) when the rider has no rotation or scale.
            glowa.sharedMesh = MeshGlowy(postac.transform, glowa.bones, head.position - postac.transform.position);
            TwarzModelu.Ustaw(postac);
            return postac;
        }

        private static Transform Wezel(string nazwa, Transform rodzic, Vector3 lokalnie)
        {
            Transform t = new GameObject(nazwa).transform;
            // Parenting with worldPositionStays false keeps local values, so the position set next
            // is relative to the parent.
            t.SetParent(rodzic, false);
            t.localPosition = lokalnie;
            return t;
        }

        /// <summary>Sfera głowy wokół środka (w układzie korzenia) z bindpose'ami kości w pozie spoczynkowej.</summary>
        private static Mesh MeshGlowy(Transform korzen, Transform[] kosci, Vector3 srodek)
        {
            var v = new List<Vector3>();
            var tris = new List<int>();
            // Lifts the sphere 0.08 m up and 0.02 m forward from the head bone, giving (0, 1.70,
            // 0.04) for the offset Zbuduj passes.
            srodek += new Vector3(0f, 0.08f, 0.02f);
            for (int r = 0; r < Pierscienie; r++)
            {
                float fi = Mathf.PI * r / (Pierscienie - 1);
                for (int p = 0; p < Poludniki; p++)
                {
                    // Dividing by Poludniki - 1 puts p = 31 at 2 PI, on the same spot as p = 0, so
                    // the seam gets its own column of vertices; fi likewise reaches PI at ring 15.
                    float th = 2f * Mathf.PI * p / (Poludniki - 1);
                    v.Add(srodek + PromienGlowyM * new Vector3(Mathf.Sin(fi) * Mathf.Sin(th), Mathf.Cos(fi), Mathf.Sin(fi) * Mathf.Cos(th)));
                }
            }
            for (int r = 0; r < Pierscienie - 1; r++)
                for (int p = 0; p < Poludniki - 1; p++)
                {
                    // Each quad joins vertex a on ring r to b on ring r + 1; 15 × 31 quads give
                    // 930 triangles, and p stops at 30 so a + 1 never crosses into the next ring.
                    int a = r * Poludniki + p, b = a + Poludniki;
                    tris.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            var mesh = new Mesh { name = "Male_Head" };
            mesh.SetVertices(v);
            mesh.SetTriangles(tris, 0);
            var bind = new Matrix4x4[kosci.Length];
            // Maps root-space vertices into each bone's space at build time, so the bones' current
            // pose becomes the rest pose.
            for (int i = 0; i < kosci.Length; i++) bind[i] = kosci[i].worldToLocalMatrix * korzen.localToWorldMatrix;
            mesh.bindposes = bind;
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}

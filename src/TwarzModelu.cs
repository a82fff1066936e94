/*
 * Replaces the Male_Head skinned mesh under a character with a mesh loaded once from Resources and
 * pins that head's jaw bone to its bind rotation. Ustaw finds matching renderers, swaps the mesh
 * when vertex and bone counts agree, and puts a TwarzModelu on the nearest Animator's object;
 * Szczeka there works out the jaw's rest rotation from the bindposes, and LateUpdate writes it
 * after animation each frame. Without the resource nothing changes and a warning is logged once.
 */
using UnityEngine;

namespace GarvoRia
{
    /// <summary>
    /// Podmienia mesh głowy postaci (Male_Head) na wariant z uśmiechem z Resources
    /// i trzyma szczękę w pozie spoczynkowej z bindpose'ów.
    /// Brak zasobu = mesh z FBX: zasób nie może rozsypać startu gry.
    /// </summary>
    public class TwarzModelu : MonoBehaviour
    {
        public const string Res = "Postac/Male_Head_usmiech";

        private static Mesh usmiech;
        private static bool szukana;

        private Transform szczeka;
        private Quaternion szczekaBind;

        /// <summary>Podmienia mesh świeżej postaci, jeśli ma odpowiadającą głowę.</summary>
        public static void Ustaw(GameObject root)
        {
            if (root == null) return;

            if (!szukana)
            {
                // szukana is set before loading, so a missing resource is looked up and warned
                // about only once, not on every call.
                szukana = true;
                usmiech = Resources.Load<Mesh>(Res);
                if (usmiech == null)
                    Debug.LogWarning("[twarz] brak Resources/" + Res + " — głowa z FBX (otwarte usta)");
            }
            if (usmiech == null) return;

            SkinnedMeshRenderer[] glowy = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (SkinnedMeshRenderer smr in glowy)
            {
                if (smr.name != "Male_Head" || smr.sharedMesh == null) continue;

                if (smr.sharedMesh != usmiech)
                {
                    // A head with a different vertex count, or a bone array not matching the new
                    // bindposes, keeps its mesh and gets no jaw pinning.
                    if (smr.sharedMesh.vertexCount != usmiech.vertexCount
                        || smr.bones == null || smr.bones.Length != usmiech.bindposes.Length)
                        continue;
                    smr.sharedMesh = usmiech;
                }

                Animator anim = smr.GetComponentInParent<Animator>(true);
                GameObject dom = anim != null ? anim.gameObject : root;
                TwarzModelu tm = dom.GetComponent<TwarzModelu>();
                if (tm == null) tm = dom.AddComponent<TwarzModelu>();
                // If several heads share one Animator, the last one processed decides which jaw is
                // pinned.
                tm.Szczeka(smr);
            }
        }

        private void Szczeka(SkinnedMeshRenderer smr)
        {
            szczeka = null;
            Transform[] kosci = smr.bones;
            Matrix4x4[] bind = smr.sharedMesh.bindposes;
            int iJaw = -1;
            for (var i = 0; i < kosci.Length; i++)
            {
                if (kosci[i] != null && kosci[i].name == "head_Jaw")
                {
                    iJaw = i;
                    break;
                }
            }
            if (iJaw < 0 || iJaw >= bind.Length) return;
            int iHead = System.Array.IndexOf(kosci, kosci[iJaw].parent);
            if (iHead < 0 || iHead >= bind.Length) return;
            szczeka = kosci[iJaw];
            // A bindpose is the inverse of a bone's bind-time matrix, so bind[head] × bind[jaw]⁻¹
            // is the jaw's matrix in its parent's space, and its rotation is the local rotation
            // the jaw had at bind time.
            szczekaBind = (bind[iHead] * bind[iJaw].inverse).rotation;
        }

        private void LateUpdate()
        {
            // Runs after the Animator each frame, so the jaw holds this rotation whatever the
            // playing clip does to it.
            if (szczeka != null) szczeka.localRotation = szczekaBind;
        }
    }
}

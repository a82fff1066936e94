/*
 * Checks that TwarzModelu.Ustaw works on a character root whose Male_Head renderer is skinned to
 * Head and head_Jaw bones. It must replace the renderer's shared mesh with a new mesh named
 * Male_Head_usmiech, and the jaw must then be held at -6° about X.
 */
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GarvoRia.Tests
{
    public class TwarzModeluTests
    {
        [Fact]
        public void GlowaZgodnaZZasobemDostajeUsmiechISzczekeWSpoczynku()
        {
            Player.Reset();
            var root = new GameObject("Postac", typeof(Animator));
            var head = new GameObject("Head").transform;
            head.SetParent(root.transform, false);
            head.localPosition = new Vector3(0f, 1.62f, 0.02f);
            var jaw = new GameObject("head_Jaw").transform;
            jaw.SetParent(head, false);
            var smr = new GameObject("Male_Head").AddComponent<SkinnedMeshRenderer>();
            smr.transform.SetParent(root.transform, false);
            var fbx = new Mesh { name = "Male_Head", vertices = new Vector3[512] };
            smr.sharedMesh = fbx;
            smr.bones = new[] { head, jaw };

            TwarzModelu.Ustaw(root);
            Assert.NotSame(fbx, smr.sharedMesh);
            Assert.Equal("Male_Head_usmiech", smr.sharedMesh.name);

            // The 25° set here is gone after a single Player.Frame, so the jaw pose is applied
            // during frames and not only once inside Ustaw.
            jaw.localRotation = Quaternion.Euler(25f, 0f, 0f);
            Player.Frame();
            Assert.True(Quaternion.Angle(Quaternion.Euler(-6f, 0f, 0f), jaw.localRotation) < 0.1f);
        }
    }
}

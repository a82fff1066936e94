using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class UiCutRectTests
{
    static UiCutRect Make()
    {
        Player.Reset();
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        var go = new GameObject("Cut", typeof(RectTransform));
        go.transform.SetParent(canvas.transform, false);
        // Anchored at the centre with the centre pivot: the rect runs from (-50,-10) to (50,10).
        ((RectTransform)go.transform).sizeDelta = new Vector2(100f, 20f);
        var cut = go.AddComponent<UiCutRect>();
        cut.color = new Color(1f, 0.5f, 0f, 1f);
        return cut;
    }

    [Fact]
    public void CutIsCappedAtHalfTheShortSideAndTheFeatherRingFadesOut()
    {
        UiCutRect cut = Make();
        UiMesh mesh = UiMesh.Build(cut);

        Assert.Equal(10, mesh.vertices.Length);
        Assert.Equal((3 + 10) * 3, mesh.triangles.Length);
        // Cut 16 on a 100x20 rect is capped at 10.
        Assert.Equal(new Vector3(50f, 0f, 0f), mesh.vertices[2]);
        Assert.Equal(new Vector3(40f, 10f, 0f), mesh.vertices[3]);
        for (int i = 0; i < 5; i++) Assert.Equal(255, mesh.colors[i].a);
        for (int i = 5; i < 10; i++) Assert.Equal(0, mesh.colors[i].a);
        // The outer copy of the bottom-left corner lies feather away, diagonally outwards.
        Assert.True(mesh.vertices[5].x < -50f && mesh.vertices[5].y < -10f);
    }

    [Fact]
    public void NoFeatherLeavesOnlyTheFan()
    {
        UiCutRect cut = Make();
        cut.feather = 0f;
        cut.SetVerticesDirty();

        UiMesh mesh = UiMesh.Build(cut);

        Assert.Equal(3 * 3, mesh.triangles.Length);
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 3, 4 }, mesh.triangles);
    }
}

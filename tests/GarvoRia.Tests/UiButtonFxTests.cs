using GarvoRia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class UiButtonFxTests
{
    [Fact]
    public void HoverAndPressEaseScaleTintAndGlowAndLeavingReturnsThem()
    {
        Player.Reset();
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<GraphicRaycaster>();
        var events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<InputSystemUIInputModule>();

        // A 200x60 button in the screen's centre; the glow child covers it, so the pointer enters the button through it.
        var button = new GameObject("Button", typeof(RectTransform));
        button.transform.SetParent(canvas.transform, false);
        ((RectTransform)button.transform).sizeDelta = new Vector2(200f, 60f);
        var tint = button.AddComponent<Image>();
        tint.color = new Color(0.2f, 0.3f, 0.4f, 1f);
        button.AddComponent<Button>();
        var glowObject = new GameObject("Glow", typeof(RectTransform));
        glowObject.transform.SetParent(button.transform, false);
        ((RectTransform)glowObject.transform).sizeDelta = new Vector2(200f, 60f);
        var glow = glowObject.AddComponent<Image>();
        glow.color = new Color(1f, 1f, 1f, 0.6f);
        // Awake reads tint and glow, so the effect is added while the button is inactive.
        button.SetActive(false);
        var fx = button.AddComponent<UiButtonFx>();
        fx.tint = tint;
        fx.glow = glow;
        button.SetActive(true);
        Player.Frame();
        // The glow starts hidden, and its configured 0.6 alpha comes back only on hover, as
        // asserted further down.
        Assert.Equal(0f, glow.color.a);

        StandInInput.MouseMove(new Vector2(960f, 540f));
        Player.Frames(2);
        float s = button.transform.localScale.x;
        // Two frames after the pointer enters, the scale lies strictly between 1 and the 1.03
        // target, so the change is eased rather than applied at once.
        Assert.InRange(s, 1.001f, 1.029f);
        Player.Frames(60);
        Assert.Equal(1.03f, button.transform.localScale.x, 4);
        // The hovered tint matches 0.09 added to red and blue of the base colour: 0.2 becomes 0.29
        // and 0.4 becomes 0.49.
        Assert.Equal(0.29f, tint.color.r, 3);
        Assert.Equal(0.49f, tint.color.b, 3);
        Assert.Equal(0.6f, glow.color.a, 3);

        StandInInput.MouseDown();
        Player.Frames(60);
        Assert.Equal(0.965f, button.transform.localScale.x, 4);
        // Pressing shrinks the button below its rest size, to 0.965, and takes red down from 0.2
        // to 0.16.
        Assert.Equal(0.16f, tint.color.r, 3);

        StandInInput.MouseUp();
        StandInInput.MouseMove(new Vector2(10f, 10f));
        Player.Frames(60);
        Assert.Equal(1f, button.transform.localScale.x, 4);
        // After release and a move to (10,10), outside the button, the exact base colour, scale 1
        // and glow alpha 0 are all back.
        Assert.Equal(new Color(0.2f, 0.3f, 0.4f, 1f), tint.color);
        Assert.Equal(0f, glow.color.a);
    }
}

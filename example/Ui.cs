using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds UI objects the way a scene file holds them: named RectTransforms under a root overlay
/// canvas, with images, labels and buttons.
/// </summary>
public static class Ui
{
    public static RectTransform Canvas(string name = "Canvas")
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Canvas));
        return (RectTransform)go.transform;
    }

    /// <summary>A rect anchored at one point of its parent (centre by default).</summary>
    public static RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size, float anchorX = 0.5f, float anchorY = 0.5f)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = new Vector2(anchorX, anchorY);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    /// <summary>A rect that fills its parent.</summary>
    public static RectTransform Stretch(string name, Transform parent)
    {
        var rect = Rect(name, parent, Vector2.zero, Vector2.zero);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        return rect;
    }

    public static Image Image(string name, Transform parent, Vector2 position, Vector2 size, Color color)
    {
        var image = Rect(name, parent, position, size).gameObject.AddComponent<Image>();
        image.color = color;
        return image;
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text, Color color)
    {
        var label = Stretch(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.color = color;
        return label;
    }

    /// <summary>A button with its face image as target graphic and a label child, as Unity's template makes it.</summary>
    public static Button Button(string name, Transform parent, string text, Vector2 position, Vector2 size)
    {
        Image face = Image(name, parent, position, size, new Color(0.2f, 0.3f, 0.5f));
        var button = face.gameObject.AddComponent<Button>();
        button.targetGraphic = face;
        Label("Text", face.transform, text, Color.white);
        return button;
    }
}

// Part of the host, the stand-in for the Unity player and its scenes: short builders for the level scenes' repeated shapes.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal static class Ui
{
    internal static GameObject Go(string name, Transform parent = null, bool active = true) => Kit.Obj(name, parent, active);

    internal static T Go<T>(string name, Transform parent = null, bool active = true) where T : Component => Kit.Obj<T>(name, parent, active);

    /// Sets serialized fields by name: Set(target, "Field1", value1, "Field2", value2, ...).
    internal static void Set(object target, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2) Kit.Set(target, (string)pairs[i], pairs[i + 1]);
    }

    /// A child Text per field name, named after the field, set into that field.
    internal static void Texts(object target, Transform parent, params string[] fields)
    {
        foreach (string f in fields) Kit.Set(target, f, Kit.Text(f, parent));
    }

    /// A child object per field name (an icon, an indicator), set into that field.
    internal static void Objs(object target, Transform parent, params string[] fields)
    {
        foreach (string f in fields) Kit.Set(target, f, Go(f, parent));
    }

    internal static void Images(object target, Transform parent, params string[] fields)
    {
        foreach (string f in fields) Kit.Set(target, f, Kit.Image(f, parent));
    }

    internal static void SpriteFields(object target, params string[] fields)
    {
        foreach (string f in fields) Kit.Set(target, f, Kit.Sprite());
    }

    internal static Sprite[] Sprites(int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = Kit.Sprite();
        return sprites;
    }

    /// A static label: Text with a MultiLanguageText that shows the key's translation.
    internal static MultiLanguageText Label(string name, Transform parent, string key, bool active = true)
    {
        var text = Kit.Text(name, parent);
        text.gameObject.SetActive(active);
        var ml = text.gameObject.AddComponent<MultiLanguageText>();
        Kit.Set(ml, "Key", key);
        return ml;
    }

    /// A button with its Image and a persistent listener (a method of a component keeps pointing at the copy when
    /// the button is part of a prefab); tooltip is a TextMessages.Tooltips key.
    internal static Button Btn(string name, Transform parent, UnityAction call, string tooltip = null, bool active = true)
    {
        var b = Go<Button>(name, parent, active);
        b.image = b.gameObject.AddComponent<Image>();
        if (call != null) b.onClick.AddPersistentListener(call);
        if (tooltip != null) Tip(b.gameObject, tooltip);
        return b;
    }

    /// A button with a translated caption in a child Text named "<name>Text".
    internal static Button Btn(string name, Transform parent, UnityAction call, string captionKey, string tooltip, bool active = true)
    {
        var b = Btn(name, parent, call, tooltip, active);
        Label(name + "Text", b.transform, captionKey);
        return b;
    }

    internal static Toggle Tgl(string name, Transform parent, UnityAction call, bool isOn, string tooltip = null)
    {
        var t = Go<Toggle>(name, parent);
        t.image = t.gameObject.AddComponent<Image>();
        t.isOn = isOn;
        if (call != null) t.onValueChanged.AddPersistentListener(_ => call());
        if (tooltip != null) Tip(t.gameObject, tooltip);
        return t;
    }

    internal static Slider Sld(string name, Transform parent, UnityAction call)
    {
        var s = Go<Slider>(name, parent);
        s.onValueChanged.AddPersistentListener(_ => call());
        return s;
    }

    internal static TooltipController Tip(GameObject go, string key)
    {
        var tip = go.AddComponent<TooltipController>();
        Kit.Set(tip, "TooltipValue", key);
        return tip;
    }

    internal static T TipOf<T>(GameObject go, string key) where T : TooltipControllerBase
    {
        var tip = go.AddComponent<T>();
        Kit.Set(tip, "TooltipValue", key);
        return tip;
    }

    /// A world-space box (a unit cube under the transform) with a renderer; withCollider adds a switched-off collider
    /// (the code turns such colliders on only around its own raycasts).
    internal static GameObject Box(string name, Vector3 scale, Transform parent = null, string layer = null, bool withCollider = false)
    {
        var go = Go(name, parent);
        go.transform.localScale = scale;
        go.AddComponent<MeshRenderer>();
        if (withCollider) go.AddComponent<BoxCollider>().enabled = false;
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    internal static TextMesh Mesh(string name, Transform parent)
    {
        var t = Go<TextMesh>(name, parent);
        t.gameObject.AddComponent<MeshRenderer>();
        return t;
    }
}

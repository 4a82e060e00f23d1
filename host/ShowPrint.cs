// Part of the host, the stand-in for the Unity player and its scenes: the `show Name` command, what one object looks or sounds like (turned, switched off, its material, its sprite, its music).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal static class ShowPrint
{
    internal static string Print(string name)
    {
        var all = Engine.AllGameObjects().Where(g => g.name == name).ToList();
        // Several objects can share a name, so an active one is preferred; otherwise the first
        // inactive match is shown and prints as "inactive".
        var go = all.FirstOrDefault(g => g.activeInHierarchy) ?? all.FirstOrDefault();
        if (go == null) return "error: no object " + name;
        // The rotation part is left out when all three Euler angles are exactly zero; otherwise
        // the angles print in degrees with one decimal, formatted with the invariant culture.
        var r = go.transform.rotation.eulerAngles;
        var lines = new List<string> { name + ": " + (go.activeInHierarchy ? "active" : "inactive") + (r == Vector3.zero ? "" :
            string.Format(CultureInfo.InvariantCulture, ", rotation ({0:F1}, {1:F1}, {2:F1})", r.x, r.y, r.z)) };
        foreach (var c in go.GetComponents<Component>())
        {
            // Arms are tried in order, so AudioSource, Toggle, Slider and Image get their own text
            // before the general Behaviour arm. Components matching no arm, such as Transform,
            // give null and are left out.
            string s = c switch
            {
                AudioSource a => a.isPlaying ? string.Format(CultureInfo.InvariantCulture, "{0} at {1:F1} s, volume {2:F2}", a.clip.name, a.time, a.volume) : "silent",
                Toggle toggle => toggle.isOn ? "is on" : "is off",
                Slider slider => slider.value.ToString(CultureInfo.InvariantCulture),
                Renderer renderer => "material " + renderer.material.name,
                Image image => (image.enabled ? "on" : "off") + ", sprite " + (image.sprite == null ? "none" : image.sprite.name) + string.Format(CultureInfo.InvariantCulture,
                    ", size {0:F0} x {1:F0}", image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.y),
                Behaviour b => b.enabled ? "on" : "off",
                _ => null,
            };
            if (s != null) lines.Add("  " + c.GetType().Name + ": " + s);
        }
        // Output starts with the name-and-state line, then one indented line per shown component,
        // in GetComponents order.
        return string.Join(System.Environment.NewLine, lines);
    }
}

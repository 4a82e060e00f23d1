// Part of the host, the stand-in for the Unity player and its scenes: one game session driven by text commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

internal class HostSession
{
    internal const float FrameTime = 1f / 30;
    internal const string FirstScene = "InitialScene";
    static Dictionary<FieldInfo, object> StaticsAtStart;
    static Action<LogType, string> LogHandler;

    readonly TextWriter Output;
    internal List<string> Errors { get; } = new List<string>();
    internal bool Ended { get; private set; }

    /// Starts the game as the player does: a fresh engine and game statics, the first scene, frames until the main menu runs.
    internal HostSession(string dataDir, TextWriter output)
    {
        Output = output;
        Boot(dataDir);
    }

    void Boot(string dataDir)
    {
        Engine.Reset();
        ResetGameStatics();
        if (LogHandler != null) Engine.LogReceived -= LogHandler;
        LogHandler = (type, message) =>
        {
            if (type == LogType.Error) Errors.Add(message);
        };
        Engine.LogReceived += LogHandler;
        Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        Scenes.RegisterAll();
        SceneManager.LoadScene(FirstScene);
        Frames(3);
    }

    /// Game state is static, as in a fresh process: the first session records the game's static fields, later ones restore them.
    internal static void ResetGameStatics()
    {
        if (StaticsAtStart == null)
        {
            StaticsAtStart = new Dictionary<FieldInfo, object>();
            foreach (var type in typeof(GameRoot).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters || type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) continue;
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral && !f.IsInitOnly) StaticsAtStart[f] = Copy(f.GetValue(null));
                }
            }
            return;
        }
        foreach (var pair in StaticsAtStart) pair.Key.SetValue(null, Copy(pair.Value));
    }

    static object Copy(object value) =>
        value is Array a ? a.Clone() : value is ICollection && value.GetType().IsGenericType ? Activator.CreateInstance(value.GetType(), value) : value;

    internal void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.QuitRequested; i++) Engine.RunFrame(FrameTime);
    }

    /// Ends the session as the player does on quit: OnApplicationQuit to every behaviour, once.
    internal void Quit()
    {
        if (Ended) return;
        Ended = true;
        Engine.SendApplicationQuit();
    }

    /// Runs one command line, prints "> line" and its output, and returns the output (blank and '#' lines run nothing).
    internal string Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return "";
        if (line.StartsWith("#"))
        {
            Output.WriteLine(line);
            return "";
        }
        Output.WriteLine("> " + line);
        Output.Flush();
        string result;
        try
        {
            result = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            result = "error: " + (e is TargetInvocationException t ? t.InnerException : e);
        }
        if (result.StartsWith("error: ")) Errors.Add(result);
        if (Engine.QuitRequested) Quit();
        if (result.Length > 0) Output.WriteLine(result);
        Output.Flush();
        return result;
    }

    string Run(string[] a)
    {
        switch (a[0] + (a.Length > 1 && (a[0] == "key" || a[0] == "mouse") ? " " + a[1] : ""))
        {
            case "frames": Frames(int.Parse(a[1])); return "";
            case "wait": Frames((int)Math.Ceiling(Float(a[1]) / FrameTime - 0.001f)); return "";
            case "until": return Until(a[1], a.Length > 2 ? Float(a[2]) : 600);
            case "key down": Input.SetKey(Key(a[2]), true); Frames(1); return "";
            case "key up": Input.SetKey(Key(a[2]), false); Frames(1); return "";
            case "key press": Input.SetKey(Key(a[2]), true); Frames(1); Input.SetKey(Key(a[2]), false); Frames(1); return "";
            case "mouse grid":
                if (Game.mGameRoot == null) return "error: no level is running";
                return MoveMouse(Camera.main.WorldToScreenPoint(Game.mGameRoot.mRailwayNetwork.GetVector3Coord(int.Parse(a[2]), int.Parse(a[3]))));
            case "mouse world": return MoveMouse(Camera.main.WorldToScreenPoint(new Vector3(Float(a[2]), Float(a[3]), Float(a[4]))));
            case "mouse train": return MoveMouse(Camera.main.WorldToScreenPoint(TrainsPrint.WagonPosition(int.Parse(a[2]), a.Length > 3 ? int.Parse(a[3]) : -1)));
            case "mouse screen": return MoveMouse(new Vector3(Float(a[2]), Float(a[3]), 0));
            case "mouse down": Input.SetMouseButton(int.Parse(a[2]), true); Frames(1); return "";
            case "mouse up": Input.SetMouseButton(int.Parse(a[2]), false); Frames(1); return "";
            case "mouse click":
                Input.SetMouseButton(int.Parse(a[2]), true); Frames(1);
                Input.SetMouseButton(int.Parse(a[2]), false); Frames(1); return "";
            case "wheel": Input.SetScrollDelta(new Vector2(0, Float(a[1]))); Frames(1); return "";
            case "call": return Call(a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : null);
            case "click":
                var button = Find<Button>(a[1]);
                if (button == null) return "error: no button " + a[1];
                if (!button.gameObject.activeInHierarchy || !button.enabled) return "button " + a[1] + " is not active";
                if (!button.interactable) return "button " + a[1] + " is not interactable";
                button.Press(); Frames(1); return "";
            case "toggle":
                var toggle = Find<Toggle>(a[1]);
                if (toggle == null) return "error: no toggle " + a[1];
                toggle.isOn = a[2] == "on"; Frames(1); return "";
            case "slider":
                var slider = Find<Slider>(a[1]);
                if (slider == null) return "error: no slider " + a[1];
                slider.value = Float(a[2]); Frames(1); return "";
            case "texts": return Texts(a.Length > 1 ? a[1] : null);
            case "camera":
                var cam = Camera.main;
                if (cam == null) return "error: no main camera";
                return "camera: position " + V(cam.transform.position) + " rotation " + V(cam.transform.rotation.eulerAngles);
            case "focus": Engine.SendApplicationFocus(a[1] == "on"); return "";
            case "quit": Quit(); return "";
            case "trains": return TrainsPrint.Print();
            case "routes": return RoutesPrint.Print();
            case "track": return TrackPrint.Print();
            case "show": return ShowPrint.Print(a[1]);
            case "restart": Engine.SendApplicationQuit(); Boot(Application.persistentDataPath); return "";
            case "data":
                string file = Path.Combine(Application.persistentDataPath, "PlayerData.txt"), set = string.Join(" ", a.Skip(1));
                if (a.Length == 1) return File.ReadAllText(file).TrimEnd();
                File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.StartsWith(set.Split('=')[0] + "=")).Append(set)); return "";
        }
        return "error: unknown command";
    }

    /// Runs frames until an object of that name is active (a window, a pop-up, a floating text), at most seconds of frame time.
    string Until(string name, float seconds)
    {
        for (int i = 0; i * FrameTime < seconds && !Engine.QuitRequested; i++)
        {
            if (Engine.AllGameObjects().Any(go => go.name == name && go.activeInHierarchy)) return "";
            Engine.RunFrame(FrameTime);
        }
        return "no active " + name + " within " + seconds + " s";
    }

    static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.x, v.y, v.z);

    string MoveMouse(Vector3 screen)
    {
        Input.SetMousePosition(new Vector3(screen.x, screen.y, 0));
        Frames(1);
        return "";
    }

    /// The component of that type on the named object (live ones first), or the first live one.
    static Component Find(Type type, string objectName)
    {
        Component fallback = null;
        foreach (var go in Engine.AllGameObjects())
        {
            if (objectName != null && go.name != objectName) continue;
            var c = go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
            if (c == null) continue;
            if (IsLive(c)) return c;
            if (objectName != null && fallback == null) fallback = c;
        }
        return fallback;
    }

    /// Active in the hierarchy and, for a behaviour, enabled.
    static bool IsLive(Component c) => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

    static T Find<T>(string objectName) where T : Component => (T)Find(typeof(T), objectName);

    /// What a persistent listener does: [Object:]Type.Method with one optional argument, then one frame.
    string Call(string target, string arg)
    {
        string objectName = null;
        int colon = target.IndexOf(':');
        if (colon >= 0)
        {
            objectName = target.Substring(0, colon);
            target = target.Substring(colon + 1);
        }
        int dot = target.LastIndexOf('.');
        if (dot < 0) return "error: expected Type.Method";
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        var type = typeof(GameRoot).Assembly.GetType(typeName) ?? typeof(Engine).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
        if (type == null) return "error: no type " + typeName;
        MethodInfo method = null;
        for (var t = type; t != null && method == null; t = t.BaseType)
        {
            method = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1))
                ?? t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == methodName && arg == null && m.GetParameters().Length == 1 && !m.GetParameters()[0].ParameterType.IsValueType);
        }
        if (method == null) return "error: no method " + target;
        object instance = null;
        if (!method.IsStatic)
        {
            instance = typeof(Component).IsAssignableFrom(type) ? Find(type, objectName) : null;
            if (instance == null) return "error: no live " + typeName + (objectName != null ? " on " + objectName : "");
            if (!IsLive((Component)instance)) return typeName + " on " + objectName + " is not live";
        }
        var parameters = method.GetParameters();
        var args = parameters.Length == 0 ? new object[0] : new[] { arg == null ? null : Convert(arg, parameters[0].ParameterType) };
        var ret = method.Invoke(instance, args);
        Frames(1);
        return method.ReturnType == typeof(void) ? "" : "= " + ret;
    }

    static object Convert(string s, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, s, true);
        if (type == typeof(string)) return s;
        if (type == typeof(System.Type)) return typeof(GameRoot).Assembly.GetType(s);
        var named = type.GetField(s, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (named != null && named.FieldType == type) return named.GetValue(null);
        return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    /// Every active Text and TextMesh with text (under the named objects, if given), in hierarchy order, as "ObjectName: text".
    static string Texts(string under)
    {
        var lines = new List<string>();
        foreach (var go in Engine.AllGameObjects())
        {
            if (under == null ? go.transform.parent == null : go.name == under) AddTexts(go.transform, lines);
        }
        return string.Join(Environment.NewLine, lines);
    }

    static void AddTexts(Transform t, List<string> lines)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var text = t.GetComponent<Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) lines.Add(t.name + ": " + Flat(text.text));
        var mesh = t.GetComponent<TextMesh>();
        if (mesh != null && !string.IsNullOrEmpty(mesh.text)) lines.Add(t.name + ": " + Flat(mesh.text));
        for (int i = 0; i < t.childCount; i++) AddTexts(t.GetChild(i), lines);
    }

    static string Flat(string s) => s.Replace("\r", "").Replace("\n", "\\n");
}

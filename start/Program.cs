// The start: plays the engine's part. Starts the game server stand-in, builds the boot scene, runs the
// player loop and reads commands, one a line, from the file args[0] or from standard input:
//   wait SECONDS | call OBJECT METHOD [ARG] | key KEY | hold KEY SECONDS | show OBJECT | set OBJECT FIELD VALUE | quit
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        Boot.Start();
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit" || Application.quitRequested) break;
            try { Run(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e)
            {
                e = e.InnerException ?? e;
                string at = (e.StackTrace ?? "").Split('\n')[0].Trim();
                Console.WriteLine("error: " + e.Message + (e is ArgumentException || at == "" ? "" : " (" + at + ")"));
            }
            Console.Out.Flush();
        }
        if (Boot.Server != null) Boot.Server.Stop();
        return 0;
    }

    /// <summary>One command.</summary>
    public static void Run(string[] w)
    {
        switch (w[0])
        {
            case "wait":
                PlayerLoop.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "key":
                Input.SetKey(Key(w[1]), true);
                PlayerLoop.Frame();
                Input.SetKey(Key(w[1]), false);
                break;
            case "hold":
                Input.SetKey(Key(w[1]), true);
                PlayerLoop.Run(float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture));
                Input.SetKey(Key(w[1]), false);
                break;
            case "show":
                Show(Find(w[1]).transform);
                break;
            case "call":
                Call(Find(w[1]), w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null);
                PlayerLoop.Frame();
                break;
            case "set":
                Set(Find(w[1]), w[2], string.Join(" ", w.Skip(3)));
                PlayerLoop.Frame();
                break;
            default:
                throw new ArgumentException("unknown command '" + w[0] + "'");
        }
    }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    /// <summary>An object by name (GameObject.Find, else also inactive ones under the scene roots), else the
    /// object of the first component of that type (active or not).</summary>
    public static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go != null) return go;
        List<GameObject> all = All();
        go = all.FirstOrDefault(o => o.name == name);
        if (go != null) return go;
        Type type = Boot.TypeOf(name);
        if (type != null) go = all.FirstOrDefault(o => o.GetComponent(type) != null);
        if (go == null) throw new ArgumentException("no object or component '" + name + "'");
        return go;
    }

    /// <summary>Every object under the roots the builders made and the roots of the live objects, in hierarchy order.</summary>
    static List<GameObject> All()
    {
        var roots = new List<GameObject>(Boot.Roots.Where(r => r));
        foreach (GameObject o in (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
            if (o.transform.parent == null && !roots.Contains(o)) roots.Add(o);
        var all = new List<GameObject>();
        foreach (GameObject r in roots) Walk(r.transform, all);
        return all;
    }

    static void Walk(Transform t, List<GameObject> all)
    {
        all.Add(t.gameObject);
        foreach (Transform c in t) Walk(c, all);
    }

    /// <summary>The screen: every active Text under the object, in hierarchy order, as "name: text".</summary>
    static void Show(Transform t)
    {
        if (!t.gameObject.activeSelf) return;
        var text = t.GetComponent<Text>();
        if (text != null && text.enabled) Console.WriteLine(t.name + ": " + text.text);
        foreach (Transform c in t) Show(c);
    }

    /// <summary>Calls METHOD (any visibility, 0 or 1 parameter) on the first component having it; an IEnumerator
    /// result runs as a coroutine of that component.</summary>
    static void Call(GameObject go, string method, string arg)
    {
        foreach (Component c in go.AllComponents())
        {
            MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
            if (m == null) continue;
            Type p = arg == null ? null : m.GetParameters()[0].ParameterType;
            object result = m.Invoke(c, arg == null ? null : new[] { typeof(Component).IsAssignableFrom(p) ? Component(arg, p) : Boot.Convert(arg, p) });
            var routine = result as IEnumerator;
            if (routine != null) ((MonoBehaviour)c).StartCoroutine(routine);
            return;
        }
        // A UnityEvent property (a Button's onClick, as `call leftButton onClick`): invoked, as a click does.
        foreach (Component c in go.AllComponents())
        {
            PropertyInfo p = c.GetType().GetProperty(method);
            var e = p == null ? null : p.GetValue(c) as UnityEngine.Events.UnityEvent;
            if (e == null) continue;
            e.Invoke();
            return;
        }
        throw new ArgumentException("no method '" + method + "' on '" + go.name + "'");
    }

    /// <summary>An ARG naming an object or a component type, as the component the parameter takes (what a button
    /// wired in the scene passes).</summary>
    static Component Component(string name, Type type)
    {
        Type named = Boot.TypeOf(name);
        Component c = Find(name).GetComponent(named != null && type.IsAssignableFrom(named) ? named : type);
        if (c == null) throw new ArgumentException("no " + type.Name + " on '" + name + "'");
        return c;
    }

    /// <summary>Sets a public field on the first component of the object having it (the inspector's part).</summary>
    static void Set(GameObject go, string field, string value)
    {
        foreach (Component c in go.AllComponents())
        {
            FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public);
            if (f == null) continue;
            f.SetValue(c, Boot.Convert(value, f.FieldType));
            return;
        }
        throw new ArgumentException("no field '" + field + "' on '" + go.name + "'");
    }
}

// The player (the host's part, not Unity): loads the first scene of the scene list, runs frames at a
// fixed step and carries out typed commands that stand for a user's hands and eyes.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    public const string Help =
@"commands:
  wait <seconds>        advance time (frames of 1/30 s)
  frames <n>            advance n frames
  click <path>          press and release on the object at path (its Button, pointer handlers);
                        name#n in a path is the n-th of several children called name
  press <path>          put the pointer down on the object at path
  press <x> <y>         put the pointer down at a screen point
  move <x> <y>          move the pointer to a screen point (one frame)
  hold <seconds>        keep the pointer down while time passes
  release               lift the pointer
  focus off|on          lose or regain the application's focus
  tree [path]           print the hierarchy under path (all scene objects without one)
  scene                 print the active scene
  help                  this list
  quit                  end";

    readonly TextWriter output;
    GameObject pressed;

    public Host(TextWriter output)
    {
        this.output = output;
        // The game's scripts, which the scene list names, live in the game's assembly.
        System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(typeof(Main).Module.ModuleHandle);
    }

    /// <summary>A fresh start: the first scene of the scene list.</summary>
    public void Start()
    {
        Runtime.Reset();
        SceneManager.LoadNow(SceneList.Names[0]);
    }

    public bool quit => Runtime.quitRequested;

    /// <summary>Carries out one command line; false once the player should end.</summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return !quit;
        string[] w = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string arg = w.Length > 1 ? w[1].Trim() : "";
        switch (w[0])
        {
            case "wait": case "hold": Runtime.Run(Float(arg)); break;
            case "frames": for (int i = int.Parse(arg); i > 0 && !quit; i--) Runtime.Step(Runtime.fixedStep); break;
            case "click": Click(arg); break;
            case "press": Press(arg); break;
            case "move": case "drag": MoveTo(arg); Runtime.Step(Runtime.fixedStep); break;
            case "release": Release(); break;
            case "focus": Runtime.SetFocus(arg != "off"); break;
            case "tree": Tree(arg); break;
            case "scene": output.WriteLine("scene: " + SceneManager.GetActiveScene().name); break;
            case "help": output.WriteLine(Help); break;
            case "quit": Runtime.quitRequested = true; break;
            default: output.WriteLine("unknown command: " + w[0] + " (try help)"); break;
        }
        return !quit;
    }

    static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The object at a "root/child/..." path, as the scene holds it (no placeholder is made).</summary>
    public static GameObject Lookup(string path)
    {
        string[] parts = path.Trim('/').Split('/');
        foreach (var root in Runtime.Roots.ToList())
        {
            if (root.name != parts[0]) continue;
            Transform t = root.transform;
            foreach (var part in parts.Skip(1))
            {
                // "name#n" is the n-th of several children of that name, as tree prints them.
                int hash = part.LastIndexOf('#');
                string name = hash > 0 ? part.Substring(0, hash) : part;
                int n = hash > 0 && int.TryParse(part.Substring(hash + 1), out int k) ? k : 1;
                t = t.Cast<Transform>().Where(c => c.name == name).Skip(n - 1).FirstOrDefault();
                if (t == null) break;
            }
            if (t != null) return t.gameObject;
        }
        return null;
    }

    GameObject Target(string path)
    {
        var go = Lookup(path);
        if (go == null) output.WriteLine("no object at " + path);
        else if (!go.activeInHierarchy) { output.WriteLine(path + " is not shown"); return null; }
        return go;
    }

    /// <summary>As the event system does: every handler on the nearest object, from go upward, that has one.</summary>
    static T[] Handlers<T>(GameObject go) where T : class
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var h = t.gameObject.GetComponents<T>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToArray();
            if (h.Length > 0) return h;
        }
        return new T[0];
    }

    /// <summary>Where an object shows on the screen: through the UI camera on a canvas, else the main camera.</summary>
    static Vector3 ScreenPoint(GameObject go)
    {
        var cam = go.GetComponentInParent<Canvas>() != null || Camera.main == null ? Lookup("Camera_UI")?.GetComponent<Camera>() : Camera.main;
        return cam != null ? cam.WorldToScreenPoint(go.transform.position) : Input.mousePosition;
    }

    /// <summary>As Unity does, a script's exception is logged and the player goes on.</summary>
    static void Safe(System.Action a)
    {
        try { a(); } catch (System.Exception e) { Debug.LogException(e); }
    }

    PointerEventData Event(GameObject go) => new PointerEventData { position = Input.mousePosition, pointerPress = go };

    void Click(string path)
    {
        var go = Target(path);
        if (go == null) return;
        Input.mousePosition = ScreenPoint(go);
        foreach (var h in Handlers<IPointerDownHandler>(go)) Safe(() => h.OnPointerDown(Event(go)));
        foreach (var h in Handlers<IPointerUpHandler>(go)) Safe(() => h.OnPointerUp(Event(go)));
        foreach (var h in Handlers<IPointerClickHandler>(go))
        {
            if (h is Selectable s && !s.interactable) output.WriteLine(path + " is not interactable");
            Safe(() => h.OnPointerClick(Event(go)));
        }
        Runtime.Step(Runtime.fixedStep);
    }

    void Press(string arg)
    {
        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
        {
            // What lies under the point, as the UI camera sees it.
            Input.mousePosition = new Vector3(x, Float(xy[1]), 0);
            var cam = Lookup("Camera_UI")?.GetComponent<Camera>() ?? Camera.main;
            // Only objects with colliders are found, through Physics.Raycast, whereas Unity's
            // event system finds UI under the pointer through the canvas's graphic raycaster.
            pressed = cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit) ? hit.collider.gameObject : null;
        }
        else
        {
            pressed = Target(arg);
            if (pressed == null) return;
            Input.mousePosition = ScreenPoint(pressed);
        }
        if (pressed != null) foreach (var h in Handlers<IPointerDownHandler>(pressed)) Safe(() => h.OnPointerDown(Event(pressed)));
        Input.mouseHeld = true;
        Runtime.Step(Runtime.fixedStep);
    }

    void MoveTo(string arg)
    {
        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Input.mousePosition = new Vector3(Float(xy[0]), Float(xy[1]), 0);
    }

    void Release()
    {
        Input.mouseHeld = false;
        // Sends only pointer-up, never a click, whereas Unity's event system also clicks when the
        // pointer is lifted over the object it went down on.
        if (pressed != null) { var p = pressed; foreach (var h in Handlers<IPointerUpHandler>(p)) Safe(() => h.OnPointerUp(Event(p))); }
        pressed = null;
        Runtime.Step(Runtime.fixedStep);
    }

    void Tree(string path)
    {
        if (path.Length == 0) { foreach (var r in Runtime.Roots.ToList()) Print(r.transform, 0); return; }
        var go = Lookup(path);
        if (go == null) output.WriteLine("no object at " + path);
        else Print(go.transform, 0);
    }

    void Print(Transform t, int depth)
    {
        var go = t.gameObject;
        var sb = new StringBuilder(new string(' ', depth * 2)).Append(go.name);
        if (t.parent != null)
        {
            var twins = t.parent.Cast<Transform>().Where(c => c.name == go.name).ToList();
            if (twins.Count > 1) sb.Append('#').Append(twins.IndexOf(t) + 1);
        }
        sb.Append(go.activeSelf ? " [on]" : " [off]");
        if (go.tag != "Untagged") sb.Append(" tag=").Append(go.tag);
        if (go.GetComponents<Collider>().Length > 0)
        {
            // Where the user sees it, to press or drag onto.
            Vector3 p = ScreenPoint(go);
            sb.Append(" at ").Append(((int)p.x).ToString()).Append(',').Append(((int)p.y).ToString());
        }
        foreach (var c in go.GetComponents<Component>())
        {
            switch (c)
            {
                case Text x: sb.Append(" Text(\"").Append(x.text.Replace("\n", "\\n")).Append("\")"); break;
                case Image i: sb.Append(" Image(").Append(i.sprite != null ? i.sprite.name : "none").Append(i.fillAmount < 1 ? ", fill " + i.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "").Append(")"); break;
                case Button b: sb.Append(b.interactable ? " Button" : " Button(not interactable)"); break;
                case Core.Health.DamageableBehaviour d: sb.Append(" <").Append(d.GetType().Name).Append(" hp ").Append(d.configuration.currentHealth.ToString(CultureInfo.InvariantCulture)).Append(">"); break;
                case AudioSource a: sb.Append(" Audio(").Append(a.clip != null ? a.clip.name : "none").Append(a.isPlaying ? a.loop ? ", looping" : ", playing" : "").Append(")"); break;
                case Transform _: break;
                case MonoBehaviour m when m.GetType().Assembly != typeof(UnityEngine.Object).Assembly: sb.Append(" <").Append(m.GetType().Name).Append(">"); break;
            }
        }
        output.WriteLine(sb.ToString());
        foreach (Transform c in t) Print(c, depth + 1);
    }
}

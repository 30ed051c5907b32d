// The host's commands: game time, mouse presses at screen points or on named objects, UI clicks,
// sliders, and a printout of objects and their state.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using AssemblyCSharp;
using Assets.Pixelation.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>Registers the scenes and loads "Main"; autoSolve is Controller's inspector setting.</summary>
    public static void Start(bool autoSolve)
    {
        Engine.Reset();
        Scenes.Register();
        Controller.autoSolve = autoSolve;
        SceneManager.LoadScene("Main");
        Engine.Step();
    }

    public static void Wait(float seconds)
    {
        for (int i = (int)Math.Round(seconds * 60); i > 0 && !Engine.QuitRequested; i--) Engine.Step();
    }

    /// <summary>The screen point of the active object name, under the main camera.</summary>
    public static Vector3? ScreenPoint(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null || Camera.main == null) return null;
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
        return new Vector3(p.x, p.y, 0);
    }

    public static void Click(Vector3 point)
    {
        Input.SetMouse(point, true);
        Engine.Step();
        Input.SetMouse(point, false);
        Engine.Step();
    }

    public static void Drag(Vector3 from, Vector3 to)
    {
        Input.SetMouse(from, true);
        Engine.Step();
        for (int i = 1; i <= 10; i++)
        {
            Input.SetMouse(from + (to - from) * (i / 10f), true);
            Engine.Step();
        }
        Input.SetMouse(to, false);
        Engine.Step();
    }

    /// <summary>A UI click: the object becomes the selected one and its Button's onClick runs.</summary>
    public static bool Press(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) return false;
        EventSystem events = EventSystem.current;
        events.SetSelectedGameObject(go);
        events.pointerOverUI = true;
        go.GetComponent<Button>()?.onClick.Invoke();
        Engine.Step();
        events.pointerOverUI = false;
        return true;
    }

    public static bool Slide(string name, float value)
    {
        Slider slider = GameObject.Find(name)?.GetComponent<Slider>();
        if (slider == null) return false;
        slider.value = value;
        Engine.Step();
        return true;
    }

    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string rest = line.Trim().Substring(words[0].Length).Trim();
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        bool numeric = numbers.Length > 0 && numbers.All(n => !float.IsNaN(n));
        switch (words[0])
        {
            case "wait" when numeric:
                Wait(numbers[0]);
                return "";
            case "click" when numeric && numbers.Length == 2:
                Click(new Vector3(numbers[0], numbers[1], 0));
                return "";
            case "click" when rest.Length > 0:
                Vector3? point = ScreenPoint(rest);
                if (point == null) return "no active object " + rest + "\n";
                Click(point.Value);
                return "";
            case "drag" when numeric && numbers.Length == 4:
                Drag(new Vector3(numbers[0], numbers[1], 0), new Vector3(numbers[2], numbers[3], 0));
                return "";
            case "press" when rest.Length > 0:
                return Press(rest) ? "" : "no active object " + rest + "\n";
            case "slide" when numeric == false && words.Length == 3 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float v):
                return Slide(words[1], v) ? "" : "no active slider " + words[1] + "\n";
            case "show":
                return Show(rest.Length > 0 ? rest : null);
            default:
                return "commands: wait S | click X Y | click NAME | drag X1 Y1 X2 Y2 | press NAME | slide NAME V | show [NAME] | quit\n";
        }
    }

    /// <summary>Object name (or every root of the active scene) and its active children, a line each.</summary>
    public static string Show(string name)
    {
        var text = new StringBuilder();
        if (name == null)
        {
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (root.activeSelf) Describe(root, 0, text);
            }
            return text.ToString();
        }
        GameObject go = GameObject.Find(name);
        if (go == null) return "no active object " + name + "\n";
        Describe(go, 0, text);
        return text.ToString();
    }

    /// <summary>The material the effect made for itself, or null before its first frame.</summary>
    public static Material EffectMaterial(Pixelation pixelation) =>
        (Material)typeof(Pixelation).BaseType.GetField("m_Material", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pixelation);

    static void Describe(GameObject go, int depth, StringBuilder text)
    {
        string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
        text.Append(new string(' ', depth * 2)).Append(go.name).Append(" at ").Append(V(go.transform.position));
        if (Camera.main != null && (go.GetComponent<Collider>() != null || go.GetComponent<Renderer>() != null))
        {
            Vector3 s = Camera.main.WorldToScreenPoint(go.transform.position);
            if (s.z > 0) text.Append(" screen (" + F(s.x) + ", " + F(s.y) + ")");
        }
        foreach (Component c in go.GetComponents<Component>())
        {
            switch (c)
            {
                case SpriteRenderer sr:
                    text.Append(" sprite " + (sr.sprite?.name ?? "none") + " colour " + sr.color);
                    break;
                case Renderer r:
                    text.Append(" renderer " + (r.enabled ? "on" : "off") + (r.sharedMaterial != null ? " material " + r.sharedMaterial.name + " " + r.sharedMaterial.color : ""));
                    break;
                case Collider box:
                    text.Append(" collider " + (box.enabled ? "on" : "off"));
                    break;
                case Image image:
                    text.Append(" image " + (image.sprite?.name ?? "none") + " colour " + image.color);
                    break;
                case TextMeshProUGUI tmp:
                    text.Append(" text \"" + tmp.text.Replace("\n", "\\n") + "\" size " + F(tmp.fontSize));
                    break;
                case RectTransform rect:
                    text.Append(" anchored " + V(rect.anchoredPosition));
                    break;
                case Slider slider:
                    text.Append(" value " + F(slider.value));
                    break;
                case LevelSelectHex hex:
                    text.Append(" " + hex.levelStatus);
                    break;
                case Animator animator:
                    text.Append(" trigger " + (animator.lastTrigger ?? "none"));
                    break;
                case Pixelation pixelation:
                    Material material = EffectMaterial(pixelation);
                    text.Append(" pixelation " + (pixelation.enabled ? "on" : "off") + " BlockCount " + F(pixelation.BlockCount));
                    if (material) text.Append(" material BlockCount " + material.GetVector("BlockCount") + " BlockSize " + material.GetVector("BlockSize"));
                    break;
            }
        }
        text.Append('\n');
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf) Describe(child.gameObject, depth + 1, text);
        }
    }
}

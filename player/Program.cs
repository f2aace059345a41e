// The start: does the Unity player's part. It registers the scenes the code loads (Scenes.cs), loads "Loader"
// as Unity loads the first scene, runs frames and takes commands, one a line, from standard input or a file.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    // The object the pointer is over, since the last hover.
    private static GameObject hovered;

    public static int Main(string[] args)
    {
        string dataPath = Environment.GetEnvironmentVariable("MARS_DATA_PATH");
        if (string.IsNullOrEmpty(dataPath))
        {
            dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MarsColony");
        }

        Boot(dataPath);
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null && Run(line) && !Application.quitRequested)
        {
        }

        return 0;
    }

    public static void Boot(string dataPath)
    {
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene("Loader");
        Engine.Frames(10);
    }

    public static bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }

        try
        {
            switch (words[0])
            {
                case "quit":
                    return false;
                case "frames":
                    Engine.Frames(int.Parse(words[1]));
                    return true;
                case "texts":
                    foreach (string text in Texts())
                    {
                        Console.WriteLine(text);
                    }
                    return true;
                case "click":
                    Click(words[1]);
                    break;
                case "call":
                    Call(words[1], words.Skip(2).ToArray());
                    break;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "tile":
                    PointAtTile(int.Parse(words[1]), int.Parse(words[2]));
                    Input.ClickMouse(0);
                    break;
                case "type":
                    TypeInto(words[1], string.Join(' ', words.Skip(2)));
                    break;
                case "set":
                    SetValue(words[1], string.Join(' ', words.Skip(2)));
                    break;
                case "hover":
                    Hover(words[1]);
                    break;
                case "link":
                    ClickLink(words[1], int.Parse(words[2]));
                    break;
                case "drag":
                    Drag(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]));
                    break;
                default:
                    Console.WriteLine($"unknown command: {words[0]}");
                    return true;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"{line}: {(e is TargetInvocationException ? e.InnerException : e)}");
        }

        Engine.Frames(2);
        return true;
    }

    public static string[] Texts()
    {
        return Object.FindObjectsOfType<TMPro.TMP_Text>().Where(t => t.enabled && !string.IsNullOrWhiteSpace(t.text)).Select(t => $"{t.gameObject.name}: {t.text}")
            .Concat(Object.FindObjectsOfType<Text>().Where(t => t.enabled && !string.IsNullOrWhiteSpace(t.text)).Select(t => $"{t.gameObject.name}: {t.text}")).ToArray();
    }

    // "Type.member" or "Type#2.member": the member of the n-th active object of that type ("field[1]": an item of an array field).
    // A method is called on an inactive object where no active one is, as a button wired in a scene would.
    private static (object target, string member) Find(string path, bool orInactive = false)
    {
        string[] parts = path.Split('.', 2);
        string[] typeAndIndex = parts[0].Split('#');
        Type type = typeof(GameManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeAndIndex[0] || t.FullName == typeAndIndex[0])
            ?? throw new ArgumentException($"no type {typeAndIndex[0]}");
        var find = typeof(Object).GetMethods().First(m => m.Name == "FindObjectsOfType" && m.IsGenericMethod && m.GetParameters().Length == 1).MakeGenericMethod(type);
        var found = (Object[])find.Invoke(null, new object[] { false });
        if (found.Length == 0 && orInactive)
        {
            found = (Object[])find.Invoke(null, new object[] { true });
        }

        int index = typeAndIndex.Length > 1 ? int.Parse(typeAndIndex[1]) - 1 : 0;
        if (index >= found.Length)
        {
            throw new ArgumentException($"no active {parts[0]}");
        }

        return (found[index], parts.Length > 1 ? parts[1] : null);
    }

    private static object Field(string path)
    {
        (object target, string member) = Find(path);
        string[] fieldAndIndex = member.TrimEnd(']').Split('[');
        object value = Scenes.FieldOf(target, fieldAndIndex[0]);
        return fieldAndIndex.Length > 1 ? ((System.Collections.IList)value)[int.Parse(fieldAndIndex[1])] : value;
    }

    private static void Click(string path)
    {
        switch (Field(path))
        {
            case Button button:
                button.Press();
                break;
            case Toggle toggle:
                toggle.Click();
                break;
            case ViewPoolButtonUI item:
                item.Button.Press();
                break;
            default:
                throw new ArgumentException($"{path} is not a Button or a Toggle");
        }
    }

    // Typed as a user types into the field (not into a read-only or disabled one): over the text selected on focus, a change a character.
    private static void TypeInto(string path, string text)
    {
        Selectable field = Field(path) as Selectable;
        if (field is not TMP_InputField and not InputField)
        {
            throw new ArgumentException($"{path} is not an input field");
        }

        if (!field.IsActive() || !field.IsInteractable() || field is TMP_InputField { readOnly: true })
        {
            return;
        }

        for (int i = text.Length == 0 ? 0 : 1; i <= text.Length; i++)
        {
            if (field is TMP_InputField tmp)
            {
                tmp.text = text[..i];
            }
            else
            {
                ((InputField)field).text = text[..i];
            }
        }
    }

    // Set as a user drags a slider or picks a dropdown's item (by its index from 0 or its text): its onValueChanged fires.
    private static void SetValue(string path, string value)
    {
        Selectable field = Field(path) as Selectable;
        if (field is not Slider and not TMP_Dropdown)
        {
            throw new ArgumentException($"{path} is not a Slider or a Dropdown");
        }

        if (!field.IsActive() || !field.IsInteractable())
        {
            return;
        }

        if (field is Slider slider)
        {
            slider.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            TMP_Dropdown dropdown = (TMP_Dropdown)field;
            int index = int.TryParse(value, out int i) ? i : dropdown.options.FindIndex(option => option.text == value);
            dropdown.value = index >= 0 && index < dropdown.options.Count ? index : throw new ArgumentException($"no item {value} in {path}");
        }
    }

    // The pointer leaves the object hovered before and enters this one: its pointer-enter handlers get the event, or, where it has none, the tooltip it holds shows (as the prefab's hover calls it).
    private static void Hover(string path)
    {
        GameObject left = hovered;
        hovered = ((Component)(path.Contains('.') ? Field(path) : Find(path).target)).gameObject;
        if (left != null && left != hovered && !Send<IPointerExitHandler>(left, handler => handler.OnPointerExit(new PointerEventData(EventSystem.current))))
        {
            left.GetComponentInChildren<TooltipArea>()?.HideTooltip();
        }

        if (!Send<IPointerEnterHandler>(hovered, handler => handler.OnPointerEnter(new PointerEventData(EventSystem.current))))
        {
            (hovered.GetComponentInChildren<TooltipArea>() ?? throw new ArgumentException($"{path} has no pointer-enter handler or tooltip")).ShowTooltip();
        }
    }

    // The event to each of the object's handlers of it; false where it has none.
    private static bool Send<T>(GameObject target, Action<T> send)
    {
        T[] handlers = target.GetComponents<T>();
        Array.ForEach(handlers, send);
        return handlers.Length > 0;
    }

    // A click on the n-th link (from 0) of a text: the pointer goes along the text to the first point over that link, and the text's handler gets the click.
    private static void ClickLink(string path, int link)
    {
        (object target, _) = Find(path);
        TMP_Text text = ((Component)target).GetComponent<TMP_Text>();
        Rect rect = text.rectTransform.rect;
        Vector3 origin = text.rectTransform.position;
        Vector2 point = Enumerable.Range(0, (int)rect.width).Select(x => new Vector2(origin.x + rect.x + x + 0.5f, origin.y + rect.y + rect.height / 2f))
            .Where(p => TMP_TextUtilities.FindIntersectingLink(text, p, null) == link).Cast<Vector2?>().FirstOrDefault() ?? throw new ArgumentException($"no link {link} in {path}");
        Input.mousePosition = point;
        ((IPointerClickHandler)target).OnPointerClick(new PointerEventData(EventSystem.current) { position = point });
    }

    // The map dragged with the mouse held, from one tile to where another is on screen; prints where the camera went.
    private static void Drag(int x1, int y1, int x2, int y2)
    {
        PointAtTile(x2, y2);
        Vector3 to = Input.mousePosition;
        PointAtTile(x1, y1);
        Input.HoldMouse(0);
        Engine.Frames(1);
        Input.mousePosition = to;
        Engine.Frames(1);
        Input.ReleaseMouse(0);
        Engine.Frames(1);
        Console.WriteLine($"camera: {Camera.main.transform.position}");
    }

    private static void Call(string path, string[] args)
    {
        (object target, string member) = Find(path, true);
        MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == member && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
            ?? throw new ArgumentException($"no public method {path} taking {args.Length} arguments");
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            values[i] = i >= args.Length ? parameters[i].DefaultValue
                : type.IsEnum ? Enum.Parse(type, args[i], true)
                : Convert.ChangeType(args[i], type, System.Globalization.CultureInfo.InvariantCulture);
        }

        object result = method.Invoke(target, values);
        if (method.ReturnType != typeof(void))
        {
            Console.WriteLine(result);
        }
    }

    private static void PointAtTile(int x, int y)
    {
        Level level = GameManager.Instance.CurrentLevel;
        Tile tile = level.GetTile(new Location(x, y, level.SelectedDepth)) ?? throw new ArgumentException($"no tile {x} {y}");
        Input.mousePosition = Camera.main.WorldToScreenPoint(tile.transform.position + Tile.TILE_HALF);
    }
}

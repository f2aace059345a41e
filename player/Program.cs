// The start: does the Unity player's part. It registers the scenes the code loads (Scenes.cs), loads "Loader"
// as Unity loads the first scene, runs frames and takes commands, one a line, from standard input or a file.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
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

    private static void Click(string path)
    {
        (object target, string member) = Find(path);
        string[] fieldAndIndex = member.TrimEnd(']').Split('[');
        object value = Scenes.FieldOf(target, fieldAndIndex[0]);
        switch (fieldAndIndex.Length > 1 ? ((System.Collections.IList)value)[int.Parse(fieldAndIndex[1])] : value)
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

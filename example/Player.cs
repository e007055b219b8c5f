// Plays the Unity player's part: builds the scene (the Unity scene is not written), runs the
// frame loop, takes the user's input as typed lines and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
    public GameObject panel;
    public GameObject mainCamera;
    public Dictionary<string, Action> buttons = new Dictionary<string, Action>();

    public Player()
    {
        // GameObject.all is static, so building a Player wipes an earlier Player's whole scene,
        // and GameObject.Find no longer sees those objects.
        GameObject.all.Clear();
        panel = new GameObject("Panel");
        ButtonListener listener = panel.AddComponent<ButtonListener>();
        // Objects join GameObject.all in creation order, which is the order Screen lists them, so
        // the first panel line reads "Panel: InputIpIB ConnectBTN StatusText". Names ending in IB
        // get an InputField for Type to fill.
        foreach (string name in new[] { "InputIpIB", "CreateNewIB", "JoinIB", "ConnectBTN", "CreateBTN", "JoinBTN", "ReadyButton", "StatusText" })
        {
            GameObject child = new GameObject(name);
            child.transform.parent = panel.transform;
            child.SetActive(name == "InputIpIB" || name == "ConnectBTN" || name == "StatusText");
            if (name.EndsWith("IB"))
            {
                child.AddComponent<InputField>();
            }
        }
        // Transform.Find searches only children that already exist, so this must follow the loop.
        listener.label = panel.transform.Find("StatusText").gameObject.AddComponent<Text>();
        buttons["ConnectBTN"] = listener.StartButton;
        buttons["CreateBTN"] = listener.CreateLobby;
        buttons["JoinBTN"] = listener.JoinLobby;
        buttons["ReadyButton"] = listener.SendReady;
        // Text and Score have no parent, so they stay active when the panel is switched off.
        new GameObject("Text").AddComponent<Text>();
        new GameObject("Score").AddComponent<Text>();

        mainCamera = new GameObject("Main Camera");
        GamePlayer gamePlayer = mainCamera.AddComponent<GamePlayer>();
        mainCamera.AddComponent<MainCameraScript>();
        // Blank placeholders for the X and O art, away from the board.
        gamePlayer.x = new GameObject("X");
        gamePlayer.o = new GameObject("O");
        // Cell i sits at (i % 3 - 1, 1 - i / 3, 4), so cell 0 is at (-1, 1, 4) and cell 8 at (1,
        // -1, 4). Screen finds each cell by its digit name.
        for (int i = 0; i < 9; i++)
        {
            GameObject cell = new GameObject(i.ToString());
            cell.tag = "Target";
            cell.AddComponent<Target>();
            cell.AddComponent<Collider>();
            cell.transform.position = new Vector3(i % 3 - 1, 1 - i / 3, 4);
        }
    }

    // Each frame calls Update on each script of each active object; input lasts one frame.
    public void Frames(int count)
    {
        // Clearing the axes after each frame makes typed input last one frame. The 16 ms sleep
        // gives about 60 frames a second and leaves other threads real time between frames.
        for (int frame = 0; frame < count; frame++)
        {
            Call("Update");
            Input.axes.Clear();
            Thread.Sleep(16);
        }
    }

    // Calls the method, by name, on each script of each active object.
    public void Call(string method)
    {
        // ToList snapshots the scripts first, because a script that instantiates or destroys
        // objects would change GameObject.all in the middle of the enumeration.
        foreach (MonoBehaviour script in GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
        {
            // Non-public methods are included because Unity calls a private Update too. A script
            // without the method gets null and is skipped.
            Run(() => script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null));
        }
    }

    // As in Unity, what a script throws is logged and the game goes on.
    static void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Handles one line, with the case chosen by its first word, then always runs 12 frames, even
    /// when nothing matched.
    /// </summary>
    public void Type(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string first = words.Length > 0 ? words[0] : "";
        // Hidden fields can still be filled, because Transform.Find ignores activity. For example,
        // "CreateNewIB my lobby" stores "my lobby".
        if (first.EndsWith("IB") && panel.transform.Find(first) != null)
        {
            panel.transform.Find(first).GetComponent<InputField>().text = line.Trim().Substring(first.Length).Trim();
        }
        else if (buttons.ContainsKey(first) && panel.transform.Find(first).gameObject.activeInHierarchy)
        {
            Run(buttons[first]);
        }
        else if (first == "mouse" && words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float mouseX) && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float mouseY))
        {
            // Both numbers must parse in the invariant culture, so "mouse 1,5 x" changes nothing.
            Input.axes["Mouse X"] = mouseX;
            Input.axes["Mouse Y"] = mouseY;
        }
        else if (first == "fire")
        {
            Input.axes["Fire1"] = 1;
        }
        else if (first == "wait")
        {
            Frames(60);
        }
        Frames(12);
    }

    /// <summary>
    /// Runs no frames. It lists the panel's active children ("Panel:" alone once the panel is off),
    /// each active Text, and the camera's raw pitch and yaw, then the board in three rows.
    /// </summary>
    public string Screen()
    {
        string screen = "Panel:" + string.Concat(GameObject.all.Where(g => g.transform.parent == panel.transform && g.activeInHierarchy).Select(g => " " + g.name)) + "\n";
        foreach (GameObject g in GameObject.all.Where(g => g.activeInHierarchy && g.GetComponent<Text>() != null))
        {
            screen += g.name + ": " + g.GetComponent<Text>().text + "\n";
        }
        screen += "pitch " + mainCamera.transform.eulerAngles.x + " yaw " + mainCamera.transform.eulerAngles.y + "\n";
        for (int i = 0; i < 9; i++)
        {
            // A mark is a "(Clone)" object at exactly a cell's position. "X(Clone)" on cell 0
            // prints X first in the top row, and an empty cell prints a dot.
            GameObject mark = GameObject.all.FirstOrDefault(g => g.name.EndsWith("(Clone)") && g.transform.position.Equals(GameObject.Find(i.ToString()).transform.position));
            screen += (mark == null ? "." : mark.name.Substring(0, 1)) + (i % 3 == 2 ? "\n" : "");
        }
        return screen;
    }

    public static void Main()
    {
        Player player = new Player();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            player.Type(line);
            Console.Write(player.Screen());
        }
        // Quits as the Unity player does when closed: each script's OnDestroy is called.
        player.Call("OnDestroy");
    }
}

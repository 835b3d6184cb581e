// The host: it does Unity's part for this game. It starts the game at scene 0 with the builders of
// Scenes.cs, runs the frames, feeds the typed commands to the engine stand-in's input, and prints
// a status line of what the screen would show after each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Host
{
    public static void Main()
    {
        Start(Path.Combine(Directory.GetCurrentDirectory(), "Assets"));
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Console.WriteLine(Run(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
    }

    /// <summary>
    /// Loads scene 0 with the level folder at dataPath and runs frames until Main is up.
    /// </summary>
    public static void Start(string dataPath)
    {
        Engine.Reset();
        Application.dataPath = dataPath;
        Engine.scenes.Clear();
        Engine.scenes.Add(new KeyValuePair<string, Action>("Temp", Scenes.BuildTemp));
        Engine.scenes.Add(new KeyValuePair<string, Action>("Main", Scenes.BuildMain));
        Engine.scenes.Add(new KeyValuePair<string, Action>("Editor", Scenes.BuildEditor));
        Application.LoadLevel(0);
        for (int i = 0; i < 10 && (GameController.runtime == null || GameController.runtime.monster == null); i++)
        {
            Engine.Step();
        }
    }

    /// <summary>
    /// A scene that has just loaded starts in the next frame: Main builds its city there, the
    /// Editor its grid.
    /// </summary>
    private static void StartScene()
    {
        if ((GameController.runtime != null && GameController.runtime.monster == null) || (Edt_Controller.runtime != null && Edt_Controller.runtime.cells == null))
        {
            Engine.Step();
        }
    }

    /// <summary>
    /// Runs one typed command and gives the status line after it.
    /// </summary>
    public static string Run(string command)
    {
        string[] words = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length > 0 ? words[0] : "";
        string clicked = "";
        if (verb == "click")
        {
            Input.Click(Number(words[1]), Number(words[2]));
            Engine.Step();
            Edt_Cell cell = Engine.Pick(Input.mousePosition) as Edt_Cell;
            if (cell != null)
            {
                clicked = ", clicked (" + cell.cell.x + "," + cell.cell.y + ") " + cell.GetComponent<Renderer>().material.name;
            }
        }
        else if (verb == "key")
        {
            Input.Hold(Key(words[1]), 1);
            Engine.Step();
        }
        else if (verb == "hold")
        {
            int frames = Frames(words[2]);
            Input.Hold(Key(words[1]), frames);
            Steps(frames);
        }
        else if (verb == "wait")
        {
            Steps(Frames(words[1]));
        }
        else if (verb == "ok")
        {
            if (GameController.runtime == null || !GameController.runtime.InfoWindow.activeSelf)
            {
                return "no window is open";
            }
            GameController.runtime.ConfirmButtonClicked();
            Engine.Step();
        }
        else if (verb != "")
        {
            return "commands: click X Y, key NAME, hold NAME SECONDS, wait SECONDS, ok";
        }
        StartScene();
        return Status() + clicked;
    }

    /// <summary>
    /// In Main: the time, the monster's cell and state, the lives shown, the rocket bar and the open
    /// window. In the Editor: the GUI boxes.
    /// </summary>
    public static string Status()
    {
        string time = Time.realtimeSinceStartup.ToString("0.0", CultureInfo.InvariantCulture) + "s ";
        GameController game = GameController.runtime;
        if (game != null && game.monster != null)
        {
            Monster monster = game.monster;
            string line = time + "Main: monster (" + monster.curCell.x + "," + monster.curCell.y + ") " + monster.state
                + ", lives " + game.ui_lives.Count(l => l.gameObject.activeSelf)
                + ", rocket " + game.ui_rocketProgress.value.ToString("0.00", CultureInfo.InvariantCulture);
            if (game.InfoWindow.activeSelf)
            {
                line += ", window: " + game.lbl_info_title.text + " " + game.lbl_info_text.text.Replace("\n", "");
            }
            return line;
        }
        if (Edt_Controller.runtime != null)
        {
            return time + "Editor: " + string.Join(" ", GUILayout.boxes.Select(b => "[" + b + "]"));
        }
        return time + Engine.scenes[Application.loadedLevel].Key;
    }

    private static void Steps(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
        }
    }

    private static int Frames(string seconds)
    {
        return Mathf.RoundToInt(Number(seconds) / Time.deltaTime);
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static KeyCode Key(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }
}

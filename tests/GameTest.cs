/*
 * Base fixture that gives each test a fresh game. The constructor makes a uniquely named temp
 * folder, copies level.json into it, redirects Console output into a StringWriter and starts the
 * host on that folder, and Dispose deletes the folder again. Play sends commands to the host in
 * order and returns only the last status. The other helpers read live state through
 * GameController.runtime and the engine's object list.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game as the host does, on the shipped level copied to a temporary Assets folder,
/// and keeps what it prints.
/// </summary>
public class GameTest : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps tests from sharing one folder or level file.
    /// </summary>
    protected readonly string assets = Path.Combine(Path.GetTempPath(), "city-monster-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter output = new StringWriter();

    public GameTest()
    {
        Directory.CreateDirectory(assets);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "level.json"), Path.Combine(assets, "level.json"));
        // Output is redirected before the host starts, so anything printed during start, such as
        // sounds, lands in output.
        Console.SetOut(output);
        Host.Start(assets);
    }

    public void Dispose()
    {
        // The recursive delete also removes anything saved next to the copied level.
        Directory.Delete(assets, true);
    }

    protected static GameController Game { get { return GameController.runtime; } }

    protected static Monster Monster { get { return GameController.runtime.monster; } }

    protected static string Play(params string[] commands)
    {
        // Returns null when no commands are given; earlier statuses are dropped.
        string status = null;
        foreach (string command in commands)
        {
            status = Host.Run(command);
        }
        return status;
    }

    protected static Cell CellAt(int x, int y)
    {
        return GameController.runtime.city.cells[x][y];
    }

    protected static GameObject[] Named(string name)
    {
        // Only objects active in the hierarchy count, so deactivated copies are skipped.
        return Engine.objects.Where(o => o.name == name && o.activeInHierarchy).ToArray();
    }

    protected static string Texture(Cell building)
    {
        // Reads the first material's texture on the child named b, the part the tests expect to
        // switch to a broken texture after a hit.
        return building.visual.FindChild("b").GetComponent<Renderer>().materials[0].mainTexture.name;
    }
}

/*
 * Drives the level editor through host commands and checks the status line, the editor's cell grid
 * and the level file it writes. Each test sends F1 first, and the later commands act on the state
 * it builds, so the order of commands matters. The cell helpers read Edt_Controller.runtime, so
 * they only work after F1 has run. The last test saves with S, reads the written level.json back
 * with JsonReader, then starts the main game with F2 to check that the edits carry over.
 */
using System.IO;
using JsonFx.Json;
using UnityEngine;
using Xunit;

public class EditorTests : GameTest
{
    /// <summary>
    /// Indexes by column then row, matching the (x,y) pairs the status line prints after a click.
    /// </summary>
    private static Edt_Cell EditorCell(int x, int y)
    {
        return Edt_Controller.runtime.cells[x][y];
    }

    private static string Material(int x, int y)
    {
        // The material name is what these tests treat as the visible content of a cell.
        return EditorCell(x, y).GetComponent<Renderer>().material.name;
    }

    [Fact]
    public void F1OpensTheGridWithTheLegendAndTheBrush()
    {
        string status = Play("key F1");

        // The status ends with the numbered brush legend followed by the current brush in
        // brackets, which is Road on opening.
        Assert.EndsWith("[1 - Road] [2 - Square] [3 - Building] [4 - StaticEnemy] [5 - GlassBuilding] [6 - Heal] [7 - Egg] [8 - StartCell] [Road]", status);
        // The outer list is indexed by x, so this counts the grid's columns.
        Assert.Equal(90, Edt_Controller.runtime.cells.Count);
        Assert.Equal("Building2", Material(0, 4));
        Assert.Equal("GlassBuilding", Material(10, 2));
        Assert.Equal("Enemy", Material(20, 2));
        Assert.Equal(270, EditorCell(20, 2).transform.localRotation.eulerAngles.y, 3);
    }

    [Fact]
    public void NumberKeysPickTheBrushesAndThreeCyclesTheBuildings()
    {
        Play("key F1");
        // Pairs of a key digit and the expected bracketed brush: pressing 3 repeatedly steps
        // Building0, Building1, Building2 and back to Building0, and after another brush a fresh 3
        // starts again at Building0.
        string[] brushes = { "1", "Road", "2", "Square", "3", "Building0", "3", "Building1", "3", "Building2", "3", "Building0",
            "4", "Enemy", "5", "GlassBuilding", "3", "Building0", "6", "Heal", "7", "Egg", "8", "StartCell" };

        // Steps by two so that i holds the key and i+1 the brush it should select.
        for (int i = 0; i < brushes.Length; i += 2)
        {
            Assert.EndsWith("[" + brushes[i + 1] + "]", Play("key Alpha" + brushes[i]));
        }
    }

    [Fact]
    public void ClicksPaintTurnEnemiesAndMoveTheStartCell()
    {
        Play("key F1", "key Alpha3");

        // A click reports the cell it hit and the brush used; by this test, screen point (400,300)
        // lands on cell (5,2).
        Assert.EndsWith("clicked (5,2) Building0", Play("click 400 300"));
        Assert.Equal(Cell.Type.Building, EditorCell(5, 2).cell.type);

        // Painting an enemy and clicking the same cell again leaves additionalInfo at 1 and the
        // yaw at 90 degrees.
        Play("key Alpha4", "click 460 300", "click 460 300");

        Assert.Equal(1, EditorCell(6, 2).cell.additionalInfo);
        Assert.Equal(90, EditorCell(6, 2).transform.localRotation.eulerAngles.y, 3);

        // Placing the start cell at (6,3) turns the previous one at (1,2) back to Road and points
        // city.startCell at the new cell.
        Play("key Alpha8", "click 460 360");

        Assert.Equal("Road", Material(1, 2));
        Assert.Equal("StartCell", Material(6, 3));
        Assert.Same(EditorCell(6, 3).cell, Edt_Controller.runtime.city.startCell);
    }

    [Fact]
    public void ArrowsMoveTheCameraAndKeypadZooms()
    {
        Play("key F1");
        Transform camera = Edt_Controller.runtime.transform;

        Play("hold RightArrow 1", "hold UpArrow 1");

        // Holding each arrow for one second is expected to leave the camera at x 8 and z 5.
        Assert.Equal(8, camera.position.x, 3);
        Assert.Equal(5, camera.position.z, 3);
        Play("hold KeypadPlus 1");
        Assert.Equal(3, camera.GetComponent<Camera>().orthographicSize, 3);
        // Keypad plus shrinks the orthographic size and keypad minus grows it; half a second of
        // minus takes it from 3 to 4.
        Play("hold KeypadMinus 0.5");
        Assert.Equal(4, camera.GetComponent<Camera>().orthographicSize, 3);
    }

    [Fact]
    public void SSavesTheLevelAndF2PlaysIt()
    {
        Play("key F1", "key Alpha6", "click 400 300", "key S");

        // Reads the file that S wrote into the temporary assets folder; the Heal brush painted at
        // (5,2) must be in it.
        City saved = JsonReader.Deserialize<City>(File.ReadAllText(Path.Combine(assets, "level.json")));
        Assert.True(saved.cells[5][2].IsHeal);

        // F2 plays the edited level: the moved start puts the monster at (6,3), the old start
        // (1,2) is plain road with additionalInfo 0, and the heal cell carries a bonus.
        string status = Play("key Alpha8", "click 460 360", "key F2");

        Assert.Contains("Main: monster (6,3) UI_Info_1", status);
        Assert.True(CellAt(1, 2).type == Cell.Type.Road && CellAt(1, 2).additionalInfo == 0);
        Assert.NotNull(CellAt(5, 2).bonus);
    }
}

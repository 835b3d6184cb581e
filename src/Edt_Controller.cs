/*
 * Runs the level editor: Start loads a City from the JSON file at GameController.filename, and
 * Init builds one clickable Edt_Cell per grid position, each wrapping the city's own Cell so edits
 * change the city in place. Number keys pick a brush (a type plus additionalInfo), and clicks
 * paint it through CellClicked and SetType. S or F2 write the city back to the same file. The
 * static runtime field, set in Awake, is how tiles reach this controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

public class Edt_Controller : MonoBehaviour
{
    public static Edt_Controller runtime;

    public GameObject prefab_cell;
    public City city;
    /// <summary>
    /// Indexed [x][y], matching city.cells and the tile positions built in Init.
    /// </summary>
    public List<List<Edt_Cell>> cells;
    public Edt_Cell startCell;
    /// <summary>
    /// Only the first citySize.x by citySize.y entries of city.cells are shown; the loaded city
    /// must be at least that large or Init throws on the index.
    /// </summary>
    public Vector2 citySize = Vector2.one * 100;
    public List<Material> materials;
    public Material undefMat;
    public Transform cellsParent;

    public Cell.Type currentType;
    /// <summary>
    /// Brush detail paired with currentType; its meaning depends on the type, as GetCellName spells
    /// out.
    /// </summary>
    public int additionalInfo = 0;

    void Awake()
    {
        runtime = this;
    }

    void Start()
    {
        city = JsonReader.Deserialize<City>(File.ReadAllText(GameController.filename));
        Init();
    }

    void Init()
    {
        var d = DateTime.Now;

        // Rebuilding replaces the whole previous grid rather than reusing tiles.
        if (cellsParent != null)
        {
            Destroy(cellsParent.gameObject);
        }
        cellsParent = new GameObject("Cells").transform;
        cellsParent.position = Vector3.zero;
        cellsParent.gameObject.isStatic = true;

        cells = new List<List<Edt_Cell>>();
        for (int x = 0; x < citySize.x; x++)
        {
            cells.Add(new List<Edt_Cell>());
            for (int y = 0; y < citySize.y; y++)
            {
                var go = Instantiate(prefab_cell);
                go.transform.parent = cellsParent;
                go.transform.localPosition = new Vector3(x, 0, y);

                // The tile holds the city's own Cell, so painting it edits the data that Save
                // serializes.
                var gml_cell = city.cells[x][y];
                var go_cell = go.GetComponent<Edt_Cell>();
                go_cell.cell = gml_cell;
                // The loaded startCell is matched by coordinates, then swapped for the grid's Cell
                // so both refer to one object.
                if (city.startCell != null && city.startCell.x == gml_cell.x && city.startCell.y == gml_cell.y)
                {
                    city.startCell = gml_cell;
                    startCell = go_cell;
                }
                go_cell.SetType(gml_cell.type, gml_cell.additionalInfo);
                cells[cells.Count - 1].Add(go_cell);
            }
        }
        // Logs how many milliseconds building the grid took.
        Debug.Log(new TimeSpan(DateTime.Now.Ticks - d.Ticks).TotalMilliseconds);
    }

    public void CellClicked(Edt_Cell cell)
    {
        // When the brush counts as a start cell, the old start tile is repainted with its own type
        // and detail 0, and the clicked tile becomes the start here and in the city.
        var isStartCell = Cell.IsStartCell(currentType, additionalInfo);
        if (isStartCell && cell != this.startCell)
        {
            if (this.startCell != null)
            {
                this.startCell.SetType(this.startCell.cell.type, 0);
            }
            this.startCell = cell;
            city.startCell = this.startCell.cell;
        }

        if (Input.GetMouseButton(0))
        {
            // Clicking a StaticEnemy tile with the StaticEnemy brush turns it: the detail steps 0,
            // 1, 2, 3 and wraps to 0, and the new value stays on the brush.
            if (currentType == Cell.Type.StaticEnemy && cell.cell.type == currentType)
            {
                additionalInfo++;
                if (additionalInfo == 4)
                {
                    additionalInfo = 0;
                }
            }
            cell.SetType(currentType, additionalInfo);
        }
    }

    void Update()
    {
        CheckCamZoom();
        CheckCamMove();
        CheckTypeChange();

        if (Input.GetKeyDown(KeyCode.S))
        {
            Save();
        }
        if (Input.GetKeyDown(KeyCode.F2))
        {
            Save();
            Application.LoadLevel("Main");
        }
    }

    void CheckTypeChange()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            currentType = Cell.Type.Road;
            additionalInfo = 0;
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            currentType = Cell.Type.Road;
            additionalInfo = 1;
        }
        // Repeated presses cycle Building0, Building1, Building2; from another type the detail
        // resets, and after key 5 set 3 it becomes 4, which is at least 3, so 0.
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            if (currentType == Cell.Type.Building)
            {
                additionalInfo++;
            }
            else
            {
                additionalInfo = 0;
            }
            if (additionalInfo >= 3)
            {
                additionalInfo = 0;
            }
            currentType = Cell.Type.Building;
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            currentType = Cell.Type.StaticEnemy;
            additionalInfo = 0;
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            currentType = Cell.Type.Building;
            additionalInfo = 3;
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            currentType = Cell.Type.Road;
            additionalInfo = 4;
        }
        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            currentType = Cell.Type.Road;
            additionalInfo = 2;
        }
        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            currentType = Cell.Type.Road;
            additionalInfo = 3;
        }
    }

    void CheckCamMove()
    {
        // Only one arrow key counts per frame, tested right, left, up, down in that order;
        // movement is 3 units per second along x or z.
        var dir = Vector3.zero;
        if (Input.GetKey(KeyCode.RightArrow))
        {
            dir.x = +1;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
            dir.x = -1;
        }
        else if (Input.GetKey(KeyCode.UpArrow))
        {
            dir.z = +1;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            dir.z = -1;
        }
        dir *= Time.deltaTime;
        dir *= 3;
        if (dir.sqrMagnitude != 0)
        {
            transform.position += dir;
        }
    }

    void CheckCamZoom()
    {
        if (Input.GetKey(KeyCode.KeypadPlus))
        {
            // Orthographic size changes by 2 units per second while the key is held.
            GetComponent<Camera>().orthographicSize -= 2 * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.KeypadMinus))
        {
            GetComponent<Camera>().orthographicSize += 2 * Time.deltaTime;
        }
    }

    void OnGUI()
    {
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Box("1 - Road");
        GUILayout.Box("2 - Square");
        GUILayout.Box("3 - Building");
        GUILayout.Box("4 - StaticEnemy");
        GUILayout.Box("5 - GlassBuilding");
        GUILayout.Box("6 - Heal");
        GUILayout.Box("7 - Egg");
        GUILayout.Box("8 - StartCell");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        // Second row shows the current brush under the same name used to pick its material.
        var name = GetCellName(currentType, additionalInfo);
        GUILayout.Box(name);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    public Material GetCellMaterial(Cell.Type type, int additionalInfo)
    {
        // Names match ignoring case; an unmatched name, including "#undef", falls back to
        // undefMat.
        Material mat = materials.FirstOrDefault(a => a.name.ToLower() == GetCellName(type, additionalInfo).ToLower());
        if (mat == null)
        {
            mat = undefMat;
        }
        return mat;
    }

    private string GetCellName(Cell.Type type, int additionalInfo)
    {
        // For example, Building with detail 1 gives "Building1"; any pair not listed below keeps
        // "#undef".
        var name = "#undef";
        if (type == Cell.Type.Road)
        {
            if (additionalInfo == 0)
            {
                name = "Road";
            }
            else if (additionalInfo == 1)
            {
                name = "Square";
            }
            else if (additionalInfo == 2)
            {
                name = "Egg";
            }
            else if (additionalInfo == 3)
            {
                name = "StartCell";
            }
            else if (additionalInfo == 4)
            {
                name = "Heal";
            }
        }
        else if (type == Cell.Type.Building)
        {
            if (additionalInfo == 0 || additionalInfo == 1 || additionalInfo == 2)
            {
                name = "Building" + additionalInfo;
            }
            else if (additionalInfo == 3)
            {
                name = "GlassBuilding";
            }
        }
        else if (type == Cell.Type.StaticEnemy)
        {
            name = "Enemy";
        }
        return name;
    }

    private void Save()
    {
        // Overwrites the file the city was loaded from.
        File.WriteAllText(GameController.filename, JsonWriter.Serialize(city));
    }

    void OnDestroy()
    {
        runtime = null;
    }
}

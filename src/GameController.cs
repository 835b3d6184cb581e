/*
 * Runs one play session of a grid city game: Awake deserializes a City from a JSON text asset, and
 * Start then builds the scene from its cells and places the monster on the start cell. Each frame
 * Update counts down the rocket timer and acts on the monster's state: it reads a click in
 * CheckUserInput, moves the monster cell by cell in MoveMonster, or counts down to a respawn after
 * an egg is laid. MoveMonster resolves what the monster runs into (enemies, heals, eggs, glass
 * buildings, walls and cars) by rewriting Cell fields and spawning effects, some of which go back
 * to the pool later through Schedule.Action. The static runtime field exposes the instance to
 * other scripts. The info window and ConfirmButtonClicked move the monster out of the UI_Info
 * states.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Awake must run before Start, because Init reads the city and pool that Awake creates.
/// </summary>
public class GameController : MonoBehaviour
{
    public List<Color> buildingsRoofsColors;
    public TextAsset level;

    /// <summary>
    /// Delegates to the monster, so it is usable only after Init has created the monster; PlaySound
    /// and StopSound search this list.
    /// </summary>
    public List<AudioSource> audioSources
    {
        get
        {
            return monster.audioSources;
        }
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; if several controllers wake, the last one to run
    /// Awake is the one kept.
    /// </summary>
    public static GameController runtime;

    /// <summary>
    /// Used as the initial velocity component set by a click, and as the low end of the
    /// run-animation speed mapping in MoveMonster.
    /// </summary>
    public static readonly float startMonsterSpeed = 0.5f;
    /// <summary>
    /// Acceleration in MoveMonster stops once the speed magnitude reaches this value; it is also
    /// the high end of the animation mapping.
    /// </summary>
    public static readonly float maxMonsterSpeed = 20;

    /// <summary>
    /// Starting lives, and the cap that IncreaseLives clamps to.
    /// </summary>
    public static readonly int DefaultLivesCount = 5;
    public int livesCount = DefaultLivesCount;

    /// <summary>
    /// Seconds between laying an egg and respawning, counted down through dieTimeout in Update.
    /// </summary>
    public static readonly float dieDelay = 3;

    /// <summary>
    /// Countdown in seconds used at scene start.
    /// </summary>
    public static readonly float rocketDelay_1 = 60;
    /// <summary>
    /// Countdown after a respawn while canDestroyHelicopters is still false.
    /// </summary>
    public static readonly float rocketDelay_2 = 120;
    /// <summary>
    /// Countdown after a respawn once canDestroyHelicopters is true.
    /// </summary>
    public static readonly float rocketDelay_3 = 60;


    //objects
    public Monster monster;

    //bool
    public bool canDestroyGlassBuildings;
    public bool canDestroyHelicopters;

    //prefabs
    public GameObject prefab_road;
    public GameObject prefab_square;
    public List<GameObject> prefabs_buildings;
    public GameObject prefab_glassBuilding;
    public GameObject prefab_monster;
    public GameObject prefab_staticEnemy;
    public GameObject prefab_destroyedEnemy;
    public GameObject prefab_heal;
    public GameObject prefab_egg;
    public GameObject prefab_rocket;
    public GameObject prefab_buildingHit_eff;
    public GameObject prefab_glassBuilding_destroy;
    public GameObject prefab_glassBuilding_destroyed;
    public List<GameObject> prefabs_cars;
    public List<GameObject> prefabs_trees;

    //Transforms
    public Transform cellsParent;

    //UI
    public GameObject InfoWindow;
    public UILabel lbl_info_title;
    public UILabel lbl_info_text;
    public List<UISprite> ui_lives;
    public UIProgressBar ui_rocketProgress;

    public List<Texture2D> brokenBuildingsTextures;

    public List<Material> cellMaterials;
    public List<List<GameObject>> cells;

    public City city;
    /// <summary>
    /// Remaining seconds of the Dying state; set to dieDelay when an egg is laid.
    /// </summary>
    public float dieTimeout;
    /// <summary>
    /// Egg placed in the world on pickup; it is destroyed on respawn.
    /// </summary>
    public GameObject newEgg;

    public Rocket rocket;
    /// <summary>
    /// Full length of the current countdown, kept as the denominator for the rocket progress bar.
    /// </summary>
    private float curMaxRocketTime;
    private float _rocketTime;
    public float rocketTime
    {
        get
        {
            return _rocketTime;
        }
        set
        {
            _rocketTime = value;
        }
    }

    public static string filename
    {
        get
        {
            return Application.dataPath + "/level.json";
        }
    }

    public ObjectPool pool;

    /// <summary>
    /// The lives and rocket timer are reset here, and restarts reload the scene, so every new round
    /// starts from these values.
    /// </summary>
    private void Awake()
    {
        pool = new ObjectPool();

        runtime = this;

        // Init only runs if this deserialization produced a non-null city (checked in Start).
        city = JsonReader.Deserialize<City>(level.text);

        livesCount = DefaultLivesCount;
        curMaxRocketTime = rocketDelay_1;
        rocketTime = rocketDelay_1;
    }

    /// <summary>
    /// Destroys any previous cellsParent first, so calling this again rebuilds the scene instead of
    /// duplicating it. Cells are indexed [n][m], with n becoming local x and m local z.
    /// </summary>
    private void Init()
    {
        if (cellsParent != null)
            Destroy(cellsParent.gameObject);

        cellsParent = new GameObject("Cells").transform;
        cellsParent.position = Vector3.zero;

        //vizualize cells
        for (int n = 0; n < city.cells.Count; n++)
        {
            for (int m = 0; m < city.cells[n].Count; m++)
            {
                Cell cell = city.cells[n][m];
                GameObject prefab = null;

                // A building cell uses the glass prefab, a random tree, or a random building; a
                // static enemy cell uses its own prefab. Any other type leaves prefab null and
                // creates no main visual.
                if (cell.type == Cell.Type.Building)
                {
                    if (cell.IsGlassBuilding)
                    {
                        prefab = prefab_glassBuilding;
                    }
                    else
                    {
                        List<GameObject> prefabsList = prefabs_buildings;
                        if (cell.IsTree)
                            prefabsList = prefabs_trees;

                        // The int Random.Range excludes its upper bound, so the index always falls
                        // in 0..Count-1.
                        int index = Random.Range(0, prefabsList.Count);
                        prefab = prefabsList[index];
                    }
                }
                else
                if (cell.type == Cell.Type.StaticEnemy)
                    prefab = prefab_staticEnemy;

                if (prefab != null)
                {
                    GameObject inst = Instantiate(prefab);
                    inst.transform.parent = cellsParent;
                    inst.transform.localPosition = new Vector3(n, 0, m);

                    if (cell.type == Cell.Type.Building)
                    {
                        if (!cell.IsGlassBuilding && !cell.IsTree)
                        {
                            // The roof is taken to be the first child. The tint goes to the
                            // material whose name contains the pattern, because Unity names
                            // instanced materials with an " (Instance)" suffix.
                            Transform roof_t = inst.transform.GetChild(0);

                            int colorIndex = Random.Range(0, buildingsRoofsColors.Count);
                            roof_t.GetComponent<MeshRenderer>().materials
                                    .FirstOrDefault(a => a.name.Contains("Pattern_roof_1"))
                                    .color = buildingsRoofsColors[colorIndex];
                        }

                        if (!cell.IsTree)
                        {
                            Transform building_t = inst.transform.FindChild("floor");
                            if (building_t != null)
                            {
                                Vector2 uvOffset = Vector2.zero;
                                Vector2 uvScale = Vector2.one;

                                // Crops the floor texture horizontally by neighbouring non-tree
                                // buildings. With buildings on both sides the scale is 0.78 and
                                // the offset 0.14, so u spans 0.14..0.92. With only a -x neighbour
                                // it spans 0.07..1.0, and with only a +x neighbour it spans
                                // 0..0.93.
                                if (NeighborIsBuilding(cell, 1, 0) && NeighborIsBuilding(cell, -1, 0))
                                {
                                    uvScale.x = 0.78f;
                                    uvOffset.x = 0.14f;
                                }
                                else
                                if (NeighborIsBuilding(cell, -1, 0))
                                {
                                    uvScale.x = 0.93f;
                                    uvOffset.x = 0.07f;
                                }
                                else
                                if (NeighborIsBuilding(cell, 1, 0))
                                {
                                    uvScale.x = 0.93f;
                                    uvOffset.x = 0f;
                                }

                                // Same cropping along the other axis, using the z neighbours (dy
                                // of ±1).
                                if (NeighborIsBuilding(cell, 0, 1) && NeighborIsBuilding(cell, 0, -1))
                                {
                                    uvScale.y = 0.78f;
                                    uvOffset.y = 0.14f;
                                }
                                else
                                if (NeighborIsBuilding(cell, 0, -1))
                                {
                                    uvScale.y = 0.93f;
                                    uvOffset.y = 0.07f;
                                }
                                else
                                if (NeighborIsBuilding(cell, 0, 1))
                                {
                                    uvScale.y = 0.93f;
                                    uvOffset.y = 0f;
                                }

                                // Reading Renderer.material gives this renderer its own material
                                // instance, so each cell keeps its own offset and scale.
                                building_t.GetComponent<Renderer>().material.mainTextureOffset = uvOffset;
                                building_t.GetComponent<Renderer>().material.mainTextureScale = uvScale;
                            }
                        }

                        if (cell.IsTree)
                        {
                            // Trees get a random extra yaw in whole degrees from 0 to 359.
                            Vector3 rot = inst.transform.localRotation.eulerAngles;
                            rot.y += Random.Range(0, 360);
                            inst.transform.localRotation = Quaternion.Euler(rot);
                        }
                    }
                    //that's for static enemies
                    if (cell.type == Cell.Type.StaticEnemy)
                    {
                        // rotate according to their type
                        inst.transform.rotation = Quaternion.Euler(Cell.GetRotation(cell.type, cell.additionalInfo));

                        // Gives the enemy component a back-reference to the cell it stands on.
                        StaticEnemy enemy = inst.GetComponent<StaticEnemy>();
                        enemy.cell = cell;
                    }
                    // Later lookups rely on this: SetBrokenTexture, glass destruction,
                    // SpawnBuildingHitEff and DestroyStaticEnemy all go through cell.visual.
                    cell.visual = inst.transform;
                }

                if (cell.type == Cell.Type.Road)
                {
                    if (!cell.IsSquare)
                    {
                        // Road and square tiles sit at y = -0.01, just below the other objects
                        // placed at y = 0.
                        GameObject road_g = Instantiate(prefab_road);
                        road_g.transform.parent = cellsParent;
                        road_g.transform.localPosition = new Vector3(n, -0.01f, m);
                        road_g.name = "Road_" + n + "_" + m;

                        //spawn car
                        if (!cell.IsHeal && !cell.IsEgg)
                        {
                            // Each road cell has a 2/7 (about 0.29) chance of a car, and every
                            // road cell with x above 47 gets one.
                            if (Random.value < 2f / 7 || cell.x > 47)
                            {
                                int index = Random.Range(0, prefabs_cars.Count);
                                List<float> carRotations = new List<float>();

                                // Each side bordered by a non-tree building or a square adds one
                                // candidate yaw. For example, a building only on +x gives 90. If
                                // no side qualifies, no car spawns even though the roll succeeded.
                                if (NeighborIsBuilding(cell, 1, 0) || NeighborIsSquare(cell, 1, 0))
                                    carRotations.Add(90);

                                if (NeighborIsBuilding(cell, -1, 0) || NeighborIsSquare(cell, -1, 0))
                                    carRotations.Add(270);

                                if (NeighborIsBuilding(cell, 0, 1) || NeighborIsSquare(cell, 0, 1))
                                    carRotations.Add(0);

                                if (NeighborIsBuilding(cell, 0, -1) || NeighborIsSquare(cell, 0, -1))
                                    carRotations.Add(180);

                                if (carRotations.Count > 0)
                                {
                                    GameObject car_g = Instantiate(prefabs_cars[index]);
                                    car_g.transform.parent = cellsParent;
                                    car_g.transform.position = cellsParent.position + new Vector3(cell.x, 0, cell.y);
                                    // MoveMonster smashes this car when the monster reaches the
                                    // cell, then clears the reference.
                                    cell.car = car_g.GetComponent<Car>();

                                    car_g.transform.rotation = Quaternion.Euler(0, carRotations[Random.Range(0, carRotations.Count)], 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        GameObject square_g = Instantiate(prefab_square);
                        square_g.transform.parent = cellsParent;
                        square_g.transform.localPosition = new Vector3(n, -0.01f, m);
                        square_g.name = "Square_" + n + "_" + m;

                        Vector2 uvOffset = Vector2.zero;
                        Vector2 uvScale = Vector2.one;

                        // Squares crop the same way as building floors, but a single neighbour
                        // gives a scale of 0.72. With a -x neighbour u spans 0.28..1.0, and with a
                        // +x neighbour it spans 0..0.72.
                        if (NeighborIsSquare(cell, 1, 0) && NeighborIsSquare(cell, -1, 0))
                        {
                            uvScale.x = 0.78f;
                            uvOffset.x = 0.14f;
                        }
                        else
                        if (NeighborIsSquare(cell, -1, 0))
                        {
                            uvScale.x = 0.72f;
                            uvOffset.x = 0.28f;
                        }
                        else
                        if (NeighborIsSquare(cell, 1, 0))
                        {
                            uvScale.x = 0.72f;
                            uvOffset.x = 0f;
                        }

                        if (NeighborIsSquare(cell, 0, 1) && NeighborIsSquare(cell, 0, -1))
                        {
                            uvScale.y = 0.78f;
                            uvOffset.y = 0.14f;
                        }
                        else
                        if (NeighborIsSquare(cell, 0, -1))
                        {
                            uvScale.y = 0.72f;
                            uvOffset.y = 0.28f;
                        }
                        else
                        if (NeighborIsSquare(cell, 0, 1))
                        {
                            uvScale.y = 0.72f;
                            uvOffset.y = 0f;
                        }

                        square_g.GetComponent<Renderer>().material.mainTextureOffset = uvOffset;
                        square_g.GetComponent<Renderer>().material.mainTextureScale = uvScale;
                    }
                }

                // The prefab variable is reused here; it is reassigned before use because heal and
                // egg cells are not buildings or enemies.
                if (cell.IsHeal || cell.IsEgg)
                {
                    if (cell.IsHeal)
                        prefab = prefab_heal;
                    else
                    if (cell.IsEgg)
                        prefab = prefab_egg;

                    GameObject bonus_g = Instantiate(prefab);
                    bonus_g.transform.parent = cellsParent;
                    bonus_g.transform.localPosition = new Vector3(n, 0, m);
                    // Kept so the pickup object can be destroyed when the monster collects it.
                    cell.bonus = bonus_g.transform;
                }
            }
        }

        monster = Instantiate(prefab_monster).GetComponent<Monster>();
        monster.transform.position = cellsParent.position + new Vector3(city.startCell.x, 0, city.startCell.y);
        // Stores the camera's local offset in deltaPos before unparenting, so the camera no longer
        // inherits the monster's transform.
        monster.cam.deltaPos = monster.cam.transform.localPosition;
        monster.cam.transform.parent = null;

        monster.curCell = city.startCell;
        // The start cell gets the same arrival handling as any cell entered later in MoveMonster.
        monster.curCell.HandleMonsterArrived();

        monster.anim.Play("Idle");
        // UI_Info_1 pauses the rocket countdown until ConfirmButtonClicked switches to
        // WaitingForTurn.
        monster.state = Monster.State.UI_Info_1;
        ShowInfoWindow("Dear Momster,", "Find a safe place to put the egg before the missile makes a bonfire of you.\n Use the mouse to move. Point in the direction you want go and click.");
    }

    /// <summary>
    /// Returns false for positions off the grid.
    /// </summary>
    public bool NeighborIsSquare(Cell cell, int dx, int dy)
    {
        Cell cell_n = GetNeighbor(cell, dx, dy);
        return cell_n != null && cell_n.IsSquare;
    }

    /// <summary>
    /// Trees are stored as Building cells but are excluded here, so they never crop floors, orient
    /// cars or take rocket damage.
    /// </summary>
    public bool NeighborIsBuilding(Cell cell, int dx, int dy)
    {
        Cell cell_n = GetNeighbor(cell, dx, dy);
        return cell_n != null && cell_n.type == Cell.Type.Building && !cell_n.IsTree;
    }

    /// <summary>
    /// Bounds-checks against each column's own length, so ragged rows are handled. For example, a
    /// cell at x = 0 with dx = -1 gives xx = -1, which returns null.
    /// </summary>
    public Cell GetNeighbor(Cell cell, int dx, int dy)
    {
        int xx = cell.x + dx;
        int yy = cell.y + dy;

        if (xx < 0 || yy < 0 || city.cells.Count <= xx || city.cells[xx].Count <= yy)
            return null;

        return city.cells[xx][yy];
    }

    /// <summary>
    /// Rounds up by default and down when useFloor is set. MoveMonster sets useFloor when moving in
    /// a negative direction, so the cell returned is the one being entered. Moving +x at 3.2 gives
    /// cell 4; moving -x at 3.8 gives cell 3.
    /// </summary>
    public Cell GetCell(Vector3 globalPos, bool useFloor)
    {
        //look on monster position
        //find cell
        Vector3 localPos = globalPos - cellsParent.position;
        int cell_x = Mathf.CeilToInt(localPos.x);
        int cell_y = Mathf.CeilToInt(localPos.z);

        if (useFloor)
        {
            cell_x = Mathf.FloorToInt(localPos.x);
            cell_y = Mathf.FloorToInt(localPos.z);
        }

        return city.cells[cell_x][cell_y];
    }

    /// <summary>
    /// Init runs only when Awake's deserialization produced a city; otherwise the scene stays empty
    /// and an error is logged.
    /// </summary>
    void Start()
    {
        if (city != null)
            Init();
        else
            Debug.LogError("city == null, can't init");
    }

    /// <summary>
    /// EditorStuff runs first every frame, before any state handling.
    /// </summary>
    void Update()
    {
        EditorStuff();

        if (monster != null)
        {
            // The rocket timer runs in every state except the four info windows, including
            // Running, Dying and GameOver.
            if (monster.state != Monster.State.UI_Info_1 && monster.state != Monster.State.UI_Info_2 && monster.state != Monster.State.UI_Info_3 && monster.state != Monster.State.UI_Info_4)
            {
                rocketTime -= Time.deltaTime;
                // The bar shows the fraction remaining: 30 seconds left of 60 gives 0.5.
                ui_rocketProgress.value = rocketTime / curMaxRocketTime;

                if (rocketTime < 0)
                {
                    // A new rocket spawns only after the timer goes negative and while no rocket
                    // exists.
                    if (rocket == null)
                        SpawnRocket();
                }
            }

            if (monster.state == Monster.State.Running)
            {
                MoveMonster();
            }
            else
            if (monster.state == Monster.State.WaitingForTurn)
            {
                CheckUserInput();
            }
            else
            if (monster.state == Monster.State.Dying)
            {
                // While Dying, a rocket is forced to spawn at once, and the respawn comes after
                // dieDelay seconds.
                dieTimeout -= Time.deltaTime;
                if (rocket == null)
                    SpawnRocket();

                if (dieTimeout < 0)
                {
                    monster.state = Monster.State.WaitingForTurn;
                    monster.gameObject.SetActive(true);
                    Destroy(newEgg);
                    if (rocket != null)
                        Destroy(rocket.gameObject);

                    // The first egg unlocks glass and the second unlocks helicopters. So the first
                    // respawn gets a 120-second countdown and every later respawn gets 60 seconds.
                    if (!canDestroyHelicopters)
                    {
                        curMaxRocketTime = rocketDelay_2;
                        rocketTime = rocketDelay_2;
                    }
                    else
                    {
                        curMaxRocketTime = rocketDelay_3;
                        rocketTime = rocketDelay_3;
                    }

                    // Picks the info window that matches the newly unlocked skill; it also pauses
                    // the rocket timer until confirmed.
                    if (canDestroyGlassBuildings && !canDestroyHelicopters)
                    {
                        monster.state = Monster.State.UI_Info_2;
                        ShowInfoWindow("New life means new skills. Yay!", "Now you can run through the glass-looking buildings.");
                    }
                    else
                    if (canDestroyGlassBuildings && canDestroyHelicopters)
                    {
                        monster.state = Monster.State.UI_Info_3;
                        ShowInfoWindow("New life means new skills. Yay!", "Destroy the choppers. Just click on one – and poof! Gone. [b](coming soon)[/b]");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes an explosion from the pool, copies the world position and lossy scale of the monster's
    /// rocketExplosion, reactivates every child, and returns the explosion to the pool after 5
    /// seconds.
    /// </summary>
    public void RocketArrived()
    {
        PlaySound("boom", true);
        monster.cam.BombDropped();

        GameObject expl = pool.GetInstance(monster.rocketExplosion);
        expl.transform.parent = null;
        foreach (Transform a in expl.transform)
        {
            a.gameObject.SetActive(true);
        }
        expl.transform.position = monster.rocketExplosion.transform.position;
        expl.transform.localScale = monster.rocketExplosion.transform.lossyScale;
        expl.SetActive(true);

        Schedule.Action(() => pool.ReturnInstance(expl), 5);

        // A radius of 3 covers a 7x7 square around the monster's cell. Offsets that fall off the
        // grid return false from NeighborIsBuilding and are skipped.
        int radius = 3;

        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dy = -radius; dy <= radius; dy++)
            {
                if (NeighborIsBuilding(monster.curCell, dx, dy))
                {
                    Cell cell = GetNeighbor(monster.curCell, dx, dy);
                    SpawnBuildingHitEff(cell);
                    SetBrokenTexture(cell);
                }
            }
        }

        monster.gameObject.SetActive(false);
        // The rocket is only hidden here; the respawn branch in Update destroys it.
        rocket.gameObject.SetActive(false);

        // When an egg was just laid the monster is already Dying, so the explosion does not end
        // the game; otherwise it is game over.
        if (monster.state != Monster.State.Dying)
        {
            monster.state = Monster.State.GameOver;
            monster.speed = Vector3.zero;
            ShowInfoWindow("You are dead!", "");
        }
    }

    /// <summary>
    /// Places the rocket at 1000 on every axis and plays the clip named svist.
    /// </summary>
    private void SpawnRocket()
    {
        rocket = Instantiate(prefab_rocket).GetComponent<Rocket>();
        rocket.transform.position = Vector3.one * 1000;
        PlaySound("svist", true);
    }

    private void EditorStuff()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            Application.LoadLevel(Application.loadedLevel);
        }

        if (Input.GetKeyDown(KeyCode.F1))
        {
            Application.LoadLevel("Editor");
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            DecreaseLives();
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            IncreaseLives();
        }
    }

    /// <summary>
    /// Runs every frame while Running. It finds the cell ahead, applies that cell's effects,
    /// accelerates, handles hitting a wall or a car, and finally advances the position.
    /// </summary>
    private void MoveMonster()
    {
        //look on monster position
        //find cell
        Cell cell = GetCell(monster.transform.position, monster.speed.x < 0 || monster.speed.z < 0);
        //if we have went to creat cell ("Move a little bit")
        if (monster.curCell != cell && cell.IsWalkable)
        {
            //we can call 2 events
            //for example, "PlayerGone"
            //and "PlayerArrived"
            if (monster.curCell != null)
                monster.curCell.HandleMonsterGone();

            monster.curCell = cell;

            if (monster.curCell != null)
                monster.curCell.HandleMonsterArrived();
        }

        // Entering an enemy cell destroys it and turns the cell into a road.
        if (monster.curCell.type == Cell.Type.StaticEnemy)
        {
            DestroyStaticEnemy(monster.curCell);
        }

        // The heal is consumed by turning the cell into a plain Road with additionalInfo 0, the
        // same reset used for eggs, enemies and glass.
        if (monster.curCell.IsHeal)
        {
            IncreaseLives();
            Destroy(monster.curCell.bonus.gameObject);
            monster.curCell.type = Cell.Type.Road;
            monster.curCell.additionalInfo = 0;
        }

        // Laying the egg places a copy of the monster's egg, snaps the monster to the cell centre,
        // and enters Dying; Update finishes the respawn after dieDelay.
        if (monster.curCell.IsEgg)
        {
            newEgg = Instantiate(monster.egg);
            newEgg.transform.parent = cellsParent;
            newEgg.transform.localPosition = new Vector3(cell.x, 0.4f, cell.y);
            newEgg.transform.localRotation = Quaternion.Euler(-42, 177, -136);
            newEgg.transform.localScale = Vector3.one * 2.5f;

            monster.state = Monster.State.Dying;
            dieTimeout = dieDelay;
            monster.transform.position = cellsParent.position + new Vector3(monster.curCell.x, 0, monster.curCell.y);
            monster.speed = Vector3.zero;
            monster.anim.Play("Idle");

            Destroy(monster.curCell.bonus.gameObject);
            monster.curCell.type = Cell.Type.Road;
            monster.curCell.additionalInfo = 0;

            // Unlocks one skill per egg, glass first and helicopters second; later eggs unlock
            // nothing new.
            if (!canDestroyGlassBuildings)
            {
                canDestroyGlassBuildings = true;
            }
            else
            if (!canDestroyHelicopters)
            {
                canDestroyHelicopters = true;
            }
        }

        // Each glass building is destroyed once: renaming child "b" to "destroyed" makes the next
        // FindChild("b") check fail.
        if (monster.curCell.IsGlassBuilding && canDestroyGlassBuildings)
        {
            if (monster.curCell.visual.FindChild("b") != null)
            {
                monster.curCell.type = Cell.Type.Road;
                monster.curCell.additionalInfo = 0;

                //animation!
                monster.curCell.visual.FindChild("b").GetComponent<Animation>().Play();

                GameObject eff = pool.GetInstance(prefab_glassBuilding_destroy);

                eff.transform.position = monster.curCell.visual.position;

                ParticleSystem ps = eff.GetComponent<ParticleSystem>();
                ps.Clear();
                ps.time = 0;

                Schedule.Action(() => pool.ReturnInstance(eff), 5);

                monster.curCell.visual.FindChild("b").gameObject.name = "destroyed";

                // The visual is captured now, so the delayed rubble attaches to this building even
                // if curCell has changed 0.5 seconds later.
                Transform tmpParent = monster.curCell.visual;
                Schedule.Action(() =>
                {
                    GameObject inst = Instantiate(prefab_glassBuilding_destroyed);
                    inst.transform.parent = tmpParent;
                    inst.transform.localPosition = Vector3.zero;

                }, 0.5f);
            }
        }

        if (monster.speed.magnitude < maxMonsterSpeed)
        {
            // Accelerates at 20 units per second squared along the current direction. The run
            // animation speed maps magnitude 0.5 to 0.2 and 20 to 1.0; for example, 10.25 gives k
            // = 0.5 and a speed of 0.6.
            monster.speed += monster.speed.normalized * 20 * Time.deltaTime;
            float minSpeed = 0.2f;
            float maxSpeed = 1f;
            float speedMinStep = startMonsterSpeed;
            float speedMaxStep = maxMonsterSpeed;
            float currentSpeedK = (monster.speed.magnitude - speedMinStep) / (speedMaxStep - speedMinStep);

            monster.anim["Run"].speed = minSpeed + (maxSpeed - minSpeed) * currentSpeedK;
        }

        //or we have reached the natural wall
        if (!cell.IsWalkable)
        {
            PlaySound("udar", true);

            monster.cam.WallHitted();

            //then we need to stop
            Vector3 spd = monster.speed.normalized;
            Vector3 pos = monster.transform.position - spd;
            Cell cell_corrected = GetCell(pos, monster.speed.x < 0 || monster.speed.z < 0);

            monster.transform.position = cellsParent.position + new Vector3(cell_corrected.x, 0, cell_corrected.y);
            monster.speed = Vector3.zero;
            monster.state = Monster.State.WaitingForTurn;
            monster.anim.Play("BuildingHit");

            // Trees get no broken texture and no hit effect.
            if (!cell.IsTree)
            {
                SetBrokenTexture(cell);
                SpawnBuildingHitEff(cell);
            }

            // Hitting a wall at x of 89 or more shows the closing window; confirming it reloads
            // the scene.
            if (cell.x >= 89)
            {
                monster.state = Monster.State.UI_Info_4;
                ShowInfoWindow("Thank you for playing!", "");
            }
        }

        // The car on the cell ahead is swapped for its broken model, and its bang effect is
        // destroyed after 5 seconds. Clearing cell.car makes this happen only once.
        if (cell.type == Cell.Type.Road && cell.car != null)
        {
            PlaySound("carDestroy", true);

            cell.car.bangEffects.SetActive(true);
            cell.car.car.SetActive(false);
            cell.car.brokenCar.SetActive(true);

            GameObject eff = cell.car.bangEffects;
            Schedule.Action(() => Destroy(eff), 5);

            cell.car = null;
        }

        // The step per frame is capped at one unit, the size of a cell, so no cell is skipped. For
        // example, speed 20 in a 0.1-second frame gives 2, which is clamped to 1.
        if (monster.state == Monster.State.Running)
        {
            Vector3 spd = monster.speed * Time.deltaTime;
            if (spd.magnitude > 1)
                spd = spd.normalized;

            monster.transform.position += spd;
        }
    }

    /// <summary>
    /// For each material on child "b", swaps in the first broken texture whose name contains the
    /// current texture name, ignoring case.
    /// </summary>
    private void SetBrokenTexture(Cell cell)
    {
        Renderer rend = cell.visual.FindChild("b").GetComponent<Renderer>();

        for (int i = 0; i < rend.materials.Length; i++)
        {
            Texture2D brokenTex = brokenBuildingsTextures.FirstOrDefault(a => a.name.ToLower().Contains(rend.materials[i].mainTexture.name.ToLower()));
            if (brokenTex != null)
            {
                rend.materials[i].mainTexture = brokenTex;
            }
        }
    }

    /// <summary>
    /// Shows a pooled hit effect at the building, taking its height from the prefab and returning
    /// it to the pool after 2 seconds.
    /// </summary>
    private void SpawnBuildingHitEff(Cell building)
    {
        GameObject eff = pool.GetInstance(prefab_buildingHit_eff);
        Schedule.Action(() => pool.ReturnInstance(eff), 2);
        ParticleSystem ps = eff.GetComponent<ParticleSystem>();
        ps.Clear();
        ps.time = 0;

        Vector3 buildingPos = building.visual.position;
        buildingPos.y = prefab_buildingHit_eff.transform.localPosition.y;
        eff.transform.position = buildingPos;

        float yRot = 0;
        // Later checks override earlier ones, so the x offset wins over y. A building on +x and +y
        // gives 3 (270°); one on -y in the same column keeps 0.
        if (building.y > monster.curCell.y)
        {
            yRot = 2;
        }
        if (building.x > monster.curCell.x)
        {
            yRot = 3;
        }
        if (building.x < monster.curCell.x)
        {
            yRot = 1;
        }

        Vector3 rot = eff.transform.localRotation.eulerAngles;
        rot.y = 90 * yRot;

        eff.transform.localRotation = Quaternion.Euler(rot);
    }

    /// <summary>
    /// The rotation is read before the type is changed to Road, because Cell.GetRotation takes the
    /// type as input.
    /// </summary>
    private void DestroyStaticEnemy(Cell cell)
    {
        PlaySound("oy", true);
        Destroy(monster.curCell.visual.gameObject);
        GameObject inst = Instantiate(prefab_destroyedEnemy);
        inst.transform.position = cellsParent.position + new Vector3(cell.x, 0, cell.y);
        inst.transform.rotation = Quaternion.Euler(Cell.GetRotation(cell.type, cell.additionalInfo));
        cell.type = Cell.Type.Road;
        cell.additionalInfo = 0;
        cell.visual = inst.transform;
    }

    #region events

    /// <summary>
    /// A single hit always flashes the monster's laser effect; reaching zero or fewer lives ends
    /// the game.
    /// </summary>
    public void DecreaseLives()
    {
        PlaySound("lzr", true);
        livesCount--;

        monster.tankLaserExplosion.gameObject.SetActive(true);

        if (livesCount <= 0)
        {
            monster.state = Monster.State.GameOver;
            monster.speed = Vector3.zero;
            ShowInfoWindow("You are dead!", "");
        }

        UpdateUILives();
    }

    public void IncreaseLives()
    {
        // Clamped at DefaultLivesCount, so with 5 lives a heal keeps the count at 5.
        livesCount = Mathf.Min(livesCount + 1, DefaultLivesCount);
        PlaySound("heal", true);
        UpdateUILives();
    }

    /// <summary>
    /// Turns on the first livesCount sprites and turns off the rest; needs ui_lives to hold at
    /// least livesCount entries.
    /// </summary>
    private void UpdateUILives()
    {
        for (int i = 0; i < livesCount; i++)
        {
            ui_lives[i].gameObject.SetActive(true);
        }

        for (int i = livesCount; i < ui_lives.Count; i++)
        {
            ui_lives[i].gameObject.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Compares the click with the monster's screen position and maps each screen quadrant to one
    /// grid direction. Upper-right gives +x (yaw 90), lower-left -x (270), lower-right -z (180) and
    /// upper-left +z (0).
    /// </summary>
    private void CheckUserInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector2 clickPoint = Input.mousePosition;
            Vector2 playerPosition = new Vector2(monster.cam.cam.WorldToScreenPoint(monster.transform.position).x
                                                , monster.cam.cam.WorldToScreenPoint(monster.transform.position).y);

            Vector2 clickNormal = clickPoint - playerPosition;

            Dictionary<KeyValuePair<int, int>, Cell> availableCells = new Dictionary<KeyValuePair<int, int>, Cell>();
            List<KeyValuePair<int, int>> direction = new List<KeyValuePair<int, int>>()
            {
                new KeyValuePair<int, int>(0, 1),
                new KeyValuePair<int, int>(0, -1),
                new KeyValuePair<int, int>(1, 0),
                new KeyValuePair<int, int>(-1, 0)
            };

            foreach (var dir in direction)
            {
                // Reads the four neighbours along the grid axes directly by index.
                Cell nearCell = city.cells[monster.curCell.x + dir.Key][monster.curCell.y + dir.Value];
                if (nearCell.IsWalkable)
                    availableCells.Add(dir, nearCell);
            }

            if (clickNormal.x > 0 && clickNormal.y > 0)
            {
                // Movement starts only if the matching neighbour is walkable; otherwise the click
                // does nothing.
                if (availableCells.Keys.Any(a => a.Key > 0))
                {
                    monster.speed.x = startMonsterSpeed;
                    monster.transform.rotation = Quaternion.Euler(0, 90, 0);
                }
            }
            else
            if (clickNormal.x < 0 && clickNormal.y < 0)
            {
                if (availableCells.Keys.Any(a => a.Key < 0))
                {
                    monster.speed.x = -startMonsterSpeed;
                    monster.transform.rotation = Quaternion.Euler(0, 270, 0);
                }
            }
            else
            if (clickNormal.x > 0 && clickNormal.y < 0)
            {
                if (availableCells.Keys.Any(a => a.Value < 0))
                {
                    monster.speed.z = -startMonsterSpeed;
                    monster.transform.rotation = Quaternion.Euler(0, 180, 0);
                }
            }
            else
            if (clickNormal.x < 0 && clickNormal.y > 0)
            {
                if (availableCells.Keys.Any(a => a.Value > 0))
                {
                    monster.speed.z = startMonsterSpeed;
                    monster.transform.rotation = Quaternion.Euler(0, 0, 0);
                }
            }

            // Only a click that set a speed starts running; a click exactly on a screen axis
            // matches no quadrant.
            if (monster.speed.magnitude > 0)
            {
                monster.state = Monster.State.Running;
                monster.anim.Play("Run");
            }
        }
    }

    /// <summary>
    /// Prefers an idle source holding the clip, so several sources with the same clip can overlap.
    /// With force set and none idle, it restarts the first source holding that clip.
    /// </summary>
    private void PlaySound(string name, bool force)
    {
        AudioSource audioSource = audioSources.FirstOrDefault(a => a.clip.name == name && !a.isPlaying);
        if (audioSource == null && force)
        {
            audioSource = audioSources.FirstOrDefault(a => a.clip.name == name);
            audioSource.Stop();
        }
        if (audioSource != null)
            audioSource.Play();
    }

    /// <summary>
    /// Stops the first source holding the clip, and only if it is playing.
    /// </summary>
    private void StopSound(string name)
    {
        AudioSource audioSource = audioSources.FirstOrDefault(a => a.clip.name == name);
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Drops pending Schedule.Action callbacks, which capture this controller's pool and scene
    /// objects, then clears the static reference.
    /// </summary>
    void OnDestroy()
    {
        if (ScheduleHelper.IsAlive())
        {
            ScheduleHelper.Instance.ClearTaskList();
        }
        runtime = null;
    }

    /// <summary>
    /// Each UI_Info_1..3 branch sets WaitingForTurn, which no later check matches, so only one
    /// branch acts per click. UI_Info_4 and GameOver reload the scene, which reruns Awake and
    /// resets lives and timers.
    /// </summary>
    public void ConfirmButtonClicked()
    {
        if (monster.state == Monster.State.UI_Info_1)
        {
            HideAllWindows();
            monster.state = Monster.State.WaitingForTurn;
        }

        if (monster.state == Monster.State.UI_Info_2)
        {
            HideAllWindows();
            monster.state = Monster.State.WaitingForTurn;
        }

        if (monster.state == Monster.State.UI_Info_3)
        {
            HideAllWindows();
            monster.state = Monster.State.WaitingForTurn;
        }

        if (monster.state == Monster.State.UI_Info_4)
        {
            Application.LoadLevel(Application.loadedLevel);
        }

        if (monster.state == Monster.State.GameOver)
        {
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    private void HideAllWindows()
    {
        InfoWindow.SetActive(false);
    }

    /// <summary>
    /// Fills both labels before showing the window; callers set the matching monster state
    /// themselves.
    /// </summary>
    private void ShowInfoWindow(string title, string text)
    {
        lbl_info_title.text = title;
        lbl_info_text.text = text;
        InfoWindow.SetActive(true);
    }
}

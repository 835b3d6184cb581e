// The host's scene builders: each makes a scene of the game from blank placeholder objects, with
// no art, holding only the components and children that the game's code looks up, as the Unity
// scenes and prefabs would.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Host.Start registers these builders as scenes 0, 1 and 2. Engine.Load calls a builder while
/// building is set, so no Awake runs until the builder returns and every field it assigns is
/// already in place when the game wakes.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Scene 0, whose Temp behaviour loads Main.
    /// </summary>
    public static void BuildTemp()
    {
        new GameObject("Temp").AddComponent<Temp>();
    }

    /// <summary>
    /// Scene 1: the GameController with its prefabs and UI, and a helicopter.
    /// </summary>
    public static void BuildMain()
    {
        GameController game = new GameObject("GameController").AddComponent<GameController>();
        // The level file is read again each time Main is built, so edits saved by the editor show
        // up on the next load.
        game.level = new TextAsset(File.ReadAllText(GameController.filename));
        game.buildingsRoofsColors = new List<Color> { new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.8f), new Color(0.9f, 0.8f, 0.3f) };
        Texture2D walls = new Texture2D { name = "Building" };
        Texture2D glass = new Texture2D { name = "Glass" };
        game.brokenBuildingsTextures = new List<Texture2D> { new Texture2D { name = "Building_broken" }, new Texture2D { name = "Glass_broken" } };

        // Engine.Asset objects get no messages, so the behaviours added to prefabs below, such as
        // Rocket or LookAtMonsterCamera, only run on copies placed in the scene.
        game.prefab_road = Engine.Asset("Road");
        game.prefab_square = Engine.Asset("Square");
        AddRenderer(game.prefab_square, new Material { name = "Square" });
        game.prefabs_buildings = new List<GameObject> { Building("Building0", walls), Building("Building1", walls) };
        game.prefabs_trees = new List<GameObject> { Engine.Asset("Tree") };
        game.prefab_glassBuilding = Engine.Asset("GlassBuilding");
        // The pane is named "b" like the building body that Building makes.
        GameObject pane = Child(game.prefab_glassBuilding, "b");
        AddRenderer(pane, new Material { name = "Glass", mainTexture = glass });
        // Break is the pane animation's only clip, so AddClip makes it the default.
        AddClip(pane.AddComponent<Animation>(), "Break", 0.5f, false);
        game.prefab_glassBuilding_destroy = Effect("GlassBreak");
        game.prefab_glassBuilding_destroyed = Engine.Asset("GlassDebris");
        game.prefab_buildingHit_eff = Effect("BuildingHit");
        // This offset is set on the prefab root, 0.5 above its origin.
        game.prefab_buildingHit_eff.transform.localPosition = new Vector3(0, 0.5f, 0);
        game.prefab_staticEnemy = Enemy();
        game.prefab_destroyedEnemy = Engine.Asset("DestroyedEnemy");
        game.prefab_heal = Engine.Asset("Heal");
        game.prefab_heal.AddComponent<LookAtMonsterCamera>();
        game.prefab_egg = Engine.Asset("Egg");
        game.prefab_egg.AddComponent<LookAtMonsterCamera>();
        game.prefab_rocket = Engine.Asset("Rocket");
        game.prefab_rocket.AddComponent<Rocket>().time = 0.5f;
        game.prefabs_cars = new List<GameObject> { Car("Car0"), Car("Car1") };
        game.prefab_monster = Monster();

        // InfoWindow is a scene object, not a prefab, and starts hidden. Host's ok command and
        // Status both test its activeSelf.
        game.InfoWindow = new GameObject("InfoWindow");
        game.lbl_info_title = Child(game.InfoWindow, "title").AddComponent<UILabel>();
        game.lbl_info_text = Child(game.InfoWindow, "text").AddComponent<UILabel>();
        game.InfoWindow.SetActive(false);
        game.ui_lives = new List<UISprite>();
        // There is one sprite per default life. Status counts the active sprites as the lives
        // shown.
        for (int i = 0; i < GameController.DefaultLivesCount; i++)
        {
            game.ui_lives.Add(new GameObject("life" + i).AddComponent<UISprite>());
        }
        // UIProgressBar starts at value 1, which Status prints as "rocket 1.00".
        game.ui_rocketProgress = new GameObject("RocketBar").AddComponent<UIProgressBar>();

        Helicopter helicopter = new GameObject("Helicopter").AddComponent<Helicopter>();
        helicopter.transform.position = new Vector3(-3, 3, 2);
        helicopter.speed = 2;
        helicopter.minDistance = 2;
    }

    /// <summary>
    /// Scene 2: the editor's camera, looking straight down over cell (5,2), so that a cell is 60
    /// pixels and the screen's centre is that cell.
    /// </summary>
    public static void BuildEditor()
    {
        // The same level file as Main is parsed as a City, indexed cells[x][y]. The outer count is
        // the width in x, and cells[0].Count is the height in y.
        City city = JsonReader.Deserialize<City>(File.ReadAllText(GameController.filename));
        GameObject camera = new GameObject("EditorCamera");
        // Euler(90,0,0) turns local +z to world -y and local +y to world +z, so screen up is +z.
        camera.transform.position = new Vector3(5, 10, 2);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        Camera cam = camera.AddComponent<Camera>();
        cam.orthographic = true;
        // With a half height of 5 units over 300 pixels, one unit is 60 pixels. For example, a
        // click at (400,360) gives viewport y 0.6 and local y (0.6-0.5)*2*5 = 1, which is world z
        // 3, so cell (5,3).
        cam.orthographicSize = 5;
        Edt_Controller editor = camera.AddComponent<Edt_Controller>();
        editor.prefab_cell = Engine.Asset("Cell");
        // Edt_Cell makes each copied cell clickable through Engine.Pick. Host reads the clicked
        // cell's Renderer material name.
        editor.prefab_cell.AddComponent<Edt_Cell>();
        // The renderer starts with no materials.
        AddRenderer(editor.prefab_cell);
        string[] names = { "Road", "Square", "Egg", "StartCell", "Heal", "Building0", "Building1", "Building2", "GlassBuilding", "Enemy" };
        editor.materials = names.Select(n => new Material { name = n }).ToList();
        // This material stands apart from the named brush list above.
        editor.undefMat = new Material { name = "#undef" };
        editor.citySize = new Vector2(city.cells.Count, city.cells[0].Count);
    }

    /// <summary>
    /// A child is no scene root: Engine.Load wakes it through its parent, and Engine.Destroy
    /// removes it with the parent.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static MeshRenderer AddRenderer(GameObject go, params Material[] materials)
    {
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = materials;
        return renderer;
    }

    /// <summary>
    /// Adds a clip; the first one is the default that Play() plays.
    /// </summary>
    private static AnimationClip AddClip(Animation animation, string name, float length, bool loop)
    {
        AnimationClip clip = new AnimationClip { name = name, length = length, isLooping = loop };
        animation.AddClip(clip, name);
        // Only the first clip added becomes the default. Later calls leave animation.clip alone.
        if (animation.clip == null)
        {
            animation.clip = clip;
        }
        return clip;
    }

    private static GameObject Effect(string name)
    {
        GameObject effect = Engine.Asset(name);
        effect.AddComponent<ParticleSystem>();
        return effect;
    }

    /// <summary>
    /// Child 0 "b" holds the walls and the roof; "floor" is cropped by the neighbours.
    /// </summary>
    private static GameObject Building(string name, Texture2D walls)
    {
        GameObject building = Engine.Asset(name);
        // The roof material comes first and the walls second, and both use the walls texture.
        AddRenderer(Child(building, "b"), new Material { name = "Pattern_roof_1", mainTexture = walls }, new Material { name = "Walls", mainTexture = walls });
        AddRenderer(Child(building, "floor"), new Material { name = "Floor" });
        return building;
    }

    /// <summary>
    /// The car starts intact, with the bang and the broken model hidden until they are switched on.
    /// </summary>
    private static GameObject Car(string name)
    {
        GameObject car = Engine.Asset(name);
        Car parts = car.AddComponent<Car>();
        parts.bangEffects = Child(car, "bang");
        parts.bangEffects.SetActive(false);
        parts.car = Child(car, "car");
        parts.brokenCar = Child(car, "broken");
        parts.brokenCar.SetActive(false);
        return car;
    }

    private static GameObject Enemy()
    {
        GameObject enemy = Engine.Asset("StaticEnemy");
        StaticEnemy parts = enemy.AddComponent<StaticEnemy>();
        GameObject shot = Child(enemy, "shot");
        // The shot line is hidden, and its LineRenderer and ShotLine clip sit on the same hidden
        // child.
        shot.SetActive(false);
        parts.shot_visual = shot.AddComponent<LineRenderer>();
        parts.shot_visual_anim = shot.AddComponent<Animation>();
        AddClip(parts.shot_visual_anim, "ShotLine", 0.3f, false);
        parts.model = Child(enemy, "model").transform;
        // The Shot clip plays on the model child, apart from the shot line's animation.
        parts.modelAnim = parts.model.gameObject.AddComponent<Animation>();
        AddClip(parts.modelAnim, "Shot", 0.5f, false);
        return enemy;
    }

    /// <summary>
    /// The monster with its model, its camera looking at it from behind and above (so that +x is
    /// up-right on the screen and +z up-left), its effects and its sounds.
    /// </summary>
    private static GameObject Monster()
    {
        GameObject root = Engine.Asset("Monster");
        Monster monster = root.AddComponent<Monster>();
        GameObject model = Child(root, "model");
        monster.anim = model.AddComponent<Animation>();
        AddClip(monster.anim, "Idle", 1, true);
        AddClip(monster.anim, "Run", 0.5f, true);
        // The event sits at time 1, the clip's full length, so it fires when the hit finishes. Its
        // handler sits on the model object that holds the Animation, and it carries the monster
        // reference.
        AddClip(monster.anim, "BuildingHit", 1, false).AddEvent(new AnimationEvent { functionName = "BuildingHitFinished", time = 1 });
        model.AddComponent<MonsterAnimEventsHandler>().monster = monster;

        GameObject camera = Child(root, "Camera");
        // The horizontal offset is sqrt(5*5+5*5) = 7.07, equal to the height, so a 45 degree pitch
        // and a 45 degree yaw give a forward of (0.5,-0.707,0.5). Ten units along it reach the
        // root at (0,0,0).
        camera.transform.localPosition = new Vector3(-5, 7.07f, -5);
        camera.transform.localRotation = Quaternion.Euler(45, 45, 0);
        monster.cam = camera.AddComponent<CameraController>();
        monster.cam.cam = camera.AddComponent<Camera>();

        GameObject laser = Child(root, "laser");
        // The laser quad starts hidden and has three frames to cycle through.
        laser.SetActive(false);
        monster.tankLaserExplosion = laser.AddComponent<QuadAnim>();
        monster.tankLaserExplosion.quadRenderer = AddRenderer(laser, new Material { name = "Laser" });
        monster.tankLaserExplosion.textures = new List<Texture2D> { new Texture2D { name = "Laser0" }, new Texture2D { name = "Laser1" }, new Texture2D { name = "Laser2" } };
        monster.rocketExplosion = Child(root, "explosion");
        Child(monster.rocketExplosion, "fire").SetActive(false);
        // Both the explosion and its fire child start hidden.
        monster.rocketExplosion.SetActive(false);
        monster.egg = Engine.Asset("MonsterEgg");

        monster.audioSources = new List<AudioSource>();
        // There are seven sources, one per sound, each with a one-second clip. audioSources keeps
        // this order.
        foreach (string sound in new string[] { "boom", "svist", "udar", "carDestroy", "oy", "lzr", "heal" })
        {
            AudioSource source = root.AddComponent<AudioSource>();
            source.clip = new AudioClip { name = sound, length = 1 };
            monster.audioSources.Add(source);
        }
        return root;
    }
}

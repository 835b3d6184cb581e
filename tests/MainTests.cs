/*
 * Plays the main game through host commands and checks the monster, the city, cars, enemies, the
 * helicopter, the rocket countdown and the windows shown in the status line. Clicks choose the
 * monster's run direction by screen quadrant, and waits advance game time. Most tests rely on an
 * exact chain of clicks and waits on the shipped level, so changing its layout or any timing
 * shifts the cells and states they expect. Later steps depend on earlier ones: the glass can only
 * be crossed once the first egg has brought the skill.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MainTests : GameTest
{
    /// <summary>
    /// Lays the first egg, takes the glass skill and stands at (9,2), before the glass.
    /// </summary>
    private static void ToTheGlassWithTheSkill()
    {
        // The first ok closes the opening window; the second closes the window that follows the
        // egg and announces the glass skill.
        Play("ok", "click 600 450", "wait 3", "click 600 150", "wait 4", "ok", "click 200 450", "wait 2");
    }

    [Fact]
    public void StartBuildsTheCityAndWaitsOnTheFirstWindow()
    {
        string status = Play("wait 2");

        // The status line gives position, open window id, lives, rocket fraction and the window
        // text.
        Assert.Contains("monster (1,2) UI_Info_1, lives 5, rocket 1.00, window: Dear Momster,", status);
        Assert.Equal(1, Monster.transform.position.x);
        Assert.Equal(2, Monster.transform.position.z);
        Material floor = CellAt(1, 1).visual.FindChild("floor").GetComponent<Renderer>().material;
        Assert.Equal(0.14f, floor.mainTextureOffset.x);
        Assert.Equal(0.07f, floor.mainTextureOffset.y);
        Assert.Equal(0.93f, floor.mainTextureScale.y);
        Assert.Contains(CellAt(1, 1).visual.GetChild(0).GetComponent<Renderer>().materials[0].color, Game.buildingsRoofsColors);
        Assert.Equal(0.72f, Named("Square_40_1")[0].GetComponent<Renderer>().material.mainTextureScale.x);
        Assert.NotNull(CellAt(10, 2).visual.FindChild("b"));
        // At least one tree must have a yaw above half a degree, so trees are expected to be
        // rotated.
        Assert.Contains(Game.city.cells.SelectMany(c => c), c => c.IsTree && c.visual.localRotation.eulerAngles.y > 0.5f);
        Assert.Equal(270, CellAt(20, 2).visual.rotation.eulerAngles.y, 3);
        Assert.Equal(45, CellAt(25, 2).bonus.rotation.eulerAngles.y, 3);
        List<Cell> withCars = Game.city.cells.SelectMany(c => c).Where(c => c.car != null).ToList();
        Assert.Contains(CellAt(61, 2), withCars);
        foreach (Cell cell in withCars)
        {
            // The car's yaw becomes a grid step, with sin giving dx and cos giving dy: yaw 90
            // gives (1,0) and yaw 0 gives (0,1). The cell in that direction must be a building or
            // a square.
            float yaw = cell.car.transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
            int dx = Mathf.RoundToInt((float)System.Math.Sin(yaw));
            int dy = Mathf.RoundToInt((float)System.Math.Cos(yaw));
            Assert.True(Game.NeighborIsBuilding(cell, dx, dy) || Game.NeighborIsSquare(cell, dx, dy));
        }
    }

    [Fact]
    public void ClickRunsTheMonsterByScreenQuadrantAndTheCameraFollows()
    {
        Play("ok", "click 600 450", "wait 0.5");

        Assert.Equal(Monster.State.Running, Monster.state);
        Assert.True(Monster.speed.x > GameController.startMonsterSpeed);
        Assert.True(Monster.curCell.x > 2);
        // While running, the camera keeps the offset deltaPos from the monster in x and z.
        Vector3 offset = Monster.cam.transform.position - Monster.transform.position;
        Assert.Equal(Monster.cam.deltaPos.x, offset.x, 3);
        Assert.Equal(Monster.cam.deltaPos.z, offset.z, 3);

        Play("wait 3", "click 200 450", "wait 0.5");

        Assert.Equal(Monster.State.WaitingForTurn, Monster.state);
        Assert.Equal(9, Monster.curCell.x);
        Assert.Equal(2, Monster.curCell.y);

        // Fixing the camera angle makes the monster's screen point predictable; a click 100 pixels
        // left of it and 20 lower must start a run toward -x.
        Monster.cam.transform.rotation = Quaternion.Euler(50, 45, 0);
        Vector3 seen = Monster.cam.cam.WorldToScreenPoint(Monster.transform.position);
        Play("click " + Mathf.RoundToInt(seen.x - 100) + " " + Mathf.RoundToInt(seen.y - 20), "wait 0.1");

        Assert.True(Monster.speed.x < 0);
    }

    [Fact]
    public void WallHitStopsCracksShakesAndTurnsTheMonsterRound()
    {
        Play("ok", "click 600 450");
        // Polls in 0.1 s steps until the run ends, so the test does not depend on the exact
        // arrival time.
        while (Monster.state == Monster.State.Running)
        {
            Play("wait 0.1");
        }

        Assert.Contains("sound: udar", output.ToString());
        Assert.Equal(Monster.State.WaitingForTurn, Monster.state);
        Assert.Equal(9, Monster.transform.position.x);
        // A gap beyond deltaPos shows that the camera is shaking.
        Assert.True((Monster.cam.transform.position - Monster.transform.position - Monster.cam.deltaPos).magnitude > 0);
        Assert.Equal("Glass_broken", Texture(CellAt(10, 2)));
        // Single also requires exactly one active hit effect; it must sit at the struck glass, x
        // 10, and face 270.
        GameObject hit = Named("BuildingHit(Clone)").Single();
        Assert.Equal(10, hit.transform.position.x);
        Assert.Equal(270, hit.transform.rotation.eulerAngles.y, 3);

        Play("wait 1.5");

        Assert.Equal(270, Monster.transform.rotation.eulerAngles.y, 3);
        Assert.True(Monster.anim["Idle"].playing);
    }

    [Fact]
    public void RunningOverACarBreaksIt()
    {
        // Restarts until a car stands on row 2 at some x from 2 to 8, the stretch of the first
        // run; cars differ between starts.
        while (!Enumerable.Range(2, 7).Any(x => CellAt(x, 2).car != null))
        {
            Host.Start(assets);
        }
        List<Car> cars = Enumerable.Range(2, 7).Select(x => CellAt(x, 2).car).Where(c => c != null).ToList();

        Play("ok", "click 600 450", "wait 3");

        Assert.Contains("sound: carDestroy", output.ToString());
        Assert.All(cars, car => Assert.False(car.car.activeSelf));
        Assert.All(cars, car => Assert.True(car.brokenCar.activeSelf));
        Assert.All(cars, car => Assert.True(car.bangEffects.activeSelf));
        // Broken cars are unlinked from their cells.
        Assert.True(Enumerable.Range(2, 7).All(x => CellAt(x, 2).car == null));

        Play("wait 3");

        // Within three more seconds the bang effects are destroyed, which Unity's overloaded ==
        // reports as null.
        Assert.All(cars, car => Assert.True(car.bangEffects == null));
    }

    [Fact]
    public void EggLaysTheMonsterDownUnderTheRocketAndBringsTheGlassSkill()
    {
        // The rocket strikes while the monster lies on the egg: the monster is inactive in Dying,
        // the egg is at (9,1), svist plays before boom, the building at (6,0) breaks and the one
        // at (5,1) does not.
        Play("ok", "click 600 450", "wait 3", "click 600 150", "wait 1");

        Assert.Equal(Monster.State.Dying, Monster.state);
        Assert.False(Monster.gameObject.activeSelf);
        Assert.Equal(9, Game.newEgg.transform.position.x);
        Assert.Equal(1, Game.newEgg.transform.position.z);
        string said = output.ToString();
        Assert.True(said.IndexOf("sound: svist") < said.IndexOf("sound: boom"));
        Assert.Equal("Building_broken", Texture(CellAt(6, 0)));
        Assert.Equal("Building", Texture(CellAt(5, 1)));

        // After 2.5 more seconds the second window opens, the egg is gone and rocketTime is set to
        // rocketDelay_2; ok then resumes with the rocket at 1.00.
        string status = Play("wait 2.5");

        Assert.Contains("UI_Info_2, lives 5", status);
        Assert.Contains("Now you can run through the glass-looking buildings.", status);
        Assert.True(Monster.gameObject.activeSelf);
        Assert.True(Game.newEgg == null);
        Assert.Equal(GameController.rocketDelay_2, Game.rocketTime);
        Assert.Contains("WaitingForTurn, lives 5, rocket 1.00", Play("ok"));
    }

    [Fact]
    public void GlassBreaksUnderTheMonsterWithTheSkill()
    {
        ToTheGlassWithTheSkill();
        // With the skill, running into (10,2) turns it into road at once, removes the b child and
        // plays Break; the debris appears only later, by 0.5 s.
        Play("click 600 450", "wait 0.1");
        Cell glass = CellAt(10, 2);

        Assert.Equal(Cell.Type.Road, glass.type);
        Assert.Null(glass.visual.FindChild("b"));
        Assert.True(glass.visual.FindChild("destroyed").GetComponent<Animation>()["Break"].playing);
        Assert.Single(Named("GlassBreak(Clone)"));
        Assert.Null(glass.visual.FindChild("GlassDebris(Clone)"));

        Play("wait 0.5");

        Assert.NotNull(glass.visual.FindChild("GlassDebris(Clone)"));
    }

    [Fact]
    public void RocketFallsWhenTheCountdownRunsOut()
    {
        // After 59 s the rocket fraction reads 0.02; two seconds later it is -0.02, the rocket has
        // fallen and the game is over.
        string status = Play("ok", "wait 59");

        Assert.Contains("rocket 0.02", status);

        status = Play("wait 2");

        string said = output.ToString();
        Assert.True(said.IndexOf("sound: svist") < said.IndexOf("sound: boom"));
        Assert.Contains("GameOver, lives 5, rocket -0.02, window: You are dead!", status);
        Assert.Single(Named("explosion(Clone)"));
    }

    [Fact]
    public void StaticEnemyShootsTheMonsterInSightAndIsDestroyedByIt()
    {
        ToTheGlassWithTheSkill();
        StaticEnemy enemy = CellAt(20, 2).visual.GetComponent<StaticEnemy>();

        // Running toward the enemy at (20,2), the monster is shot within 0.9 s and loses a life;
        // the laser line ends at x 16.
        string status = Play("click 600 450", "wait 0.9");

        Assert.Contains("Running, lives 4", status);
        Assert.Contains("sound: lzr", output.ToString());
        Assert.True(enemy.shot_visual.gameObject.activeSelf);
        Assert.Equal(16, enemy.shot_visual.positions.Last().x);
        Assert.NotNull(Monster.tankLaserExplosion.GetComponent<Renderer>().material.mainTexture);

        // Running on destroys the enemy, whose visual becomes DestroyedEnemy, and takes the heal
        // bonus at (25,2), which brings lives back to 5 and leaves that cell as road.
        status = Play("wait 3");

        Assert.Contains("monster (29,2) WaitingForTurn, lives 5", status);
        Assert.Contains("sound: oy", output.ToString());
        Assert.True(enemy == null);
        Assert.Equal("DestroyedEnemy(Clone)", CellAt(20, 2).visual.name);
        Assert.True(CellAt(25, 2).bonus == null);
        Assert.Equal(Cell.Type.Road, CellAt(25, 2).type);
    }

    [Fact]
    public void LivesGoWithTheKeysUpToFiveAndDownToDeath()
    {
        Play("ok");

        Assert.Contains("lives 4", Play("key D"));
        Assert.Contains("lives 5", Play("key I"));
        Assert.Contains("lives 5", Play("key I"));
        Assert.Contains("sound: heal", output.ToString());
        Play("key D", "key D", "key D", "key D");
        Assert.Contains("GameOver, lives 0, rocket 1.00, window: You are dead!", Play("key D"));

        GameController dead = Game;
        // ok on the game-over window starts a new game with a new GameController.
        string status = Play("ok");

        Assert.NotSame(dead, Game);
        Assert.Contains("UI_Info_1, lives 5", status);
    }

    [Fact]
    public void KeyRReloadsMain()
    {
        Play("ok", "key D");
        GameController first = Game;

        // After R the old controller compares equal to null as a destroyed Unity object; in the
        // new game one ok closes the first window and the next finds none open.
        string status = Play("key R");

        Assert.True(first == null);
        Assert.Contains("monster (1,2) UI_Info_1, lives 5", status);
        Assert.Equal("no window is open", Play("ok", "ok"));
    }

    [Fact]
    public void FullPlayEndsWithTheThankYouAndReloads()
    {
        string status = Play("ok", "click 600 450", "wait 3", "click 600 150", "wait 5", "ok", "wait 5",
            "click 200 450", "wait 2", "click 600 450", "wait 4", "click 200 450", "wait 5");

        Assert.Contains("monster (29,3) UI_Info_3", status);
        Assert.Contains("Destroy the choppers.", status);
        Assert.Equal(GameController.rocketDelay_3, Game.rocketTime);
        Play("ok");
        // Captures the cars on row 2 from x 48 to 88 before the final run, which must break every
        // one of them.
        List<Car> cars = Enumerable.Range(48, 41).Select(x => CellAt(x, 2).car).Where(c => c != null).ToList();
        Assert.Contains("monster (34,2) WaitingForTurn", Play("click 600 450", "wait 3", "click 600 150", "wait 3"));

        status = Play("click 600 450", "wait 6");

        Assert.Contains("monster (88,2) UI_Info_4, lives 5", status);
        Assert.Contains("Thank you for playing!", status);
        Assert.NotEmpty(cars);
        Assert.All(cars, car => Assert.True(car.brokenCar.activeSelf));
        GameController ended = Game;
        // ok on the closing window reloads to the first window with a new controller.
        Assert.Contains("monster (1,2) UI_Info_1", Play("ok"));
        Assert.NotSame(ended, Game);
    }

    [Fact]
    public void HelicopterFollowsAtItsOwnHeightAndStopsWithinItsDistance()
    {
        Helicopter helicopter = Named("Helicopter")[0].GetComponent<Helicopter>();
        float height = helicopter.transform.position.y;

        // After 3 s the helicopter must still be at its starting height and stand between
        // minDistance minus one frame of travel and minDistance from the monster in the x-z plane.
        Play("wait 3");

        Vector3 gap = Monster.transform.position - helicopter.transform.position;
        Assert.Equal(height, helicopter.transform.position.y);
        Assert.InRange(new Vector2(gap.x, gap.z).magnitude, helicopter.minDistance - helicopter.speed * Time.deltaTime, helicopter.minDistance);

        // Lowered by 4 units, it is expected to pitch to 350 degrees.
        helicopter.transform.position -= new Vector3(0, 4, 0);
        Play("wait 0.1");

        Assert.Equal(350, helicopter.transform.rotation.eulerAngles.x, 3);
    }

    [Fact]
    public void MovingTowardMinusXEntersTheLowerCellAtOnceAndStopsOnTheLastFreeOne()
    {
        // From (9,2), running toward -x makes the current cell 8 within 0.1 s; the run then stops
        // at x 1.
        Play("ok", "click 600 450", "wait 3", "click 200 150", "wait 0.1");

        Assert.Equal(8, Monster.curCell.x);

        Play("wait 3");

        Assert.Equal(Monster.State.WaitingForTurn, Monster.state);
        Assert.Equal(1, Monster.transform.position.x);
    }

    [Fact]
    public void EnemySightIsBlockedByABuildingBetween()
    {
        Play("ok");
        // HandleMonsterArrived is called on (16,2) directly, without moving the monster: with a
        // building at (18,2) between it and the enemy at (20,2), no shot lands in 6 s; with road
        // there, a life is lost within 0.1 s.
        CellAt(18, 2).type = Cell.Type.Building;
        CellAt(16, 2).HandleMonsterArrived();

        Assert.Contains("lives 5", Play("wait 6"));

        CellAt(18, 2).type = Cell.Type.Road;
        CellAt(16, 2).HandleMonsterArrived();

        Assert.Contains("lives 4", Play("wait 0.1"));
    }
}

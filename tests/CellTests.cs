/*
 * Checks Cell against pairs of type and additionalInfo. It tests which kind each pair denotes, and
 * that glass buildings become walkable only once GameController.runtime.canDestroyGlassBuildings
 * is set, while static enemies and road cells are walkable and other buildings are not. It also
 * tests that only static enemies take a y rotation from their facing value.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CellTests
{
    private static Cell Make(Cell.Type type, int additionalInfo)
    {
        return new Cell { type = type, additionalInfo = additionalInfo };
    }

    [Fact]
    public void KindsComeFromTheEditorsPairs()
    {
        Assert.True(Make(Cell.Type.Road, 1).IsSquare);
        Assert.True(Make(Cell.Type.Road, 2).IsEgg);
        Assert.True(Cell.IsStartCell(Cell.Type.Road, 3));
        Assert.True(Make(Cell.Type.Road, 4).IsHeal);
        Assert.True(Make(Cell.Type.Building, 2).IsTree);
        Assert.True(Make(Cell.Type.Building, 3).IsGlassBuilding);
        Assert.False(Make(Cell.Type.Building, 1).IsSquare);
        Assert.False(Cell.IsStartCell(Cell.Type.Building, 3));
    }

    [Fact]
    public void GlassIsWalkableOnlyWithTheSkillAndEnemiesAlways()
    {
        GameObject holder = new GameObject("Game");
        holder.SetActive(false);
        // Walkability reads the skill flag through this static instance. The instance stays set
        // after the test, which is shared state that the assembly-wide attribute keeps from being
        // touched by tests running in parallel.
        GameController.runtime = holder.AddComponent<GameController>();
        Cell glass = Make(Cell.Type.Building, 3);

        Assert.False(glass.IsWalkable);
        Assert.False(Make(Cell.Type.Building, 0).IsWalkable);
        Assert.True(Make(Cell.Type.StaticEnemy, 2).IsWalkable);
        Assert.True(Make(Cell.Type.Road, 2).IsWalkable);
        GameController.runtime.canDestroyGlassBuildings = true;
        Assert.True(glass.IsWalkable);
        // Trees (Building, 2) stay blocked even with the skill; only glass (Building, 3) opens.
        Assert.False(Make(Cell.Type.Building, 2).IsWalkable);
    }

    [Fact]
    public void OnlyEnemiesTurnByTheirFacing()
    {
        Assert.Equal(270, Cell.GetRotation(Cell.Type.StaticEnemy, 3).y);
        Assert.Equal(90, Cell.GetRotation(Cell.Type.StaticEnemy, 1).y);
        // A building ignores its additionalInfo here, so 3 still gives 0 degrees rather than a
        // facing.
        Assert.Equal(0, Cell.GetRotation(Cell.Type.Building, 3).y);
    }
}

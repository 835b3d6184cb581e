using System;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// One cell of the city grid. The type and additionalInfo pairs are the editor's brushes.
/// </summary>
public class Cell
{
    public enum Type
    {
        Road,
        Building,
        StaticEnemy,
    }

    public int x;
    public int y;
    public Type type;
    public int additionalInfo;

    [JsonIgnore]
    public Transform visual;
    [JsonIgnore]
    public Transform bonus;
    [JsonIgnore]
    public Car car;

    public event Action<Cell> event_monsterArrived;
    public event Action<Cell> event_monsterGone;

    public bool IsSquare { get { return type == Type.Road && additionalInfo == 1; } }
    public bool IsEgg { get { return type == Type.Road && additionalInfo == 2; } }
    public bool IsHeal { get { return type == Type.Road && additionalInfo == 4; } }
    public bool IsTree { get { return type == Type.Building && additionalInfo == 2; } }
    public bool IsGlassBuilding { get { return type == Type.Building && additionalInfo == 3; } }

    /// <summary>
    /// Roads and static enemies can be entered; a glass building only once the glass skill is
    /// unlocked.
    /// </summary>
    public bool IsWalkable
    {
        get
        {
            if (type == Type.Building)
            {
                return IsGlassBuilding && GameController.runtime.canDestroyGlassBuildings;
            }
            return true;
        }
    }

    public static bool IsStartCell(Type type, int additionalInfo)
    {
        return type == Type.Road && additionalInfo == 3;
    }

    /// <summary>
    /// A static enemy turns 90 degrees per facing (0 faces +y, which is world +z); other cells are
    /// not turned.
    /// </summary>
    public static Vector3 GetRotation(Type type, int additionalInfo)
    {
        if (type == Type.StaticEnemy)
        {
            return new Vector3(0, 90 * additionalInfo, 0);
        }
        return Vector3.zero;
    }

    public void HandleMonsterArrived()
    {
        if (event_monsterArrived != null)
        {
            event_monsterArrived(this);
        }
    }

    public void HandleMonsterGone()
    {
        if (event_monsterGone != null)
        {
            event_monsterGone(this);
        }
    }
}

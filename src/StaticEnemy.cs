/*
 * Turret that fires along one grid line. Init collects the cells it covers and subscribes to each
 * cell's monster arrival and departure events, which set or clear monsterIsVisible. Update counts
 * the cooldown down only while the monster is Running or WaitingForTurn, and once it reaches zero
 * it fires as soon as the monster is visible. Shot draws a line to the monster's cell, plays the
 * animations, costs a life and restarts the cooldown. OnDestroy removes the subscriptions added in
 * Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StaticEnemy : MonoBehaviour
{
    /// <summary>
    /// Seconds between shots; it is also the starting cooldown, so the first shot comes no sooner
    /// than this.
    /// </summary>
    public static readonly float delay = 5;
    public static readonly int shotDistance = 4;

    public Cell cell;

    public List<Cell> targetCells;

    private bool monsterIsVisible;

    public LineRenderer shot_visual;
    public Animation shot_visual_anim;

    public Transform model;
    public Animation modelAnim;

    private float cooldown = delay;

    void Start()
    {
        Init();
    }

    void Init()
    {
        InitTargetCells();

        for (int i = 0; i < targetCells.Count; i++)
        {
            var cell = targetCells[i];
            // Arrival events fire only on later moves, so a monster already in the line at start
            // is checked here.
            if (cell.x == GameController.runtime.monster.curCell.x && cell.y == GameController.runtime.monster.curCell.y)
            {
                HandleMonsterIsVisible(cell);
            }
            cell.event_monsterArrived += HandleMonsterIsVisible;
            cell.event_monsterGone += HandleMonsterGone;
        }
    }

    /// <summary>
    /// additionalInfo picks the facing: 0 is +y, 1 is +x, 2 is -y, 3 is -x. The list runs from the
    /// enemy's own cell out to shotDistance cells, so 5 cells in all, fewer where the grid ends.
    /// </summary>
    private void InitTargetCells()
    {
        targetCells = new List<Cell>();
        int shiftX = 0;
        int shiftY = 0;

        if (cell.additionalInfo == 0)
        {
            shiftY = 1;
        }
        else if (cell.additionalInfo == 1)
        {
            shiftX = 1;
        }
        else if (cell.additionalInfo == 2)
        {
            shiftY = -1;
        }
        else if (cell.additionalInfo == 3)
        {
            shiftX = -1;
        }
        for (int i = 0; i < shotDistance + 1; i++)
        {
            var targetCell = GameController.runtime.GetNeighbor(cell, shiftX * i, shiftY * i);
            if (targetCell == null)
            {
                break;
            }
            targetCells.Add(targetCell);
        }
    }

    void HandleMonsterIsVisible(Cell cell)
    {
        // Walks the line from the turret outward up to the cell the monster entered; any
        // non-walkable, non-glass cell before it blocks sight, while glass buildings do not.
        var shouldBreak = false;
        foreach(var t in targetCells)
        {
            if (t == cell)
            {
                break;
            }
            if (!t.IsWalkable && !t.IsGlassBuilding)
            {
                shouldBreak = true;
                break;
            }
        }
        if (!shouldBreak)
        {
            monsterIsVisible = true;
        }
    }

    void HandleMonsterGone(Cell cell)
    {
        monsterIsVisible = false;
    }

    void Shot()
    {
        cooldown = delay;

        // Keeps line cells up to and including the monster's cell, or the whole line if the
        // monster is not on it.
        var shotCells = new List<Cell>();
        foreach (var cell in targetCells)
        {
            shotCells.Add(cell);
            if(cell.x == GameController.runtime.monster.curCell.x && cell.y == GameController.runtime.monster.curCell.y)
            {
                break;
            }
        }

        shot_visual.SetVertexCount(shotCells.Count);
        foreach (var cell in shotCells)
        {
            // shotCells is a prefix of targetCells, so a cell's index in targetCells is also its
            // vertex index.
            shot_visual.SetPosition(targetCells.IndexOf(cell), GameController.runtime.cellsParent.transform.position + new Vector3(cell.x, 0.5f, cell.y));
        }
        shot_visual.gameObject.SetActive(true);
        // Both animations are rewound so each shot plays from the start.
        shot_visual_anim[shot_visual_anim.clip.name].time = 0;
        shot_visual_anim.Sample();
        shot_visual_anim.Play();

        modelAnim["Shot"].time = 0;
        modelAnim.Sample();
        modelAnim.Play();

        GameController.runtime.DecreaseLives();
    }

    void Update()
    {
        if (GameController.runtime.monster.state == Monster.State.Running || GameController.runtime.monster.state == Monster.State.WaitingForTurn)
        {
            cooldown = Mathf.Max(cooldown - Time.deltaTime, 0);
            if (Mathf.Approximately(cooldown, 0) && monsterIsVisible)
            {
                Shot();
            }
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < targetCells.Count; i++)
        {
            var cell = targetCells[i];
            cell.event_monsterArrived -= HandleMonsterIsVisible;
            cell.event_monsterGone -= HandleMonsterGone;
        }
    }
}

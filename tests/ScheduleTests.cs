/*
 * Checks the Schedule timer and ObjectPool on the engine's frame loop alone, without starting a
 * game. Each test resets the engine before it schedules anything, then advances it frame by frame
 * with Engine.Step. Timings are judged against Time.realtimeSinceStartup, and an action may run up
 * to one frame after its timeout.
 */
using System;
using UnityEngine;
using Xunit;

public class ScheduleTests
{
    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Step();
        }
    }

    [Fact]
    public void ActionRunsOnceOnTheFirstFrameAtOrAfterItsTimeout()
    {
        Engine.Reset();
        int runs = 0;
        float ranAt = 0;
        Schedule.Action(() => { runs++; ranAt = Time.realtimeSinceStartup; }, 0.5f);

        // Thirty frames must pass the 0.5 s timeout; the action fires once, at most one frame
        // late.
        Frames(30);

        Assert.Equal(1, runs);
        Assert.InRange(ranAt, 0.5f, 0.5f + Time.deltaTime);
    }

    [Fact]
    public void ConditionPlanRunsWhenReadyAndIsDroppedAfterItsDeadline()
    {
        Engine.Reset();
        bool ready = false;
        int late = 0;
        int inTime = 0;
        // Both wait on ready. The first gives up at 0.5 s, which has passed after 30 frames, so it
        // never runs; the second, with 2 s, still runs once ready turns true.
        Schedule.Action(() => late++, () => ready, 0.5f);
        Schedule.Action(() => inTime++, () => ready, 2);

        Frames(30);
        ready = true;
        Frames(5);

        Assert.Equal(0, late);
        Assert.Equal(1, inTime);
    }

    [Fact]
    public void RemovedActionDoesNotRun()
    {
        Engine.Reset();
        int runs = 0;
        Action act = () => runs++;
        Schedule.Action(act, 0.5f);
        Frames(2);
        // Removing the same delegate instance after 2 frames, before the timeout, cancels it.
        Schedule.RemoveAction(act);

        Frames(30);

        Assert.Equal(0, runs);
    }

    [Fact]
    public void PoolHandsOutAReturnedInstanceAgain()
    {
        Engine.Reset();
        GameObject prefab = Engine.Asset("Effect");
        ObjectPool pool = new ObjectPool();
        GameObject first = pool.GetInstance(prefab);

        // With nothing returned, a second request makes a new object; a returned instance is
        // deactivated, then handed out again and reactivated.
        Assert.NotSame(first, pool.GetInstance(prefab));
        pool.ReturnInstance(first);
        Assert.False(first.activeSelf);
        Assert.Same(first, pool.GetInstance(prefab));
        Assert.True(first.activeSelf);
    }
}

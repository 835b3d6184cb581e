/*
 * Static shortcuts that pass actions, optional conditions, timeouts and removals to the single
 * ScheduleHelper from SingletonGameObject.
 */
using System;
using UnityEngine;

public static class Schedule
{
	public static void Action(Action act, float timeout)
	{
        SingletonGameObject<ScheduleHelper>.Instance.ScheduleAction(act, timeout);
	}

    public static void Action(Action act, Func<bool> condition, float timeout)
    {
        SingletonGameObject<ScheduleHelper>.Instance.ScheduleAction(act, condition, timeout);
    }

    public static void RemoveAction(Action act)
    {
        SingletonGameObject<ScheduleHelper>.Instance.RemoveAction(act);
    }
}

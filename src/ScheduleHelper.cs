/*
 * Runs callbacks later from Unity's Update loop, either after a delay in unscaled real time or
 * once a condition holds before a deadline. Each schedule call wraps the callback in a plan and
 * appends it to a shared list. Update first drops plans queued for removal, then walks the list,
 * discarding broken plans and invoking ready ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScheduleHelper : SingletonGameObject<ScheduleHelper>
{
    private readonly List<AbstractPlan> mTaskList = new List<AbstractPlan>(2);
    private readonly List<Action> mActToDelete = new List<Action>();
    private void Update()
    {
        foreach (var a in mActToDelete)
        {
            var action = a;
            mTaskList.RemoveAll(p => p.TargetAction.Method == action.Method && p.TargetAction.Target == action.Target);
        }
        mActToDelete.Clear();

        if (mTaskList.Count > 0)
        {
            for (var i = 0; i < mTaskList.Count; i++)
            {
                if (mTaskList[i].IsBroken) mTaskList.RemoveAt(i--);
                else if(mTaskList[i].IsReady) {
                    // After Invoke the plan reports itself broken, so stepping i back makes the
                    // next pass remove it. Plans added by the callback land at the end of the list
                    // and are checked in this same loop.
                    mTaskList[i].Invoke();
                    i--;
                }
            }
        }
    }
    public void ScheduleAction(Action act, float timeout)
    {
        // The deadline is absolute real time: scheduling with timeout 2 at 10 s gives 12, so the
        // action runs on the first Update at or after 12 s.
        mTaskList.Add(new TimePlan(act, Time.realtimeSinceStartup + timeout));
    }

    public void ScheduleAction(Action act, Func<bool> condition, float timeout)
    {
        // The condition is polled every Update. If the deadline passes first, the plan is dropped
        // without running, because Update checks IsBroken before IsReady.
        mTaskList.Add(new ConditionPlan(act, condition, Time.realtimeSinceStartup + timeout)); 
    }

    public void RemoveAction(Action act)
    {
        // Removal waits until the start of the next Update, where plans are matched by method and
        // target.
        mActToDelete.Add(act);
    }

    public void RemoveActionNow(Action act)
    {
        mTaskList.RemoveAll(p => p.TargetAction.Method == act.Method && p.TargetAction.Target == act.Target);
    }

    public bool HaveAction(Action action)
    {
        return mTaskList.Any(task => task.TargetAction == action);
    }

    public void ClearTaskList()
    {
        mTaskList.Clear();
    }

    #region action wrappers

    private abstract class AbstractPlan
    {
        protected AbstractPlan(Action action)
        {
            TargetAction = action;
        }
        public Action TargetAction { get; private set; }
        private bool beenInvoked;
        public virtual bool IsReady { get { return !beenInvoked; } }
        public virtual bool IsBroken { get { return beenInvoked; } }
        public void Invoke()
        {
            if (TargetAction != null) TargetAction();
            beenInvoked = true;
        }
    }

    private class TimePlan : AbstractPlan
    {
        private readonly float mTimeout;
        public TimePlan(Action action, float timeout) : base(action)
        {
            mTimeout = timeout;
        }
        public override bool IsReady { get { return base.IsReady && Time.realtimeSinceStartup >= mTimeout; } }
    }
    private class ConditionPlan : AbstractPlan
    {
        private readonly float mTimeout;
        private readonly Func<bool> mCondition;

        public ConditionPlan(Action action, Func<bool> condition, float timeout)
            : base(action)
        {
            mTimeout = timeout;
            mCondition = condition;
        }

        public override bool IsReady { get { return base.IsReady && mCondition(); } }
        public override bool IsBroken { get { return base.IsBroken || Time.realtimeSinceStartup > mTimeout; } }
    }

    #endregion
}

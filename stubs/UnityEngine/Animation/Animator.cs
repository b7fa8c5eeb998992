// Stand-in for the Unity engine: Animator, StateMachineBehaviour and AnimatorStateInfo. No clip is
// animated; the scene set-up gives each Animator a few states joined by triggers (StandIn.AnimatorStates).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        internal sealed class State
        {
            public string Name;
            public List<StateMachineBehaviour> Behaviours = new();
        }

        internal sealed class Transition
        {
            public string From, Trigger, To;
        }

        internal string m_StartState, m_Current;
        internal bool m_EnterPending;
        internal readonly List<State> m_States = new();
        internal readonly List<Transition> m_Transitions = new();
        private readonly List<string> m_Triggers = new();

        public void SetTrigger(string name)
        {
            if (!m_Triggers.Contains(name)) m_Triggers.Add(name);
        }

        // Enabling starts over in the start state, with no trigger set, as Unity's Animator does.
        private void OnEnable()
        {
            m_Triggers.Clear();
            m_Current = m_StartState;
            m_EnterPending = m_StartState is not null;
        }

        // The state machine moves in the Animator's update: at most one transition a frame, and none
        // while the scaled time stands still (timeScale 0), as an Animator in Normal update mode.
        private void Update()
        {
            if (Time.deltaTime <= 0f) return;
            if (m_EnterPending)
            {
                m_EnterPending = false;
                Enter(m_Current);
            }
            foreach (Transition transition in m_Transitions)
            {
                if (transition.From != m_Current || !m_Triggers.Contains(transition.Trigger)) continue;
                m_Triggers.Remove(transition.Trigger);
                m_Current = transition.To;
                Enter(m_Current);
                return;
            }
        }

        internal State FindState(string name, bool create)
        {
            foreach (State state in m_States)
                if (state.Name == name) return state;
            if (!create) return null;
            var added = new State { Name = name };
            m_States.Add(added);
            return added;
        }

        private void Enter(string name)
        {
            State state = FindState(name, false);
            if (state is null) return;
            foreach (StateMachineBehaviour behaviour in state.Behaviours.ToArray())
            {
                if (!behaviour) continue;
                try { behaviour.OnStateEnter(this, default, 0); }
                catch (Exception exception) { Debug.LogException(exception, behaviour); }
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The scene set-ups' way to give an Animator the states its controller would have.</summary>
    public static class AnimatorStates
    {
        /// <summary>Names the state the Animator starts in (entered on its first update after being enabled).</summary>
        public static void SetStart(Animator animator, string state, params StateMachineBehaviour[] behaviours)
        {
            animator.FindState(state, true).Behaviours.AddRange(behaviours);
            animator.m_StartState = animator.m_Current = state;
            animator.m_EnterPending = true;
        }

        /// <summary>In state <paramref name="from"/>, the trigger enters state <paramref name="to"/>, which carries the behaviours.</summary>
        public static void Add(Animator animator, string from, string trigger, string to, params StateMachineBehaviour[] behaviours)
        {
            animator.FindState(from, true);
            animator.FindState(to, true).Behaviours.AddRange(behaviours);
            animator.m_Transitions.Add(new Animator.Transition { From = from, Trigger = trigger, To = to });
        }

        /// <summary>The name of the state the Animator is in (the start state until its first update).</summary>
        public static string Current(Animator animator) => animator.m_Current;
    }
}

// Stand-in for the Unity engine (UnityEngine.Animator, RuntimeAnimatorController, AnimatorStateInfo,
// AnimatorControllerParameter, StateMachineBehaviour): a plain state machine with no clips.
// A controller is built in code (the player does this where the editor would):
//   var c = new RuntimeAnimatorController();
//   c.AddParameter("State", AnimatorControllerParameterType.Int);
//   c.AddState("Hide", length: 1f, loop: true);                    // the first state added is the default state
//   c.AddState("In", length: 0.5f, loop: false, new CommonAnimationState { state = AnimationState.In });
//   c.AddTransition("Any", "In", false, AnimatorCondition.Int("State", 1));   // "Any" = from any state (never to itself)
//   c.AddTransition("In", "Idle", hasExitTime: true);              // when normalizedTime reaches 1
//   animator.runtimeAnimatorController = c;
// Each frame an enabled, active Animator advances normalizedTime by deltaTime / length * speed (looping states
// wrap, others keep counting past 1), calls OnStateUpdate, then takes the first transition whose conditions
// hold (Any-state transitions first; exit-time ones only once normalizedTime >= 1; triggers used are reset),
// calling OnStateExit on the old state and OnStateEnter on the new one. Transitions are instant.
// The default state is entered on the first frame the animator runs, and again after it is re-enabled
// (re-enabling also resets the parameters to their defaults). Play(name) switches on the next frame.
// Each Animator works on its own copies of the states' StateMachineBehaviours.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public AnimatorControllerParameter(string name, AnimatorControllerParameterType type) { this.name = name; this.type = type; }
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>A transition condition: an int equal to a value, a bool equal to a value, or a trigger set.</summary>
    public sealed class AnimatorCondition
    {
        internal string parameter;
        internal AnimatorControllerParameterType type;
        internal float value;

        public static AnimatorCondition Int(string parameter, int value) { return new AnimatorCondition { parameter = parameter, type = AnimatorControllerParameterType.Int, value = value }; }
        public static AnimatorCondition Bool(string parameter, bool value) { return new AnimatorCondition { parameter = parameter, type = AnimatorControllerParameterType.Bool, value = value ? 1f : 0f }; }
        public static AnimatorCondition Trigger(string parameter) { return new AnimatorCondition { parameter = parameter, type = AnimatorControllerParameterType.Trigger, value = 1f }; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public float length;
            public bool loop;
            public StateMachineBehaviour[] behaviours;
        }

        internal sealed class Transition
        {
            public string from;   // "Any" = any state
            public string to;
            public bool hasExitTime;
            public AnimatorCondition[] conditions;
        }

        internal readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        internal readonly List<State> states = new List<State>();
        internal readonly List<Transition> transitions = new List<Transition>();

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            parameters.Add(new AnimatorControllerParameter(name, type));
        }

        /// <summary>Adds a state; the first one added is the default state.</summary>
        public void AddState(string name, float length = 1f, bool loop = false, params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State { name = name, length = length, loop = loop, behaviours = behaviours ?? new StateMachineBehaviour[0] });
        }

        /// <summary>from "Any" = from any state. Checked in the order added, "Any" ones first.</summary>
        public void AddTransition(string from, string to, bool hasExitTime, params AnimatorCondition[] conditions)
        {
            if (FindState(to) == null) throw new ArgumentException("no state " + to);
            if (from != "Any" && FindState(from) == null) throw new ArgumentException("no state " + from);
            transitions.Add(new Transition { from = from, to = to, hasExitTime = hasExitTime, conditions = conditions ?? new AnimatorCondition[0] });
        }

        internal State FindState(string name)
        {
            foreach (State s in states) if (s.name == name) return s;
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        private string stateName;
        private float time;

        internal AnimatorStateInfo(string name, float normalizedTime) { stateName = name; time = normalizedTime; }

        public float normalizedTime { get { return time; } }
        public bool IsName(string name) { return stateName == name; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        /// <summary>A fresh instance with the same field values (the fields declared below StateMachineBehaviour).</summary>
        internal StateMachineBehaviour CopyForAnimator()
        {
            var copy = (StateMachineBehaviour)Activator.CreateInstance(GetType(), true);
            for (Type t = GetType(); t != typeof(StateMachineBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, f.GetValue(this));
            }
            return copy;
        }
    }

    public class Animator : Behaviour
    {
        // Run-time state lives outside the component's fields, so a copied component never shares it.
        private sealed class Run
        {
            public RuntimeAnimatorController controller;
            public Dictionary<string, float> values = new Dictionary<string, float>();
            public Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> behaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
            public RuntimeAnimatorController.State current;   // null until the default state is entered
            public RuntimeAnimatorController.State pendingPlay;
            public float normalizedTime;
            public bool wasDisabled;
            public int generation;                             // bumped on every reset, to stop work begun before it
        }

        private static readonly ConditionalWeakTable<Animator, Run> runs = new ConditionalWeakTable<Animator, Run>();

        private RuntimeAnimatorController controller;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set { controller = value; runs.Remove(this); }
        }

        public float speed { get; set; } = 1f;

        private Run R
        {
            get
            {
                Run r = runs.GetValue(this, _ => new Run());
                if (r.controller != controller)
                {
                    r.controller = controller;
                    r.behaviours.Clear();
                    if (controller != null)
                        foreach (var s in controller.states)
                            r.behaviours[s] = Array.ConvertAll(s.behaviours, b => b.CopyForAnimator());
                    ResetState(r);
                }
                return r;
            }
        }

        private void ResetState(Run r)
        {
            r.values.Clear();
            if (r.controller != null)
                foreach (var p in r.controller.parameters) r.values[p.name] = 0f;
            r.current = null;
            r.pendingPlay = null;
            r.normalizedTime = 0f;
            r.generation++;
        }

        public int parameterCount { get { return controller == null ? 0 : controller.parameters.Count; } }

        public AnimatorControllerParameter GetParameter(int index) { return controller.parameters[index]; }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var list = new List<T>();
            Run r = R;
            if (r.controller != null)
                foreach (var s in r.controller.states)
                    foreach (var b in r.behaviours[s])
                        if (b is T t) list.Add(t);
            return list.ToArray();
        }

        public void SetInteger(string name, int value) { Set(name, value); }
        public void SetBool(string name, bool value) { Set(name, value ? 1f : 0f); }
        public void SetTrigger(string name) { Set(name, 1f); }

        private void Set(string name, float value)
        {
            Run r = R;
            if (r.values.ContainsKey(name)) r.values[name] = value;   // unknown parameters are ignored, as the engine does
        }

        /// <summary>Switches to the state on the next frame (no-op if it is already the current state).</summary>
        public void Play(string stateName)
        {
            Run r = R;
            if (r.controller == null) return;
            var s = r.controller.FindState(stateName);
            if (s == null) return;
            r.pendingPlay = (s == r.current) ? null : s;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Run r = R;
            if (r.controller == null || r.controller.states.Count == 0) return new AnimatorStateInfo(null, 0f);
            if (r.pendingPlay != null) return Info(r.pendingPlay, 0f);
            if (r.current == null) return Info(r.controller.states[0], 0f);
            return Info(r.current, r.normalizedTime);
        }

        private static AnimatorStateInfo Info(RuntimeAnimatorController.State s, float t)
        {
            return new AnimatorStateInfo(s.name, t);
        }

        private void OnEnable()
        {
            Run r = R;
            if (r.wasDisabled) { r.wasDisabled = false; ResetState(r); }
        }

        private void OnDisable()
        {
            Run r = R;
            r.wasDisabled = true;
            r.generation++;
        }

        private void Update()
        {
            Run r = R;
            if (r.controller == null || r.controller.states.Count == 0) return;
            int gen = r.generation;

            if (r.pendingPlay != null)
            {
                var target = r.pendingPlay;
                r.pendingPlay = null;
                if (r.current != null)
                {
                    var old = r.current;
                    r.current = target;
                    Call(r, old, Info(old, r.normalizedTime), 2);
                    if (gen != r.generation || r.current != target) return;
                }
                Enter(r, target);
                return;
            }

            if (r.current == null)
            {
                Enter(r, r.controller.states[0]);
                return;
            }

            var state = r.current;
            float length = state.length > 0f ? state.length : 0.0001f;
            r.normalizedTime += Time.deltaTime / length * speed;
            bool ended = r.normalizedTime >= 1f;
            if (state.loop && ended) r.normalizedTime -= (float)Math.Floor(r.normalizedTime);

            Call(r, state, Info(state, r.normalizedTime), 1);
            if (gen != r.generation || r.current != state || r.pendingPlay != null) return;

            var tr = FindTransition(r, state, ended);
            if (tr == null) return;
            foreach (var c in tr.conditions)
                if (c.type == AnimatorControllerParameterType.Trigger) r.values[c.parameter] = 0f;

            var info = Info(state, r.normalizedTime);
            var next = r.controller.FindState(tr.to);
            r.current = next;
            Call(r, state, info, 2);
            if (gen != r.generation || r.current != next) return;
            Enter(r, next);
        }

        private void Enter(Run r, RuntimeAnimatorController.State s)
        {
            r.current = s;
            r.normalizedTime = 0f;
            Call(r, s, Info(s, 0f), 0);
        }

        private RuntimeAnimatorController.Transition FindTransition(Run r, RuntimeAnimatorController.State state, bool ended)
        {
            foreach (var t in r.controller.transitions)
                if (t.from == "Any" && t.to != state.name && Holds(r, t, ended)) return t;
            foreach (var t in r.controller.transitions)
                if (t.from == state.name && Holds(r, t, ended)) return t;
            return null;
        }

        private static bool Holds(Run r, RuntimeAnimatorController.Transition t, bool ended)
        {
            if (t.hasExitTime && !ended) return false;
            foreach (var c in t.conditions)
            {
                float v;
                if (!r.values.TryGetValue(c.parameter, out v) || v != c.value) return false;
            }
            return true;
        }

        // kind: 0 enter, 1 update, 2 exit
        private void Call(Run r, RuntimeAnimatorController.State s, AnimatorStateInfo info, int kind)
        {
            int gen = r.generation;
            foreach (var b in r.behaviours[s])
            {
                if (kind == 0) b.OnStateEnter(this, info, 0);
                else if (kind == 1) b.OnStateUpdate(this, info, 0);
                else b.OnStateExit(this, info, 0);
                if (gen != r.generation) return;   // disabled or reset inside the callback
            }
        }
    }
}

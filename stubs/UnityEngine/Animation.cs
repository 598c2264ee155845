// Stand-in for Unity (UnityEngine): an Animator without a controller. Parameters are kept; a
// trigger moves layer 0 into the state of the same name, which plays for one second (scaled by
// speed) and then returns to the default state.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;

        public int shortNameHash => Animator.StringToHash(m_Name);
        public float normalizedTime { get; internal set; }

        public bool IsName(string name) => name == m_Name;
    }

    public sealed class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        [SerializeField] string m_DefaultState = "Idle";
        [SerializeField] float m_Speed = 1f;

        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        AnimatorStateInfo m_State;

        public float speed { get => m_Speed; set => m_Speed = value; }

        /// <summary>A stable hash (FNV-1a) that remembers its name, so a trigger hash finds its state.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char ch in name ?? string.Empty)
                    hash = (hash ^ ch) * 16777619;
                s_Names[hash] = name;
                return hash;
            }
        }

        AnimatorStateInfo Current => m_State.m_Name == null ? new AnimatorStateInfo { m_Name = m_DefaultState } : m_State;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Current;

        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;

        /// <summary>Entering the state that already plays keeps it playing rather than restarting it.</summary>
        public void SetTrigger(int id)
        {
            string state = s_Names[id];
            if (Current.m_Name != state)
                m_State = new AnimatorStateInfo { m_Name = state };
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        /// <summary>Triggers are consumed as soon as they are set, so there is nothing left to clear.</summary>
        public void ResetTrigger(int id) { }

        internal static void StepAll(float deltaTime)
        {
            foreach (Animator animator in Simulation.Live<Animator>().Where(a => a.isActiveAndEnabled).ToList())
            {
                AnimatorStateInfo state = animator.Current;
                state.normalizedTime += deltaTime * animator.m_Speed;
                animator.m_State = state.m_Name != animator.m_DefaultState && state.normalizedTime > 1f
                    ? new AnimatorStateInfo { m_Name = animator.m_DefaultState }
                    : state;
            }
        }
    }
}

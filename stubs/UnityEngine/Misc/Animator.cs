// Part of the engine stand-in (UnityEngine): an animator. Nothing is animated: a state's clip has no length, so a
// played state ends by the next frame and takes its exit transition, if it has one. The part of the animator
// controller the code depends on comes from the view, as serialized fields: the state it starts in, and the exit
// transitions as "from>to".
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        [SerializeField] string entryState;
        [SerializeField] string[] exitTransitions;

        string state;
        int enteredFrame = -1;
        bool started;
        readonly HashSet<string> triggers = new HashSet<string>();

        public float speed = 1f;

        // Initialized while its object is active and it is enabled, as the engine's animator is.
        public bool isInitialized => isActiveAndEnabled;

        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            return (int)Crc32.Compute(bytes, 0, bytes.Length);
        }

        // No state machine reads the triggers here; they are kept as set.
        public void SetTrigger(string name) => triggers.Add(name);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            started = true;
            state = stateName;
            enteredFrame = Time.frameCount;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!started)
            {
                started = true;
                state = entryState;
                enteredFrame = Time.frameCount;
            }
            Advance();
            return new AnimatorStateInfo(state == null ? 0 : StringToHash("Base Layer." + state));
        }

        // Follows the exit transitions of the states that have ended (one per frame passed, at most one per state).
        void Advance()
        {
            if (exitTransitions == null || speed == 0f)
            {
                return;
            }
            for (int hops = 0; hops < exitTransitions.Length && Time.frameCount > enteredFrame; hops++)
            {
                string next = null;
                foreach (string t in exitTransitions)
                {
                    int arrow = t.IndexOf('>');
                    if (arrow > 0 && t.Substring(0, arrow) == state)
                    {
                        next = t.Substring(arrow + 1);
                    }
                }
                if (next == null)
                {
                    return;
                }
                state = next;
                enteredFrame++;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int m_FullPath;

        internal AnimatorStateInfo(int fullPathHash)
        {
            m_FullPath = fullPathHash;
        }

        public int fullPathHash => m_FullPath;
    }

    // A script on an animator state; the controller calls it. There is no controller here, so it is never called.
    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }
    }
}

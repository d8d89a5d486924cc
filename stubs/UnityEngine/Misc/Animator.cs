// Part of the engine stand-in (UnityEngine): an animator. Nothing is animated: a state's clip has no length, so a
// played state ends by the next frame and takes its exit transition, if it has one. The part of the animator
// controller the code depends on comes from the view, as serialized fields: the state it starts in, the exit
// transitions as "from>to", and the animation events of the clip it starts with (methods of the object's scripts),
// which come on its first update each time it starts playing (its object shown), and the events of the clip of a
// state it plays or of a trigger it is set, as "state>Method" or "trigger>Method", which come on its next update.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        [SerializeField] string entryState;
        [SerializeField] string[] exitTransitions;
        [SerializeField] string[] entryEvents;
        [SerializeField] string[] events;

        string state;
        int enteredFrame = -1;
        bool started;
        bool playing;
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly List<string> pendingEvents = new List<string>();

        public float speed = 1f;

        // Initialized while its object is active and it is enabled, as the engine's animator is.
        public bool isInitialized => isActiveAndEnabled;

        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            return (int)Crc32.Compute(bytes, 0, bytes.Length);
        }

        // An object hidden stops its animator; shown again, it plays from the start.
        internal void Stopped()
        {
            playing = playing && isActiveAndEnabled;
        }

        // The engine loop asks once a frame, after Update.
        internal string[] EventsThisFrame()
        {
            bool wasPlaying = playing;
            playing = isActiveAndEnabled;
            List<string> due = new List<string>(playing && !wasPlaying && entryEvents != null ? entryEvents : new string[0]);
            if (playing)
            {
                due.AddRange(pendingEvents);
            }
            pendingEvents.Clear();
            return due.ToArray();
        }

        void QueueEvents(string stateOrTrigger)
        {
            foreach (string e in events ?? new string[0])
            {
                if (e.StartsWith(stateOrTrigger + ">"))
                {
                    pendingEvents.Add(e.Substring(stateOrTrigger.Length + 1));
                }
            }
        }

        // No state machine reads the triggers here; they are kept as set.
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            QueueEvents(name);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(name);
        }

        // A trigger reads as a bool parameter: set until reset.
        public bool GetBool(string name)
        {
            return triggers.Contains(name);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            started = true;
            state = stateName;
            enteredFrame = Time.frameCount;
            QueueEvents(stateName);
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

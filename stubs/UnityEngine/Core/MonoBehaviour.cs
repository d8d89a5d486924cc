// Part of the engine stand-in (UnityEngine): the base of scripts; the engine loop calls their messages and runs their coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Engine-side state of this script: which messages it has had.
        internal bool awoken;
        internal bool onEnableCalled;
        internal bool started;
        internal int sequence;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }
}

// Part of the engine stand-in (UnityEngine): input; keys come from the host (EngineHost.PressKey); no touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; }
        public TouchPhase phase { get; }
        public float pressure { get; }
        public float maximumPossiblePressure { get; }
    }

    public static class Input
    {
        // Keys pressed during the current frame.
        internal static readonly HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysNextFrame = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key) => keysThisFrame.Contains(key);

        public static int touchCount => 0;

        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
    }
}

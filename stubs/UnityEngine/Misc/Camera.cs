// Part of the engine stand-in (UnityEngine): a camera; it keeps its settings and maps points with orthographic math
// (its transform's position and rotation, orthographicSize, the screen's aspect). Render() draws nothing.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public RenderTexture targetTexture;

        // The scene's main camera: the enabled camera of an active object named "Main Camera", else the first enabled one.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (c.name == "Main Camera")
                    {
                        return c;
                    }
                    first = first ?? c;
                }
                return first;
            }
        }

        float Aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float height = 2f * orthographicSize;
            return new Vector3(local.x / (height * Aspect) + 0.5f, local.y / height + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float height = 2f * orthographicSize;
            Vector3 local = new Vector3((position.x - 0.5f) * height * Aspect, (position.y - 0.5f) * height, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public void Render()
        {
        }
    }
}

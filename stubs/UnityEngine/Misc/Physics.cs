// Part of the engine stand-in (UnityEngine): the physics types the reactive extensions' triggers name in their
// messages. There is no physics here, so these messages never come.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public class Collision
    {
    }

    public class Collision2D
    {
    }

    public class Joint2D : Behaviour
    {
    }
}

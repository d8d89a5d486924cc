// Stand-in for Zenject (Zenject): the interfaces the container calls on bound objects.
namespace Zenject
{
    /// <summary>Initialize() is called once per object bound through this interface, after the install, in binding order.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>A factory the container calls for bindings made FromFactory.</summary>
    public interface IFactory<T>
    {
        T Create();
    }
}

// Stand-in for Zenject (Zenject): [Inject] marks the fields, properties and methods (private too,
// in the class and its bases) that the container fills or calls; Id picks a binding made WithId.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }
    }
}

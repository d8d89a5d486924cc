// Stand-in for Zenject (Zenject): a small working DI container. Bindings are kept in the order they
// are made; Resolve and Inject use the bindings made so far. Singletons made by the container are
// shared per concrete type and registered before their members are injected, so [Inject] fields
// may be circular. A missing binding throws, naming the type and the member that needs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }

    public class DiContainer
    {
        const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly List<Binding> bindings = new List<Binding>();
        readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
        readonly HashSet<Type> constructing = new HashSet<Type>();

        public DiContainer()
        {
            Bind<DiContainer>().FromInstance(this);
        }

        public BindingBuilder<TContract> Bind<TContract>()
        {
            return new BindingBuilder<TContract>(Add(new Binding(typeof(TContract), new[] { typeof(TContract) })));
        }

        /// <summary>Binds the type itself and every interface it implements (not its base classes).</summary>
        public BindingBuilder<T> BindInterfacesAndSelfTo<T>()
        {
            var contracts = new List<Type> { typeof(T) };
            contracts.AddRange(typeof(T).GetInterfaces());
            return new BindingBuilder<T>(Add(new Binding(typeof(T), contracts)));
        }

        Binding Add(Binding binding)
        {
            bindings.Add(binding);
            return binding;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T), null, "DiContainer.Resolve<" + typeof(T).Name + ">()");
        }

        /// <summary>Every object bound to T, in binding order.</summary>
        public List<T> ResolveAll<T>()
        {
            return ResolveAll(typeof(T), null, "DiContainer.ResolveAll<" + typeof(T).Name + ">()").Cast<T>().ToList();
        }

        /// <summary>Fills the [Inject] fields and properties of the object (its bases first), then calls its [Inject] methods.</summary>
        public void Inject(object injectable)
        {
            var levels = new List<Type>();
            for (Type t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                levels.Insert(0, t);
            }
            foreach (Type level in levels)
            {
                foreach (FieldInfo field in level.GetFields(MemberFlags))
                {
                    InjectAttribute inject = field.GetCustomAttribute<InjectAttribute>();
                    if (inject != null)
                    {
                        field.SetValue(injectable, Resolve(field.FieldType, inject.Id, "field " + level.Name + "." + field.Name));
                    }
                }
                foreach (PropertyInfo property in level.GetProperties(MemberFlags))
                {
                    InjectAttribute inject = property.GetCustomAttribute<InjectAttribute>();
                    if (inject != null)
                    {
                        property.SetValue(injectable, Resolve(property.PropertyType, inject.Id, "property " + level.Name + "." + property.Name));
                    }
                }
            }
            foreach (Type level in levels)
            {
                foreach (MethodInfo method in level.GetMethods(MemberFlags))
                {
                    if (method.GetCustomAttribute<InjectAttribute>() != null)
                    {
                        object[] args = ResolveParameters(method, level.Name + "." + method.Name);
                        method.Invoke(injectable, BindingFlags.DoNotWrapExceptions, null, args, null);
                    }
                }
            }
        }

        /// <summary>Creates every binding marked NonLazy that has not been created yet, in binding order.</summary>
        public void ResolveRoots()
        {
            foreach (Binding binding in bindings.Where(b => b.NonLazy).ToList())
            {
                binding.GetInstance(this, "NonLazy binding of " + binding.ContractName);
            }
        }

        internal object Resolve(Type type, object id, string requester)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type itemType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in ResolveAll(itemType, id, requester))
                {
                    list.Add(item);
                }
                return list;
            }
            List<Binding> matches = Matches(type, id).ToList();
            if (matches.Count == 0)
            {
                throw new ZenjectException("Unable to resolve type '" + type.FullName + "'" + IdText(id) + " for " + requester + ": nothing is bound to it");
            }
            if (matches.Count > 1)
            {
                throw new ZenjectException("Found " + matches.Count + " bindings of type '" + type.FullName + "'" + IdText(id) + " for " + requester + " where one was expected");
            }
            return matches[0].GetInstance(this, requester);
        }

        IEnumerable<object> ResolveAll(Type type, object id, string requester)
        {
            return Matches(type, id).ToList().Select(b => b.GetInstance(this, requester)).ToList();
        }

        IEnumerable<Binding> Matches(Type type, object id)
        {
            return bindings.Where(b => b.Contracts.Contains(type) && Equals(b.Id, id));
        }

        static string IdText(object id)
        {
            return id == null ? "" : " with Id '" + id + "'";
        }

        /// <summary>The shared instance of a concrete type, made on first use.</summary>
        internal object Singleton(Type concrete, string requester)
        {
            object instance;
            if (!singletons.TryGetValue(concrete, out instance))
            {
                instance = Instantiate(concrete, requester, created => singletons[concrete] = created);
            }
            return instance;
        }

        /// <summary>Builds the type through its public constructor with the most parameters, then injects its members.</summary>
        internal object Instantiate(Type concrete, string requester, Action<object> register = null)
        {
            // A constructor marked [Inject] gets no preference here, since the one with the most
            // parameters wins, unlike Zenject, which uses the marked one.
            ConstructorInfo constructor = concrete.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (concrete.IsAbstract || constructor == null)
            {
                throw new ZenjectException("Unable to create '" + concrete.FullName + "' for " + requester + ": it has no public constructor");
            }
            if (!constructing.Add(concrete))
            {
                throw new ZenjectException("Circular constructor dependency on '" + concrete.FullName + "' for " + requester);
            }
            object instance;
            try
            {
                object[] args = ResolveParameters(constructor, concrete.Name + " constructor");
                instance = constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            finally
            {
                constructing.Remove(concrete);
            }
            if (register != null)
            {
                register(instance);
            }
            Inject(instance);
            return instance;
        }

        object[] ResolveParameters(MethodBase method, string owner)
        {
            // Parameters always resolve with no id, so [Inject(Id = ...)] on a parameter is
            // ignored, unlike Zenject, which resolves with that id.
            return method.GetParameters()
                .Select(p => Resolve(p.ParameterType, null, "parameter '" + p.Name + "' of " + owner))
                .ToArray();
        }
    }

    /// <summary>One binding: the types it answers to, its id, what it gives and how long it keeps it.</summary>
    internal class Binding
    {
        internal readonly List<Type> Contracts;
        internal object Id;
        internal Type Concrete;
        internal bool NonLazy;
        internal bool Single;
        internal bool FromResolve;
        internal bool HasInstance;
        internal object Instance;
        internal Func<DiContainer, object> Factory;

        internal Binding(Type concrete, IEnumerable<Type> contracts)
        {
            Concrete = concrete;
            Contracts = contracts.ToList();
        }

        internal string ContractName
        {
            get { return Contracts[0].Name; }
        }

        internal object GetInstance(DiContainer container, string requester)
        {
            if (HasInstance)
            {
                return Instance;
            }
            if (FromResolve)
            {
                return container.Resolve(Concrete, Id, requester);
            }
            if (Factory != null)
            {
                object made = Factory(container);
                if (Single)
                {
                    Instance = made;
                    HasInstance = true;
                }
                return made;
            }
            return Single ? container.Singleton(Concrete, requester) : container.Instantiate(Concrete, requester);
        }
    }

    /// <summary>The fluent binding calls; each one sets part of the binding.</summary>
    public class BindingBuilder<TContract>
    {
        readonly Binding binding;

        internal BindingBuilder(Binding binding)
        {
            this.binding = binding;
        }

        public BindingBuilder<TContract> To<TConcrete>() where TConcrete : TContract
        {
            binding.Concrete = typeof(TConcrete);
            return this;
        }

        public BindingBuilder<TContract> WithId(object id)
        {
            binding.Id = id;
            return this;
        }

        public BindingBuilder<TContract> FromInstance(TContract instance)
        {
            binding.Instance = instance;
            binding.HasInstance = true;
            return this;
        }

        /// <summary>The object comes from a factory that the container builds and injects.</summary>
        public BindingBuilder<TContract> FromFactory<TFactory>() where TFactory : IFactory<TContract>
        {
            binding.Factory = c => ((TFactory)c.Instantiate(typeof(TFactory), "factory " + typeof(TFactory).Name)).Create();
            return this;
        }

        public BindingBuilder<TContract> FromFactory<TConcrete, TFactory>() where TConcrete : TContract where TFactory : IFactory<TConcrete>
        {
            binding.Concrete = typeof(TConcrete);
            binding.Factory = c => ((TFactory)c.Instantiate(typeof(TFactory), "factory " + typeof(TFactory).Name)).Create();
            return this;
        }

        /// <summary>The object is whatever the container gives for the concrete type (and the same id).</summary>
        public BindingBuilder<TContract> FromResolve()
        {
            binding.FromResolve = true;
            return this;
        }

        public BindingBuilder<TContract> AsSingle()
        {
            binding.Single = true;
            return this;
        }

        public BindingBuilder<TContract> NonLazy()
        {
            binding.NonLazy = true;
            return this;
        }
    }
}

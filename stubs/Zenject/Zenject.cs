// Small working replacement for Zenject (Extenject), the dependency-injection framework, which NuGet does not
// serve: bindings (Bind, BindInterfacesTo, BindIFactory; To, FromResolve, FromFactory, FromNewComponentOnNewGameObject,
// WithGameObjectName, UnderTransformGroup, AsSingle), [Inject] and [InjectOptional] on fields, properties,
// methods and parameters, MonoInstaller, IInitializable and SceneContext, which runs its installers, injects
// the scene's MonoBehaviours and initializes the IInitializables. Only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : Attribute { }

    public interface IInitializable { void Initialize(); }
    public interface IFactory<TParam1, TParam2, TValue> { TValue Create(TParam1 param1, TParam2 param2); }

    public class ZenjectException : Exception { public ZenjectException(string message) : base(message) { } }

    public class ConcreteIdBinderGeneric<TContract> : ConcreteBinder
    {
        internal ConcreteIdBinderGeneric(DiContainer container, Type[] contracts, Type concrete) : base(container, contracts, concrete) { }
        public ConcreteBinder To<TConcrete>() where TConcrete : TContract { concrete = typeof(TConcrete); return this; }
        public ConcreteBinder FromFactory<TFactory>() where TFactory : TContract { concrete = typeof(TFactory); return this; }
        public ConcreteBinder FromInstance(TContract value) { instance = value; return this; }
    }

    public class ConcreteBinder
    {
        readonly DiContainer container;
        internal readonly Type[] contracts;
        internal Type concrete;
        internal bool fromResolve, newGameObject, single;
        internal string gameObjectName, transformGroup;
        internal object instance;

        internal ConcreteBinder(DiContainer container, Type[] contracts, Type concrete)
        {
            this.container = container; this.contracts = contracts; this.concrete = concrete;
            container.bindings.Add(this);
        }

        public ConcreteBinder FromResolve() { fromResolve = true; return this; }
        public ConcreteBinder FromNewComponentOnNewGameObject() { newGameObject = true; return this; }
        public ConcreteBinder WithGameObjectName(string name) { gameObjectName = name; return this; }
        public ConcreteBinder UnderTransformGroup(string group) { transformGroup = group; return this; }
        public ConcreteBinder AsSingle() { single = true; return this; }

        internal object Get()
        {
            if (fromResolve) return container.Resolve(concrete, false);
            if (instance != null) return instance;
            object created;
            if (newGameObject)
            {
                var go = new GameObject(gameObjectName ?? concrete.Name);
                if (transformGroup != null)
                    go.transform.SetParent((GameObject.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == transformGroup && t.parent == null)
                                            ?? new GameObject(transformGroup).transform), false);
                created = go.AddComponent(concrete);
                container.Inject(created);
            }
            else created = single && container.singles.TryGetValue(concrete, out var s) ? s : container.Instantiate(concrete);
            if (single) { instance = created; container.singles[concrete] = created; }
            return created;
        }
    }

    public class DiContainer
    {
        internal readonly List<ConcreteBinder> bindings = new List<ConcreteBinder>();
        internal readonly Dictionary<Type, object> singles = new Dictionary<Type, object>();

        public DiContainer() { Bind<DiContainer>().instance = this; }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() => new ConcreteIdBinderGeneric<TContract>(this, new[] { typeof(TContract) }, typeof(TContract));
        public ConcreteBinder BindInterfacesTo<T>() => new ConcreteBinder(this, typeof(T).GetInterfaces(), typeof(T));
        public ConcreteIdBinderGeneric<IFactory<TParam1, TParam2, TValue>> BindIFactory<TParam1, TParam2, TValue>() =>
            Bind<IFactory<TParam1, TParam2, TValue>>();

        public T Resolve<T>() => (T)Resolve(typeof(T), false);
        public T Instantiate<T>() => (T)Instantiate(typeof(T));
        public List<T> ResolveAll<T>() => bindings.Where(b => b.contracts.Contains(typeof(T))).Select(b => (T)b.Get()).ToList();

        internal object Resolve(Type type, bool optional)
        {
            // Takes the first matching binding, where Zenject throws when several bindings match a
            // Resolve that expects one result.
            var binding = bindings.FirstOrDefault(b => b.contracts.Contains(type) && !(b.fromResolve && b.concrete == type));
            if (binding != null) return binding.Get();
            if (optional) return null;
            throw new ZenjectException("Unable to resolve '" + type.Name + "'");
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.AddComponent<T>();
            Inject(component);
            return component;
        }

        internal object Instantiate(Type type)
        {
            // Picks the public constructor with the most parameters and ignores [Inject] on
            // constructors, which Zenject honours to choose among several.
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            var instance = ctor == null ? Activator.CreateInstance(type, true) : ctor.Invoke(Arguments(ctor));
            Inject(instance);
            return instance;
        }

        object[] Arguments(MethodBase method) =>
            method.GetParameters().Select(p => Resolve(p.ParameterType, p.IsDefined(typeof(InjectOptionalAttribute)))).ToArray();

        public void Inject(object injectable)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = new List<Type>();
            for (var t = injectable.GetType(); t != null; t = t.BaseType) types.Insert(0, t);
            foreach (var t in types)
            {
                foreach (var f in t.GetFields(all))
                    if (f.IsDefined(typeof(InjectAttribute)) || f.IsDefined(typeof(InjectOptionalAttribute)))
                        f.SetValue(injectable, Resolve(f.FieldType, f.IsDefined(typeof(InjectOptionalAttribute))));
                foreach (var p in t.GetProperties(all))
                    if (p.IsDefined(typeof(InjectAttribute)) || p.IsDefined(typeof(InjectOptionalAttribute)))
                        p.SetValue(injectable, Resolve(p.PropertyType, p.IsDefined(typeof(InjectOptionalAttribute))));
                foreach (var m in t.GetMethods(all))
                    if (m.IsDefined(typeof(InjectAttribute)))
                        m.Invoke(injectable, Arguments(m));
            }
        }
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] protected DiContainer Container { get; private set; }
        public abstract void InstallBindings();
    }

    /// <summary>Runs at Start: installs, injects the scene's MonoBehaviours, then initializes the IInitializables.</summary>
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();
        public DiContainer Container { get; } = new DiContainer();

        /// <summary>
        /// Installs, injects and initializes all in Start, unlike Zenject's SceneContext, which
        /// installs and injects in Awake. FindObjectsOfType skips inactive objects here, which
        /// Zenject still injects.
        /// </summary>
        void Start()
        {
            foreach (var installer in Installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var behaviour in FindObjectsOfType<MonoBehaviour>())
                if (!(behaviour is MonoInstaller) && behaviour != this) Container.Inject(behaviour);
            foreach (var initializable in Container.ResolveAll<IInitializable>()) initializable.Initialize();
        }
    }
}

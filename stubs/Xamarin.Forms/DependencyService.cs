// Stand-in for Xamarin.Forms (not the real library): DependencyService and [assembly: Dependency].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    /// <summary>
    /// Get&lt;T&gt;() gives a singleton of the first registered implementation of T: instances and types registered
    /// by the host first, then types named by [assembly: Dependency(typeof(X))] in the loaded assemblies.
    /// </summary>
    public static class DependencyService
    {
        static readonly object Gate = new object();
        static readonly List<Type> Registered = new List<Type>();
        static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();   // interface -> instance
        static readonly Dictionary<Type, Type> Explicit = new Dictionary<Type, Type>();       // interface -> impl
        static readonly Dictionary<Type, object> ImplInstances = new Dictionary<Type, object>(); // impl -> singleton
        static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (Gate)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && Instances.TryGetValue(typeof(T), out var inst)) return (T)inst;
                var impl = FindImplementation(typeof(T));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl, true);
                if (!ImplInstances.TryGetValue(impl, out var o)) ImplInstances[impl] = o = Activator.CreateInstance(impl, true);
                return (T)o;
            }
        }

        /// <summary>
        /// Goes straight to Get here; Xamarin.Forms first asks the resolver set by
        /// DependencyResolver.ResolveUsing and falls back to Get only when it gives null.
        /// </summary>
        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
            => Get<T>(fallbackFetchTarget);

        public static void Register<T>() where T : class
        {
            lock (Gate) if (!Registered.Contains(typeof(T))) Registered.Add(typeof(T));
        }

        public static void Register<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface
        {
            lock (Gate) { Explicit[typeof(TInterface)] = typeof(TImpl); Instances.Remove(typeof(TInterface)); }
        }

        /// <summary>Registers (or replaces) the instance Get&lt;T&gt; returns; for hosts and tests.</summary>
        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (Gate) { if (instance == null) Instances.Remove(typeof(T)); else Instances[typeof(T)] = instance; }
        }

        /// <summary>Forgets every registration and singleton (for tests).</summary>
        public static void Reset()
        {
            lock (Gate) { Registered.Clear(); Instances.Clear(); Explicit.Clear(); ImplInstances.Clear(); Scanned.Clear(); }
        }

        static Type FindImplementation(Type iface)
        {
            if (Explicit.TryGetValue(iface, out var e)) return e;
            Scan();
            return Registered.FirstOrDefault(t => iface.IsAssignableFrom(t) && !t.IsAbstract);
        }

        /// <summary>
        /// Runs on each lookup without an explicit registration, so assemblies loaded after an
        /// earlier lookup are still found, where Xamarin.Forms scans once at start-up; an assembly
        /// whose attributes cannot be read is skipped and not tried again.
        /// </summary>
        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Scanned.Add(asm) || asm.IsDynamic) continue;
                IEnumerable<DependencyAttribute> attrs;
                try { attrs = asm.GetCustomAttributes<DependencyAttribute>().ToList(); }
                catch { continue; }
                foreach (var a in attrs)
                    if (a.Implementor != null && !Registered.Contains(a.Implementor)) Registered.Add(a.Implementor);
            }
        }
    }
}

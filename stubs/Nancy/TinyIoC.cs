// Stand-in for Nancy 1.x written for this project: only the members it calls. A small TinyIoC-like container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Nancy.TinyIoc;

public sealed class NamedParameterOverloads : Dictionary<string, object> { }

public sealed class TinyIoCContainer : IDisposable
{
    readonly TinyIoCContainer _parent;
    readonly Dictionary<Type, RegisterOptions> _registrations = new();
    readonly List<IDisposable> _owned = new();

    public TinyIoCContainer() { }
    TinyIoCContainer(TinyIoCContainer parent) => _parent = parent;

    public sealed class RegisterOptions
    {
        internal Type Implementation;
        internal object Instance, Created;
        internal Func<TinyIoCContainer, NamedParameterOverloads, object> Factory;

        // Implementations are built once per container anyway.
        public RegisterOptions AsSingleton() => this;
    }

    // Interface to implementation: one instance per container.
    public RegisterOptions Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface =>
        Add(typeof(TInterface), new RegisterOptions { Implementation = typeof(TImplementation) });

    public RegisterOptions Register<TInterface>(TInterface instance) where TInterface : class =>
        Add(typeof(TInterface), new RegisterOptions { Instance = instance });

    public RegisterOptions Register<TInterface>(Func<TinyIoCContainer, NamedParameterOverloads, TInterface> factory) where TInterface : class =>
        Add(typeof(TInterface), new RegisterOptions { Factory = (c, p) => factory(c, p) });

    RegisterOptions Add(Type type, RegisterOptions options)
    {
        lock (_registrations) _registrations[type] = options;
        return options;
    }

    public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

    // Registrations here win over the parent's; an unregistered concrete class is built by constructor injection.
    public object Resolve(Type type)
    {
        if (type == typeof(TinyIoCContainer)) return this;
        var owner = Find(type, out var registration);
        if (owner != null) return owner.Build(registration, this);
        if (IsConstructible(type)) return Construct(type);
        // Real TinyIoC throws its own TinyIoCResolutionException here. This stub throws
        // InvalidOperationException instead.
        throw new InvalidOperationException("Nancy stand-in TinyIoC: unable to resolve " + type.FullName + " (register it in the bootstrapper).");
    }

    public TinyIoCContainer GetChildContainer() => new TinyIoCContainer(this);

    // Disposes the disposable singletons this container built itself (not registered instances, not the parent's).
    public void Dispose()
    {
        IDisposable[] owned;
        lock (_registrations)
        {
            owned = _owned.AsEnumerable().Reverse().ToArray();
            _owned.Clear();
        }
        foreach (var item in owned) item.Dispose();
    }

    TinyIoCContainer Find(Type type, out RegisterOptions registration)
    {
        registration = null;
        for (var container = this; container != null; container = container._parent)
            lock (container._registrations)
                if (container._registrations.TryGetValue(type, out registration)) return container;
        return null;
    }

    object Build(RegisterOptions r, TinyIoCContainer requester)
    {
        if (r.Instance != null) return r.Instance;
        // The factory always receives an empty NamedParameterOverloads, because this stub's
        // Resolve takes no overloads, unlike TinyIoC's.
        if (r.Factory != null) return r.Factory(requester, new NamedParameterOverloads());
        lock (_registrations)
        {
            if (r.Created == null)
            {
                r.Created = Construct(r.Implementation);
                if (r.Created is IDisposable disposable) _owned.Add(disposable);
            }
            return r.Created;
        }
    }

    static bool IsConstructible(Type type) =>
        type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) && !type.ContainsGenericParameters;

    bool CanResolve(Type type, int depth) =>
        type == typeof(TinyIoCContainer) || Find(type, out _) != null
        || depth < 20 && IsConstructible(type) && type.GetConstructors().Any(c => CanCall(c, depth + 1));

    bool CanCall(ConstructorInfo constructor, int depth) =>
        constructor.GetParameters().All(p => p.IsOptional || CanResolve(p.ParameterType, depth));

    // Uses the greediest public constructor whose parameters can all be resolved.
    object Construct(Type type)
    {
        var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault(c => CanCall(c, 0))
            ?? throw new InvalidOperationException("Nancy stand-in TinyIoC: no constructor of " + type.FullName + " has parameters that can all be resolved.");
        var args = constructor.GetParameters().Select(p => CanResolve(p.ParameterType, 0) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
        try { return constructor.Invoke(args); }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }
}

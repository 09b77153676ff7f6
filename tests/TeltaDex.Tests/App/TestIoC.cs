using System.Runtime.CompilerServices;
using Caliburn.Micro;
using LogManager = TeltaDex.Managers.LogManager;
using TeltaDex.Managers.Interfaces;
using Xunit;

namespace TeltaDex.Tests.App;

/// <summary>
/// Points Caliburn's IoC at the given instances, as the bootstrapper's MEF container would, with
/// the real LogManager and EventAggregator. Any other type asked for is made once without running
/// its constructor (view models whose constructors open windows or read the registry), so a test
/// sets only the members its path reads.
/// </summary>
public static class TestIoC
{
    private static readonly object Gate = new();
    private static readonly Dictionary<Type, object> Instances = new();

    public static T Use<T>(T instance) where T : class
    {
        lock (Gate)
        {
            Setup();
            Instances[typeof(T)] = instance;
            return instance;
        }
    }

    /// <summary>The shared instance of T, made without its constructor if none was given.</summary>
    public static T Get<T>() where T : class
    {
        lock (Gate)
        {
            Setup();
            return (T)Resolve(typeof(T));
        }
    }

    /// <summary>A new T made without running its constructor.</summary>
    public static T New<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

    /// <summary>Sets a field, private ones too, of an instance made without its constructor.</summary>
    public static void Set(object target, string field, object? value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)!.SetValue(target, value);

    private static void Setup()
    {
        if (Instances.Count > 0)
            return;
        var log = new LogManager();
        Instances[typeof(ILogManager)] = log;
        Instances[typeof(LogManager)] = log;
        Instances[typeof(IEventAggregator)] = new EventAggregator();
        IoC.GetInstance = (type, key) => { lock (Gate) return Resolve(type); };
        IoC.GetAllInstances = type => new[] { IoC.GetInstance(type, null) };
        IoC.BuildUp = _ => { };
    }

    private static object Resolve(Type type)
    {
        if (!Instances.TryGetValue(type, out var instance))
            Instances[type] = instance = RuntimeHelpers.GetUninitializedObject(type);
        return instance;
    }
}

[CollectionDefinition("IoC")] public class IoCCollection {}

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Base of every test: a fresh engine, the game's statics as at start-up, a save folder of its own.
    public abstract class GameTest : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly string saves;

        protected GameTest()
        {
            Host.Reset();
            ResetGameStatics();
            saves = Path.Combine(Path.GetTempPath(), "raccoo-tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = saves;
        }

        public void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(saves)) Directory.Delete(saves, true);
        }

        // Static delegates, lists and the input actions of the game live on between scenes; a new test starts without them.
        static void ResetGameStatics()
        {
            foreach (Type t in typeof(Singleton<>).Assembly.GetTypes())
            {
                if (t.ContainsGenericParameters) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly && !typeof(IList).IsAssignableFrom(f.FieldType)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.Name == "Controls") f.SetValue(null, null);
                    else if (typeof(IList).IsAssignableFrom(f.FieldType)) (f.GetValue(null) as IList)?.Clear();
                }
            }
            // the context prompts' last action time: the new test's clock starts again at zero
            typeof(ShowContextButton).GetField("lastAction", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
        }

        // A GameObject with one component, placed as the scene would.
        protected static T Make<T>(string name = null, Vector3 position = default, string tag = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.transform.position = position;
            if (tag != null) go.tag = tag;
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // Fields as the scene sets them, private [SerializeField] ones included.
        protected static void Set(object target, string field, object value) { Level.Set(target, field, value); }

        protected static T Get<T>(object target, string field) { return Level.Get<T>(target, field); }

        // A method the engine or an animation event would call by name.
        protected static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length == args.Length) return m.Invoke(m.IsStatic ? null : target, args);
            throw new MissingMethodException(target.GetType().Name, method);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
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
            // Seeded so every test draws the same random sequence, whatever ran before it.
            UnityEngine.Random.InitState(0);
            ResetGameStatics();
            // Each test gets its own GUID-named folder, so it never reads another test's saves.
            // Dispose deletes the folder.
            saves = Path.Combine(Path.GetTempPath(), "raccoo-tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = saves;
        }

        public void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(saves)) Directory.Delete(saves, true);
        }

        // The game's statics live on between scenes; a new test starts with them as they were at start-up
        // (lists emptied, delegates and the input actions dropped).
        static Dictionary<FieldInfo, object> startUp;

        static void ResetGameStatics()
        {
            // The snapshot is taken once, by the first test, and every later test restores from
            // it.
            if (startUp == null)
            {
                startUp = new Dictionary<FieldInfo, object>();
                foreach (Type t in typeof(Singleton<>).Assembly.GetTypes())
                {
                    // An open generic type has no static fields that can be read without type
                    // arguments.
                    if (t.ContainsGenericParameters) continue;
                    // The static initializers run first, so the snapshot holds the values they set
                    // rather than defaults.
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    // Constants and readonly fields are left out because they cannot be written
                    // back.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) startUp[f] = f.GetValue(null);
                }
            }
            foreach (KeyValuePair<FieldInfo, object> s in startUp)
            {
                // The snapshot holds the same list object the field points to, so the list is
                // emptied in place rather than reassigned.
                if (s.Value is IList list) list.Clear();
                else s.Key.SetValue(null, s.Value);
            }
        }

        // A GameObject with one component, placed as the scene would.
        protected static T Make<T>(string name = null, Vector3 position = default, string tag = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.transform.position = position;
            if (tag != null) go.tag = tag;
            // A component the GameObject already has, such as Transform, is returned instead of
            // being added twice.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // Fields as the scene sets them, private [SerializeField] ones included.
        protected static void Set(object target, string field, object value) { Level.Set(target, field, value); }

        protected static T Get<T>(object target, string field) { return Level.Get<T>(target, field); }

        // A button pressed for one frame and let go.
        protected static void Tap(UnityEngine.InputSystem.InputAction action)
        {
            action.Press();
            // The press and the release each get a frame, so the action is seen down and then up.
            Host.Step(1 / 60f);
            action.Release();
            Host.Step(1 / 60f);
        }

        // A method the engine or an animation event would call by name.
        protected static object Call(object target, string method, params object[] args)
        {
            // Base types are walked because DeclaredOnly hides inherited members. The first method
            // with the right name and argument count wins, and a derived type is searched before
            // its base.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length == args.Length) return m.Invoke(m.IsStatic ? null : target, args);
            throw new MissingMethodException(target.GetType().Name, method);
        }
    }
}

// Stand-in for Steamworks.NET's SteamAPI: Init always finds the stand-in's Steam running; RunCallbacks delivers the
// callbacks queued since the last run to every Callback<T> registered for their type.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly List<object> pending = new List<object>();
        internal static readonly List<ICallbackTarget> registered = new List<ICallbackTarget>();

        public static bool Init()
        {
            return true;
        }

        public static void Shutdown()
        {
            pending.Clear();
            registered.Clear();
        }

        public static void RunCallbacks()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (object callback in due)
                foreach (ICallbackTarget target in registered.ToArray())
                    target.Dispatch(callback);
        }

        // Stand-in only: queues a callback (as Steam would send it) for the next RunCallbacks.
        public static void Post<T>(T callback) where T : struct
        {
            pending.Add(callback);
        }

        static SteamAPI()
        {
            UnityEngine.Host.onReset += Shutdown;
        }
    }
}

// Stand-in for Steamworks.NET's Callback<T>: Create registers a delegate that SteamAPI.RunCallbacks calls with each
// queued callback of type T, until Dispose.
namespace Steamworks
{
    internal interface ICallbackTarget
    {
        void Dispatch(object callback);
    }

    public sealed class Callback<T> : ICallbackTarget where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        Callback(DispatchDelegate func)
        {
            m_Func = func;
            SteamAPI.registered.Add(this);
        }

        public void Dispose()
        {
            SteamAPI.registered.Remove(this);
        }

        void ICallbackTarget.Dispatch(object callback)
        {
            if (callback is T param)
                m_Func(param);
        }
    }
}

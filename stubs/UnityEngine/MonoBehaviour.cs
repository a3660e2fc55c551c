// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke by method name; the life messages are sent by Host.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine, null);
        }

        /// <summary>
        /// Unity's StartCoroutine also takes just a method name, since its value is optional; this
        /// stub needs the value argument.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Host.FindMethod(GetType(), methodName, value);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
            IEnumerator routine = (IEnumerator)method.Invoke(this, args);
            return Host.StartCoroutine(this, routine, methodName);
        }

        /// <summary>
        /// Unity also has StopCoroutine(IEnumerator); this stub lacks it.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { Host.StopCoroutines(this, c => c == routine); }

        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, c => c.methodName == methodName); }

        public void StopAllCoroutines() { Host.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { Host.AddInvoke(this, methodName, time, repeatRate); }

        public void CancelInvoke() { Host.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { Host.CancelInvoke(this, methodName); }

        public bool IsInvoking() { return Host.IsInvoking(this, null); }

        public bool IsInvoking(string methodName) { return Host.IsInvoking(this, methodName); }
    }
}

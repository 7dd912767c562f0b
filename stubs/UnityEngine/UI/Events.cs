// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners and persistent "Type.Method(arg)" calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        public Component owner;
        string[] persistent = new string[0];
        [NonSerialized] protected Delegate calls;

        public void AddPersistent(string spec) { persistent = persistent.Append(spec).ToArray(); }
        public void RemoveAllListeners() { calls = null; }

        // Runs the persistent calls; false (nothing to run) on a prefab asset.
        protected bool Invoke(object value, bool dynamic)
        {
            if (owner && owner.gameObject.asset) return false;
            foreach (string spec in persistent)
                Call(spec, value, dynamic);
            return true;
        }

        void Call(string spec, object value, bool dynamic)
        {
            int p = spec.IndexOf('('), dot = (p < 0 ? spec : spec.Substring(0, p)).LastIndexOf('.');
            string arg = p < 0 ? null : spec.Substring(p + 1).TrimEnd(')', ' ').Trim().Trim('"', '\'');
            // Unity's persistent calls store a serialized reference to their target object; this
            // stub keeps only the type name and finds a target at call time through Target, so
            // with several live objects of that type it can reach a different one than Unity
            // would.
            Type type = Resources.TypeOf(spec.Substring(0, dot).Trim());
            string name = (p < 0 ? spec.Substring(dot + 1) : spec.Substring(dot + 1, p - dot - 1)).Trim();
            var methods = type == null ? new MethodInfo[0] : type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(m => m.Name == name).ToArray();
            int want = arg != null || dynamic ? 1 : 0;
            MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == want) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            object target = method == null || method.IsStatic ? null : Target(type);
            if (method == null || !method.IsStatic && target == null) {
                Debug.LogError("UnityEvent: no target for " + spec);
                return;
            }
            var ps = method.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { Convert(arg ?? value, ps[0].ParameterType) };
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        // First on the owner's object or its parents, else the first live one anywhere.
        object Target(Type type)
        {
            for (Transform t = owner != null ? owner.transform : null; t != null; t = t.parent) {
                if (type == typeof(GameObject))
                    return t.gameObject;
                Component c = t.GetComponent(type);
                if (c != null)
                    return c;
            }
            return Object.FindObjectsOfType(type).FirstOrDefault();
        }

        static object Convert(object v, Type to)
        {
            if (v == null || to.IsInstanceOfType(v)) return v;
            return to.IsEnum ? Enum.Parse(to, v.ToString()) : System.Convert.ChangeType(v, to, CultureInfo.InvariantCulture);
        }

    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { calls = Delegate.Combine(calls, call); }
        public void RemoveListener(UnityAction call) { calls = Delegate.Remove(calls, call); }
        public void Invoke() { if (Invoke(null, false)) (calls as UnityAction)?.Invoke(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { calls = Delegate.Combine(calls, call); }
        public void RemoveListener(UnityAction<T0> call) { calls = Delegate.Remove(calls, call); }
        public void Invoke(T0 arg0) { if (Invoke(arg0, true)) (calls as UnityAction<T0>)?.Invoke(arg0); }
    }
}

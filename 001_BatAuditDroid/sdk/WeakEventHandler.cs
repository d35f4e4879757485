using System;
using System.Reflection;

namespace BatAudit.SDK
{
    /// <summary>
    /// An event handler that does not keep its target alive: Handler calls it only while the
    /// target lives.
    /// </summary>
    public class WeakEventHandler<T>
    {
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public WeakEventHandler(EventHandler<T> handler)
        {
            _target = new WeakReference(handler.Target);
            _method = handler.Method;
        }

        public void Handler(object sender, T e)
        {
            object target = _target.Target;
            if (target != null)
            {
                _method.Invoke(target, new object[] { sender, e });
            }
        }
    }
}

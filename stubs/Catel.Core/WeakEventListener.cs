// Stand-in for Catel.Core 4 (not served): WeakEventListener.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Catel
{
    /// <summary>Subscribes to an event of <typeparamref name="TSource"/> by name while holding the target only weakly.</summary>
    public class WeakEventListener<TTarget, TSource, TEventArgs> : IWeakEventListener
        where TTarget : class where TSource : class where TEventArgs : EventArgs
    {
        public delegate void OpenInstanceHandler(TTarget target, object sender, TEventArgs e);

        private readonly WeakReference _target;
        private readonly OpenInstanceHandler _handler;
        private readonly MethodInfo _method;
        private readonly TSource _source;
        private readonly EventInfo _event;
        private readonly Delegate _delegate;

        private WeakEventListener(TTarget target, TSource source, string eventName, OpenInstanceHandler handler)
        {
            _target = new WeakReference(target);
            // A handler bound to the target itself is kept as a method only, so the source does not keep the target alive.
            _handler = ReferenceEquals(handler.Target, target) ? null : handler;
            _method = handler.Method;
            _source = source;
            _event = source.GetType().GetEvent(eventName) ?? typeof(TSource).GetEvent(eventName)
                ?? throw new ArgumentException($"Event '{eventName}' not found on '{typeof(TSource).Name}'");
            _delegate = Delegate.CreateDelegate(_event.EventHandlerType, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            _event.AddEventHandler(source, _delegate);
        }

        public static IWeakEventListener SubscribeToWeakEvent(TTarget target, TSource source, string eventName, OpenInstanceHandler handler)
            => new WeakEventListener<TTarget, TSource, TEventArgs>(target, source, eventName, handler);

        public void Detach() => _event.RemoveEventHandler(_source, _delegate);

        private void OnEvent(object sender, TEventArgs e)
        {
            if (!(_target.Target is TTarget target))
            {
                Detach();
                return;
            }

            if (_handler != null)
            {
                _handler(target, sender, e);
                return;
            }

            try
            {
                _method.Invoke(target, new object[] { target, sender, e });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}

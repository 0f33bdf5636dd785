/*
 * Logs the timing and threading of each incoming WCF request at four points: receipt, operation
 * start, operation end and reply. Applied to a service class, the attribute adds itself as a
 * message inspector on every endpoint and wraps each operation's invoker when the host builds its
 * dispatchers. On receipt it creates a CallState, stores it in the message properties and returns
 * it as correlation state. The wrapping invoker finds that CallState through OperationContext and
 * stamps the dispatch offsets on it. BeforeSendReply gets the same object back and logs the
 * totals. Request ids come from one static counter shared by all calls.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using NLog;

namespace NetExamService
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class WcfBaselineDiagnosticsAttribute : Attribute, IServiceBehavior, IDispatchMessageInspector
    {
        /// <summary>
        /// Key under which the per-request CallState is stored in the incoming message properties,
        /// so the invoker can find it without seeing the correlation state.
        /// </summary>
        private const string CallStatePropertyName = "NetExam.WcfCallState";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all requests; Interlocked.Increment makes the first id 1 and keeps ids unique
        /// across concurrent threads.
        /// </summary>
        private static long _nextCallId;

        public object AfterReceiveRequest(ref Message request,
            IClientChannel channel,
            InstanceContext instanceContext)
        {
            // The CallState's stopwatch starts when it is constructed here, so every later offset
            // (QueueMs, TotalMs) is measured from this receipt point.
            CallState call = new CallState(Interlocked.Increment(ref _nextCallId),
                request.Headers.Action,
                GetMessageId(request));
            // The invoker is not handed the correlation state, so it reads the CallState from here
            // through CurrentCall.
            request.Properties[CallStatePropertyName] = call;

            Logger.Info("CLIENT WCF RECEIVED RequestId={0}; Action={1}; MessageId={2}; ThreadId={3}; IsThreadPool={4}; SyncContext={5}",
                call.Id,
                call.Action,
                call.MessageId,
                Thread.CurrentThread.ManagedThreadId,
                Thread.CurrentThread.IsThreadPoolThread,
                DescribeSynchronizationContext());

            // WCF hands this value back as correlationState to BeforeSendReply for the same
            // request.
            return call;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Anything that is not a CallState, null included, becomes null here, and nothing is
            // logged.
            CallState call = correlationState as CallState;
            if (call == null)
            {
                return;
            }

            call.Stopwatch.Stop();
            // AfterDispatchMs is the time between the end of the operation and the reply being
            // ready. For example, TotalMs 120 with DispatchEndedAtMs 95 logs 25. It logs -1 when
            // no dispatch end was recorded. Each reply field is guarded against a null reply.
            Logger.Info("CLIENT WCF REPLY READY RequestId={0}; Action={1}; RequestMessageId={2}; ReplyAction={3}; ReplyMessageId={4}; RelatesTo={5}; ThreadId={6}; TotalMs={7}; AfterDispatchMs={8}; IsFault={9}",
                call.Id,
                call.Action,
                call.MessageId,
                reply == null ? string.Empty : reply.Headers.Action,
                GetMessageId(reply),
                GetRelatesTo(reply),
                Thread.CurrentThread.ManagedThreadId,
                call.Stopwatch.ElapsedMilliseconds,
                call.DispatchEndedAtMs < 0 ? -1 : call.Stopwatch.ElapsedMilliseconds - call.DispatchEndedAtMs,
                reply != null && reply.IsFault);
        }

        /// <summary>
        /// The cast assumes every entry in ChannelDispatchers is a ChannelDispatcher; any other
        /// type would throw InvalidCastException while the host opens.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher channelDispatcher = (ChannelDispatcher)channelDispatcherBase;
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // This single attribute instance serves every endpoint and every concurrent
                    // call, so per-request data lives only in CallState objects.
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
                    foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        // Each operation gets its own wrapper around its existing invoker; the
                        // operation name is kept only for log lines.
                        operation.Invoker = new DiagnosticsOperationInvoker(operation.Name, operation.Invoker);
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase,
            System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints,
            BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// Returns null when there is no current operation context or the request never passed
        /// through AfterReceiveRequest; callers then skip all per-call logging.
        /// </summary>
        private static CallState CurrentCall
        {
            get
            {
                OperationContext context = OperationContext.Current;
                if (context == null || !context.IncomingMessageProperties.ContainsKey(CallStatePropertyName))
                {
                    return null;
                }

                return context.IncomingMessageProperties[CallStatePropertyName] as CallState;
            }
        }

        /// <summary>
        /// Returns the context's full type name, or the literal text "null" when the thread has
        /// none.
        /// </summary>
        private static string DescribeSynchronizationContext()
        {
            if (SynchronizationContext.Current != null)
            {
                return SynchronizationContext.Current.GetType().FullName;
            }

            return "null";
        }

        /// <summary>
        /// Returns an empty string for a missing message or header, so log fields never print null.
        /// </summary>
        private static string GetMessageId(Message message)
        {
            if (message == null || message.Headers.MessageId == null)
            {
                return string.Empty;
            }

            return message.Headers.MessageId.ToString();
        }

        private static string GetRelatesTo(Message message)
        {
            if (message == null || message.Headers.RelatesTo == null)
            {
                return string.Empty;
            }

            return message.Headers.RelatesTo.ToString();
        }

        /// <summary>
        /// Timing record for one request. The dispatch offsets are milliseconds on its own
        /// stopwatch and stay -1 until the invoker stamps them.
        /// </summary>
        private sealed class CallState
        {
            public readonly long Id;
            public readonly string Action;
            public readonly string MessageId;
            public readonly Stopwatch Stopwatch = Stopwatch.StartNew();
            public long DispatchStartedAtMs = -1;
            public long DispatchEndedAtMs = -1;

            public CallState(long id, string action, string messageId)
            {
                Id = id;
                Action = action ?? string.Empty;
                MessageId = messageId ?? string.Empty;
            }
        }

        private sealed class DiagnosticsOperationInvoker : IOperationInvoker
        {
            private readonly string _operationName;
            private readonly IOperationInvoker _inner;
            /// <summary>
            /// One invoker serves all concurrent calls to its operation. This map carries each
            /// async call's CallState from InvokeBegin to InvokeEnd, which receives only the
            /// IAsyncResult.
            /// </summary>
            private readonly ConcurrentDictionary<IAsyncResult, CallState> _asyncCalls =
                new ConcurrentDictionary<IAsyncResult, CallState>();

            public DiagnosticsOperationInvoker(string operationName, IOperationInvoker inner)
            {
                _operationName = operationName;
                _inner = inner;
            }

            public object[] AllocateInputs()
            {
                return _inner.AllocateInputs();
            }

            public bool IsSynchronous
            {
                get { return _inner.IsSynchronous; }
            }

            /// <summary>
            /// Synchronous path: the finally block logs the end and sets DispatchEndedAtMs even
            /// when the operation throws.
            /// </summary>
            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                CallState call = CurrentCall;
                Stopwatch dispatch = LogDispatchBegin(call);
                try
                {
                    return _inner.Invoke(instance, inputs, out outputs);
                }
                finally
                {
                    LogDispatchEnd(call, dispatch);
                }
            }

            /// <summary>
            /// Asynchronous path: the begin offset is stamped on the CallState now; the dispatch
            /// length is later taken from the offsets rather than from a stopwatch.
            /// </summary>
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                CallState call = CurrentCall;
                LogDispatchBegin(call);
                IAsyncResult result = _inner.InvokeBegin(instance, inputs, callback, state);
                if (call != null)
                {
                    // Stored only when a CallState exists, so untracked calls leave no entry
                    // behind.
                    _asyncCalls[result] = call;
                }

                return result;
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                CallState call;
                // Removing the entry keeps the map from growing across calls; if no entry exists,
                // call stays null and only the inner result is returned.
                _asyncCalls.TryRemove(result, out call);
                try
                {
                    return _inner.InvokeEnd(instance, out outputs, result);
                }
                finally
                {
                    if (call != null)
                    {
                        // For example, a call that started at 40 ms and ends at 130 ms logs
                        // DispatchMs 90.
                        LogDispatchEnd(call, call.DispatchStartedAtMs);
                    }
                }
            }

            /// <summary>
            /// QueueMs is the time from receipt to operation start. The returned stopwatch times
            /// the operation separately for the synchronous path.
            /// </summary>
            private Stopwatch LogDispatchBegin(CallState call)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                if (call != null)
                {
                    call.DispatchStartedAtMs = call.Stopwatch.ElapsedMilliseconds;
                    Logger.Info("CLIENT WCF DISPATCH BEGIN RequestId={0}; Operation={1}; QueueMs={2}; ThreadId={3}; IsThreadPool={4}; SyncContext={5}",
                        call.Id,
                        _operationName,
                        call.DispatchStartedAtMs,
                        Thread.CurrentThread.ManagedThreadId,
                        Thread.CurrentThread.IsThreadPoolThread,
                        DescribeSynchronizationContext());
                }

                return stopwatch;
            }

            private void LogDispatchEnd(CallState call, Stopwatch dispatch)
            {
                // Stopped even when there is no CallState, before the early return.
                dispatch.Stop();
                if (call == null)
                {
                    return;
                }

                call.DispatchEndedAtMs = call.Stopwatch.ElapsedMilliseconds;
                Logger.Info("CLIENT WCF DISPATCH END RequestId={0}; Operation={1}; DispatchMs={2}; TotalMs={3}; ThreadId={4}",
                    call.Id,
                    _operationName,
                    dispatch.ElapsedMilliseconds,
                    call.DispatchEndedAtMs,
                    Thread.CurrentThread.ManagedThreadId);
            }

            /// <summary>
            /// Overload for the asynchronous path: DispatchMs is the difference of two offsets on
            /// the call's own stopwatch. The caller must pass a non-null call.
            /// </summary>
            private void LogDispatchEnd(CallState call, long dispatchStartMs)
            {
                call.DispatchEndedAtMs = call.Stopwatch.ElapsedMilliseconds;
                Logger.Info("CLIENT WCF DISPATCH END RequestId={0}; Operation={1}; DispatchMs={2}; TotalMs={3}; ThreadId={4}",
                    call.Id,
                    _operationName,
                    call.DispatchEndedAtMs - dispatchStartMs,
                    call.DispatchEndedAtMs,
                    Thread.CurrentThread.ManagedThreadId);
            }
        }
    }
}

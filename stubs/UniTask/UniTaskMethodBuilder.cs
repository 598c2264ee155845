// Stand-in for Cysharp UniTask (not the real library), written from its callers in src/:
// the builders the compiler uses for async methods returning UniTask, UniTask<T> and UniTaskVoid.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public sealed class UniTaskMethodBuilder
    {
        private readonly Completion m_Completion = new Completion();

        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder();
        public UniTask Task => new UniTask(m_Completion);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => m_Completion.Complete();
        public void SetException(Exception exception) => m_Completion.Complete(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Completion.Await(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Completion.Await(ref awaiter, ref stateMachine);
    }

    public sealed class UniTaskMethodBuilder<T>
    {
        private readonly Completion<T> m_Completion = new Completion<T>();

        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T>();
        public UniTask<T> Task => new UniTask<T>(m_Completion);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetException(Exception exception) => m_Completion.Complete(exception);

        public void SetResult(T result)
        {
            m_Completion.Result = result;
            m_Completion.Complete();
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Completion.Await(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Completion.Await(ref awaiter, ref stateMachine);
    }

    public sealed class UniTaskVoidMethodBuilder
    {
        private readonly Completion m_Completion = new Completion();

        public static UniTaskVoidMethodBuilder Create() => new UniTaskVoidMethodBuilder();
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }

        /// <summary>
        /// Nobody awaits a UniTaskVoid, so what escapes it is logged; a cancellation is the
        /// expected way to stop one and is dropped, as UniTask does.
        /// </summary>
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException))
            {
                Debug.LogException(exception);
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Completion.Await(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Completion.Await(ref awaiter, ref stateMachine);
    }
}

/*
 * Runs queued file operations one at a time, in the order they were added. AddOperation enqueues
 * and tries to start work, and BeginOperation awaits the operation, completes its
 * CompletionSource, clears activeOperation and calls ProcessOperations again, so each finish
 * starts the next item. A failing operation faults its own task and cancels every operation still
 * waiting. The queue and activeOperation are used without locks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace RenmeVia.IO
{
    public class FileOperationManager
    {
        /// <summary>
        /// A function that runs when an exception is thrown in an operation.
        /// If not set then the exception will be logged.
        /// </summary>
        public event Func<Exception, Task> ExceptionThrown;

        private readonly Queue<Operation> pendingOperations = new Queue<Operation>();

        /// <summary>
        /// Null while idle; it is set before BeginOperation starts and cleared in its finally
        /// block, which keeps a second operation from starting while one runs.
        /// </summary>
        private Operation activeOperation;

        public bool IsComplete
        {
            get { return activeOperation == null && pendingOperations.Count == 0; }
        }

        public void ProcessOperations()
        {
            // Returning while one is active is safe because the active operation's completion
            // calls this method again.
            if (activeOperation != null || pendingOperations.Count == 0)
            {
                return;
            }

            activeOperation = pendingOperations.Dequeue();
            BeginOperation(activeOperation);
        }

        /// <summary>
        /// Each instance owns a single CompletionSource, and completing it twice throws, so an
        /// operation object should be added to the queue only once.
        /// </summary>
        public abstract class Operation
        {
            public readonly TaskCompletionSource<bool> CompletionSource;

            public abstract Task DoWork();

            protected Operation()
            {
                CompletionSource = new TaskCompletionSource<bool>();
            }
        }

        /// <summary>
        /// The returned task completes when this operation does, faults with its exception, or is
        /// canceled if an earlier operation failed before it started.
        /// </summary>
        public async Task AddOperation(Operation operation)
        {
            pendingOperations.Enqueue(operation);
            ProcessOperations();

            await operation.CompletionSource.Task;
        }

        /// <summary>
        /// Declared async void, so callers can't await it; outcomes reach them only through the
        /// operation's CompletionSource.
        /// </summary>
        private async void BeginOperation(Operation operation)
        {
            try
            {
                await operation.DoWork();
                operation.CompletionSource.SetResult(true);
            }
            catch (Exception exception)
            {
                if (ExceptionThrown != null)
                {
                    await ExceptionThrown(exception);
                }
                else
                {
                    Debug.LogError("Error occurred while saving.");
                    Debug.LogException(exception);
                }

                // Set after the handler has been awaited, so callers awaiting this operation
                // resume only once the handler is done.
                operation.CompletionSource.SetException(exception);
                CancelPendingOperations();
            }
            finally
            {
                // Cleared in finally so the ProcessOperations call below can start the next queued
                // item; after a failure the queue is already empty.
                activeOperation = null;
            }

            ProcessOperations();
        }

        private void CancelPendingOperations()
        {
            while (pendingOperations.Count > 0)
            {
                pendingOperations.Dequeue().CompletionSource.SetCanceled();
            }
        }
        
        /// <summary>
        /// Calls to this method are removed at compile time unless SAVEDATA_LOGGING_ENABLED is
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("SAVEDATA_LOGGING_ENABLED")]
        private void Log(string message)
        {
            Debug.Log($"{nameof(FileOperationManager)}: {message}");
        }
    }
}

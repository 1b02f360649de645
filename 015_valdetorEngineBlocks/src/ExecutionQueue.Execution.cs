/*
 * Runs queued notebooks on a pool of worker threads while a second pool loads the log data those
 * notebooks need. StartExecution spawns both pools. Execution workers repeatedly pop the first
 * runnable notebook, keep it in the currently-executing list while it runs, and raise
 * NotebookExecuteCompleted with its elapsed time. A notebook whose investigation has no log stays
 * queued and gets a dataset request. Dataset workers pass each request to the LoadDatasetRequest
 * handler, then attach the returned log to every waiting notebook or, on null, drop those
 * notebooks. Every list is guarded by the lock on _executionQueueList.
 */
using valdetor.SuperLogging;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace valdetor.Engine.Blocks
{
    public partial class ExecutionQueue
    {
        /// <summary>
        /// Executed when we need to start the notebook execution
        /// </summary>
        /// <param name="numberOfThreads"></param>
        public void StartExecution(int numberOfThreads = 4)
        {
            // This check sits outside the lock, so once started, later calls return at once and
            // their thread count is ignored.
            if (_executionStarted)
            {
                return;
            }

            lock (_executionQueueList)
            {
                // Zero or a negative count keeps the current value, which is 4 unless an earlier
                // start changed it.
                if (numberOfThreads > 0)
                {
                    _numberOfThreads = numberOfThreads;
                }

                _threads = new();

                for (var i = 0; i < _numberOfThreads; i++)
                {
                    var thread = new Thread(ExecutionThreadMethod);

                    thread.Priority = ThreadPriority.BelowNormal;
                    _threads.Add(thread);
                    thread.Start();
                }

                // Dataset threads never outnumber execution threads: StartExecution(2) gives 2
                // execution and 2 dataset threads instead of 3, and the field keeps the lowered
                // value.
                if (_numberOfDatasetThreads > _numberOfThreads)
                {
                    _numberOfDatasetThreads = _numberOfThreads;
                }

                _datasetThreads = [];

                for (var i = 0; i < _numberOfDatasetThreads; i++)
                {
                    var thread = new Thread(DatasetThreadMethod);
                    thread.Priority = ThreadPriority.BelowNormal;
                    _datasetThreads.Add(thread);
                    thread.Start();
                }

                // Each worker sets this back to false when its loop ends after StopExecution.
                _executionStarted = true;
            }
        }

        private void ExecutionThreadMethod()
        {
            while (!StopExecution)
            {
                try
                {
                    ValdetorNotebook? notebook = null;
                    // While paused, nothing is popped, so the idle branch runs and the
                    // once-a-second update events keep firing.
                    if (ExecutionPaused == false)
                    {
                        notebook = PopNextNotebook();
                    }

                    if (notebook != null)
                    {
                        // The notebook is registered before it runs so HasOrWillBeExecuted and
                        // PopNextNotebook treat it as in progress. The finally removes it even if
                        // ExecuteAll throws, in which case the outer catch logs the error and no
                        // completion event is raised.
                        AddToCurrentlyExecutingList(notebook);

                        Stopwatch stopwatch = Stopwatch.StartNew();

                        try
                        {
                            notebook.ExecuteAll();
                        }
                        finally
                        {
                            RemoveFromCurrentlyExecutingList(notebook);
                        }
                        
                        if (NotebookExecuteCompleted != null)
                        {
                            try
                            {
                                // Handler errors are logged and swallowed so the worker survives;
                                // LastExecutionUpdate only advances when the handler returns
                                // normally.
                                NotebookExecuteCompleted(notebook, stopwatch.ElapsedMilliseconds);
                                LastExecutionUpdate = DateTime.UtcNow;
                            }
                            catch (Exception ex)
                            {
                                // log for now an swallow the exception
                                Log.Error(ex, "NotebookExecuteCompleted Error");
                            }
                        }
                    }
                    else
                    {
                        // When idle, an update event carrying a null notebook and a fixed 1000 ms
                        // is raised once a second has passed since the last update. Example: a
                        // completion at t=0 followed by an empty queue gives an event near t=1s,
                        // then about one per second.
                        Thread.Sleep(10);
                        
                        // if we sleep for over a second we send out an update event
                        if ((DateTime.UtcNow - LastExecutionUpdate).TotalSeconds >= 1)
                        {
                            if (NotebookExecuteCompleted != null)
                            {
                                NotebookExecuteCompleted(null, 1000);
                            }

                            LastExecutionUpdate = DateTime.UtcNow;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ExecutionThreadMethod - Error");
                    // Any error is logged and the loop goes on; only StopExecution ends a worker.
                    continue;
                }
            }

            // Whichever worker exits first clears the flag, so IsExecutionStarted turns false
            // before every thread has stopped.
            _executionStarted = false;
        }

        private void RemoveFromCurrentlyExecutingList(ValdetorNotebook notebook)
        {
            // Shares the queue's lock so this list and the queue change together as seen by
            // readers such as GetNotebooksCurrentlyExecuting.
            lock (_executionQueueList)
            {
                _currentlyExecutingList.Remove(notebook);
            }
        }

        private void AddToCurrentlyExecutingList(ValdetorNotebook notebook)
        {
            lock (_executionQueueList)
            {
                _currentlyExecutingList.Add(notebook);
            }
        }

        private void DatasetThreadMethod()
        {
            while (!StopExecution)
            {
                try
                {
                    // No request is taken while no LoadDatasetRequest handler is attached.
                    if (LoadDatasetRequest != null)
                    {

                        if (CountDatasetRequestsNotLoaded() > 0)
                        {
                            DataSetRequest? request = GrabNextDatasetRequest();
                            if (request != null)
                            {
                                // The handler runs outside the lock, so a slow load does not block
                                // queue operations or other workers.
                                SuperLog log = LoadDatasetRequest(request.DatasetId);

                                if (log != null)
                                {
                                    lock (_executionQueueList)
                                    {
                                        // The log goes to every queued notebook waiting on this
                                        // dataset id, which lets PopNextNotebook release them.
                                        SetNewLog(_executionQueueList, log, request.DatasetId);
                                    }
                                }
                                else
                                {
                                    lock (_executionQueueList)
                                    {
                                        // A null log counts as a failed load: the waiting
                                        // notebooks leave the queue with errored blocks.
                                        HandleLogError(_executionQueueList, request.DatasetId);
                                    }
                                }

                                // The request is removed either way, so a notebook queued later
                                // with the same dataset id raises a fresh request.
                                RemoveRequest(request.DatasetId);
                            }
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ExecutionThreadMethod - Error");
                    continue;
                }
            }

            _executionStarted = false;
        }

        private ValdetorNotebook? PopNextNotebook()
        {
            lock (_executionQueueList)
            {
                // Scans from the front, so the first runnable notebook wins and earlier ones that
                // are blocked are skipped, not removed.
                for (var i = 0; i < _executionQueueList.Count; i++)
                {
                    var notebook = _executionQueueList[i];
                    if (notebook != null && notebook.Investigation != null)
                    {
                        // Notebooks without a log are skipped and ensure one dataset request
                        // exists; the nested calls re-enter the lock already held by this thread.
                        if (notebook.Investigation.Log == null)
                        {
                            if (notebook.Investigation.DatasetId != Guid.Empty)
                            {
                                // is there a dataset request for this investigation?
                                if (DoesDatasetRequestExist(notebook.Investigation.DatasetId) == false)
                                {
                                    AddDatasetRequest(notebook.Investigation.DatasetId);
                                }
                            }
                        }
                        else // we have the log
                        {
                            // The notebook named "~~MAIN~~" is returned as soon as its log is
                            // present; every other notebook also waits for its investigation's
                            // main notebook to finish.
                            if (notebook.Name == "~~MAIN~~")
                            {
                                _executionQueueList.RemoveAt(i);
                                return notebook;
                            }
                            if (notebook.Investigation.MainNotebook != null)
                            {
                                if (notebook.Investigation.MainNotebook.IsExecuted)
                                {
                                    // A queued copy of a notebook that is already running is
                                    // discarded, and i-- keeps the index on the item shifted into
                                    // slot i. Example: queue [A, B] with A running removes A,
                                    // resets i to 0 and checks B next.
                                    if (_currentlyExecutingList.Any(p => p.NotebookId == notebook.NotebookId))
                                    {
                                        _executionQueueList.RemoveAt(i);
                                        i--;
                                    }
                                    else
                                    {
                                        _executionQueueList.RemoveAt(i);
                                        return notebook;
                                    }
                                }
                            }
                        }
                    }
                }

                // Null when every entry lacks a log or waits on its main notebook.
                return null;
            }
        }

        /// <summary>
        /// Callers hold the lock; notebooks that already have a log keep it.
        /// </summary>
        private static void SetNewLog(List<ValdetorNotebook> executionList, valdetor.Engine.Model.Super.SuperLog log, Guid datasetId)
        {
            foreach (var notebook in executionList)
            {
                if (notebook.Investigation != null)
                {
                    if ((notebook.Investigation.DatasetId == datasetId) && (notebook.Investigation.Log == null))
                    {
                        notebook.Investigation.SetNewLog(log);
                    }
                }
            }
        }

        private void HandleLogError(List<ValdetorNotebook> executionList, Guid datasetId)
        {
            // Matches are gathered first because removing from executionList inside its own
            // foreach would throw.
            var removeList = new List<ValdetorNotebook>();
            foreach (var notebook in executionList)
            {
                if (notebook.Investigation != null)
                {
                    if ((notebook.Investigation.DatasetId == datasetId) && (notebook.Investigation.Log == null))
                    {
                        removeList.Add(notebook);
                    }
                }
            }

            foreach (var notebook in removeList)
            {
                executionList.Remove(notebook);
                foreach (var block in notebook.Blocks)
                {
                    // Every block of a dropped notebook is marked as failed with a user-facing
                    // message.
                    block.SetExecutedWithError("Couldn't load log data - please contact support");
                }

                // Every collected notebook had a non-null Investigation, so this check passes
                // here.
                ArgumentNullException.ThrowIfNull(notebook.Investigation, "notebook.Investigation");

                // Removes all requests with this dataset id, not just the first one.
                RemoveDatasetRequest(notebook.Investigation.DatasetId);
            }
        }

    }
}

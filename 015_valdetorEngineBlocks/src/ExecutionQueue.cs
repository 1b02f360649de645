using valdetor.SuperLogging;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Singleton class that manages an execution queue for notebooks
    /// </summary>
    public partial class ExecutionQueue
    {
        /// <summary>
        /// Created lazily on first access. The constructor is public, so separate instances can
        /// still be made.
        /// </summary>
        private static ExecutionQueue? _instance = null;

        public bool ExecutionPaused { get; set; }

        /// <summary>
        /// Singleton instance to the execution queue, used to manage the notebooks awaiting execution
        /// </summary>
        public static ExecutionQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExecutionQueue();
                }

                return _instance;
            }
        }

        /// <summary>
        /// This list is also the single lock object guarding the queue, the executing list and the
        /// dataset requests.
        /// </summary>
        private readonly List<ValdetorNotebook> _executionQueueList;
        private readonly List<ValdetorNotebook> _currentlyExecutingList;

        private readonly List<DataSetRequest> _datasetRequests;

        private int _numberOfThreads = 4;
        private int _numberOfDatasetThreads = 3;
        private List<Thread>? _threads;
        /// <summary>
        /// Set by StartExecution and cleared by any worker thread that exits its loop.
        /// </summary>
        private bool _executionStarted = false;
        private List<Thread>? _datasetThreads;

        /// <summary>
        /// Initializes a new instance of the ExecutionQueue class.
        /// </summary>
        public ExecutionQueue()
        {
            _executionQueueList = [];
            _datasetRequests = [];
            _currentlyExecutingList = [];
        }

        /// <summary>
        /// Sets the execution queue to stop execution
        /// </summary>
        public bool StopExecution { get; set; } = false;

        /// <summary>
        /// If execution has started.
        /// </summary>
        public bool IsExecutionStarted { get { return _executionStarted; } }

        /// <summary>
        /// Last update for execution, it allows clients to report to the user that things are working.
        /// </summary>
        public DateTime LastExecutionUpdate { get; private set; }

        /// <summary>
        /// Delegate event that is fired when a notebook has completed executing
        /// This event will also be fired if no notebooks are present for a second in order to provide
        /// an update progress notice back to the client
        /// </summary>
        public event NotebookExecutedDelegate? NotebookExecuteCompleted;

        /// <summary>
        /// Delegate event that is fired when a dataset needs to be loaded for an execution queue
        /// </summary>
        public event LoadDatasetDelegate? LoadDatasetRequest;

 
        
        /// <summary>
        /// Create a copy of the list of notebooks in the execution queue
        /// </summary>
        /// <returns></returns>
        public ValdetorNotebook[] GetNotebooksInQueue()
        {
            lock (_executionQueueList)
            {
                return _executionQueueList.ToArray();
            }
        }

        /// <summary>
        /// Get the notebooks currently being executed (if any)
        /// </summary>
        /// <returns></returns>
        public ValdetorNotebook[] GetNotebooksCurrentlyExecuting()
        {
            lock (_executionQueueList)
            {
                return _currentlyExecutingList.ToArray();
            }
        }

        /// <summary>
        /// Create a copy of the list of data set requests for the execution queue
        /// </summary>
        /// <returns></returns>
        public DataSetRequest[] GetDataRequests()
        {
            lock (_executionQueueList)
            {
                return _datasetRequests.ToArray();
            }
        }

        /// <summary>
        /// Gets the current number of notebooks in the execution queue
        /// </summary>
        /// <returns></returns>
        public int GetCurrentExecutionCount()
        {
            lock (_executionQueueList)
            {
                return _executionQueueList.Count;
            }
        }

        /// <summary>
        /// Get the number of threads currently running, will be 0 if execution has not started.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfRunningThreads()
        {
            if (IsExecutionStarted)
            {
                // Reports the configured count, not a count of live threads.
                return _numberOfThreads;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// At most one request exists per dataset id.
        /// </summary>
        private void AddDatasetRequest(Guid datasetId)
        {
            lock (_executionQueueList)
            {
                // check if the dataset request exists
                if (_datasetRequests.Any(p => p.DatasetId == datasetId) == false)
                {
                    var request = new DataSetRequest(datasetId);
                    _datasetRequests.Add(request);
                }
            }
        }

        private void RemoveDatasetRequest(Guid datasetId)
        {
            lock (_executionQueueList)
            {
                // ToList takes a snapshot, so removing items does not break the enumeration.
                foreach (var request in _datasetRequests.Where(p => p.DatasetId == datasetId).ToList())
                {
                    _datasetRequests.Remove(request);
                }
            }
        }

        private bool DoesDatasetRequestExist(Guid datasetId)
        {
            lock (_executionQueueList)
            {
                return _datasetRequests.Any(p => p.DatasetId == datasetId);
            }
        }

        private DataSetRequest? GrabNextDatasetRequest()
        {
            lock (_executionQueueList)
            {
                // Returns the first request not marked as loading, or null.
                return _datasetRequests.Find(p => p.IsLoading == false);
            }
        }

        private int CountDatasetRequestsNotLoaded()
        {
            lock (_executionQueueList)
            {
                return _datasetRequests.Where(p => p.IsLoading == false).Count();
            }
        }

        private void RemoveRequest(Guid datasetId)
        {
            lock (_executionQueueList)
            {
                var request = _datasetRequests.Find(p => p.DatasetId == datasetId);
                if (request != null)
                {
                    _datasetRequests.Remove(request);
                }
            }
        }

        /// <summary>
        /// Gets the notebook count
        /// </summary>
        /// <returns></returns>
        public int GetNotebookCount()
        {
            lock (_executionQueueList)
            {
                return _executionQueueList.Count;
            }
        }

        /// <summary>
        /// Add a list of notebooks to the execution queue
        /// </summary>
        /// <param name="notebooks"></param>
        public void AddToQueue(IEnumerable<ValdetorNotebook> notebooks)
        {
            foreach (var notebook in notebooks)
            {
                AddToQueue(notebook);
            }
        }

        /// <summary>
        /// Add a notebook to the execution queue
        /// </summary>
        /// <param name="notebook"></param>
        public void AddToQueue(ValdetorNotebook notebook)
        {
            // A notebook whose NotebookId is already queued is ignored. The null checks below
            // apply only to new notebooks.
            lock (_executionQueueList)
            {
                if (_executionQueueList.Where(p => p.NotebookId == notebook.NotebookId).Any() == false)
                {
                    if (notebook.Investigation == null)
                    {
                        throw new NullReferenceException("notebook.Investigation == null");
                    }

                    if (notebook.Investigation.MainNotebook == null)
                    {
                        throw new NullReferenceException("notebook.Investigation.MainNotebook == null");
                    }


                    // The main notebook goes ahead of the notebook unless it has executed, is
                    // queued or is running. PopNextNotebook holds other notebooks back until it
                    // has executed.
                    if (notebook.Investigation.MainNotebook.NotebookId != notebook.NotebookId &&
                        HasOrWillBeExecuted(notebook.Investigation.MainNotebook) == false)
                    {
                        _executionQueueList.Add(notebook.Investigation.MainNotebook);
                    }

                    _executionQueueList.Add(notebook);
                }
            }
        }

        private bool HasOrWillBeExecuted(ValdetorNotebook notebook)
        {
            lock (_executionQueueList)
            {
                if (notebook.IsExecuted)
                {
                    return true;
                }

                if (_executionQueueList.Any(p => p.NotebookId == notebook.NotebookId))
                {
                    return true;
                }

                if (_currentlyExecutingList.Any(p => p.NotebookId == notebook.NotebookId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Add a notebook to the front of the execution queue, useful for running immediate executions - it does not guarantee that the notebook
        /// will execute before things already running
        /// </summary>
        /// <param name="notebook"></param>
        public void InsertFirstInQueue(ValdetorNotebook notebook)
        {
            lock (_executionQueueList)
            {
                if (_executionQueueList.Where(p => p.NotebookId == notebook.NotebookId).Any() == false)
                {
                    if (notebook.Investigation == null)
                    {
                        throw new NullReferenceException("notebook.Investigation == null");
                    }

                    if (notebook.Investigation.MainNotebook == null)
                    {
                        throw new NullReferenceException("notebook.Investigation.MainNotebook == null");
                    }

                    // Inserting the notebook first and then its main notebook at index 0 keeps the
                    // main ahead. For example, queue [A,B] with unqueued main M for N becomes
                    // [M,N,A,B].
                    _executionQueueList.Insert(0, notebook);

                    if (HasOrWillBeExecuted(notebook.Investigation.MainNotebook) == false)
                    {
                        _executionQueueList.Insert(0, notebook.Investigation.MainNotebook);
                    }
                    else
                    {
                        // If the main notebook is already queued it is pulled to the front. If it
                        // has executed or is running, nothing moves.
                        MoveMainNotebookToFrontOfQueue(notebook);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the notebook to the queue if it doesn't exist or promotes it to the front of the queue if it already exists
        /// </summary>
        /// <param name="notebook"></param>
        public void AddOrMoveToFrontOfQueue(ValdetorNotebook notebook)
        {
            lock (_executionQueueList)
            {
                if (_executionQueueList.Where(p => p.NotebookId == notebook.NotebookId).Any() == false)
                {
                    // The nested calls lock the same object again, which re-entrant locking
                    // allows.
                    InsertFirstInQueue(notebook); // does not exist, so insert into the front of the queue
                }
                else
                {
                    MoveToFrontOfQueue(notebook); // it does exist so move it to the front of the queue
                }
            }
        }

        /// <summary>
        /// Checks if the notebook is already in the execution queue
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        public bool IsNotebookInQueue(ValdetorNotebook notebook)
        {
            lock (_executionQueueList)
            {
                return _executionQueueList.Where(p => p.NotebookId == notebook.NotebookId).Any();
            }
        }

        /// <summary>
        /// Move the specified notebook to the front of the queue to make it the next to execute
        /// </summary>
        /// <param name="notebook"></param>
        public void MoveToFrontOfQueue(ValdetorNotebook notebook)
        {
            lock (_executionQueueList)
            {
                // The check matches by NotebookId, but Remove matches by Equals.
                if (_executionQueueList.Where(p => p.NotebookId == notebook.NotebookId).Any())
                {
                    _executionQueueList.Remove(notebook);
                }

                // The notebook is inserted even if it was not queued, with none of the null checks
                // that AddToQueue makes.
                _executionQueueList.Insert(0, notebook);

                MoveMainNotebookToFrontOfQueue(notebook);
            }
        }

        /// <summary>
        /// Caller must hold the queue lock, because this method does not take it.
        /// </summary>
        private void MoveMainNotebookToFrontOfQueue(ValdetorNotebook notebook)
        {
            if (notebook.Investigation?.MainNotebook != null)
            {
                var main = _executionQueueList
                            .Where(p => p.NotebookId == notebook.Investigation.MainNotebook.NotebookId)
                            .FirstOrDefault();

                if (main != null)
                {
                    _executionQueueList.Remove(main);
                    _executionQueueList.Insert(0, main);
                }
            }
        }

        /// <summary>
        /// Move a list of notebooks to the front of the queue
        /// Moves so the one at position 0 is first, 1 second.. etc
        /// Any items not in the list go later
        /// </summary>
        /// <param name="notebooks"></param>
        public void MoveToFrontOfQueue(ValdetorNotebook[] notebooks)
        {
            if (notebooks == null)
            {
                throw new ArgumentNullException(nameof(notebooks));
            }

            lock (_executionQueueList)
            {
                // Walking backwards leaves notebooks[0] at the front. For example, [X,Y] moves Y,
                // then X, giving [X,Y,...]. Each move also puts that notebook's main notebook
                // ahead of it.
                for (int i = notebooks.Length - 1; i >= 0; i--)
                {
                    MoveToFrontOfQueue(notebooks[i]);
                }
            }
        }

        /// <summary>
        /// Clears out the execution queue without stopping any notebooks in the middle of execution
        /// </summary>
        public void ClearQueue()
        {
            lock (_executionQueueList)
            {
                // Dataset requests and the executing list are left unchanged.
                _executionQueueList.Clear();
            }
        }
    }
}

/*
 * Builds lists of departments, each holding the processes that belong to it, either from the
 * process names of a project's datasets or from a fixed set of names. Both loaders funnel each
 * name through one switch that maps it to a department and process pair. A merge helper then adds
 * the pair to a shared list, reusing an existing department entry and skipping a process that is
 * already present. The instance loader needs the project ID and database given to the constructor;
 * the static loader uses neither.
 */
using Serilog;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Studio.Types;

namespace valdetor.SolutionIO
{
    public class ValdetorDepartmentIO
    {
        /// <summary>
        /// This method will load the department list for a given user ID.
        /// </summary>
        /// <param name="userId">The user ID to load the list  from.</param>
        public ValdetorUserDepartments LoadDepartmentsForUser(Guid userId)
        {
            // find all datasets
            var datasets = db.Datasets.GetAllDatasets(ProjectId);

            // One list is shared across every dataset, so datasets with the same process name add
            // only one entry.
            var departmentList = new List<ValdetorDepartment>();

            foreach (var dataset in datasets)
            {
                AddProcessNameToDepartmentListIfNotThere(departmentList, dataset.ProcessName);
            }

            // The userId argument is only copied into the result here.
            return new ValdetorUserDepartments()
            {
                UserId = userId,
                DepartmentList = departmentList
            };
        }

        /// <summary>
        /// This method will load all departments.
        /// </summary>
        public static ValdetorUserDepartments LoadAllDepartments()
        {
            // The result is five departments, not six: Procurement and ProcureToPay both land in
            // the Procurement department, which ends up holding two processes in that order.
            var departmentList = new List<ValdetorDepartment>();

            AddProcessNameToDepartmentListIfNotThere(departmentList, "AccountsPayable");
            AddProcessNameToDepartmentListIfNotThere(departmentList, "Procurement");
            AddProcessNameToDepartmentListIfNotThere(departmentList, "ProcureToPay");
            AddProcessNameToDepartmentListIfNotThere(departmentList, "AccountsReceivable");
            AddProcessNameToDepartmentListIfNotThere(departmentList, "CreditApplications");
            AddProcessNameToDepartmentListIfNotThere(departmentList, "Manufacturing");

            return new ValdetorUserDepartments()
            {
                DepartmentList = departmentList
            };
        }

        /// <summary>
        /// Translates a raw process name into the department, display and process strings for the
        /// merge helper; it adds nothing itself.
        /// </summary>
        private static void AddProcessNameToDepartmentListIfNotThere(List<ValdetorDepartment> list, string processName)
        {
            // if the process is empty then we will add the generic process here
            if (string.IsNullOrEmpty(processName))
            {
                // A null or empty name maps to a Generic department holding a Generic process, so
                // datasets without a process name still show up.
                AddProcessIfNotThere(list, "Generic", "Generic", "Generic", "Generic");
                return;
            }
            switch (processName)
            {
                // ProcureToPay has no department of its own and is stored as a second process
                // under Procurement.
                case "ProcureToPay":
                    AddProcessIfNotThere(list, "Procurement", "Procurement", "ProcureToPay", "Procure To Pay");
                    break;
                case "Procurement":
                    AddProcessIfNotThere(list, "Procurement", "Procurement", "Procurement", "Procurement");
                    break;
                case "AccountsPayable":
                    AddProcessIfNotThere(list, "AccountsPayable", "Accounts Payable", "AccountsPayable", "Accounts Payable");
                    break;
                case "AccountsReceivable":
                    AddProcessIfNotThere(list, "AccountsReceivable", "Accounts Receivable", "AccountsReceivable", "Accounts Receivable");
                    break;
                case "OrderToCash":
                    AddProcessIfNotThere(list, "OrderToCash", "Order To Cash", "OrderToCash", "Order To Cash");
                    break;
                case "Manufacturing":
                    AddProcessIfNotThere(list, "Manufacturing", "Manufacturing", "Manufacturing", "Manufacturing");
                    break;
                case "CreditApplications":
                    AddProcessIfNotThere(list, "CreditApplications", "Credit Applications", "CreditApplications", "Credit Applications");
                    break;

                // An unrecognised name is logged and skipped, leaving the list unchanged rather
                // than failing the whole load.
                default:
                    Log.Error("The process " + processName + " couldn't be added to the department list");
                    break;
            }
        }


        /// <summary>
        /// The lookup is keyed on departmentName, and the process is then matched by processName
        /// within it. The display names are only set on first insertion and are never updated.
        /// Returns the department that now holds the process.
        /// </summary>
        private static ValdetorDepartment AddProcessIfNotThere(List<ValdetorDepartment> list, string departmentName, string departmentDisplayName, string processName, string processDisplayName)
        {
            var existingDepartment = list.Where(p => p.DepartmentName == departmentName).FirstOrDefault();
            if (existingDepartment != null)
            {
                // A matched department must already have a ProcessList; if it is null, this throws
                // instead of adding to it.
                ArgumentNullException.ThrowIfNull(existingDepartment.ProcessList, "existingDepartment.ProcessList");

                var existingProcess = existingDepartment.ProcessList.Where(p => p.ProcessName == processName).FirstOrDefault();
                if (existingProcess != null)
                {
                    // the data is already there
                    return existingDepartment;
                }
                // The department exists but lacks this process, so the process is appended to its
                // list.
                existingDepartment.ProcessList.Add(new ValdetorProcess ()
                {
                    ProcessName = processName,
                    DisplayName = processDisplayName
                });
                return existingDepartment;
            }
            // This is the first process seen for the department, so a new department entry is
            // created that already holds it.
            var newDepartment = new ValdetorDepartment()
            {
                DepartmentName = departmentName,
                DisplayName = departmentDisplayName,
                ProcessList = new List<ValdetorProcess>()
                {
                   new ValdetorProcess ()
                   {
                       ProcessName = processName,
                       DisplayName = processDisplayName
                   }
                }
            };
            list.Add(newDepartment);
            return newDepartment;
        }

        /// <summary>
        /// Both values are stored for LoadDepartmentsForUser; the static members never read them.
        /// </summary>
        public ValdetorDepartmentIO(Guid projectId, ValdetorDatabase database)
        {
            this.db = database;
            this.ProjectId = projectId;
        }

        public Guid ProjectId { get; set; }
        public ValdetorDatabase db { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using valdetor.DataDesigner.Common;
using valdetor.Engine.TranformData;
using valdetor.Studio.Types;

namespace valdetor.DataDesigner.Blazor.Services
{
    /// <summary>
    /// The data designer's state for one user session (registered scoped): the tenant whose ETL
    /// storage is used (LocalStorageDirectory/&lt;tenant&gt;/ETL) and the project open in it.
    /// </summary>
    public class MddProjectState
    {
        private string? _localStorageDirectory;

        public bool IsInitialized { get; private set; }

        public string? TenantName { get; private set; }

        public ProjectHelper? ActiveProject { get; private set; }

        public string? ActiveProjectName { get; private set; }

        public bool IsProjectOpen => ActiveProject != null;

        public bool IsTenantSelected => !string.IsNullOrEmpty(TenantName) && !string.IsNullOrWhiteSpace(_localStorageDirectory);

        /// <summary>Raised after any change of tenant or project.</summary>
        public event Action? OnStateChanged;

        public event Action? OnProjectOpened;

        public event Action? OnProjectClosed;

        /// <summary>Takes the storage folder the program read from the vault (LocalStorageDirectory).</summary>
        public void Initialize()
        {
            _localStorageDirectory = CyraNexStaticInfo.LocalStorageDirectory;
            IsInitialized = true;
        }

        /// <summary>Switches to another tenant; a project of the previous tenant is closed.</summary>
        public void SetTenant(string tenantName)
        {
            if (ActiveProject != null)
            {
                CloseProject();
            }
            TenantName = tenantName;
            OnStateChanged?.Invoke();
        }

        private TenantStorageHelper Storage => new TenantStorageHelper(_localStorageDirectory!, TenantName!);

        private TenantHelper Tenant => new TenantHelper(Storage.GetTenantDirectory());

        /// <summary>The tenant's ETL folder; throws InvalidOperationException with no tenant.</summary>
        public string ETLDirectoryPath => Tenant.ETLDirectoryPath;

        public string ProjectsDirectoryPath => Storage.ProjectsDirectoryPath;

        public string DatabasesDirectoryPath => Storage.DatabasesDirectoryPath;

        /// <summary>The tenant's data-designer database (data sources), beside the projects folder.</summary>
        public string? TenantDatabasePath => IsTenantSelected ? Path.Combine(ETLDirectoryPath, "valdetorDataDesigner.db") : null;

        public List<string> GetProjectList()
        {
            return IsTenantSelected ? Tenant.GetAllProjectNames() : new List<string>();
        }

        public List<ProjectHelper> GetAllProjects()
        {
            return GetProjectList().Select(name => new ProjectHelper(Tenant.GetProjectDirectory(name))).ToList();
        }

        /// <summary>Creates the project folder with its sub-folders and an empty main project file.</summary>
        public void CreateProject(string projectName)
        {
            var directory = Tenant.GetProjectDirectory(projectName);
            Directory.CreateDirectory(directory);
            var project = new ProjectHelper(directory);
            project.EnsureProjectFilesAndDirectories();
            if (!project.GetMainProjectFileInfo().Exists)
            {
                project.SaveProject(new TransformProject());
            }
        }

        public void OpenProject(string projectName)
        {
            var project = new ProjectHelper(Tenant.GetProjectDirectory(projectName));
            project.EnsureProjectFilesAndDirectories();
            ActiveProject = project;
            ActiveProjectName = projectName;
            OnProjectOpened?.Invoke();
            OnStateChanged?.Invoke();
        }

        public void CloseProject()
        {
            ActiveProject = null;
            ActiveProjectName = null;
            OnProjectClosed?.Invoke();
            OnStateChanged?.Invoke();
        }

        /// <summary>Deletes the project's folder; the project is closed first when it is open.</summary>
        public void DeleteProject(string projectName)
        {
            if (ActiveProjectName == projectName)
            {
                CloseProject();
            }
            new ProjectHelper(Tenant.GetProjectDirectory(projectName)).DeleteProject();
        }

        /// <summary>
        /// Creates an empty file in the active project's folder for the category (the explorer's
        /// folder names: CaseAttributes, Activities, Python, Documentation, Playground ...).
        /// </summary>
        public FileInfo CreateProjectFile(string fileName, string category)
        {
            var project = ActiveProject ?? throw new InvalidOperationException("No project is open.");
            var directory = category switch
            {
                "CaseAttributes" => project.CaseAttributesDirectory,
                "Activities" => project.ActivitiesDirectory,
                "Python" => project.PythonDirectory,
                "Documentation" => project.DocumentationDirectory,
                "Playground" => project.PlaygroundDirectory,
                _ => new DirectoryInfo(Path.Combine(project.CurrentProjectDirectoryPath, category))
            };
            Directory.CreateDirectory(directory.FullName);
            var file = new FileInfo(Path.Combine(directory.FullName, fileName));
            if (!file.Exists)
            {
                File.WriteAllText(file.FullName, "");
                file.Refresh();
            }
            OnStateChanged?.Invoke();
            return file;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Class used to create instances of the datasets
    /// </summary>
    public class DashboardPanelFactory
    {
        private static DashboardPanelFactory _instance;
        private Dictionary<string, Type> _typesByName;

        /// <summary>
        /// Returns a singleton of the class auto class the new operator
        /// </summary>
        public static DashboardPanelFactory Instance
        {
            get
            {
                // Creation is lazy. The first access scans every loaded assembly and constructs
                // one instance of each panel type.
                if (_instance == null)
                {
                    _instance = new DashboardPanelFactory();
                }
                return _instance;
            }
        }

        /// <summary>
        /// COnstructor to create a new instance of the object.
        /// </summary>
        public DashboardPanelFactory()
        {
            _typesByName = new Dictionary<string, Type>();

            foreach (var type in GetAllDashboardPanelTypes())
            {
                // Each panel type needs a public parameterless constructor. If one throws here,
                // constructing the factory fails.
                var newInstance = Activator.CreateInstance(type);
                if (newInstance is DashboardPanelBase)
                {
                    // Keyed by the short type name without its namespace. Two panel types with the
                    // same Name in different namespaces make Add throw.
                    _typesByName.Add(type.Name, type);
                }
            }
        }

        /// <summary>
        /// Return an array of all of the DashboardPanelTypes
        /// </summary>
        /// <returns></returns>
        public static Type[] GetAllDashboardPanelTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var inputSelectorTypes = new List<Type>();

            foreach (var assembly in assemblies)
            {
                try
                {
                    // When an assembly's types cannot all be loaded, GetTypes throws. That whole
                    // assembly is then skipped, and only the message is written to the console.
                    var tempInputSelectorTypes = assembly.GetTypes()
                        .Where(type => type.IsSubclassOf(typeof(DashboardPanelBase)));

                    inputSelectorTypes.AddRange(tempInputSelectorTypes);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            return inputSelectorTypes.Distinct().ToArray();
        }

        /// <summary>
        /// Return an instance of all dashboard panel types.   This is used for display purposed in selecting a 
        /// new dasbboard panel.
        /// </summary>
        /// <returns>An array of all dashboard panel type instances.</returns>
        public DashboardPanelBase[] GetOneDashboardPanelOfEachType()
        {
            // The assemblies are scanned again on every call instead of using _typesByName. Panel
            // types from assemblies loaded after the factory was built therefore appear here.
            var dashboardPanelTypes = GetAllDashboardPanelTypes();

            var results = new List<DashboardPanelBase>();

            foreach (var dashboardPanelType in dashboardPanelTypes)
            {
                var newInstance = Activator.CreateInstance(dashboardPanelType);
                var classInstance = newInstance as DashboardPanelBase;

                if (classInstance == null)
                {
                    throw new ArgumentNullException("classInstance");
                }
                results.Add(classInstance);
            }

            return results.ToArray();
        }

        /// <summary>
        /// Create a specific instance of a dashboard panel given the name of the panel.
        /// </summary>
        /// <param name="className">THe class name of the dashboard panel to create.</param>
        /// <returns>THe instance of the dashboard panel.</returns>
        public DashboardPanelBase CreateDashboardPanel(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException("CreateDashboardPanel - CreateInstance - className is null");
            }

            if (_typesByName == null)
            {
                _typesByName = new Dictionary<string, Type>();

                foreach (var type in GetAllDashboardPanelTypes())
                {
                    _typesByName.Add(type.Name, type);
                }
            }

            // className must match Type.Name exactly. The match is case-sensitive and does not
            // include the namespace.
            if (_typesByName.ContainsKey(className))
            {
                try
                {
                    var newInstance = Activator.CreateInstance(_typesByName[className]);
                    var classInstance = newInstance as DashboardPanelBase;
                    return classInstance;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"CreateDashboardPanel - Failed to create instance of {className}: {ex.Message}");
                    // Creation failures and unknown names return null rather than throwing. Only a
                    // null or empty name throws, so callers must check for null.
                    return null;
                }
            }
            else
            {
                Console.WriteLine($"CreateDashboardPanel - className = {className} not found in loaded assemblies");
                return null;
            }
        }

        /// <summary>
        /// Returns the list of valid panels
        /// </summary>
        /// <param name="data">An object containing data... if null we return no panels</param>
        /// <returns></returns>
        public DashboardPanelBase[] GetValidPanels(object data)
        {
            // For null data, an empty array is returned without scanning any assemblies.
            if (data != null)
            {
                var dashboardPanelTypes = GetAllDashboardPanelTypes();

                var results = new List<DashboardPanelBase>();

                foreach (var dashboardPanelType in dashboardPanelTypes)
                {
                    var newInstance = Activator.CreateInstance(dashboardPanelType);
                    var classInstance = newInstance as DashboardPanelBase;

                    if (classInstance == null)
                    {
                        throw new ArgumentNullException("classInstance");
                    }

                    // The instance used for the validity test is the one returned, so each result
                    // carries its own new Id.
                    if (classInstance.IsDataValid(data))
                    {
                        results.Add(classInstance);
                    }
                }

                return results.ToArray();
            }

            return Array.Empty<DashboardPanelBase>();
        }
    }
}

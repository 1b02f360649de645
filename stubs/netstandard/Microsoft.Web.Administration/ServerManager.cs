// Stand-in for the package Microsoft.Web.Administration (IIS configuration API), which no registry serves.
// Only the members the callers use. It reads and writes IIS's applicationHost.config with System.Xml.Linq;
// where that file is missing (no IIS on the machine) the first read throws, as the real one does.
// Start, Stop and Recycle need the IIS service, which this stand-in cannot talk to: they throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
	public enum ObjectState { Starting = 0, Started = 1, Stopping = 2, Stopped = 3, Unknown = 4 }
	public enum ProcessModelIdentityType { LocalSystem = 0, LocalService = 1, NetworkService = 2, SpecificUser = 3, ApplicationPoolIdentity = 4 }
	public enum ManagedPipelineMode { Integrated = 0, Classic = 1 }
	public enum StartMode { OnDemand = 0, AlwaysRunning = 1 }
	[Flags] public enum SslFlags { None = 0, Sni = 1, CentralCertStore = 2 }

	public class ServerManager : IDisposable
	{
		readonly string _path;
		XDocument _doc;
		SiteCollection _sites;
		ApplicationPoolCollection _pools;

		public ServerManager() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv", "config", "applicationHost.config")) { }
		public ServerManager(string applicationHostConfigurationPath) { _path = applicationHostConfigurationPath; }

		XElement Section(string name)
		{
			if (_doc == null)
			{
				if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
					throw new FileNotFoundException($"Cannot read configuration file: IIS is not installed on this machine ({_path} not found).", _path);
				_doc = XDocument.Load(_path);
			}
			var host = _doc.Root.Element("system.applicationHost") ?? Add(_doc.Root, "system.applicationHost");
			return host.Element(name) ?? Add(host, name);
		}

		internal static XElement Add(XElement parent, string name) { var e = new XElement(name); parent.Add(e); return e; }

		public SiteCollection Sites => _sites ?? (_sites = new SiteCollection(Section("sites")));
		public ApplicationPoolCollection ApplicationPools => _pools ?? (_pools = new ApplicationPoolCollection(Section("applicationPools")));

		public void CommitChanges() { if (_doc != null) _doc.Save(_path); }
		public void Dispose() { }
	}

	public abstract class ConfigurationElement
	{
		internal readonly XElement Element;
		protected ConfigurationElement(XElement element) { Element = element; }
		protected string Get(string name) => (string)Element.Attribute(name);
		protected void Set(string name, object value) => Element.SetAttributeValue(name, value);
		protected XElement Child(string name) => Element.Element(name) ?? ServerManager.Add(Element, name);
		protected static T ParseEnum<T>(string value, T fallback) where T : struct => Enum.TryParse(value, true, out T r) ? r : fallback;
		protected static TimeSpan ParseTime(string value, TimeSpan fallback) => TimeSpan.TryParse(value, out var t) ? t : fallback;
	}

	public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
	{
		protected readonly XElement Parent;
		readonly string _tag;
		protected ConfigurationElementCollectionBase(XElement parent, string tag) { Parent = parent; _tag = tag; }
		protected abstract T Wrap(XElement e);
		protected IEnumerable<T> Items => Parent.Elements(_tag).Select(Wrap);
		protected T AddNew(Action<XElement> fill) { var e = new XElement(_tag); fill(e); Parent.Add(e); return Wrap(e); }
		public int Count => Parent.Elements(_tag).Count();
		public void Remove(T item) => item.Element.Remove();
		public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	static class ServiceState
	{
		internal static Exception NoService(string what) =>
			new InvalidOperationException($"Cannot change the state of {what}: the IIS service (W3SVC) does not run on this machine.");
	}

	public class SiteCollection : ConfigurationElementCollectionBase<Site>
	{
		internal SiteCollection(XElement sites) : base(sites, "site") { }
		protected override Site Wrap(XElement e) => new Site(e, Parent);
		public Site this[string name] => Items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
		{
			var id = Items.Select(s => (long?)s.Id).Max() ?? 0;
			return AddNew(e =>
			{
				e.SetAttributeValue("name", name);
				e.SetAttributeValue("id", id + 1);
				e.Add(new XElement("application", new XAttribute("path", "/"),
					new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))));
				e.Add(new XElement("bindings", new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation))));
			});
		}
	}

	public class Site : ConfigurationElement
	{
		readonly XElement _sites;
		internal Site(XElement e, XElement sites) : base(e) { _sites = sites; }
		public string Name { get => Get("name"); set => Set("name", value); }
		public long Id => long.TryParse(Get("id"), out var id) ? id : 0;
		public ApplicationCollection Applications => new ApplicationCollection(Element);
		public BindingCollection Bindings => new BindingCollection(Child("bindings"));
		public ApplicationDefaults ApplicationDefaults => new ApplicationDefaults(Child("applicationDefaults"));
		public ObjectState State => ObjectState.Unknown;
		public ObjectState Start() => throw ServiceState.NoService($"site '{Name}'");
		public ObjectState Stop() => throw ServiceState.NoService($"site '{Name}'");
	}

	public class ApplicationDefaults : ConfigurationElement
	{
		internal ApplicationDefaults(XElement e) : base(e) { }
		public string ApplicationPoolName { get => Get("applicationPool"); set => Set("applicationPool", value); }
	}

	public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
	{
		internal ApplicationCollection(XElement site) : base(site, "application") { }
		protected override Application Wrap(XElement e) => new Application(e);
		public Application this[string path] => Items.FirstOrDefault(a => a.Path == path);
	}

	public class Application : ConfigurationElement
	{
		internal Application(XElement e) : base(e) { }
		public string Path { get => Get("path"); set => Set("path", value); }
		public string ApplicationPoolName { get => Get("applicationPool"); set => Set("applicationPool", value); }
		public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Element);
	}

	public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
	{
		internal VirtualDirectoryCollection(XElement app) : base(app, "virtualDirectory") { }
		protected override VirtualDirectory Wrap(XElement e) => new VirtualDirectory(e);
		public VirtualDirectory this[string path] => Items.FirstOrDefault(v => v.Path == path);
	}

	public class VirtualDirectory : ConfigurationElement
	{
		internal VirtualDirectory(XElement e) : base(e) { }
		public string Path { get => Get("path"); set => Set("path", value); }
		public string PhysicalPath { get => Get("physicalPath"); set => Set("physicalPath", value); }
	}

	public class BindingCollection : ConfigurationElementCollectionBase<Binding>
	{
		internal BindingCollection(XElement bindings) : base(bindings, "binding") { }
		protected override Binding Wrap(XElement e) => new Binding(e);
		public Binding Add(string bindingInformation, string bindingProtocol) =>
			AddNew(e => { e.SetAttributeValue("protocol", bindingProtocol); e.SetAttributeValue("bindingInformation", bindingInformation); });
		public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName, SslFlags sslFlags) =>
			AddNew(e =>
			{
				e.SetAttributeValue("protocol", "https");
				e.SetAttributeValue("bindingInformation", bindingInformation);
				e.SetAttributeValue("certificateHash", BitConverter.ToString(certificateHash ?? new byte[0]).Replace("-", ""));
				e.SetAttributeValue("certificateStoreName", certificateStoreName);
				e.SetAttributeValue("sslFlags", (int)sslFlags);
			});
	}

	public class Binding : ConfigurationElement
	{
		internal Binding(XElement e) : base(e) { }
		public string Protocol { get => Get("protocol"); set => Set("protocol", value); }
		public string BindingInformation { get => Get("bindingInformation") ?? ""; set => Set("bindingInformation", value); }
		// bindingInformation is "address:port:host"
		string[] Parts => BindingInformation.Split(':');
		public string Host => Parts.Length > 2 ? Parts[2] : "";
		public IPEndPoint EndPoint
		{
			get
			{
				var p = Parts;
				if (p.Length < 2 || !int.TryParse(p[1], out var port)) return null;
				return new IPEndPoint(p[0] == "*" || p[0] == "" || !IPAddress.TryParse(p[0], out var ip) ? IPAddress.Any : ip, port);
			}
		}
	}

	public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
	{
		internal ApplicationPoolCollection(XElement pools) : base(pools, "add") { }
		protected override ApplicationPool Wrap(XElement e) => new ApplicationPool(e);
		public ApplicationPool this[string name] => Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		public ApplicationPool Add(string name) => AddNew(e => e.SetAttributeValue("name", name));
	}

	public class ApplicationPool : ConfigurationElement
	{
		internal ApplicationPool(XElement e) : base(e) { }
		public string Name { get => Get("name"); set => Set("name", value); }
		public string ManagedRuntimeVersion { get => Get("managedRuntimeVersion"); set => Set("managedRuntimeVersion", value); }
		public ManagedPipelineMode ManagedPipelineMode { get => ParseEnum(Get("managedPipelineMode"), ManagedPipelineMode.Integrated); set => Set("managedPipelineMode", value); }
		public bool Enable32BitAppOnWin64 { get => bool.TryParse(Get("enable32BitAppOnWin64"), out var b) && b; set => Set("enable32BitAppOnWin64", value.ToString().ToLowerInvariant()); }
		public StartMode StartMode { get => ParseEnum(Get("startMode"), StartMode.OnDemand); set => Set("startMode", value); }
		public ProcessModel ProcessModel => new ProcessModel(Child("processModel"));
		public Recycling Recycling => new Recycling(Child("recycling"));
		public ObjectState State => ObjectState.Unknown;
		public ObjectState Start() => throw ServiceState.NoService($"application pool '{Name}'");
		public ObjectState Stop() => throw ServiceState.NoService($"application pool '{Name}'");
		public ObjectState Recycle() => throw ServiceState.NoService($"application pool '{Name}'");
	}

	public class ProcessModel : ConfigurationElement
	{
		internal ProcessModel(XElement e) : base(e) { }
		public ProcessModelIdentityType IdentityType { get => ParseEnum(Get("identityType"), ProcessModelIdentityType.ApplicationPoolIdentity); set => Set("identityType", value); }
		public string UserName { get => Get("userName") ?? ""; set => Set("userName", value); }
		public string Password { get => Get("password") ?? ""; set => Set("password", value); }
		public TimeSpan IdleTimeout { get => ParseTime(Get("idleTimeout"), TimeSpan.FromMinutes(20)); set => Set("idleTimeout", value.ToString()); }
	}

	public class Recycling : ConfigurationElement
	{
		internal Recycling(XElement e) : base(e) { }
		public PeriodicRestart PeriodicRestart => new PeriodicRestart(Element.Element("periodicRestart") ?? ServerManager.Add(Element, "periodicRestart"));
	}

	public class PeriodicRestart : ConfigurationElement
	{
		internal PeriodicRestart(XElement e) : base(e) { }
		public TimeSpan Time { get => ParseTime(Get("time"), TimeSpan.FromHours(29)); set => Set("time", value.ToString()); }
	}
}

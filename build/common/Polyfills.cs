// The .NET APIs the shared parts call that netstandard2.0 lacks, for the netstandard2.0 build only
// (the net10.0 build has them). C# 14 extension members, so the callers' code stays as written.
#if NETSTANDARD2_0
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace System
{
	public static class NetStandardPolyfills
	{
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Diagnostics.ProcessStartInfo, ArgumentListCollection> ArgumentLists =
			new System.Runtime.CompilerServices.ConditionalWeakTable<System.Diagnostics.ProcessStartInfo, ArgumentListCollection>();

		extension(ArgumentNullException)
		{
			public static void ThrowIfNull(object? argument, [CallerArgumentExpression("argument")] string? paramName = null)
			{
				if (argument is null) throw new ArgumentNullException(paramName);
			}
		}

		extension(ArgumentException)
		{
			public static void ThrowIfNullOrEmpty(string? argument, [CallerArgumentExpression("argument")] string? paramName = null)
			{
				if (argument is null) throw new ArgumentNullException(paramName);
				if (argument.Length == 0) throw new ArgumentException("The value cannot be an empty string.", paramName);
			}

			public static void ThrowIfNullOrWhiteSpace(string? argument, [CallerArgumentExpression("argument")] string? paramName = null)
			{
				if (argument is null) throw new ArgumentNullException(paramName);
				if (string.IsNullOrWhiteSpace(argument)) throw new ArgumentException("The value cannot be an empty string or composed entirely of whitespace.", paramName);
			}
		}

		extension(char)
		{
			public static bool IsAsciiHexDigit(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		extension(string s)
		{
			public bool StartsWith(char value) => s.Length > 0 && s[0] == value;

			public string[] Split(char separator, StringSplitOptions options) => s.Split(new[] { separator }, options);

			public string Replace(string oldValue, string? newValue, StringComparison comparisonType)
			{
				if (comparisonType == StringComparison.Ordinal) return s.Replace(oldValue, newValue);
				if (oldValue is null) throw new ArgumentNullException(nameof(oldValue));
				if (oldValue.Length == 0) throw new ArgumentException("The string to replace cannot be empty.", nameof(oldValue));
				var sb = new System.Text.StringBuilder();
				int start = 0, at;
				while ((at = s.IndexOf(oldValue, start, comparisonType)) >= 0)
				{
					sb.Append(s, start, at - start).Append(newValue);
					start = at + oldValue.Length;
				}
				return sb.Append(s, start, s.Length - start).ToString();
			}
		}

		extension(OperatingSystem)
		{
			public static bool IsWindows() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		}

		extension(Math)
		{
			public static int Clamp(int value, int min, int max)
			{
				if (min > max) throw new ArgumentException($"'{min}' cannot be greater than {max}.");
				return value < min ? min : value > max ? max : value;
			}
		}

		extension(Environment)
		{
			/// <summary>The program's file: on .NET Framework and Mono the entry assembly is the .exe that was started.</summary>
			public static string? ProcessPath
			{
				get
				{
					var entry = System.Reflection.Assembly.GetEntryAssembly()?.Location;
					if (!string.IsNullOrEmpty(entry) && entry!.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return entry;
					using var self = System.Diagnostics.Process.GetCurrentProcess();
					return self.MainModule?.FileName;
				}
			}

			public static int ProcessId
			{
				get
				{
					using var self = System.Diagnostics.Process.GetCurrentProcess();
					return self.Id;
				}
			}
		}

		extension(Path)
		{
			public static string TrimEndingDirectorySeparator(string path)
			{
				if (path is null) return path!;
				var root = Path.GetPathRoot(path) ?? "";
				return path.Length > root.Length && (path[path.Length - 1] == Path.DirectorySeparatorChar || path[path.Length - 1] == Path.AltDirectorySeparatorChar)
					? path.Substring(0, path.Length - 1) : path;
			}

			public static string GetRelativePath(string relativeTo, string path)
			{
				var from = Path.TrimEndingDirectorySeparator(Path.GetFullPath(relativeTo));
				var to = Path.GetFullPath(path);
				var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
				if (!string.Equals(Path.GetPathRoot(from), Path.GetPathRoot(to), comparison)) return to;
				var fromParts = from.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
				var toParts = Path.TrimEndingDirectorySeparator(to).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
				var common = 0;
				while (common < fromParts.Length && common < toParts.Length && string.Equals(fromParts[common], toParts[common], comparison)) common++;
				var parts = Enumerable.Repeat("..", fromParts.Length - common).Concat(toParts.Skip(common)).ToList();
				return parts.Count == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), parts);
			}
		}

		extension(System.Diagnostics.Process process)
		{
			public Task WaitForExitAsync(CancellationToken cancellationToken = default)
			{
				var exited = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				process.EnableRaisingEvents = true;
				process.Exited += (_, _) => exited.TrySetResult(true);
				if (process.HasExited) exited.TrySetResult(true);
				if (cancellationToken.CanBeCanceled)
				{
					var registration = cancellationToken.Register(() => exited.TrySetCanceled(cancellationToken));
					exited.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
				}
				return exited.Task;
			}

			/// <summary>Ends the process; with entireProcessTree, its child processes first (taskkill /T on Windows, their ps parent id elsewhere).</summary>
			public void Kill(bool entireProcessTree)
			{
				if (entireProcessTree)
				{
					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						using var taskkill = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("taskkill", $"/PID {process.Id} /T /F") { UseShellExecute = false, CreateNoWindow = true })!;
						taskkill.WaitForExit();
						if (taskkill.ExitCode == 0) return;
					}
					else
					{
						foreach (var child in ChildProcessIds(process.Id))
						{
							try { using var c = System.Diagnostics.Process.GetProcessById(child); c.Kill(true); }
							catch (ArgumentException) { }
						}
					}
				}
				process.Kill();
			}
		}

		static IEnumerable<int> ChildProcessIds(int parentId)
		{
			var ps = new System.Diagnostics.ProcessStartInfo("ps", $"-o pid= --ppid {parentId}") { UseShellExecute = false, RedirectStandardOutput = true };
			using var lister = System.Diagnostics.Process.Start(ps)!;
			var output = lister.StandardOutput.ReadToEnd();
			lister.WaitForExit();
			return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => int.Parse(l.Trim())).ToList();
		}

		extension(Directory)
		{
			public static DirectoryInfo CreateTempSubdirectory(string? prefix = null)
			{
				var path = Path.Combine(Path.GetTempPath(), (prefix ?? "") + Path.GetRandomFileName().Replace(".", ""));
				return Directory.CreateDirectory(path);
			}
		}

		extension(System.Net.Http.HttpContent content)
		{
			public Stream ReadAsStream() => content.ReadAsStreamAsync().GetAwaiter().GetResult();
		}

		extension(Convert)
		{
			public static string ToHexString(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
		}

		extension(File)
		{
			public static void Move(string sourceFileName, string destFileName, bool overwrite)
			{
				if (overwrite && File.Exists(destFileName)) File.Delete(destFileName);
				File.Move(sourceFileName, destFileName);
			}

			public static Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default)
				=> Task.Run(() => File.ReadAllText(path), cancellationToken);

			public static Task WriteAllTextAsync(string path, string? contents, CancellationToken cancellationToken = default)
				=> Task.Run(() => File.WriteAllText(path, contents), cancellationToken);
		}

		extension(ZipFile)
		{
			public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwriteFiles)
			{
				if (!overwriteFiles) { ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName); return; }
				using var archive = ZipFile.OpenRead(sourceArchiveFileName);
				var root = Path.GetFullPath(destinationDirectoryName);
				foreach (var entry in archive.Entries)
				{
					var target = Path.GetFullPath(Path.Combine(root, entry.FullName));
					if (!target.StartsWith(root, StringComparison.Ordinal)) throw new IOException($"Entry '{entry.FullName}' is outside the target directory.");
					if (entry.Name.Length == 0) { Directory.CreateDirectory(target); continue; }
					Directory.CreateDirectory(Path.GetDirectoryName(target)!);
					entry.ExtractToFile(target, true);
				}
			}
		}

		extension(SHA256)
		{
			public static byte[] HashData(byte[] source)
			{
				using var sha = SHA256.Create();
				return sha.ComputeHash(source);
			}

			public static async Task<byte[]> HashDataAsync(Stream source, CancellationToken cancellationToken = default)
			{
				using var sha = SHA256.Create();
				var buffer = new byte[81920];
				int read;
				while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
					sha.TransformBlock(buffer, 0, read, null, 0);
				sha.TransformFinalBlock(buffer, 0, 0);
				return sha.Hash!;
			}
		}

		extension(System.Diagnostics.ProcessStartInfo startInfo)
		{
			/// <summary>The argument list; each change rewrites Arguments, quoted as the Windows command line parser reads it.</summary>
			public System.Collections.ObjectModel.Collection<string> ArgumentList => ArgumentLists.GetValue(startInfo, s => new ArgumentListCollection(s));
		}

		extension(GC)
		{
			public static GCMemoryInfo GetGCMemoryInfo() => GCMemoryInfo.Read();
		}
	}

	public sealed class ArgumentListCollection : System.Collections.ObjectModel.Collection<string>
	{
		readonly System.Diagnostics.ProcessStartInfo _startInfo;
		internal ArgumentListCollection(System.Diagnostics.ProcessStartInfo startInfo) { _startInfo = startInfo; }
		protected override void InsertItem(int index, string item) { base.InsertItem(index, item); Write(); }
		protected override void SetItem(int index, string item) { base.SetItem(index, item); Write(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Write(); }
		protected override void ClearItems() { base.ClearItems(); Write(); }
		void Write() => _startInfo.Arguments = string.Join(" ", this.Select(Quote));

		static string Quote(string arg)
		{
			if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '"' }) < 0) return arg;
			var sb = new System.Text.StringBuilder("\"");
			for (var i = 0; i < arg.Length; i++)
			{
				var slashes = 0;
				while (i < arg.Length && arg[i] == '\\') { slashes++; i++; }
				if (i == arg.Length) { sb.Append('\\', slashes * 2); break; }
				if (arg[i] == '"') sb.Append('\\', slashes * 2 + 1).Append('"');
				else sb.Append('\\', slashes).Append(arg[i]);
			}
			return sb.Append('"').ToString();
		}
	}

	/// <summary>The machine's memory: GlobalMemoryStatusEx on Windows, /proc/meminfo elsewhere.</summary>
	public readonly struct GCMemoryInfo
	{
		public long TotalAvailableMemoryBytes { get; }
		public long MemoryLoadBytes { get; }

		GCMemoryInfo(long total, long used) { TotalAvailableMemoryBytes = total; MemoryLoadBytes = used; }

		[StructLayout(LayoutKind.Sequential)]
		struct MemoryStatusEx
		{
			public uint Length, MemoryLoad;
			public ulong TotalPhys, AvailPhys, TotalPageFile, AvailPageFile, TotalVirtual, AvailVirtual, AvailExtendedVirtual;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);

		internal static GCMemoryInfo Read()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				var status = new MemoryStatusEx { Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
				if (GlobalMemoryStatusEx(ref status))
					return new GCMemoryInfo((long)status.TotalPhys, (long)(status.TotalPhys - status.AvailPhys));
			}
			else if (File.Exists("/proc/meminfo"))
			{
				long Kb(string key) => File.ReadLines("/proc/meminfo").Where(l => l.StartsWith(key + ":"))
					.Select(l => long.Parse(l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024).FirstOrDefault();
				var total = Kb("MemTotal");
				return new GCMemoryInfo(total, total - Kb("MemAvailable"));
			}
			return default;
		}
	}
}

namespace System.Collections.Generic
{
	/// <summary>netstandard2.0's KeyValuePair has no Deconstruct; this lets <c>var (key, value) = pair</c> compile.</summary>
	public static class KeyValuePairPolyfills
	{
		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}

	/// <summary>
	/// netstandard2.0 has no IReadOnlySet; this read-only view over a HashSet stands for it, and a HashSet
	/// converts to it, as it does to the interface on .NET 5+.
	/// </summary>
	public sealed class IReadOnlySet<T> : IReadOnlyCollection<T>
	{
		readonly HashSet<T> _set;
		IReadOnlySet(HashSet<T> set) { _set = set; }
		public static implicit operator IReadOnlySet<T>(HashSet<T> set) => new IReadOnlySet<T>(set);
		public int Count => _set.Count;
		public bool Contains(T item) => _set.Contains(item);
		public IEnumerator<T> GetEnumerator() => _set.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
#endif

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Services.Docker
{
    /// <summary>
    /// Docker Engine status returned by GetVersionAsync.
    /// </summary>
    public class DockerVersionInfo
    {
        /// <summary>
        /// All fields default to empty strings, matching how GetVersionAsync maps nulls.
        /// </summary>
        public string Version { get; set; } = string.Empty;
        public string ApiVersion { get; set; } = string.Empty;
        public string Os { get; set; } = string.Empty;
        public string Arch { get; set; } = string.Empty;
        public string KernelVersion { get; set; } = string.Empty;
    }

    /// <summary>
    /// Wraps the Docker.DotNet client so the Docker features page can talk to
    /// the local Docker daemon without spinning up a new client per call.
    ///
    /// The client is recreated when UpdateEndpoint is called, since the endpoint
    /// is fixed once a client has been built.
    /// Access to `_client` is serialized via a lock on `_clientLock` to keep
    /// concurrent Blazor render + settings-save from seeing torn state.
    /// </summary>
    public class DockerService : IDockerService, IDisposable
    {
        private global::Docker.DotNet.DockerClient _client;
        private readonly object _clientLock = new object();
        private string _endpointUrl;
        private bool _disposed;

        public DockerService()
            : this(DefaultEndpointForOs())
        {
        }

        public DockerService(string endpointUrl)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(endpointUrl);
            // The constructor stores the URL untrimmed. A later UpdateEndpoint with the trimmed
            // form of the same URL will therefore build a new client.
            _endpointUrl = endpointUrl;
            _client = CreateClient(_endpointUrl);
        }

        /// <summary>
        /// The endpoint URL currently in use.
        /// </summary>
        public string CurrentEndpointUrl
        {
            get
            {
                return _endpointUrl;
            }
        }

        /// <summary>
        /// The OS-appropriate default endpoint URL. Exposed so the UI can show it.
        /// </summary>
        public string DefaultEndpointUrl
        {
            get
            {
                return DefaultEndpointForOs();
            }
        }

        /// <inheritdoc />
        public void UpdateEndpoint(string url)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(url);
            var trimmed = url.Trim();

            // Validate by constructing a Uri first; DockerClientConfiguration will
            // later do a stricter parse, but rejecting obvious garbage here lets us
            // return a clean error from the service layer.
            if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var parsed))
            {
                throw new ArgumentException(
                    $"'{trimmed}' is not a valid URI. Examples: npipe://./pipe/docker_engine, tcp://hostname:2375, unix:///var/run/docker.sock",
                    nameof(url));
            }

            // This holds the replaced client so it can be disposed after the lock is released.
            global::Docker.DotNet.DockerClient oldClient = null;
            lock (_clientLock)
            {
                // The comparison is ordinal, so a URL differing only in case counts as a new
                // endpoint and builds a new client. An identical URL keeps the current client.
                if (string.Equals(_endpointUrl, trimmed, StringComparison.Ordinal))
                {
                    return;
                }

                oldClient = _client;
                // The new client is built before either field is assigned. If CreateClient throws,
                // _client and _endpointUrl both keep their old values.
                _client = CreateClient(trimmed);
                _endpointUrl = trimmed;
            }

            // Dispose outside the lock so we don't hold it while talking to Docker.
            oldClient?.Dispose();
        }

        /// <summary>
        /// The Docker Desktop default pipe on Windows, the default Unix socket on Linux/macOS.
        /// </summary>
        public static string DefaultEndpointForOs()
        {
            // Any other OS, including macOS, gets the Unix socket path.
            if (OperatingSystem.IsWindows())
            {
                return "npipe://./pipe/docker_engine";
            }

            return "unix:///var/run/docker.sock";
        }

        private static global::Docker.DotNet.DockerClient CreateClient(string url)
        {
            // The constructor does no TryCreate check, so a malformed URL passed there fails here
            // with UriFormatException.
            var configuration = new global::Docker.DotNet.DockerClientConfiguration(new Uri(url));
            return configuration.CreateClient();
        }

        /// <summary>
        /// Cheap liveness check. Returns false on any connection failure (eg Docker
        /// daemon not installed, socket/pipe not present, service stopped).
        /// </summary>
        public async Task<bool> IsDaemonAvailableAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Any failure, including cancellation via the token, ends in the catch below and
                // returns false.
                await _client.System.PingAsync(cancellationToken);
                return true;
            }
            catch (Exception)
            {
                // We deliberately swallow here: the UI uses this to show an
                // "install Docker" state rather than a raw error stack.
                return false;
            }
        }

        /// <summary>
        /// Returns version info for the connected daemon.
        /// </summary>
        public async Task<DockerVersionInfo> GetVersionAsync(CancellationToken cancellationToken = default)
        {
            var raw = await _client.System.GetVersionAsync(cancellationToken);
            // Every null field from the daemon becomes an empty string, so callers never see null.
            return new DockerVersionInfo
            {
                Version = raw.Version ?? string.Empty,
                ApiVersion = raw.APIVersion ?? string.Empty,
                Os = raw.Os ?? string.Empty,
                Arch = raw.Arch ?? string.Empty,
                KernelVersion = raw.KernelVersion ?? string.Empty
            };
        }

        /// <summary>
        /// List every Docker image reachable from the local daemon. RepoTags carries
        /// the repository:tag strings the UI will render.
        /// </summary>
        public async Task<IReadOnlyList<DockerImageInfo>> ListImagesAsync(CancellationToken cancellationToken = default)
        {
            var parameters = new global::Docker.DotNet.Models.ImagesListParameters
            {
                // All=false lists only top-level images and leaves out intermediate layers.
                All = false
            };

            var raw = await _client.Images.ListImagesAsync(parameters, cancellationToken);
            // The list is presized to the daemon's result count.
            var result = new List<DockerImageInfo>(raw.Count);
            foreach (var image in raw)
            {
                result.Add(new DockerImageInfo
                {
                    Id = image.ID ?? string.Empty,
                    Tags = image.RepoTags != null
                        ? new List<string>(image.RepoTags)
                        : new List<string>(),
                    SizeBytes = image.Size,
                    Created = image.Created
                });
            }

            return result;
        }

        /// <summary>
        /// List containers, optionally including stopped ones.
        /// </summary>
        public async Task<IReadOnlyList<DockerContainerInfo>> ListContainersAsync(bool includeStopped, CancellationToken cancellationToken = default)
        {
            var parameters = new global::Docker.DotNet.Models.ContainersListParameters
            {
                // When false, only running containers are returned.
                All = includeStopped
            };

            var raw = await _client.Containers.ListContainersAsync(parameters, cancellationToken);
            var result = new List<DockerContainerInfo>(raw.Count);
            foreach (var container in raw)
            {
                result.Add(new DockerContainerInfo
                {
                    Id = container.ID ?? string.Empty,
                    // Docker prefixes container names with a leading slash.
                    Name = container.Names?.FirstOrDefault()?.TrimStart('/') ?? string.Empty,
                    Image = container.Image ?? string.Empty,
                    ImageId = container.ImageID ?? string.Empty,
                    State = container.State ?? string.Empty,
                    Status = container.Status ?? string.Empty,
                    Created = container.Created,
                    Ports = container.Ports != null
                        ? container.Ports.Select(p => new DockerPortBinding
                        {
                            IP = p.IP ?? string.Empty,
                            PrivatePort = p.PrivatePort,
                            // PublicPort of 0 means "not published" in Docker's API.
                            PublicPort = p.PublicPort > 0 ? p.PublicPort : (ushort?)null,
                            Type = p.Type ?? "tcp"
                        }).ToList()
                        : new List<DockerPortBinding>()
                });
            }

            return result;
        }

        /// <summary>
        /// Starts the container.
        /// </summary>
        public Task StartContainerAsync(string containerId, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(containerId);
            return _client.Containers.StartContainerAsync(containerId, new global::Docker.DotNet.Models.ContainerStartParameters(), cancellationToken);
        }

        /// <summary>
        /// Stops the container with a 10 second grace period before it is killed.
        /// </summary>
        public Task StopContainerAsync(string containerId, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(containerId);
            return _client.Containers.StopContainerAsync(containerId, new global::Docker.DotNet.Models.ContainerStopParameters
            {
                // The daemon waits 10 seconds after the stop signal, then kills the container.
                WaitBeforeKillSeconds = 10
            }, cancellationToken);
        }

        /// <summary>
        /// Restarts the container. Uses the same 10 second grace period as StopContainerAsync.
        /// </summary>
        public Task RestartContainerAsync(string containerId, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(containerId);
            return _client.Containers.RestartContainerAsync(containerId, new global::Docker.DotNet.Models.ContainerRestartParameters
            {
                // This keeps the same 10 second window as StopContainerAsync.
                WaitBeforeKillSeconds = 10
            }, cancellationToken);
        }

        /// <summary>
        /// Removes the container. Pass force=true to remove a running container (kills it first).
        /// </summary>
        public Task RemoveContainerAsync(string containerId, bool force, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(containerId);
            return _client.Containers.RemoveContainerAsync(containerId, new global::Docker.DotNet.Models.ContainerRemoveParameters
            {
                // Without force, removing a running container fails at the daemon.
                Force = force
            }, cancellationToken);
        }

        /// <summary>
        /// Removes the image. Pass force=true to remove even if containers (including
        /// stopped ones) reference it.
        /// </summary>
        public Task RemoveImageAsync(string imageId, bool force, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(imageId);
            return _client.Images.DeleteImageAsync(imageId, new global::Docker.DotNet.Models.ImageDeleteParameters
            {
                Force = force
            }, cancellationToken);
        }

        /// <summary>
        /// Fetches tailLines of stdout/stderr from the container as plain text. Timestamps
        /// are omitted.
        /// </summary>
        public async Task<string> GetContainerLogsAsync(string containerId, int tailLines, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(containerId);

            var parameters = new global::Docker.DotNet.Models.ContainerLogsParameters
            {
                ShowStdout = true,
                ShowStderr = true,
                Timestamps = false,
                Tail = tailLines.ToString(CultureInfo.InvariantCulture)
            };

            // With tty false the log stream is multiplexed, which lets stdout and stderr be read
            // apart.
            using var stream = await _client.Containers.GetContainerLogsAsync(containerId, false, parameters, cancellationToken);
            // Reading the two streams to separate strings loses the interleaving between stdout
            // and stderr lines.
            var (stdout, stderr) = await stream.ReadOutputToEndAsync(cancellationToken);

            // Simple stdout-then-stderr concatenation.
            var buffer = new StringBuilder();
            if (!string.IsNullOrEmpty(stdout))
            {
                buffer.Append(stdout);
            }

            if (!string.IsNullOrEmpty(stderr))
            {
                // The separator is added only when both parts are non-empty. For example "a" and
                // "b" give "a", a newline, then "b". If both are empty, the result is an empty
                // string.
                if (buffer.Length > 0)
                {
                    buffer.AppendLine();
                }

                buffer.Append(stderr);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Creates and starts a container from the supplied request. Returns the new
        /// container ID. The container is started immediately (unlike the plain
        /// Containers.CreateContainerAsync call, which leaves it in Created state).
        /// </summary>
        public async Task<string> CreateAndStartContainerAsync(DockerRunRequest request, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentException.ThrowIfNullOrWhiteSpace(request.Image);

            // Build the ExposedPorts / PortBindings maps Docker expects. Key is "port/protocol",
            // e.g. "80/tcp". Value is the host binding.
            var exposedPorts = new Dictionary<string, global::Docker.DotNet.Models.EmptyStruct>();
            var portBindings = new Dictionary<string, IList<global::Docker.DotNet.Models.PortBinding>>();
            foreach (var mapping in request.PortMappings)
            {
                // ContainerPort 80 with Protocol "tcp" gives "80/tcp". Duplicate keys overwrite,
                // so the last mapping for a port wins and each container port gets one host
                // binding.
                var key = $"{mapping.ContainerPort}/{mapping.Protocol}";
                exposedPorts[key] = new global::Docker.DotNet.Models.EmptyStruct();
                portBindings[key] = new List<global::Docker.DotNet.Models.PortBinding>
                {
                    new global::Docker.DotNet.Models.PortBinding
                    {
                        // HostPort 8080 becomes "8080".
                        HostPort = mapping.HostPort.ToString(CultureInfo.InvariantCulture)
                    }
                };
            }

            // Env var entries are "KEY=VALUE" strings, that is the format Docker expects.
            var envList = request.Environment.Select(kvp => kvp.Key + "=" + kvp.Value).ToList();

            // Bind mounts are "<host path>:<container path>[:ro]" per the Docker Engine API.
            var binds = request.Mounts
                .Where(m => !string.IsNullOrWhiteSpace(m.HostPath) && !string.IsNullOrWhiteSpace(m.ContainerPath))
                .Select(m => m.HostPath + ":" + m.ContainerPath + (m.ReadOnly ? ":ro" : string.Empty))
                .ToList();

            // A null Name lets Docker choose one. Empty port, env and bind collections are sent as
            // null so they are omitted.
            var createParams = new global::Docker.DotNet.Models.CreateContainerParameters
            {
                Image = request.Image,
                Name = string.IsNullOrWhiteSpace(request.Name) ? null : request.Name,
                ExposedPorts = exposedPorts.Count > 0 ? exposedPorts : null,
                Env = envList.Count > 0 ? envList : null,
                HostConfig = new global::Docker.DotNet.Models.HostConfig
                {
                    PortBindings = portBindings.Count > 0 ? portBindings : null,
                    Binds = binds.Count > 0 ? binds : null,
                    AutoRemove = request.AutoRemove,
                    RestartPolicy = request.RestartUnlessStopped && !request.AutoRemove
                        ? new global::Docker.DotNet.Models.RestartPolicy
                        {
                            // This policy is set only when AutoRemove is off. If both are
                            // requested, AutoRemove takes effect and no restart policy is sent.
                            Name = global::Docker.DotNet.Models.RestartPolicyKind.UnlessStopped
                        }
                        : null
                }
            };

            var response = await _client.Containers.CreateContainerAsync(createParams, cancellationToken);
            // If starting fails, the container created above stays in place and the exception
            // propagates without an ID being returned.
            await _client.Containers.StartContainerAsync(response.ID, new global::Docker.DotNet.Models.ContainerStartParameters(), cancellationToken);
            return response.ID;
        }

        /// <summary>
        /// Streams a tar archive into Docker's LoadImage endpoint. Status lines from the
        /// daemon are forwarded through the progress sink as plain strings.
        /// </summary>
        public async Task LoadImageFromTarAsync(Stream tarStream, IProgress<string> progress, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(tarStream);

            // ImageLoadParameters.Quiet must be false so Docker sends the status stream
            // we want to forward to the progress sink.
            var parameters = new global::Docker.DotNet.Models.ImageLoadParameters
            {
                Quiet = false
            };

            // Progress<T> captures the current SynchronizationContext at construction. Callbacks
            // are posted there and can arrive after LoadImageAsync has returned.
            var progressSink = new Progress<global::Docker.DotNet.Models.JSONMessage>(msg =>
            {
                // A null progress only drops the messages; the load itself still runs.
                if (progress == null)
                {
                    return;
                }

                // JSONMessage carries either Stream (human-readable chunk) or Status
                // (stage marker like "Loading layer ..."). Prefer Stream since it is
                // the more informative of the two when both are set.
                if (!string.IsNullOrEmpty(msg.Stream))
                {
                    // TrimEnd strips the trailing newline that stream chunks end with.
                    progress.Report(msg.Stream.TrimEnd());
                }
                else if (!string.IsNullOrEmpty(msg.Status))
                {
                    progress.Report(msg.Status);
                }
                else if (!string.IsNullOrEmpty(msg.ErrorMessage))
                {
                    // This branch is reached only when Stream and Status are both empty. This
                    // method reports the error text but does not throw for it.
                    progress.Report("ERROR: " + msg.ErrorMessage);
                }
            });

            await _client.Images.LoadImageAsync(parameters, tarStream, progressSink, cancellationToken);
        }

        public void Dispose()
        {
            // A repeated Dispose returns here and does nothing.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // The client disposed is whichever one the last UpdateEndpoint installed.
            _client.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}

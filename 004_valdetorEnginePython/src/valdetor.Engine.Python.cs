/*
 * Runs a Python script either as a local interpreter process or inside a Docker container, and
 * reports stdout, stderr, errors and timing in one shared result type. PythonRunner reads a
 * configuration string to pick the mode, then builds a LocalPythonRunner or DockerPythonRunner for
 * each call and times it. The Docker path creates an Out folder in the work directory and starts a
 * container with that directory mounted. It then waits for the container to exit, splits its logs
 * into stdout and stderr, and stops it, removing it only on success. Other helpers copy files into
 * and out of containers as tar archives, prune old files, and check whether Docker and Python can
 * be run.
 */
#pragma warning disable

namespace valdetor.Engine.Python
{
    using FileIO = System.IO.File;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using valdetor.SuperLogging;

    /*
    ### Summary 
    Methods to manage a docker container for running python scripts.

    ### Motivation
    To have a reliable way to run python scripts inside of a managed container.

    */

    public class DockerPythonRunner
    {
        /// <summary>
        /// Image reference in repository:tag form offered to callers; the runner itself uses
        /// whatever name its constructor receives.
        /// </summary>
        public const string DEFAULT_IMAGE = "valdetor_windows_python3_11:V01";

        /// <summary>
        /// Docker Engine API client built once per runner and shared by every container, exec and
        /// archive call below.
        /// </summary>
        private readonly Docker.DotNet.DockerClient client;

        /// <summary>
        /// Image that RunScriptAsync starts; CreateAndStartContainerWithVolumeAsync takes its own
        /// image argument instead.
        /// </summary>
        private readonly string imageName;

        public DockerPythonRunner(string imageName)
        {
            // Talks to the Docker engine over its Windows named pipe, so this runner needs a
            // Windows host with the engine listening on that pipe.
            var uri = new Uri("npipe://./pipe/docker_engine");
            client = new Docker.DotNet.DockerClientConfiguration(uri).CreateClient();
            this.imageName = imageName;
        }

        /// <summary>
        /// Runs one container to completion and reports its output. The container is created
        /// without a command, so the image decides what executes against the mounted workDir;
        /// scriptPath appears only in console messages. Order matters: the Out folder is created
        /// before the mount, and the container is waited on before its logs are read so they are
        /// complete. Cleanup in finally runs even after an exception.
        /// </summary>
        public async Task<PythonRunScriptResult> RunScriptAsync(string scriptPath, string workDir)
        {
            var result = new PythonRunScriptResult();
            string? containerId = null;

            try
            {
                Console.WriteLine($"Running script {scriptPath} in container {imageName}...");
                result.WorkDir = workDir;
                result.OutDir = Path.Combine(workDir, "Out");
                Directory.CreateDirectory(result.OutDir);

                Console.WriteLine($"CreateAndStartContainerWithVolumeAsync({imageName}, {workDir})");
                containerId = await CreateAndStartContainerWithVolumeAsync(imageName, workDir);
                Console.WriteLine($"CREATED - {containerId} - CreateAndStartContainerWithVolumeAsync({imageName}, {workDir})");
                // Waits until the container exits; the response's StatusCode is the process exit
                // code checked below.
                var waitResponse = await client.Containers.WaitContainerAsync(containerId);
                Console.WriteLine($"DONE Executing - {containerId} - waitResponse.StatusCode: {waitResponse.StatusCode}, CreateAndStartContainerWithVolumeAsync({imageName}, {workDir})");

                bool timestamps = false;
                // Read the container logs
                Console.WriteLine("GetContainerLogsAsync");
                // timestamps is false so log lines carry no time prefix; both streams are
                // requested here and split apart again by ReadMultiplexedStreamAsync.
                using var logs = await client.Containers.GetContainerLogsAsync(
                containerId,
                timestamps,
                new Docker.DotNet.Models.ContainerLogsParameters
                {
                    ShowStdout = true,
                    ShowStderr = true
                });

                ArgumentNullException.ThrowIfNull(logs, nameof(logs));

                Console.WriteLine("DONE - GetContainerLogsAsync");
                (result.Stdout, result.Stderr) = await ReadMultiplexedStreamAsync(logs);

                // A non-zero exit makes the result a failure through ErrorMessage alone, leaving
                // Ex null while stdout and stderr are still filled in.
                if (waitResponse.StatusCode != 0)
                {
                    result.ErrorMessage = "Python script exited with a non-zero status code.";
                }
                Console.WriteLine($"Script {scriptPath} executed in container {containerId}.");
            }
            catch (Exception ex)
            {
                // A failure anywhere in the try block, including container creation, is captured
                // into the result rather than thrown.
                result.SetException(ex, "RunScriptAsync - Exception");
            }
            finally
            {
                // containerId stays null if creation failed, so there is nothing to stop. Success
                // reads ErrorMessage, so after a non-zero exit or an exception the stopped
                // container is left on the engine rather than removed.
                if (containerId != null)
                {
                    await client.Containers.StopContainerAsync(containerId, new Docker.DotNet.Models.ContainerStopParameters());
                    if (result.Success)
                    {
                        client.Containers.RemoveContainerAsync(containerId, new Docker.DotNet.Models.ContainerRemoveParameters { });
                    }
                }
            }
            return result;
        }

        public async Task<string> CreateAndStartContainerWithVolumeAsync(string imageName, string hostDirectory)
        {
            string containerPath = "c:\\usr\\src\\app";
            if (!Directory.Exists(hostDirectory))
            {
                Directory.CreateDirectory(hostDirectory);
            }

            // Create the container configuration
            var createContainerResponse = await client.Containers.CreateContainerAsync(new Docker.DotNet.Models.CreateContainerParameters
            {
                Image = imageName,
                HostConfig = new Docker.DotNet.Models.HostConfig
                {
                    Binds = new List<string>
                    {
                        $"{hostDirectory}:{containerPath}"
                    }
                }
            });

            // This ID is the handle that every later start, wait, log, stop and remove call uses.
            string? containerId = createContainerResponse.ID;

            // Start the container
            await client.Containers.StartContainerAsync(containerId, new Docker.DotNet.Models.ContainerStartParameters());

            return containerId;
        }

        private async Task<string> CreateAndStartContainerFromImage_Win()
        {
            // Create the container configuration
            var createContainerResponse = await client.Containers.CreateContainerAsync(new Docker.DotNet.Models.CreateContainerParameters
            {
                Image = imageName,
                HostConfig = new Docker.DotNet.Models.HostConfig
                {
                    Binds = new List<string>
                    {
                        @"C:\usr\src\app"
                    }
                }
            });

            string? containerId = createContainerResponse.ID;

            // Start the container
            await client.Containers.StartContainerAsync(containerId, new Docker.DotNet.Models.ContainerStartParameters());

            return containerId;
        }

        /// <summary>
        /// Declares an anonymous volume at /app through Volumes instead of binding a host folder,
        /// so nothing from the host is attached; returns the started container's ID.
        /// </summary>
        private async Task<string> CreateAndStartContainerFromImage_Linux()
        {
            // Create the container configuration
            var createContainerResponse = await client.Containers.CreateContainerAsync(new Docker.DotNet.Models.CreateContainerParameters
            {
                Image = imageName,
                Volumes = new Dictionary<string, Docker.DotNet.Models.EmptyStruct>
                {
                    { "/app", default }
                }
            });

            string? containerId = createContainerResponse.ID;

            // Start the container
            await client.Containers.StartContainerAsync(containerId, new Docker.DotNet.Models.ContainerStartParameters());

            return containerId;
        }

        /// <summary>
        /// Drains a Docker log stream in which stdout and stderr frames arrive interleaved,
        /// decoding each read chunk as UTF-8 and appending it to the builder for its stream. Chunks
        /// tagged for any other stream are dropped, and EOF is the only way out of the loop.
        /// </summary>
        private async Task<(string stdout, string stderr)> ReadMultiplexedStreamAsync(Docker.DotNet.MultiplexedStream multiplexedStream)
        {
            StringBuilder stdoutBuilder = new StringBuilder();
            StringBuilder stderrBuilder = new StringBuilder();
            // Each read returns at most 8192 bytes, so a larger frame arrives over several
            // iterations and is appended piece by piece.
            byte[] buffer = new byte[8192];

            bool done = false;
            while (!done)
            {
                var result = await multiplexedStream.ReadOutputAsync(buffer, 0, buffer.Length, CancellationToken.None);

                if (result.EOF)
                {
                    done = true;
                    break;
                }

                if (result.Target == Docker.DotNet.MultiplexedStream.TargetStream.StandardOut)
                {
                    stdoutBuilder.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                }
                else if (result.Target == Docker.DotNet.MultiplexedStream.TargetStream.StandardError)
                {
                    stderrBuilder.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                }
            }

            return (stdoutBuilder.ToString(), stderrBuilder.ToString());
        }

        /// <summary>
        /// Packs the given host files into a tar and extracts it into containerPath inside the
        /// container. Entries use only the file name, so folders are flattened: C:\a\x.py and
        /// C:\b\y.csv both land directly in containerPath. The whole tar is written to disk in the
        /// current directory before upload, then deleted.
        /// </summary>
        public async Task CopyToContainerAsync(string containerId, IEnumerable<string> filePaths, string containerPath)
        {
            string tarFilePath = "temp_in.tar";
            using (var tarFileStream = File.Create(tarFilePath))
            using (var tarOutputStream = new ICSharpCode.SharpZipLib.Tar.TarOutputStream(tarFileStream, Encoding.UTF8))
            {
                foreach (var filePath in filePaths)
                {
                    // A missing file stops the whole copy before anything is sent to the
                    // container.
                    if (!File.Exists(filePath))
                    {
                        throw new FileNotFoundException($"File not found: {filePath}");
                    }

                    var fileInfo = new FileInfo(filePath);
                    // Tar entry names use forward slashes; the size has to be set before
                    // PutNextEntry because the entry header, which records it, is written then.
                    var entry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateTarEntry(fileInfo.Name.Replace("\\", "/"));
                    entry.Size = fileInfo.Length;
                    tarOutputStream.PutNextEntry(entry);

                    using (var fileStream = File.OpenRead(filePath))
                    {
                        await fileStream.CopyToAsync(tarOutputStream);
                    }

                    // CloseEntry pads the entry to the tar block size, and Finish writes the
                    // end-of-archive marker; both happen before the file is reopened for upload.
                    tarOutputStream.CloseEntry();
                }

                tarOutputStream.Finish();
            }


            // The tar is reopened only after the writing using blocks have closed it, so the
            // upload reads the complete archive.
            using (var outStream = File.OpenRead(tarFilePath))
            {
                await client.Containers.ExtractArchiveToContainerAsync(containerId,
                    new Docker.DotNet.Models.ContainerPathStatParameters
                    {
                        Path = containerPath,
                        AllowOverwriteDirWithFile = true
                    },
                    outStream);
                outStream.Dispose();
            }

            File.Delete(tarFilePath);
        }

        /// <summary>
        /// Same tar-and-extract sequence as CopyToContainerAsync, with entry names taken from the
        /// file name unchanged.
        /// </summary>
        public async Task CopyToContainerAsync_Linux(string containerId, IEnumerable<string> filePaths, string containerPath)
        {
            string tarFilePath = "temp_in.tar";
            using (var tarFileStream = File.Create(tarFilePath))
            using (var tarOutputStream = new ICSharpCode.SharpZipLib.Tar.TarOutputStream(tarFileStream, Encoding.UTF8))
            {
                foreach (var filePath in filePaths)
                {
                    if (!File.Exists(filePath))
                    {
                        throw new FileNotFoundException($"File not found: {filePath}");
                    }

                    var fileInfo = new FileInfo(filePath);
                    var entry = ICSharpCode.SharpZipLib.Tar.TarEntry.CreateTarEntry(fileInfo.Name);
                    entry.Size = fileInfo.Length;
                    tarOutputStream.PutNextEntry(entry);

                    using (var fileStream = File.OpenRead(filePath))
                    {
                        await fileStream.CopyToAsync(tarOutputStream);
                    }

                    tarOutputStream.CloseEntry();
                }

                tarOutputStream.Finish();
            }

            using (var outStream = File.OpenRead(tarFilePath))
            {
                await client.Containers.ExtractArchiveToContainerAsync(containerId,
                    new Docker.DotNet.Models.ContainerPathStatParameters
                    {
                        Path = containerPath,
                        AllowOverwriteDirWithFile = true
                    },
                    outStream);
            }

            File.Delete(tarFilePath);
        }

        /// <summary>
        /// Downloads containerPath from the container as a tar stream, saves it as out.tar inside
        /// hostPath, extracts it there and deletes the tar. CreateDirectory does nothing when
        /// hostPath already exists, so new and existing folders both work.
        /// </summary>
        public async Task CopyFromContainerAsync(string containerId, string containerPath, string hostPath)
        {
            var archiveResponse = await client.Containers.GetArchiveFromContainerAsync(
                containerId,
                new Docker.DotNet.Models.GetArchiveFromContainerParameters
                {
                    Path = containerPath
                },
                false);

            // A missing response or stream becomes an InvalidOperationException before any host
            // folder is created.
            if (archiveResponse == null || archiveResponse.Stream == null)
            {
                throw new InvalidOperationException("Failed to retrieve the archive stream from the container.");
            }

            Directory.CreateDirectory(hostPath);

            string tempTarFilePath = Path.Combine(hostPath, "out.tar");
            using (var fileStream = System.IO.File.Create(tempTarFilePath))
            {
                await archiveResponse.Stream.CopyToAsync(fileStream);
            }

            ExtractTar(tempTarFilePath, hostPath);
            FileIO.Delete(tempTarFilePath);
        }

        /// <summary>
        /// Unpacks every entry of the tar file into destinationDir, keeping the paths stored in the
        /// archive and decoding entry names as UTF-8, as the copy methods write them.
        /// </summary>
        public void ExtractTar(string tarFilePath, string destinationDir)
        {
            // Open the TAR file for reading
            using (Stream fileStream = File.OpenRead(tarFilePath))
            using (var tarArchive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateInputTarArchive(fileStream, Encoding.UTF8))
            {
                tarArchive.ExtractContents(destinationDir);
            }
        }

        /// <summary>
        /// Deletes files anywhere under deleteDirectory whose last write is more than seven days
        /// before now, in local time, then prunes folders left empty. Example: called at noon on
        /// the 10th, a file last written at 11:00 on the 3rd is deleted and one written at 13:00 on
        /// the 3rd is kept. A file that cannot be deleted is logged and skipped; a missing
        /// directory is a no-op.
        /// </summary>
        public static void DeleteOldFiles(string deleteDirectory)
        {
            if (!Directory.Exists(deleteDirectory))
            {
                return;
            }
            // Get all files in the directory and its subdirectories
            var files = Directory.GetFiles(deleteDirectory, "*.*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-7))
                    {
                        fileInfo.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error deleting file " + file + ": " + ex.Message);
                }
            }

            // Recursively remove empty subdirectories
            RemoveEmptyDirectories(deleteDirectory);
        }

        /// <summary>
        /// Depth-first: each child is pruned before its own emptiness is tested, so an empty chain
        /// a\b\c is removed from c upward in one pass. startLocation itself is never deleted, and
        /// errors here are not caught, so they reach the caller of DeleteOldFiles.
        /// </summary>
        private static void RemoveEmptyDirectories(string startLocation)
        {
            var directories = Directory.GetDirectories(startLocation);

            foreach (var directory in directories)
            {
                RemoveEmptyDirectories(directory);
                if (Directory.GetFiles(directory).Length == 0 && Directory.GetDirectories(directory).Length == 0)
                {
                    Directory.Delete(directory, false);
                }
            }
        }

        /// <summary>
        /// Creates containerPath inside a running Windows container through cmd. Double quotes are
        /// stripped from the path and it is wrapped in fresh ones, so a path with spaces stays one
        /// argument; 'if not exist' makes the call harmless when the folder is already there.
        /// </summary>
        private async Task CreateContainerDirectory(string containerId, string containerPath)
        {
            string quotedPath = "\"" + containerPath?.Replace("\"", "") + "\"";
            var execResponse = await client.Exec.ExecCreateContainerAsync(containerId,
                new Docker.DotNet.Models.ContainerExecCreateParameters
                {
                    AttachStdout = true,
                    AttachStderr = true,
                    Cmd = new[] { "cmd", "/S", "/C", "if not exist " + quotedPath + " mkdir " + quotedPath }
                });
            await client.Exec.StartContainerExecAsync(execResponse.ID);
        }

        /// <summary>
        /// mkdir -p creates missing parents and succeeds if the folder exists; the path goes in as
        /// its own argument, so no quoting is needed.
        /// </summary>
        private async Task CreateContainerDirectory_Linux(string containerId, string containerPath)
        {
            var execResponse = await client.Exec.ExecCreateContainerAsync(containerId,
                new Docker.DotNet.Models.ContainerExecCreateParameters
                {
                    AttachStdout = true,
                    AttachStderr = true,
                    Cmd = new[] { "mkdir", "-p", containerPath }
                });
            await client.Exec.StartContainerExecAsync(execResponse.ID);
        }

        /// <summary>
        /// Reports whether the docker CLI can be run and which tagged images it lists, returning a
        /// tuple instead of throwing. A missing docker executable makes Process.Start throw, which
        /// the catch turns into (false, empty list, message).
        /// </summary>
        public static (bool isInstalled, List<string> images, string errorMessage) CheckDockerStatus()
        {
            try
            {
                // First check if docker is installed by running 'docker --version'
                using (var checkProcess = new System.Diagnostics.Process())
                {
                    checkProcess.StartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "docker",
                        Arguments = "--version",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    checkProcess.Start();
                    // This first check waits with no timeout; only the image listing below is
                    // limited to five seconds.
                    checkProcess.WaitForExit();

                    if (checkProcess.ExitCode != 0)
                    {
                        return (false, new List<string>(), "Docker is not installed or accessible");
                    }

                    // Docker is installed, now try to list images
                    using (var process = new System.Diagnostics.Process
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "docker",
                            Arguments = "images --format \"{{.Repository}}:{{.Tag}}\"",
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    })
                    {
                        // Each output line has the form repository:tag, e.g. python:3.11.
                        process.Start();
                        // Create a StringBuilder to accumulate the output stream
                        var output = new StringBuilder();
                        // OutputDataReceived fires once per line and once more with null at end of
                        // stream, hence the null check.
                        process.OutputDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                output.AppendLine(e.Data);
                            }
                        };
                        process.BeginOutputReadLine();

                        // Wait for the process to complete
                        if (!process.WaitForExit(5000))
                        {
                            // If docker images runs past five seconds, the process is killed and
                            // the check reports failure with an empty list.
                            process.Kill();
                            return (false, new List<string>(), "Docker command failed to complete");
                        }

                        var images = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList()
                            .Where(p => !p.Contains("<none>"))
                            .ToList();

                        return (true, images, string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                return (false, new List<string>(), ex.Message);
            }
        }
    }

    /*
    ### Summary 
    A class to run python scripts locally. 

    ### Usage
    1. Create a new instance of the LocalPythonRunner class
    1. Call the RunScriptAsync method to run a python script.
    1. Call the GetPythonInfo method to get the Python version info.

    */
    public class LocalPythonRunner
    {
        /// <summary>
        /// A bare name is resolved through PATH when the process starts; a full path is used as
        /// given.
        /// </summary>
        public string PythonExeFileName { get; set; } = "python"; // default name for the Python executable

        /// <summary>
        /// A null argument keeps the default python.
        /// </summary>
        public LocalPythonRunner(string pythonExeFileName)
        {
            if (pythonExeFileName != null)
            {
                PythonExeFileName = pythonExeFileName;
            }
        }

        /// <summary>
        /// Starts the interpreter with scriptPath as its only argument and workDir as current
        /// directory, and gathers both output streams. Unlike the Docker runner, it leaves OutDir
        /// unset.
        /// </summary>
        public async Task<PythonRunScriptResult> RunScriptAsync(string scriptPath, string workDir)
        {
            var result = new PythonRunScriptResult();
            result.WorkDir = workDir;

            // ArgumentList passes scriptPath as a single argument, quoted by the runtime when it
            // holds spaces; a null path becomes an empty argument.
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = PythonExeFileName,
                ArgumentList = { scriptPath ?? "" },
                WorkingDirectory = workDir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using (var process = new System.Diagnostics.Process { StartInfo = startInfo })
                {
                    process.Start();
                    // Both streams are read concurrently before waiting, because a child that
                    // fills one redirected pipe while nobody reads it would block and never exit.
                    Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                    Task<string> errorTask = process.StandardError.ReadToEndAsync();

                    // WaitForExit is synchronous, so it runs on the thread pool to keep the
                    // caller's thread free.
                    await Task.Run(process.WaitForExit);

                    result.Stdout = await outputTask;
                    result.Stderr = await errorTask;

                    if (process.ExitCode != 0)
                    {
                        // A non-zero exit sets only ErrorMessage, with stderr folded into it, and
                        // Ex stays null.
                        result.SetError($"Script exited with error {result.Stderr}");
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 2) // File not found
            {
                // The message names the configured executable, so a custom path that does not
                // exist is reported as it was given.
                var errorMessage = $"Python executable '{PythonExeFileName}' was not found. " +
                    "Please ensure Python is installed and added to your system PATH environment variable. " +
                    "You can verify Python is accessible by running 'python --version' in a new command prompt.";
                result.SetException(ex, errorMessage);
            }

            catch (Exception ex)
            {
                result.SetException(ex, $"An exception occurred while running the script.");
            }

            return result;
        }

        /// <summary>
        /// Runs 'python --version' through PATH, ignoring any executable configured on a
        /// LocalPythonRunner, and returns the exit code and version text; IsInstalled then follows
        /// from exit code 0.
        /// </summary>
        public static PythonInstalled GetPythonInfo()
        {
            try
            {
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "python",
                        Arguments = "--version",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    };

                    process.Start();
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit(5000);

                    var info = new PythonInstalled
                    {
                        ExitCode = process.ExitCode
                    };

                    // Python outputs version to stdout
                    var versionOutput = string.IsNullOrEmpty(output) ? error : output;
                    // If stdout is empty, the stderr text is used instead, so a reply on either
                    // stream yields e.g. Python 3.11.4 once the trailing newline is trimmed.
                    info.Version = versionOutput.Trim();
                    return info;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Only a failure to start the process lands here; ExitCode -1 makes IsInstalled
                // false.
                return new PythonInstalled
                {
                    ExitCode = -1,
                    Version = null,
                    ErrorMessage = ex.Message
                };
            }
        }
    }

    public class PythonInstalled
    {
        public int ExitCode { get; set; }
        public string? Version { get; set; }
        public bool IsInstalled => ExitCode == 0;
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Lets a result be tested directly, as in if (LocalPythonRunner.GetPythonInfo()), which is
        /// true only for exit code 0.
        /// </summary>
        public static implicit operator bool(PythonInstalled pythonInstalled)
        {
            return pythonInstalled.IsInstalled;
        }
    }

    /*
    ### Summary 
    A class to run python scripts defined by a container name. 

    ### Usage
    1. Create a new instance of the PythonRunner class
    1. Call the RunScriptAsync method to run a python script.
    1. Call the TestScriptAsync method to test the python script runner with a simple script.

    */
    public class PythonRunner
    {
        /// <summary>
        /// Prefix that selects the local interpreter instead of a Docker image.
        /// </summary>
        public const string LOCAL = "LOCAL";
        public bool IsLocal { get; set; } = false;
        public string? ImageName { get; set; }
        public string? PythonExeFileName { get; set; }

        /// <summary>
        /// Parses the configuration string: anything starting with LOCAL (a case-sensitive prefix
        /// match) runs locally and may name the executable after '='; anything else is an image
        /// name. Example: LOCAL=C:\Py\python.exe gives IsLocal true with that path; LOCAL or LOCAL=
        /// leaves PythonExeFileName null, so the default python is used; myimage:V02 becomes
        /// ImageName.
        /// </summary>
        public PythonRunner(string imageCommand)
        {
            if (imageCommand.StartsWith(LOCAL))
            {
                IsLocal = true;
                string[] splitCommandName = imageCommand.Split('=');
                if (splitCommandName.Length > 1 && !string.IsNullOrWhiteSpace(splitCommandName[1]))
                {
                    PythonExeFileName = splitCommandName[1];
                }
            }
            else
            {
                ImageName = imageCommand;
                IsLocal = false;
            }
        }

        /// <summary>
        /// Builds a fresh local or Docker runner on each call and stamps the result with who ran it
        /// and how long the whole call took, container startup included.
        /// </summary>
        public async Task<PythonRunScriptResult> RunScriptAsync(string scriptPath, string workDir)
        {
            var stopWatch = Stopwatch.StartNew();

            PythonRunScriptResult result;

            if (IsLocal)
            {
                var runner = new LocalPythonRunner(PythonExeFileName);
                result = await runner.RunScriptAsync(scriptPath, workDir);
                result.RunBy = PythonExeFileName ?? "Default Python";
            }
            else
            {
                // A missing image name throws here instead of being recorded in the result,
                // because this check is outside the runners' own catch blocks.
                ArgumentNullException.ThrowIfNull(ImageName, nameof(ImageName));
                var runner = new DockerPythonRunner(ImageName);
                result = await runner.RunScriptAsync(scriptPath, workDir);
                result.RunBy = ImageName;
            }

            result.RunTime = stopWatch.Elapsed;
            return result;
        }

        /// <summary>
        /// Writes a script that prints sys.version into a new temporary folder, runs it in the
        /// configured mode and returns the result. The folder is deleted in finally even when the
        /// run throws, so WorkDir and OutDir in the returned result name a folder that no longer
        /// exists.
        /// </summary>
        public async Task<PythonRunScriptResult> TestScriptAsync()
        {
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);

            try
            {
                string scriptPath = Path.Combine(tempDir, "script.py");

                string scriptContent = @"import sys

def print_python_version():
    print(f""Python Version: {sys.version}"")
    print(f""Version Info: {sys.version_info}"")

if __name__ == ""__main__"":
    print_python_version()";

                File.WriteAllText(scriptPath, scriptContent);

                return await RunScriptAsync(scriptPath, tempDir);
            }
            finally
            {
                Directory.Delete(tempDir, true);
            }
        }
    }


    /// <summary>
    /// Shared outcome for both runners. Success is derived, not stored: it is true exactly when
    /// ErrorMessage is null or empty, so SetException and SetError both mark failure, while filling
    /// Stdout or Stderr does not.
    /// </summary>
    public class PythonRunScriptResult
    {
        public string Stdout { get; internal set; }
        public string Stderr { get; internal set; }
        public bool Success => string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Records both the exception and a readable message; the message is what makes Success
        /// false.
        /// </summary>
        public void SetException(Exception exception, string message)
        {
            Ex = exception;
            ErrorMessage = message;
        }
        public string ErrorMessage { get; set; }
        public Exception Ex { get; private set; }
        public string OutDir { get; internal set; }
        public string WorkDir { get; internal set; }
        public TimeSpan RunTime { get; set; }

        /// <summary>
        /// The failure branch puts the message, stderr and exception ahead of stdout; the success
        /// branch also shows OutDir.
        /// </summary>
        public void ConsolePrintResult()
        {
            if (Success)
            {
                Console.WriteLine();
                Console.WriteLine("The script ran successfully!");
                Console.WriteLine("----------------------------------------------");

                Console.WriteLine("OutDir: " + OutDir);

                Console.WriteLine();
                Console.WriteLine("Stdout:");
                Console.WriteLine();
                Console.WriteLine(Stdout ?? "");
                Console.WriteLine("Stderr:");
                Console.WriteLine();
                Console.WriteLine(Stderr ?? "");
            }
            else
            {
                Console.WriteLine("Error: " + ErrorMessage);
                Console.WriteLine("Stderr: " + Stderr);
                Console.WriteLine($"Exception: {Ex}");
                Console.WriteLine();
                Console.WriteLine("Stdout:");
                Console.WriteLine();
                Console.WriteLine(Stdout ?? "");
            }
        }

        /// <summary>
        /// Marks failure without an exception, as for a non-zero exit code.
        /// </summary>
        internal void SetError(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Joins stderr, the error message and the exception text, in that order and one per line,
        /// returning null only when all three are null. An empty but non-null Stderr still adds a
        /// line break, so after a successful local run this returns a newline rather than null.
        /// </summary>
        public string? GetCombinedErrorText()
        {
            StringBuilder builder = new StringBuilder();
            if (Stderr != null)
            {
                builder.AppendLine(Stderr);
            }
            if (ErrorMessage != null)
            {
                builder.AppendLine(ErrorMessage);
            }
            if (Ex != null)
            {
                builder.AppendLine(Ex.ToString());
            }
            if (builder.Length == 0)
            {
                return null;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Example: RunBy python and 1234.5 ms gives 'RunBy: python in 1234.5 ms'.
        /// </summary>
        public string RunText()
        {
            return $"RunBy: {RunBy} in {RunTime.TotalMilliseconds} ms";
        }

        /// <summary>
        /// Set by PythonRunner to the executable or image name, or to Default Python when no
        /// executable was configured.
        /// </summary>
        public string RunBy { get; set; } = "";
    }

    /// <summary>
    /// Plain holder of a column name and its data type, both as strings.
    /// </summary>
    public class TableColumnInfo
    {
        public string ColumnName { get; set; }
        public string DataType { get; set; }
    }
}

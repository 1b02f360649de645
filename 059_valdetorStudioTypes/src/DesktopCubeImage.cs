using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Types
{
    /// <summary>
    /// The AI Process Intelligence image a Desktop installation runs on, and the place it says it lives.
    /// </summary>
    /// <remarks>
    /// The installation folder names its image in a small name=value file (<c>CubeImage.txt</c>)
    /// giving the commit, the image's SHA-256 and, optionally, when that commit was made.
    /// </remarks>
    public sealed class DesktopCubeImage
    {
        /// <summary>The folder the images are published in.</summary>
        public static readonly Uri DownloadFolder = new Uri("https://cubeimages.example/download/Desktop/CubeImage/");

        /// <summary>
        /// Used both in the image name and as every image file's prefix. Files made under another
        /// prefix are never recognised or cleaned up.
        /// </summary>
        public const string Repository = "valdetor-newstudio";

        /// <summary>The file in the installation folder that names the image it holds.</summary>
        public const string InstalledFileName = "CubeImage.txt";

        private const string FileSuffix = ".tar.gz";
        /// <summary>
        /// ".tar.gz.part" never counts as a finished image, yet IsImageFileName still recognises it
        /// so old partial files get cleaned up.
        /// </summary>
        private const string PartSuffix = ".part";

        /// <summary>When the image's commit was made, in UTC, to the second.</summary>
        public const string CommittedFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        /// <summary>
        /// Private, so every instance has passed Create's checks: a lower-case 40-hex commit and a
        /// 64-hex fingerprint.
        /// </summary>
        private DesktopCubeImage(string commit, string sha256, DateTimeOffset? committed)
        {
            Commit = commit;
            Sha256 = sha256;
            Committed = committed;
        }

        /// <summary>The 40-character commit the image is built for, in lower case.</summary>
        public string Commit { get; }

        /// <summary>The SHA-256 of the image file, in lower case, 64 hex digits.</summary>
        public string Sha256 { get; }

        /// <summary>When the image's commit was made, in UTC and to the second, or null when the claim does not state it.</summary>
        public DateTimeOffset? Committed { get; }

        /// <summary>The image's name: <c>valdetor-newstudio:{commit}</c>.</summary>
        public string Name => Repository + ":" + Commit;

        /// <summary>The image file's name, which carries the commit.</summary>
        public string FileName => FileNameFor(Commit);

        /// <summary>Where the image is published.</summary>
        public Uri DownloadAddress => new Uri(DownloadFolder, FileName);

        /// <summary>The machine-wide folder a Desktop installation keeps its image in.</summary>
        public static string LocalFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "valdetor", "galviZa", "cubes", "images");

        /// <summary>
        /// Where a Server installation keeps its offline cube images, under the common
        /// application data folder rather than any one user's.
        /// </summary>
        public static string ServerOfflineFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "valdetor", "cyraNex", "cubes", "offline");

        /// <summary>
        /// The commit is not checked here. A 40-character commit c gives
        /// "valdetor-newstudio-c.tar.gz".
        /// </summary>
        public static string FileNameFor(string commit)
        {
            return Repository + "-" + commit + FileSuffix;
        }

        /// <summary>Builds an image claim, validating its commit and fingerprint shape.</summary>
        public static DesktopCubeImage Create(string commit, string sha256, DateTimeOffset? committed = null)
        {
            ArgumentNullException.ThrowIfNull(commit);
            ArgumentNullException.ThrowIfNull(sha256);

            // Lower-casing lets every later comparison with hashes and file names be ordinal.
            var normalised = commit.Trim().ToLowerInvariant();
            var fingerprint = sha256.Trim().ToLowerInvariant();

            // Only 0-9, a-f and A-F pass, so a commit can never carry a path separator or wildcard
            // into a file name or an address.
            if (normalised.Length != 40 || !normalised.All(char.IsAsciiHexDigit))
            {
                throw new FormatException($"The cube image commit '{commit}' is not a 40-character commit.");
            }

            if (fingerprint.Length != 64 || !fingerprint.All(char.IsAsciiHexDigit))
            {
                throw new FormatException($"The cube image fingerprint '{sha256}' is not a SHA-256 (64 hex characters).");
            }

            return new DesktopCubeImage(normalised, fingerprint, committed);
        }

        /// <summary>
        /// Reads a <c>YYYY-MM-DDTHH:MM:SSZ</c> date, naming the place it came from when it is
        /// not one.
        /// </summary>
        public static DateTimeOffset ParseCommitted(string text, string source)
        {
            ArgumentNullException.ThrowIfNull(text);
            ArgumentException.ThrowIfNullOrWhiteSpace(source);

            // The literal Z in the format rejects other offsets and fractions of a second.
            // AssumeUniversal with AdjustToUniversal yields offset zero.
            if (!DateTimeOffset.TryParseExact(text.Trim(), CommittedFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var committed))
            {
                throw new FormatException($"{source} holds the commit date '{text.Trim()}', not a UTC date like 2026-10-20T14:03:11Z.");
            }

            return committed;
        }

        /// <summary>Writes a commit date to the second and in UTC, in the format <see cref="ParseCommitted"/> reads.</summary>
        public static string FormatCommitted(DateTimeOffset committed)
        {
            // Converted first, so 16:03:11 at +02:00 is written as 14:03:11Z. Fractions of a
            // second are dropped.
            return committed.ToUniversalTime().ToString(CommittedFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the declaration: <c>commit=</c>, <c>sha256=</c> and (optionally)
        /// <c>committed=</c> in Universal Time to the second. Blank lines and lines starting
        /// with # are skipped, and other names are ignored.
        /// </summary>
        public static DesktopCubeImage Parse(string text)
        {
            ArgumentNullException.ThrowIfNull(text);

            string? commit = null;
            string? sha = null;
            DateTimeOffset? committed = null;
            // Splitting on \n alone still reads CRLF files, because each line is trimmed.
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }
                // Only the first '=' separates the name, so a value may itself contain '='.
                var separator = line.IndexOf('=');
                if (separator < 0)
                {
                    throw new FormatException($"CubeImage.txt: the line '{line}' is not name=value.");
                }
                var name = line[..separator].Trim();
                var value = line[(separator + 1)..].Trim();
                // A name given twice keeps its last value. A bad committed date fails the whole
                // file straight away.
                if (name.Equals("commit", StringComparison.OrdinalIgnoreCase))
                {
                    commit = value;
                }
                else if (name.Equals("sha256", StringComparison.OrdinalIgnoreCase))
                {
                    sha = value;
                }
                else if (name.Equals("committed", StringComparison.OrdinalIgnoreCase))
                {
                    committed = ParseCommitted(value, InstalledFileName);
                }
            }

            // Committed stays optional. Commit and sha256 must both be present and are then
            // shape-checked by Create.
            if (commit is null || sha is null)
            {
                throw new FormatException("CubeImage.txt must name both the commit and the sha256 of the cube image.");
            }
            return Create(commit, sha, committed);
        }

        /// <summary>
        /// The image an installation names in its folder, or why there is none.
        /// </summary>
        public static (DesktopCubeImage? Image, string? Problem) ReadInstalled(string folder)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(folder);

            var path = Path.Combine(folder, InstalledFileName);
            // A missing or malformed file comes back as a problem text. Read errors such as access
            // denied still throw.
            if (!File.Exists(path))
            {
                return (null, $"{path} is not there, so this installation names no cube image.");
            }

            try
            {
                return (Parse(File.ReadAllText(path)), null);
            }
            catch (FormatException exception)
            {
                return (null, $"{path} cannot be read: {exception.Message}");
            }
        }

        /// <summary>Whether the file at <paramref name="path"/> is exactly the image this claim names.</summary>
        public async Task<bool> MatchesAsync(string path, CancellationToken cancellationToken)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            // Ordinal comparison works because both sides are lower-case hex.
            return string.Equals(
                await Sha256OfAsync(path, cancellationToken),
                Sha256, StringComparison.Ordinal);
        }

        /// <summary>
        /// Whether the contents of <paramref name="file"/>, read from its start, are exactly the image this claim names.
        /// </summary>
        public async Task<bool> MatchesAsync(Stream file, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(file);
            // The stream must be seekable. Hashing reads it to the end and leaves the position
            // there.
            file.Position = 0;
            var hash = await SHA256.HashDataAsync(file, cancellationToken);
            return string.Equals(Convert.ToHexString(hash).ToLowerInvariant(), Sha256, StringComparison.Ordinal);
        }

        /// <summary>The SHA-256 of a file, in lower case without separators.</summary>
        public static async Task<string> Sha256OfAsync(string path, CancellationToken cancellationToken)
        {
            // Other readers may open the file, but no writer, while it is hashed.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var hash = await SHA256.HashDataAsync(stream, cancellationToken);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Makes sure that <paramref name="localFolder"/> holds this image, copying it from
        /// <paramref name="besideFolder"/> when a copy is there and downloading it otherwise.
        /// </summary>
        /// <param name="localFolder">The folder the image is wanted in.</param>
        /// <param name="besideFolder">The image folder inside an unpacked bundle, which may already hold a copy.</param>
        /// <param name="download">Copies the file at the given address to the given local path.</param>
        /// <param name="keep">Image files to leave alone, by name.</param>
        /// <param name="cancellationToken">Stops the download or the copy.</param>
        /// <returns>Where the file is and where it came from.</returns>
        public async Task<string> PlaceAsync(
            string localFolder, string besideFolder,
            Func<Uri, string, CancellationToken, Task> download,
            CancellationToken cancellationToken,
            params string[] keep)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(localFolder);
            ArgumentException.ThrowIfNullOrWhiteSpace(besideFolder);
            ArgumentNullException.ThrowIfNull(download);
            ArgumentNullException.ThrowIfNull(keep);

            Directory.CreateDirectory(localFolder);
            var target = Path.Combine(localFolder, FileName);

            // A file that matches skips copy and download. A mismatched one stays until a checked
            // copy replaces it.
            if (File.Exists(target) && await MatchesAsync(target, cancellationToken))
            {
                // Old images are cleared on this path too, so a repeat run still tidies the
                // folder.
                DeleteOtherImageFiles(localFolder, keep);
                return $"{target} was already here and matches";
            }

            // A copy next to the unpacked bundle is used before the site is asked.
            var beside = Path.Combine(besideFolder, FileName);
            string source;
            // The bundled copy is checked like a download. If it is damaged, the call fails
            // instead of falling back to the site.
            if (File.Exists(beside))
            {
                await FetchCheckedAsync(localFolder,
                    (part, _) => { File.Copy(beside, part, overwrite: true); return Task.CompletedTask; },
                    beside, "Run the setup again.", cancellationToken);
                source = beside;
            }
            else
            {
                await DownloadCheckedAsync(DownloadFolder, localFolder, download,
                    $"Check the connection and run the setup again, or put {FileName} in the folder this setup was started from and run it again.",
                    "Run the setup again.", cancellationToken);
                source = DownloadAddress.ToString();
            }
            // Others are deleted only after the new image is in place, so a failed fetch leaves
            // the older images untouched.
            DeleteOtherImageFiles(localFolder, keep);
            return $"{target} placed from {source}";
        }

        /// <summary>
        /// Fetches this image's file from a folder on a site, under its own name, and checks
        /// what arrived is what was expected before it is counted as a copy.
        /// </summary>
        /// <param name="folder">The folder the site publishes images in.</param>
        /// <param name="localFolder">Where the copy is kept while it is checked, and afterwards.</param>
        /// <param name="download">Copies the file at the given address to the given local path.</param>
        /// <param name="unreachableAdvice">Added when the site cannot be reached.</param>
        /// <param name="damagedAdvice">Added when what arrived is not what was expected.</param>
        /// <param name="cancellationToken">Stops the download.</param>
        /// <returns>The verified file's path.</returns>
        public async Task<string> DownloadCheckedAsync(
            Uri folder, string localFolder,
            Func<Uri, string, CancellationToken, Task> download,
            string unreachableAdvice, string damagedAdvice,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(folder);
            ArgumentException.ThrowIfNullOrWhiteSpace(localFolder);
            ArgumentNullException.ThrowIfNull(download);
            ArgumentException.ThrowIfNullOrWhiteSpace(unreachableAdvice);
            ArgumentException.ThrowIfNullOrWhiteSpace(damagedAdvice);

            Directory.CreateDirectory(localFolder);
            var finalPath = Path.Combine(localFolder, FileName);

            // A matching file already at the final name is returned without contacting the site.
            if (File.Exists(finalPath) && await MatchesAsync(finalPath, cancellationToken))
            {
                return finalPath;
            }

            var address = new Uri(folder, FileName);
            await FetchCheckedAsync(localFolder, async (partial, token) =>
            {
                try
                {
                    // Only network and file errors get the advice message. Cancellation and other
                    // exceptions pass through, and the partial file is removed by the next fetch.
                    await download(address, partial, token);
                }
                catch (Exception exception) when (exception is HttpRequestException or IOException)
                {
                    DeleteIfThere(partial);
                    throw new InvalidOperationException(
                        $"The AI Process Intelligence image {FileName} could not be downloaded from {address}: {exception.Message}. {unreachableAdvice}",
                        exception);
                }
            }, address.ToString(), damagedAdvice, cancellationToken);
            return finalPath;
        }

        /// <summary>
        /// Has something copy the image into a partial file beside where it is wanted, checks the
        /// copy, and only then takes the image's name - so nothing counts as an image while it is
        /// still arriving.
        /// </summary>
        /// <param name="localFolder">Where the image is wanted.</param>
        /// <param name="fetch">Copies the image to the partial path it is given.</param>
        /// <param name="source">Added to the damaged file's reason, naming what it came from.</param>
        /// <param name="damagedAdvice">Added when what arrived is not what was expected.</param>
        /// <param name="cancellationToken">Stops the copying.</param>
        private async Task FetchCheckedAsync(
            string localFolder,
            Func<string, CancellationToken, Task> fetch,
            string source, string damagedAdvice,
            CancellationToken cancellationToken)
        {
            var finalPath = Path.Combine(localFolder, FileName);
            var partialPath = finalPath + PartSuffix;
            // A partial file left by an interrupted earlier fetch is removed, so fetch starts with
            // nothing at the path.
            DeleteIfThere(partialPath);

            await fetch(partialPath, cancellationToken);

            // The fingerprint is the only check on the content. Size and archive format are never
            // examined.
            if (!await MatchesAsync(partialPath, cancellationToken))
            {
                DeleteIfThere(partialPath);
                throw new InvalidOperationException(
                    $"The AI Process Intelligence image {FileName} from {source} is cut off or damaged: its " +
                    $"fingerprint is not the one published for it. It was not installed. {damagedAdvice}");
            }
            // The image takes its final name only after the check, replacing any mismatched file.
            // Within one volume this is a rename, so a half-written file never carries the image's
            // name.
            File.Move(partialPath, finalPath, overwrite: true);
        }

        /// <summary>Whether a file's name is one this assembly makes for a cube image, or for one it is in the middle of fetching.</summary>
        public static bool IsImageFileName(string name)
        {
            ArgumentNullException.ThrowIfNull(name);

            // The prefix "valdetor-newstudio-" must be followed by 40 hex digits and then ".tar.gz"
            // or ".tar.gz.part".
            const string prefix = Repository + "-";
            const string partialSuffix = FileSuffix + PartSuffix;
            if (!name.StartsWith(prefix, StringComparison.Ordinal))
            {
                return false;
            }
            var rest = name[prefix.Length..];
            var commit = rest.EndsWith(partialSuffix, StringComparison.Ordinal)
                ? rest[..^partialSuffix.Length]
                : rest.EndsWith(FileSuffix, StringComparison.Ordinal)
                    ? rest[..^FileSuffix.Length]
                    : null;
            // A name with the prefix but a commit of another length or other characters is not an
            // image, so the sweep never deletes it.
            return commit is { Length: 40 } && commit.All(char.IsAsciiHexDigit);
        }

        /// <summary>
        /// Deletes this Repository's image files - whole ones and partial fetches - from a folder
        /// when they are not the one this claim names and not named in <paramref name="keep"/>, returning the paths deleted.
        /// </summary>
        /// <param name="folder">The folder to look in.</param>
        /// <param name="keep">File names to leave alone.</param>
        public IReadOnlyList<string> DeleteOtherImageFiles(string folder, params string[] keep)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(folder);
            ArgumentNullException.ThrowIfNull(keep);

            var deleted = new List<string>();
            // The wildcard is only a coarse filter. IsImageFileName decides.
            foreach (var path in Directory.EnumerateFiles(folder, Repository + "-*"))
            {
                var name = Path.GetFileName(path);
                // Names are compared ignoring case, as Windows does. The claimed image and every
                // kept name are always left.
                if (string.Equals(name, FileName, StringComparison.OrdinalIgnoreCase)
                    || keep.Contains(name, StringComparer.OrdinalIgnoreCase)
                    || !IsImageFileName(name))
                {
                    continue;
                }
                // A delete that fails throws and ends the sweep partway.
                File.Delete(path);
                deleted.Add(path);
            }
            return deleted;
        }

        private static void DeleteIfThere(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Versioning;

namespace valdetor.Studio.Types
{
    /// <summary>
    /// Keeping the AI Process Intelligence image folder somewhere only trusted accounts may change.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Whoever can change a file in the folder can decide what the site runs later, so the
    /// folder is refused whenever any identity that is not an administrator, SYSTEM or the
    /// account the site runs as may change it - or owns it.
    /// </para>
    /// <para>
    /// The rule uses well-known identities rather than display names so that it does not
    /// change with the language or the machine's regional settings.
    /// </para>
    /// </remarks>
    [SupportedOSPlatform("windows")]
    public static class CubeImageFolderSecurity
    {
        /// <summary>
        /// Any one of these in an Allow rule lets an account change the folder or who may.
        /// CreateFiles and AppendData share their values with WriteData and AddSubdirectory, so
        /// those are caught too. Read-only rights are left out, so read grants to others are
        /// tolerated.
        /// </summary>
        private const FileSystemRights ChangeRights =
            FileSystemRights.CreateFiles |
            FileSystemRights.AppendData |
            FileSystemRights.WriteExtendedAttributes |
            FileSystemRights.DeleteSubdirectoriesAndFiles |
            FileSystemRights.WriteAttributes |
            FileSystemRights.Delete |
            FileSystemRights.ChangePermissions |
            FileSystemRights.TakeOwnership;

        // GENERIC_ALL and GENERIC_WRITE, which the FileSystemRights enumeration does not name.
        private const int GenericAll = 0x10000000;
        /// <summary>
        /// A rule can carry these bits unmapped. Without them such a rule would pass the check
        /// below.
        /// </summary>
        private const int GenericWrite = 0x40000000;

        /// <summary>
        /// Combined so that one mask test catches either generic bit.
        /// </summary>
        private const FileSystemRights GenericChangeRights =
            (FileSystemRights)(GenericAll | GenericWrite);

        private static readonly SecurityIdentifier Administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        private static readonly SecurityIdentifier LocalSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        /// <summary>
        /// CREATOR OWNER is a placeholder for whoever creates an item beneath. The owner test
        /// covers the real account it ends up meaning.
        /// </summary>
        private static readonly SecurityIdentifier CreatorOwner = new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);

        /// <summary>
        /// Makes <paramref name="folder"/> (creating it if necessary) one only an administrator,
        /// <c>SYSTEM</c> or the account the site runs as may change - replacing whatever ACL it
        /// had rather than adding to it.
        /// </summary>
        public static void Protect(string folder, SecurityIdentifier siteAccount)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(folder);

            // CreateDirectory returns the folder when it already exists, so calling this again
            // only rewrites the ACL.
            Directory.CreateDirectory(folder).SetAccessControl(ProtectedSecurity(siteAccount));
        }

        /// <summary>
        /// The ACL the protection writes, without touching a directory - so its rules can be
        /// read back and tested.
        /// </summary>
        public static DirectorySecurity ProtectedSecurity(SecurityIdentifier siteAccount)
        {
            var security = new DirectorySecurity();
            // Owned by Administrators, which Problem accepts as trusted, whichever account created
            // the folder.
            security.SetOwner(Administrators);
            // Discards whatever the folder inherited from its parent, so a broad grant
            // above it cannot widen what is granted below.
            security.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);

            // A null site account leaves only Administrators and SYSTEM.
            foreach (var account in new[] { Administrators, LocalSystem }.Concat(siteAccount is null
                ? Array.Empty<SecurityIdentifier>()
                : new[] { siteAccount }))
            {
                // With these flags the grant applies to the folder and is inherited by every file
                // and subfolder created in it later.
                security.AddAccessRule(new FileSystemAccessRule(
                    account, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
            }
            return security;
        }

        /// <summary>
        /// The security identifier of the account with the given name.
        /// </summary>
        public static SecurityIdentifier AccountNamed(string name)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            try
            {
                // An unknown name, or a system error while looking it up, is rethrown with the
                // name in the message.
                return (SecurityIdentifier)new NTAccount(NormaliseAccountName(name))
                    .Translate(typeof(SecurityIdentifier));
            }
            catch (Exception exception) when (exception is IdentityNotMappedException || exception is SystemException)
            {
                throw new InvalidOperationException(
                    $"The account '{name}' could not be found on this computer or its domain: {exception.Message}", exception);
            }
        }

        /// <summary>
        /// <c>.\Name</c> is Windows' way of saying "a local account" in an account field, but
        /// translating it treats the part before the backslash as a domain. It means exactly
        /// its own machine, so it is spelled that way.
        /// </summary>
        public static string NormaliseAccountName(string name)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            var trimmed = name.Trim();
            // On machine BUILD01, ".\svc" becomes "BUILD01\svc". The slice from index 1 keeps the
            // backslash.
            return trimmed.StartsWith(@".\", StringComparison.Ordinal)
                ? Environment.MachineName + trimmed[1..]
                : trimmed;
        }

        /// <summary>
        /// Why the folder cannot be trusted by the account this process runs as, or null when it can.
        /// </summary>
        public static string? ProblemForThisSite(string path)
        {
            using var identity = WindowsIdentity.GetCurrent();
            return Problem(path, identity.User
                ?? throw new InvalidOperationException("The account this site runs as has no security identifier."));
        }

        /// <summary>
        /// Why the folder at <paramref name="path"/> is not one whose contents can be trusted -
        /// someone other than an administrator, SYSTEM or the account given can change it or
        /// owns it - or null when it is.
        /// </summary>
        public static string? Problem(string path, SecurityIdentifier siteAccount)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);

            // Anything that is not an existing directory is read as a file. Only the access list
            // and the owner are read, because reading the audit list would need an extra
            // privilege.
            var security = (Directory.Exists(path)
                ? (FileSystemSecurity)new DirectoryInfo(path).GetAccessControl(AccessControlSections.Access | AccessControlSections.Owner)
                : new FileInfo(path).GetAccessControl(AccessControlSections.Access | AccessControlSections.Owner));

            var others = OthersWhoCanChange(security, siteAccount);
            if (others.Count == 0)
            {
                return null;
            }
            return $"{path} can be changed by {string.Join(", ", others)}. Whoever can change it decides " +
                "what every project runs, so it was not trusted and the image in use is unchanged. " +
                "Only Administrators, SYSTEM and the account this site runs as may change it or own it.";
        }

        /// <summary>
        /// Everyone other than administrators, SYSTEM and the site's account that an
        /// access-control list lets change what it applies to, or that owns it.
        /// </summary>
        public static IReadOnlyList<string> OthersWhoCanChange(FileSystemSecurity security, SecurityIdentifier siteAccount)
        {
            ArgumentNullException.ThrowIfNull(security);
            ArgumentNullException.ThrowIfNull(siteAccount);

            // Inherited rules take effect as much as explicit ones, so both are weighed. Reading
            // them as SIDs keeps the comparison independent of language.
            var stored = security.GetAccessRules(includeExplicit: true, includeInherited: true, typeof(SecurityIdentifier));
            // Deny rules are not weighed against grants. Only Allow rules with a change right
            // count.
            var granted = stored.OfType<FileSystemAccessRule>()
                .Where(rule => rule.AccessControlType == AccessControlType.Allow
                               && (rule.FileSystemRights & (ChangeRights | GenericChangeRights)) != 0);

            var others = granted
                .Select(rule => rule.IdentityReference)
                .OfType<SecurityIdentifier>()
                .Where(account => !account.Equals(CreatorOwner) && !IsTrusted(account, siteAccount))
                .ToList();

            // An owner is in charge of the file's permissions, and the stored rules say
            // nothing about that.
            var owner = security.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
            // An owner that cannot be read as a SID is reported rather than assumed trusted.
            var offenders = owner is null
                ? new List<string> { "an unknown owner" }
                : IsTrusted(owner, siteAccount) ? new List<string>() : new List<string> { $"{NameOf(owner)} (its owner)" };
            // The owner comes first. An account with several rules is listed once.
            offenders.AddRange(others.Distinct().Select(NameOf));

            return offenders;
        }

        /// <summary>
        /// Compared by SID alone. A member of Administrators is not the group itself, so an
        /// administrator's own account still counts as someone else.
        /// </summary>
        private static bool IsTrusted(SecurityIdentifier account, SecurityIdentifier siteAccount)
            => account.Equals(Administrators) || account.Equals(LocalSystem) || account.Equals(siteAccount);

        private static string NameOf(SecurityIdentifier account)
        {
            try
            {
                // When the SID cannot be turned back into a name, for example after the account
                // was deleted, the SID text is shown instead.
                return account.Translate(typeof(NTAccount)).Value;
            }
            catch (Exception exception) when (exception is IdentityNotMappedException || exception is SystemException)
            {
                return account.Value;
            }
        }
    }
}

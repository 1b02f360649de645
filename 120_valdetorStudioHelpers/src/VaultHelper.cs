/*
 * Configures the storage layer at startup from values held in the ValdetorSecrets vault, which
 * must already be loaded. A StorageLocationType secret equal to azureblobstorage, in any letter
 * case, selects blob storage using the valdetorTenantBlobStorage connection string. Any other or
 * missing value selects file storage rooted at the local directory.
 */
using System;
using valdetor.Engine.Storage;
using valdetor.SecretsVault;
using valdetor.SuperLogging;
using valdetor.Studio.Types;

namespace valdetor.Studio.Helpers;

public class VaultHelper
{
    public static void InitializeStorageFromVault()
    {
        // An empty secret list is taken to mean the vault was never loaded, so the method logs and
        // throws before reading any secret.
        if (ValdetorSecrets.Instance.SecretList.Count == 0)
        {
            Log.Error("Secret vault has not been initialized");
            throw new ArgumentNullException("Secret vault has not been initialized");
        }

        var localDirectory = ValdetorSecrets.Instance.GetSecretValue("LocalStorageDirectory");
        // A missing or empty LocalStorageDirectory secret falls back to
        // CyraNexStaticInfo.GetDefaultStorageDirectory().
        if (string.IsNullOrEmpty(localDirectory))
        {
            localDirectory = CyraNexStaticInfo.GetDefaultStorageDirectory();
        }

        var storageLocationType = ValdetorSecrets.Instance.GetSecretValue("StorageLocationType");

        Log.Information($"storageLocationType: {storageLocationType}");
        if (storageLocationType is not null && storageLocationType.ToLower() == "azureblobstorage")
        {
            var blobStorageConnectionString =  ValdetorSecrets.Instance.GetSecretValue("valdetorTenantBlobStorage");


            if (string.IsNullOrEmpty(blobStorageConnectionString))
            {
                Log.Error("blobStorageConnectionString is null");
                throw new ArgumentNullException("Unable to locate valdetorTenantBlobStorage");
            }

            // Only the length of the connection string is logged, not its contents.
            Log.Information($"blobStorageConnectionString Length: {blobStorageConnectionString.Length}");
            
            ValdetorStorageHelper.Initialize(StorageLocationType.AzureBlobStorage,blobStorageConnectionString);
            Log.Information("ValdetorStorageHelper initialized");
            // In blob mode the local directory still becomes TenantStorageDirectory.BaseDirectory;
            // the file branch below does not set it.
            TenantStorageDirectory.BaseDirectory=localDirectory;
        }
        else
        {
            ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, localDirectory);
            Log.Information($"ValdetorStorageHelper initialized: "+localDirectory);
        }
    }
}

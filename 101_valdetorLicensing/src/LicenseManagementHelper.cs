/*
 * Looks up licenses through one shared LicenseSpring management service, created once by the
 * static constructor, and turns the first match into a LicenseInfo.
 */
using LicenseSpring;


namespace valdetor.Licensing
{
    public static class LicenseManagementHelper
    {
        
        private static ManagementService _service;

        static LicenseManagementHelper()
        {
            _service =new ManagementService(new ManagementConfiguration("YOUR_MANAGEMENT_API_KEY",new ManagementExtendedOptions() { EnableLogging = false }));
        }


        static public License GetLicenseByKey(string licenseKey)
        {
            // Matches keys that contain the given text, so several licenses can come back.
            var request = new ListLicensesRequestDto { LicenseKeyContains = licenseKey };
            
            var licenses=_service.LicenseService.ListLicenses(request,out var statusCode);
            // Returns the first listed license only on status 1 with a non-empty result; any other
            // outcome returns null.
            if (statusCode == 1 && licenses!=null && licenses.Length > 0)
            {
                return licenses[0];
            }

            return null;
        }

        static public LicenseInfo GetLicenseInfo(string licenseKey)
        {
            var license=GetLicenseByKey(licenseKey);
            if (license == null)
                return null;

            // A license with no owner yields a null email.
            return new LicenseInfo(license.Id, license.IsTrial, license.Owner?.Email, license.ValidityPeriod);
        }
    }
}

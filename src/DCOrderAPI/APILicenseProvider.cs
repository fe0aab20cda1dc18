/*
 * Supplies licenses to the component-model licensing system: GetLicense records whether runtime
 * usage has occurred, then wraps the static key in an APILicense, throwing or returning null only
 * when that key is empty.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel;

namespace DCOrderAPI
{
	public class APILicenseProvider:LicenseProvider
    {
        public APILicenseProvider()
        {
        }

        /// <summary>
        /// Static, so shared across instances; once set by a Runtime context it stays true.
        /// </summary>
        private static bool runtimeSeen = false;

        private static string Licenseload = 
            "-";
        #region LicenseProvider inherited members

        public override License GetLicense(
            LicenseContext context,
            Type type, object instance, bool allowExceptions)
        {
            if (!runtimeSeen)
            {
                if (context.UsageMode ==
                    LicenseUsageMode.Runtime)
                    runtimeSeen = true;
            }
            if (Licenseload != "") return new APILicense(Licenseload);
            if (allowExceptions)
                throw new Exception(
                    "無法簽署組件，強式名稱產生錯誤。");
            return null;
        }

        #endregion
    }
}

/*
 * Wraps a key string as a License that a LicenseProvider can return.
 */
using System.ComponentModel;

namespace DCOrderAPI
{
	public class APILicense:License
    {
        private string key;
        
        public APILicense(string key)
        {
            this.key = key;
        }
        public override string LicenseKey
        {
            get
            {
                return key;
            }
        }
        /// <summary>
        /// Holds only a string, so there is nothing to release.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}

/*
 * Looks up a signing certificate in the default X509Store, which is the current user's personal
 * store, and signs hex-encoded content with it, returning the result as hex. findCert must succeed
 * before sign, since it sets targetCert and signer, which sign reads. Some failures are reported
 * by returning false or an empty string and leaving a text in errorMessage. sign either returns a
 * bare RSA signature over a hash of the content, or a CMS SignedData message that embeds the
 * content.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace SolteNo
{
    public class Sign2Hex
    {
        public string errorMessage;
        public X509Certificate2 targetCert;
        public CmsSigner signer;

        //CN、OU、serial number
        //autoSelect: 1(newest), 2(latest expiry), other(first match)
        public bool findCert(string cn, string ou, string hexSerialNumber, string issuerName, int autoSelect)
        {

            //取得certificate store
            X509Store store = new X509Store();
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = store.Certificates;

            // Each non-empty filter narrows the previous result, so the criteria combine as AND; a
            // null or empty argument skips that filter.
            if (cn != null && cn.Equals("") == false)
            {
                //依CN取得匹配的certificate
                coll = coll.Find(X509FindType.FindBySubjectName, cn, false);
            }

            // The OU text is matched with FindBySubjectName like the CN, so it is compared against
            // the whole subject name; the Count check skips further searching once nothing is
            // left.
            if (coll.Count > 0 && ou != null && ou.Equals("") == false)
            {
                //依OU取得匹配的certificate
                coll = coll.Find(X509FindType.FindBySubjectName, ou, false);
            }

            if (coll.Count > 0 && hexSerialNumber != null && hexSerialNumber.Equals("") == false)
            {
                //依serial number取得匹配的certificate
                coll = coll.Find(X509FindType.FindBySerialNumber, hexSerialNumber, false);
            }

            if (coll.Count > 0 && issuerName != null && issuerName.Equals("") == false)
            {
                //依issuer name取得匹配的certificate
                coll = coll.Find(X509FindType.FindByIssuerName, issuerName, false);
            }

            if (coll.Count <= 0)
            {
                errorMessage = "No match cert";
                store.Close();
                return false;
            }

            // The first match is the default, and any autoSelect other than 1 or 2 keeps it.
            targetCert = coll[0];

            if (autoSelect!=0)
            {
                if (autoSelect == 1)
                {
                    //find newest cert
                    DateTime newest = coll[0].NotBefore;
                    targetCert = coll[0];
                    foreach (X509Certificate2 cert in coll)
                    {
                        // Only a strictly later NotBefore replaces the choice, so ties keep the
                        // earlier certificate: dates of March, May, May select the first May one.
                        if ( newest.CompareTo(cert.NotBefore) <0)
                        {
                            newest = cert.NotBefore;
                            targetCert = cert;
                        }
                    }
                }
                else if (autoSelect == 2)
                {
                    //find cert with latest expiry
                    DateTime latest= coll[0].NotAfter;
                    targetCert = coll[0];
                    foreach (X509Certificate2 cert in coll)
                    {
                        if ( latest.CompareTo(cert.NotAfter) <0)
                        {
                            latest = cert.NotAfter;
                            targetCert = cert;
                        }
                    }
                }

            }

            store.Close();

            // The CMS signer will embed only the end certificate, not its chain.
            signer = new CmsSigner(targetCert);
            signer.IncludeOption = X509IncludeOption.EndCertOnly;

            Console.WriteLine("targetcert: " + targetCert.ToString());
            return true;

        }

        /// <summary>
        /// Converts each pair of hex digits to one byte, so "abff" gives {0xab, 0xff}; an odd
        /// length makes Substring throw on the last single digit.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
         .Where(x => x % 2 == 0)
         .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
         .ToArray();
        }

        /// <summary>
        /// algoId selects the digest: 0 is SHA-1, 3 is MD5, 7 is SHA-256, given by their standard
        /// OIDs.
        /// </summary>
        public string sign(int algoId, string contentHex, bool notIncludeData)
        {
            if (targetCert == null)
            {
                errorMessage = "no cert to sign";
                return "";
            }

            byte[] b = StringToByteArray(contentHex);

            if (notIncludeData == true)
            {
                // The private key is exported and imported into a new RSACryptoServiceProvider so
                // SignHash can be called with a hash OID, producing a PKCS#1 v1.5 signature with
                // no certificate or content attached.
                RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
                csp.ImportParameters(targetCert.GetRSAPrivateKey().ExportParameters(true));
                byte[] HashBytes = null;
                byte[] SignBytes = null;
                if (algoId == 0)
                {
                    SHA1 hasher = new SHA1CryptoServiceProvider();
                    HashBytes = hasher.ComputeHash(b);
                    SignBytes = csp.SignHash(HashBytes, "1.3.14.3.2.26");
                }
                else if (algoId == 3)
                {
                    MD5 hasher = new MD5CryptoServiceProvider();
                    HashBytes = hasher.ComputeHash(b);
                    SignBytes = csp.SignHash(HashBytes, "1.2.840.113549.2.5");
                }
                else if (algoId == 7)
                {
                    SHA256 hasher = new SHA256CryptoServiceProvider(); //.NET 4.0只支援SHA1/MD5/SHA256
                    HashBytes = hasher.ComputeHash(b);
                    SignBytes = csp.SignHash(HashBytes, "2.16.840.1.101.3.4.2.1");
                }
                return ByteArrayToString(SignBytes);

            }

            // In CMS mode an unrecognised algoId leaves signer.DigestAlgorithm at whatever value
            // it already had.
            if (algoId == 0)
            {
                signer.DigestAlgorithm = new Oid("1.3.14.3.2.26");
            }
            else if (algoId == 3)
            {
                signer.DigestAlgorithm = new Oid("1.2.840.113549.2.5");
            }
            else if (algoId == 7)
            {
                signer.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");
            }

            try
            {
                // The content is not detached, so the encoded message carries the data along with
                // the signature.
                ContentInfo content = new ContentInfo(b);
                SignedCms cms = new SignedCms(content);
                cms.ComputeSignature(signer);

                // Returns the encoded CMS message as lowercase hex.
                return ByteArrayToString(cms.Encode());
            }
            catch (CryptographicException)
            {
                errorMessage = "signed could not be completed";
                return "";
            }
        }

        public string ByteArrayToString(byte[] ba)
        {
            // Writes two lowercase digits per byte, so {0x0A, 0xFF} becomes "0aff".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
    }
}

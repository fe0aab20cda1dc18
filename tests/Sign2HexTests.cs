/*
 * Tests Sign2Hex on certificates that AddCert puts in a store and RemoveCert takes out in each
 * finally block. findCert must succeed before sign produces anything, because it sets the
 * targetCert that sign uses. sign takes hex content and returns hex. With raw false that hex is a
 * CMS signed message; with raw true it is a bare RSA PKCS#1 signature over the content's digest,
 * with the digest chosen by algoId.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SolteNo;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class Sign2HexTests
    {
        [Fact]
        public void FindCertChoosesByNameAndAge()
        {
            string cn = "Sign2HexFind" + Guid.NewGuid().ToString("N");
            Sign2Hex signer = new Sign2Hex();
            // With no certificate chosen, sign returns "" and sets errorMessage.
            Assert.Equal("", signer.sign(0, "00", false));
            Assert.Equal("no cert to sign", signer.errorMessage);

            DateTimeOffset now = DateTimeOffset.Now;
            // Both share the CN but differ in both start and end, so the last findCert argument
            // has to choose between them.
            X509Certificate2 older = AddCert(cn, now.AddDays(-10), now.AddDays(300)), newer = AddCert(cn, now.AddDays(-1), now.AddDays(100));
            try
            {
                // Mode 1 picks the newer of the same-name matches and mode 2 the older.
                Assert.True(signer.findCert(cn, null, null, null, 1));
                Assert.Equal(newer.Thumbprint, signer.targetCert.Thumbprint);
                // Empty strings in the other fields act as nulls do.
                Assert.True(signer.findCert(cn, "", "", "", 2));
                Assert.Equal(older.Thumbprint, signer.targetCert.Thumbprint);
                // Search by serial alone, with a null CN.
                Assert.True(signer.findCert(null, null, newer.SerialNumber, null, 0));
                Assert.Equal(newer.Thumbprint, signer.targetCert.Thumbprint);
                Assert.False(signer.findCert(cn + "x", null, null, null, 0));
                Assert.Equal("No match cert", signer.errorMessage);
            }
            finally
            {
                RemoveCert(older);
                RemoveCert(newer);
            }
        }

        [Fact]
        public void SignGivesCmsOrARawSignatureOverTheDigest()
        {
            string cn = "Sign2HexSign" + Guid.NewGuid().ToString("N");
            X509Certificate2 cert = AddCert(cn, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(10));
            try
            {
                Sign2Hex signer = new Sign2Hex();
                Assert.True(signer.findCert(cn, null, null, null, 0));
                byte[] content = { 0x41, 0x42, 0x43, 0x00, 0xff };

                SignedCms cms = new SignedCms();
                // "41424300ff" is the hex of content; CheckSignature(true) checks the signature
                // without building the certificate chain.
                cms.Decode(Convert.FromHexString(signer.sign(7, "41424300ff", false)));
                cms.CheckSignature(true);
                Assert.Equal(content, cms.ContentInfo.Content);
                // The signer certificate is the one findCert chose.
                Assert.Equal(cert.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);

                // algoId 0 maps to SHA1, 3 to MD5 and 7 to SHA256; each raw signature must verify
                // against the matching digest.
                foreach (var (algoId, digest, name) in new[] { (0, SHA1.HashData(content), HashAlgorithmName.SHA1),
                    (3, MD5.HashData(content), HashAlgorithmName.MD5), (7, SHA256.HashData(content), HashAlgorithmName.SHA256) })
                {
                    byte[] signature = Convert.FromHexString(signer.sign(algoId, "41424300ff", true));
                    Assert.True(cert.GetRSAPublicKey().VerifyHash(digest, signature, name, RSASignaturePadding.Pkcs1), name.Name);
                }
            }
            finally
            {
                RemoveCert(cert);
            }
        }
    }
}

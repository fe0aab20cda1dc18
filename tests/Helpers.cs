using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using com.solnobex.BI;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Helpers
    {
        /// <summary>
        /// Polls done every 20 ms and returns false once more than the limit (5000 ms by default)
        /// has passed, so a test asserts on the result instead of hanging.
        /// </summary>
        public static bool Until(Func<bool> done, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS choose; the listener is stopped before returning so the caller
            // can bind the port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A self-signed RSA certificate with a 4-byte serial number, added to the current user's My store.
        /// </summary>
        public static X509Certificate2 AddCert(string cn, DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            using RSA rsa = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=" + cn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            byte[] serial = RandomNumberGenerator.GetBytes(4);
            serial[0] = (byte)(0x10 + serial[0] % 0x60);
            using X509Certificate2 signed = request.Create(request.SubjectName, X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1), notBefore, notAfter, serial);
            // The round trip through PFX gives a certificate that carries its private key and is
            // exportable before it goes into the store.
            X509Certificate2 cert = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(rsa).Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
            Store(store => store.Add(cert));
            return cert;
        }

        public static void RemoveCert(X509Certificate2 cert)
        {
            Store(store => store.Remove(cert));
        }

        /// <summary>
        /// Opens the store read-write for each change and disposes it afterwards.
        /// </summary>
        private static void Store(Action<X509Store> change)
        {
            using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            change(store);
        }

        /// <summary>
        /// The gateway's answer to an order frame that Combine built: its seq, its order fields, and the pairs.
        /// </summary>
        public static byte[] Answer(byte type, Type body, byte[] order, params string[] pairs)
        {
            // order must be a whole frame as Combine built it; its head's OLDSEQ becomes the
            // answer's seq, and its order fields fill the same-named body fields unless pairs name
            // them.
            SockClientParserFunction.SOLNOBEXOrder frame = new SockClientParserFunction.SOLNOBEXOrder();
            ParserStruct<SockClientParserFunction.SOLNOBEXOrder>.ByteArrayToStructure(order, ref frame);
            return Gateway.Frame(type, Encoding.ASCII.GetString(frame.Head.OLDSEQ), Gateway.Body(body, frame.Order, pairs));
        }
    }
}

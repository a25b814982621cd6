// Stand-in for TLS on the outside servers (part of the local stand-in server): an https address reached
// through the proxy opens a CONNECT tunnel, and the server answers inside it with its own certificate,
// which the shell has the platform trust (Server.Certificate).
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace LocalServer
{
    public static partial class Server
    {
        public static readonly X509Certificate2 Certificate = MakeCertificate();

        static X509Certificate2 MakeCertificate()
        {
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=LocalServer", key, HashAlgorithmName.SHA256);
                using (X509Certificate2 c = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    return X509CertificateLoader.LoadPkcs12(c.Export(X509ContentType.Pfx), null);
            }
        }

        /// <summary>Answers a CONNECT; returns the tunnel's TLS stream, on which the requests then come.</summary>
        static Stream Tunnel(Stream stream)
        {
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            stream.Flush();
            var tls = new SslStream(stream);
            tls.AuthenticateAsServer(Certificate);
            return tls;
        }
    }
}

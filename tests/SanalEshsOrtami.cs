/*
 * Fixture that builds a throwaway test PKI and virtual card in a new temp folder, serves them from
 * a free loopback port, and removes both on disposal. The address is picked before Kurulum.kur,
 * which receives it, and the server starts last. The assembly attribute turns off test
 * parallelization.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using SanalEshs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    // Sanal ESHS: geçici klasörde test PKI ve sanal kart, boş bir loopback portunda sunucu
    public class SanalEshsOrtami : IDisposable
    {
        public readonly string Klasor;
        public readonly string Adres;
        readonly Sunucu sunucu;

        public SanalEshsOrtami()
        {
            Klasor = Path.Combine(Path.GetTempPath(), "sanaleshs-" + Guid.NewGuid().ToString("N"));
            Adres = "http://127.0.0.1:" + bosPort();
            Kurulum.kur(Klasor, Adres);
            // PKCS11_MODULE is set only when empty, so a module already chosen in the environment
            // wins.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PKCS11_MODULE")))
            {
                Environment.SetEnvironmentVariable("PKCS11_MODULE", Kurulum.modulYolu());
            }
            sunucu = new Sunucu(Klasor, Adres, Sunucu.VARSAYILAN_SURUM);
            sunucu.baslat();
        }

        /// <summary>
        /// Binds port 0 so the OS picks a free loopback port, then releases it; the port is free
        /// only at that moment.
        /// </summary>
        public static int bosPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public X509Certificate Sertifika(string ad) => Kurulum.sertifikaOku(Klasor, ad);
        public AsymmetricKeyParameter Anahtar(string ad) => Kurulum.anahtarOku(Klasor, ad);
        /// <summary>
        /// Root then alt, as a new list on each access so a caller's changes do not carry over.
        /// </summary>
        public ArrayList Eshsler => new ArrayList { Sertifika("kok"), Sertifika("alt") };

        public void Dispose()
        {
            sunucu.durdur();
            // Deletion errors are swallowed so disposal still completes after the server stops.
            try { Directory.Delete(Klasor, true); } catch (Exception) { }
        }
    }

    [CollectionDefinition("SanalEshs")]
    public class SanalEshsKoleksiyonu : ICollectionFixture<SanalEshsOrtami> { }
}

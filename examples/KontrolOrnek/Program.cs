/*
 * Checks one certificate named on the command line against the ESHS certificates named after it,
 * using BouncyCastle to read each file. It first builds and verifies the chain, because the CRL
 * and OCSP checks need the issuer taken from that chain. A failed chain ends the run with exit
 * code 1 before any other check, wrong usage gives 2, and a finished run gives 0. After the chain
 * it runs the revocation checks and five content checks, printing each numeric result next to the
 * name of the matching constant.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using KontrolIslemleri;
using Org.BouncyCastle.X509;

namespace KontrolOrnek
{
    // Kullanım: KontrolOrnek <sertifika.crt> <eshs-sertifikasi.crt> [<eshs-sertifikasi.crt> ...]
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Kullanım: KontrolOrnek <sertifika.crt> <eshs-sertifikasi.crt> [...]");
                return 2;
            }
            X509CertificateParser okuyucu = new X509CertificateParser();
            X509Certificate sertifika = okuyucu.ReadCertificate(File.ReadAllBytes(args[0]));
            // Every argument after the first is parsed into this list, which is used both for
            // chain building and, later, by the OCSP checker.
            ArrayList eshsSertifikalari = new ArrayList(args.Skip(1).Select(d => okuyucu.ReadCertificate(File.ReadAllBytes(d))).ToList());

            ZincirKontrolSonucu zincir = new SertifikaZincirIslemleri().zincirDogrulaVeOlustur(sertifika, eshsSertifikalari);
            Console.WriteLine("Zincir: " + zincir.dogrulamaSonucuAl() + " - " + zincir.dogrulamaSonucMesajiAl());
            // Any result other than success stops here, so no revocation or content check runs on
            // an unverified chain.
            if (zincir.dogrulamaSonucuAl() != ZincirKontrolSonucu.ZINCIR_DOGRULAMA_BASARILI)
            {
                return 1;
            }
            ArrayList kokleBaslayan = zincir.kokleBaslayanZincirAl();
            // Takes the next-to-last entry, for example index 1 of a three-entry chain; with a
            // single entry, Math.Max keeps the index at 0 instead of -1, so that entry is used as
            // the issuer.
            X509Certificate ust = (X509Certificate)kokleBaslayan[Math.Max(0, kokleBaslayan.Count - 2)];

            Console.WriteLine("CRL: " + ad(typeof(CRLIslemleri), new CRLIslemleri().sertifikaCrlKontroluYap(sertifika, ust)));
            OCSPIslemleri ocsp = new OCSPIslemleri();
            ocsp.eshsSertifikaListesiYukle(eshsSertifikalari);
            Console.WriteLine("OCSP: " + ad(typeof(OCSPIslemleri), ocsp.sertifikaOCSPSorgusuYap(sertifika, ust)));

            SertifikaIcerikKontrolleri icerik = new SertifikaIcerikKontrolleri();
            Console.WriteLine("Nitelik: " + ad(typeof(SertifikaIcerikKontrolleri), icerik.niteliklilikKontroluYap(sertifika)));
            Console.WriteLine("Ilkeler: " + ad(typeof(SertifikaIcerikKontrolleri), icerik.ilkeKontroluYap(sertifika)));
            Console.WriteLine("Anahtar kullanimi: " + ad(typeof(SertifikaIcerikKontrolleri), icerik.anahtarKullanimiKontroluYap(sertifika)));
            Console.WriteLine("e-Fatura anahtar kullanimi: " + ad(typeof(SertifikaIcerikKontrolleri), icerik.efaturaImzalamaAnahtarKullanimiKontroluYap(sertifika)));
            Console.WriteLine("e-Fatura ilkesi: " + ad(typeof(SertifikaIcerikKontrolleri), icerik.efaturaImzalamaIlkeKontroluYap(sertifika)));
            return 0;
        }

        // sonuç kodunu sabitin adıyla yazar
        static string ad(Type tur, int kod)
        {
            // Searches only the public constant fields of the given class and takes the first one
            // whose value converts to kod. For example, if kod is 0 and a constant named A holds
            // 0, the result is "0 (A)"; a code with no matching constant is printed as "0".
            string isim = tur.GetFields().Where(f => f.IsLiteral && Convert.ToInt32(f.GetRawConstantValue()) == kod).Select(f => f.Name).FirstOrDefault();
            return kod + (isim != null ? " (" + isim + ")" : "");
        }
    }
}

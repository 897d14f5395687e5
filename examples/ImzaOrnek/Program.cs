/*
 * Command-line walk-through of the signing library: it loads the PKCS#11 library, opens slot 0,
 * logs in, and loads the root certificate. It then prints certificate, chain, OCSP and CRL results
 * next to their success constants without acting on them. Finally it writes a detached signature
 * of the file.
 */
using System;
using System.IO;
using BralaNix;

namespace ImzaOrnek
{
    // Kullanım: ImzaOrnek <eshs-kok.crt> <imzalanacak-dosya> <pin> [pkcs11-kutuphanesi]
    class Program
    {
        static int Main(string[] args)
        {
            // Exit code 2 means bad usage and 1 means signing failed.
            if (args.Length < 3)
            {
                Console.WriteLine("Kullanım: ImzaOrnek <eshs-kok.crt> <imzalanacak-dosya> <pin> [pkcs11-kutuphanesi]");
                return 2;
            }
            ImzaIslemNesnesi imza = new ImzaIslemNesnesi();
            Console.WriteLine("Kutuphane: " + imza.akilliKartFirmaKutuphanesiYukle(args.Length > 3 ? args[3] : "akisp11.dll"));
            Console.WriteLine("Slot sayisi: " + imza.slotSayisiAl() + ", ilk slot: " + imza.slotIsmiAl(0));
            Console.WriteLine("Oturum: " + imza.akilliKartOturumuAc(0) + ", sertifika sayisi: " + imza.sertifikaSayisiAl(0));
            Console.WriteLine("Login: " + imza.akilliKartLogin(0, args[2]));
            Console.WriteLine("ESHS koku: " + imza.eshsSertifikasiDosyadanYukle(args[0]));
            // Sub-root download is turned on before the checks that follow.
            imza.altKokleriOtomatikIndir(true);
            Console.WriteLine("Sertifika: " + imza.sertifikayiDogrula(0, 0) + " (" + ImzaIslemNesnesi.SERTIFIKA_GECERLI + " gecerli)");
            Console.WriteLine("ESHS zinciri: " + imza.eshsZinciriGecerlilikKontroluYap() + " (" + ImzaIslemNesnesi.ESHS_ZINCIRI_DOGRULANDI + " dogrulandi)");
            Console.WriteLine("OCSP: " + imza.akilliKarttakiSertifikaOCSPSorgusuYap(0, 0) + " (" + ImzaIslemNesnesi.OCSP_SERTIFIKA_GECERLI + " gecerli)");
            Console.WriteLine("CRL: " + imza.akilliKarttakiSertifikaCRLKontroluYap(0, 0) + " (" + ImzaIslemNesnesi.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI + " gecerli)");
            byte[] ayrikImza = imza.dosyadanAyrikImzaOlustur(0, 0, args[1]);
            if (ayrikImza == null)
            {
                Console.WriteLine("Imza olusturulamadi: " + imza.hataDetayNumarasiAl());
                return 1;
            }
            // The signature goes next to the input file, with ".p7s" appended to its full name.
            File.WriteAllBytes(args[1] + ".p7s", ayrikImza);
            Console.WriteLine("Ayrik imza: " + args[1] + ".p7s (" + ayrikImza.Length + " bayt)");
            // Teardown runs in reverse order of setup: logout, close the session, then finalize
            // the library.
            imza.akilliKartLogout(0);
            imza.akilliKartOturumuKapat(0);
            imza.akilliKartIslemleriniSonlandir();
            return 0;
        }
    }
}

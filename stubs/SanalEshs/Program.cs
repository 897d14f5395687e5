// STAND-IN: the certificate provider's (ESHS) servers. Not the provider's code: it issues a
// test PKI and a virtual card (kur) and serves CRLs, issuer certificates, OCSP and the
// activation web service on a loopback address (sunucu).
using System;

namespace SanalEshs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "kur")
            {
                Kurulum.kur(args[1], args[2]);
                Console.WriteLine("Kuruldu: " + args[1]);
                Console.WriteLine("SMS onay kodu: " + Kurulum.kayitOku(args[1])["smsKodu"]);
                return 0;
            }
            if ((args.Length == 3 || args.Length == 4) && args[0] == "sunucu")
            {
                Sunucu sunucu = new Sunucu(args[1], args[2], args.Length == 4 ? args[3] : Sunucu.VARSAYILAN_SURUM);
                sunucu.baslat();
                Console.WriteLine("Dinleniyor: " + args[2] + " (durdurmak için Ctrl+C)");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                return 0;
            }
            Console.WriteLine("Kullanım: SanalEshs kur <klasör> <adres>");
            Console.WriteLine("          SanalEshs sunucu <klasör> <adres> [sürüm]");
            return 2;
        }
    }
}

using System;
using System.Collections;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using KontrolIslemleri;

namespace KontrolIslemleri
{
    public class SertifikaZincirIslemleri
    {
        // sonuçlar
        public int SERTIFIKA_GECERLI = 0;
        private int IMZA_HATASI = 1;
        private int SURE_HATASI = 2;


        /// <summary>
        /// The trusted set is searched repeatedly, from the certificate up to a self-signed root.
        /// The loop ends only through one of the returns. On success the returned list starts with
        /// the root and ends with dogrulanacakSertifika.
        /// </summary>
        public ZincirKontrolSonucu zincirDogrulaVeOlustur(X509Certificate dogrulanacakSertifika, ArrayList guvenilirSertifikalarKumesi)
        {
            try
            {
                
                ArrayList zincirdekiSertifikalar = new ArrayList();

                X509Certificate zincireEklenecekSertifika = dogrulanacakSertifika;

                bool kokSertifikasi = false;

                while (!kokSertifikasi)
                {
                    // Inserting at index 0 keeps the root first. For leaf, intermediate and root,
                    // the list ends as [root, intermediate, leaf].
                    zincirdekiSertifikalar.Insert(0, zincireEklenecekSertifika);

                    X509Certificate issuerSertifikasi = findIssuerWithName(zincireEklenecekSertifika, guvenilirSertifikalarKumesi);
                    if (issuerSertifikasi == null)
                    {
                        // arşivde sertifika bulunamadı.
                        return new ZincirKontrolSonucu(ZincirKontrolSonucu.ZINCIRDE_IMZALAYAN_SERTIFIKA_BULUNAMADI, zincireEklenecekSertifika);
                    }

                    int dogrulamaSonucu = verifyCertificate(zincireEklenecekSertifika, issuerSertifikasi);

                    if (dogrulamaSonucu == SERTIFIKA_GECERLI)
                    {
                        // issuer sertifikasının kökün de olması gerekiyor.
                        //
                        // issuersertifikasının imzasını doğrular ve onun da kendi imzasini dogrulaması gerekİr.

                        // issuer kök mü bulduk mu?
                        if (areByteArraysEqual(zincireEklenecekSertifika.GetEncoded(), issuerSertifikasi.GetEncoded()))
                        {
                            // kendisi kendisi imzalamis o kadar da var kök sertifika buraya kadar
                            // zincir doğrulanmış
                            return new ZincirKontrolSonucu(zincirdekiSertifikalar);
                        }
                        else
                        {
                            // issuer artık eklenecek sertifika
                            zincireEklenecekSertifika = issuerSertifikasi;
                        }
                    }
                    else if (dogrulamaSonucu == IMZA_HATASI)
                    {
                        // imzayı doğrulamayiz
                        return new ZincirKontrolSonucu(ZincirKontrolSonucu.ZINCIRDE_IMZA_GECERSIZ, zincireEklenecekSertifika);
                    }
                    else
                    {
                        // Any result other than the two above is treated as a validity period
                        // error.
                        return new ZincirKontrolSonucu(ZincirKontrolSonucu.ZINCIRDE_SURE_UST_SERTIFIKA_SURESININ_DISINDA, zincireEklenecekSertifika);
                    }
                }

                // burasi normalde asla calismaz. calisirsa is in icinde problem var demektir.
                // sertifikayi imzalayan sertifika arsivde bulunamadi.
                return new ZincirKontrolSonucu(ZincirKontrolSonucu.ZINCIRDE_IMZALAYAN_SERTIFIKA_BULUNAMADI, zincireEklenecekSertifika);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return new ZincirKontrolSonucu(ZincirKontrolSonucu.ZINCIR_DOGRULAMA_SIRASINDA_HATA_OLUSTU, dogrulanacakSertifika);
            }
        }

        /// <summary>
        /// Among trusted certificates whose subject matches the issuer name, the first whose key
        /// verifies the signature is chosen. If none verifies, the first name match is still
        /// returned. verifyCertificate then reports a signature error rather than "issuer not
        /// found". Null means no name matched.
        /// </summary>
        private X509Certificate findIssuerWithName(X509Certificate dogrulanacakSertifika, ArrayList guvenilirSertifikalarKumesi)
        {
            try
            {
                X509Certificate ilkEslesen = null;
                for (int i = 0; i < guvenilirSertifikalarKumesi.Count; i++)
                {
                    X509Certificate issuerSertifikasi = (X509Certificate)guvenilirSertifikalarKumesi[i];

                    // issuerDN subjectDN eşit ise, ayni isimli sertifikalardan anahtari imzayi dogrulayan secilir
                    if (issuerSertifikasi.SubjectDN.Equivalent(dogrulanacakSertifika.IssuerDN))
                    {
                        if (ilkEslesen == null)
                        {
                            ilkEslesen = issuerSertifikasi;
                        }
                        try
                        {
                            // A failed verification only means this candidate's key is wrong. It
                            // is swallowed so the next certificate with the same name can be
                            // tried.
                            dogrulanacakSertifika.Verify(issuerSertifikasi.GetPublicKey());
                            return issuerSertifikasi;
                        }
                        catch (Exception)
                        {
                        }
                    }

                }

                return ilkEslesen;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);                
                return null;
            }
        }
        
        /**
         * Sertifikalarin imza doğrulamaları bu methotdun benzeri bir çok kütüphanede mevcuttur. 
         * 
         * */
        public int verifyCertificate(X509Certificate dogrulanacakSertifika, X509Certificate issuerSertifika)
        {
            try
            {

                // dogrular ve başarısız ise hata verir.
                dogrulanacakSertifika.Verify(issuerSertifika.GetPublicKey());
                
                // sertifika üst sertifika tarafından imzanıyor ve üst sertifikanın geçerlilik süresine göre geçerli

                // sertifikanın başlangıç süresi, üst sertifikanın başlangıç süresinden az mı
                if (dogrulanacakSertifika.NotBefore.CompareTo(issuerSertifika.NotBefore) < 0)
                {
                    // sertifikanın ilk geçerli olma süresi, üst sertifikanın ilk geçerli olma süresinden önceye denk geliyor
                    // bu durumda hata var :) 
                    return SURE_HATASI;
                }

                if (dogrulanacakSertifika.NotAfter.CompareTo(issuerSertifika.NotAfter) > 0)
                {
                    // sertifikanın geçerlilik son tarihi, üst sertifikanın geçerlilik son tarihini geçiyor,
                    // bu durumda hata var.
                    return SURE_HATASI;
                }

                return SERTIFIKA_GECERLI;
            }
            catch (Exception se)
            {
                return IMZA_HATASI;
            }
        }


        protected internal bool areByteArraysEqual(byte[] b1, byte[] b2)
        {
            // Null is never equal to anything, even when both arrays are null.
            if ((b1 == null) || (b2 == null))
            {
                return false;
            }

            if (b1.Length != b2.Length)
            {
                return false;
            }

            // byte by byte kontrol

            for (int i = 0; i < b1.Length; ++i)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}

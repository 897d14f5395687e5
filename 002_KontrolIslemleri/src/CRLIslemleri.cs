/*
 * Checks whether a certificate is revoked according to a certificate revocation list (CRL) signed
 * by a given issuing ESHS certificate. The sertifikaCrlKontroluYap overloads read the CRL address
 * from the certificate, download the list over HTTP and pass the bytes to verilenCrlIleKontrolYap.
 * That method parses the list, checks its freshness and its signature against the issuer key, then
 * looks up the serial number. Results come back as the integer codes below, and exceptions caught
 * along the way are kept in sonException. The downloaded bytes and the matched revocation entry of
 * the last check stay in fields for sonKontroldenCrlAl and sonKontroldenIptalTarihiAl.
 */
using System.Collections;
using System.Net;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace KontrolIslemleri
{
    public class CRLIslemleri : SertifikaZincirIslemleri
    {
        //crl kontrol pozitif
        public const int CRL_DOSYA_OKUNAMADI                           = 110;
        public const int CRL_DOSYA_YAPISI_BOZUK                        = 111;
        public const int CRL_KONTROLU_YAPILAMAZ_ESHS_SERTIFIKASI_BULUNAMADI = 112;
        public const int CRL_DOSYASI_UZERINDEKI_IMZA_GECERSIZ          = 113;
        public const int CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI         = 114;
        public const int CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS   = 115;
        public const int CRL_DOSYASINI_IMZALAYAN_ESHS_SERTIFIKASI_BILINMIYOR = 116;
        public const int CRL_KONTROLU_YAPILAMAZ_IMZA_VERI_YAPISI_HATALI      = 117;
        public const int CRL_DOSYASI_ESKI                              = 118;
        public const int CRL_KONTROLUNDE_ISTEMCI_HATASI                = 119;
        public const int CRL_KONTROLU_YAPILAMAZ_SERTIFIKADA_ADRES_BULUNAMADI   = 120;
        public const int CRL_KONTROLU_SELFSIGNED_SERTIFIKADA_ADRES_BULUNAMADI = 121;


        // kontrol için hatalar
        private int IMZA_HATASI          = 1;
        private int SURE_HATASI          = 2;

        //
        private int islemHatakodu;
        private string debugStr;
        private System.Exception sonException;
        private byte[] sonCrlByteDizisi;
        /// <summary>
        /// Holds the CRL entry for the checked serial after the serial is found in the list. It is
        /// set to null when the serial is not listed. It keeps its previous value when a check ends
        /// earlier, for example on a bad file, a stale list, a bad signature or an exception.
        /// </summary>
        private Org.BouncyCastle.X509.X509CrlEntry sonRevokedCrlEntry;

        public CRLIslemleri()
        {
            islemHatakodu = 0;
            debugStr = "";
            sonException = null;
        }

        /// <summary>
        /// Clears only the error code, debug text and last exception; the stored CRL bytes and
        /// revocation entry are left as they are.
        /// </summary>
        public void reset()
        {
            islemHatakodu = 0;
            debugStr = "";
            sonException = null;
        }

        // sertifikanin CRL kontrolunu yapan metod
        public int sertifikaCrlKontroluYap(Org.BouncyCastle.X509.X509Certificate kontrolEdilenSertifika, Org.BouncyCastle.X509.X509Certificate eshsSertifikasi)
        {
            try
            {
                string crlAdresi = getCRLAddressFromCert(kontrolEdilenSertifika);
                // CRL kontrolu sadece root sertifikalar icin yapilmiyor
                if (this.areByteArraysEqual(kontrolEdilenSertifika.GetEncoded(), eshsSertifikasi.GetEncoded())
                    && verifyCertificate(kontrolEdilenSertifika, kontrolEdilenSertifika) == SERTIFIKA_GECERLI
                    && crlAdresi == null)
                {
                    // The certificate is byte-for-byte equal to the ESHS certificate, verifies
                    // with its own key and has no address. It gets its own code so callers can
                    // tell it apart from an ordinary certificate that simply lacks an address.
                    return CRL_KONTROLU_SELFSIGNED_SERTIFIKADA_ADRES_BULUNAMADI;
                }

                if (crlAdresi == null)
                {
                    return CRL_KONTROLU_YAPILAMAZ_SERTIFIKADA_ADRES_BULUNAMADI;
                }

                // DownloadData throws on network and HTTP errors. Those failures end in the catch
                // below as CRL_KONTROLUNDE_ISTEMCI_HATASI, not as CRL_DOSYA_OKUNAMADI.
                WebClient webCli = new WebClient();
                byte[] crlBytes = webCli.DownloadData(crlAdresi);
                if (crlBytes == null)
                {
                    // bu durumu farkli degerlendirebilirsiniz
                    return CRL_DOSYA_OKUNAMADI;
                }

                this.sonCrlByteDizisi = crlBytes;
                // The current local time is the reference. A list whose next update has already
                // passed is reported as stale, and only revocations dated before now count.
                return verilenCrlIleKontrolYap(crlBytes, kontrolEdilenSertifika, eshsSertifikasi, System.DateTime.Now);

            }
            catch (System.Exception e)
            {
                sonException = e;
                return CRL_KONTROLUNDE_ISTEMCI_HATASI;
            }
        }

        // sertifikanin CRL kontrolunu yapan metod
        public int sertifikaCrlKontroluYap(Org.BouncyCastle.X509.X509Certificate kontrolEdilenSertifika, Org.BouncyCastle.X509.X509Certificate eshsSertifikasi, System.DateTime referansZaman)
        {
            // Same steps as the overload above, except that the caller's referansZaman is passed
            // on, so a certificate can be judged as of an earlier moment.
            try
            {
                string crlAdresi = getCRLAddressFromCert(kontrolEdilenSertifika);
                // CRL kontrolu sadece root sertifikalar icin yapilmiyor
                if (this.areByteArraysEqual(kontrolEdilenSertifika.GetEncoded(), eshsSertifikasi.GetEncoded())
                    && verifyCertificate(kontrolEdilenSertifika, kontrolEdilenSertifika) == SERTIFIKA_GECERLI
                    && crlAdresi == null)
                {
                    return CRL_KONTROLU_SELFSIGNED_SERTIFIKADA_ADRES_BULUNAMADI;
                }
                if (crlAdresi == null)
                {
                    return CRL_KONTROLU_YAPILAMAZ_SERTIFIKADA_ADRES_BULUNAMADI;
                }

                WebClient webCli = new WebClient();
                byte[] crlBytes = webCli.DownloadData(crlAdresi);
                if (crlBytes == null)
                {
                    // bu durumu farkli degerlendirebilirsiniz
                    return CRL_DOSYA_OKUNAMADI;
                }
                this.sonCrlByteDizisi = crlBytes;
                return verilenCrlIleKontrolYap(crlBytes, kontrolEdilenSertifika, eshsSertifikasi, referansZaman);

            }
            catch (System.Exception e)
            {
                this.sonException = e;
                return CRL_KONTROLUNDE_ISTEMCI_HATASI;
            }
        }

        public byte[] sonKontroldenCrlAl()
        {
            return this.sonCrlByteDizisi;
        }

        public System.DateTime sonKontroldenIptalTarihiAl()
        {
            // Precondition: the last check found the serial in the list. Otherwise the entry is
            // null and reading RevocationDate throws.
            return this.sonRevokedCrlEntry.RevocationDate;
        }

        // verilen CRL dosyasi ile sertifikanin CRL kontrolunu yapan metod
        public int verilenCrlIleKontrolYap(byte[] crlBytes, Org.BouncyCastle.X509.X509Certificate kontrolEdilenSertifika, Org.BouncyCastle.X509.X509Certificate eshsSertifikasi, System.DateTime referansZaman)
        {
            try
            {
                X509CrlParser crlPars = new X509CrlParser();
                X509Crl crl = crlPars.ReadCrl(crlBytes);
                // A null parse result is reported as a broken file. Input that makes the parser
                // throw ends in the outer catch as CRL_KONTROLUNDE_ISTEMCI_HATASI instead.
                if (crl == null)
                {
                    return CRL_DOSYA_YAPISI_BOZUK;
                }
                // referans zamana gore crl dosyanin gecerligi kontrol ediliyor
                if (crl.NextUpdate.Value.CompareTo(referansZaman) < 0)
                {
                    // A list whose next update lies before the reference time is refused; if
                    // nextUpdate is one day earlier than referansZaman, this code is returned. A
                    // list without a next update field throws on .Value and is reported through
                    // the outer catch.
                    return CRL_DOSYASI_ESKI;
                }
               
                // imza dogrulama yapiliyor
                try
                {
                    // Verify throws when the signature does not match the ESHS public key, so the
                    // certificate passed in must be the one that signed the list. Any exception
                    // here is mapped to CRL_DOSYASI_UZERINDEKI_IMZA_GECERSIZ.
                    crl.Verify(eshsSertifikasi.GetPublicKey());
                }
                catch (System.Exception e)
                {
                    return CRL_DOSYASI_UZERINDEKI_IMZA_GECERSIZ;
                }
                if (crl.IsRevoked(kontrolEdilenSertifika) == true)
                {
                    sonRevokedCrlEntry = crl.GetRevokedCertificate(kontrolEdilenSertifika.SerialNumber);
                    // A listed certificate counts as revoked only if its revocation date is before
                    // the reference time. If the revocation is dated one day after referansZaman,
                    // the certificate was still good at that moment and
                    // CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI is returned.
                    if (sonRevokedCrlEntry.RevocationDate.CompareTo(referansZaman) < 0)
                    {
                        return CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS;
                    }
                    else
                    {
                        return CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI;
                    }
                }
                else
                {
                    this.sonRevokedCrlEntry = null;
                    return CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI;
                }
            }
            catch (System.Exception e)
            {
                sonException = e;
                return CRL_KONTROLUNDE_ISTEMCI_HATASI;
            }
        }


        //returns URI of CRL distribution point
        public string getCRLAddressFromCert(Org.BouncyCastle.X509.X509Certificate certificate)
        {

            try
            {
                //Get DER encoded CRL Distribution points extension
                Asn1OctetString crldpExt = certificate.GetExtensionValue(X509Extensions.CrlDistributionPoints);

                // Without a CRL distribution points extension there is no address; callers turn
                // this null into an address-not-found code.
                if (crldpExt == null)
                    return null;

                //Deserialize the DER encoded OCTET string
                Asn1InputStream derObjectStream = new Asn1InputStream(crldpExt.GetOctets());
                Asn1Sequence distPoints = (Asn1Sequence)derObjectStream.ReadObject();

                CrlDistPoint distPnt = CrlDistPoint.GetInstance(distPoints);
                DistributionPoint[] points = distPnt.GetDistributionPoints();
                for (int i = 0; i < points.Length; i++)
                {
                    // The distribution point name is turned into text, and the part from the first
                    // "http" up to the next space, or to the end, is cut out. A point whose text
                    // has no "http" leaves crlAdresi empty and the loop moves on. Any exception,
                    // such as a point without a name, makes the method return null.
                    string adr = points[i].DistributionPointName.Name.ToString();
                    int indx = adr.IndexOf("http");
                    string crlAdresi = "";
                    int boslukIndeksi;
                    if (indx != -1)
                    {
                        boslukIndeksi = adr.IndexOf(" ", indx);
                        if (boslukIndeksi != -1)
                        {
                            crlAdresi = adr.Substring(indx, boslukIndeksi - indx);
                        }
                        else
                        {
                            crlAdresi = adr.Substring(indx, adr.Length - indx);
                        }

                    }
                    int yazdirilamayanSonekIndeksi = -1;
                    for (int j = crlAdresi.Length - 1; j >= 0; j--)
                    {
                        if (crlAdresi[j] >= 0x0021 && crlAdresi[j] <= 0x007E)
                            break;
                        yazdirilamayanSonekIndeksi = j;

                    }
                    if (yazdirilamayanSonekIndeksi != -1)
                    {
                        crlAdresi = crlAdresi.Substring(0, yazdirilamayanSonekIndeksi);

                    }
                    if (!crlAdresi.Equals(""))
                    {
                        return crlAdresi;
                    }
                }
                return null;
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }


        //crl listesi icinden issuera ait olan crl i buluyor
        public Org.BouncyCastle.Asn1.X509.CertificateList findCrlIssuedBy(System.Collections.ArrayList availableCrls, Org.BouncyCastle.X509.X509Certificate issuerCert)
        {
            try
            {
                // Each element must be a CertificateList; any other type makes the cast throw, the
                // exception is stored and null is returned. The first list whose issuer name is
                // equivalent to the certificate's subject is returned, and its signature is not
                // checked here.
                for (int i = 0; i < availableCrls.Count; i++)
                {
                    Org.BouncyCastle.Asn1.X509.CertificateList cr = (Org.BouncyCastle.Asn1.X509.CertificateList)availableCrls[i];
                    if (cr.Issuer.Equivalent(issuerCert.SubjectDN))
                    {
                        return cr;
                    }
                }
                return null;
            }
            catch (System.Exception e)
            {
                this.sonException = e;
                return null;
            }
        }




    }
}

/*
 * Asks an OCSP responder about a certificate and maps the answer to the integer codes below. The
 * online path builds a one-entry request from the issuing ESHS certificate and the serial, then
 * POSTs it to the certificate's OCSP address. makeOCSPQuery finds the responder certificate in the
 * reply, verifies the signature, validates the responder chain against the roots given to
 * eshsSertifikaListesiYukle, checks dates and, unless exempt, the responder's CRL.
 * verilenCevabiKontrolEt runs the similar processBasicOcspResponse over a stored response. Roots
 * must be loaded first; the last response, chain result and exception stay in fields for the
 * getters.
 */
using System;
using System.Collections;
using System.Net;
using System.IO;


using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Iana;
using Org.BouncyCastle.Asn1.Misc;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Math;



using System.Diagnostics;


namespace KontrolIslemleri
{
    public partial class OCSPIslemleri
    {

        /*  *******************************  
         * OCSP HATA KODLARI               */

        public const System.Int16 OCSP_ADRESI_BULUNAMADI = 60;
        public const System.Int16 OCSP_BAGLANTISI_KURULAMADI = 61;
        public const System.Int16 OCSP_YANIT_GECERSIZ = 62;
        public const System.Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_BULUNAMADI = 63;
        public const System.Int16 OCSP_YANIT_DOGRULAMA_ISLEMINDE_HATA = 64;
        public const System.Int16 OCSP_YANIT_BILINMEYEN_IMZA_ALGORITMASI = 65;
        public const System.Int16 OCSP_SERTIFIKA_GECERLI = 66;
        public const System.Int16 OCSP_SERTIFIKA_IPTAL_EDILMIS = 67;
        public const System.Int16 OCSP_SERTIFIKA_BILINMIYOR = 68;
        public const System.Int16 OCSP_KONTROLU_YAPILAMAZ_ESHS_SERTIFIKASI_BULUNAMADI = 69;
        public const System.Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_DOGRULANAMADI = 131;
        public const System.Int16 OCSP_SORGU_YAPISI_OLUSTURULAMADI = 132;
        public const System.Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_SURE_HATASI = 133;
        public const System.Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI = 134;
        public const System.Int16 OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ = 135;
        public const System.Int16 OCSP_CEVABI_VERILEN_SERTIFIKA_ICIN_DEGIL = 136;
        public const System.Int16 OCSP_YANIT_ZAMANI_REFERANS_ZAMAN_ILE_UYUMSUZ = 137;

        // hash algoritmalari
        public const string SHA_1 = "1.3.14.3.2.26";
        /// <summary>
        /// Object identifiers of the hash used for the issuer name and key hashes in the request's
        /// CertificateID; the chosen value goes straight to the CertificateID constructor.
        /// </summary>
        public const string SHA_224 = "2.16.840.1.101.3.4.2.4";
        public const string SHA_256 = "2.16.840.1.101.3.4.2.1";
        public const string SHA_384 = "2.16.840.1.101.3.4.2.2";
        public const string SHA_512 = "2.16.840.1.101.3.4.2.3";
        public const string WHIRLPOOL = "1.0.10118.3.0.55";


        // sonraki guncelleme zamani olmayan cevabin kabul edilen en buyuk yasi
        private const int OCSP_CEVAP_AZAMI_YAS_DAKIKA = 5;

        /// <summary>
        /// Static, so loglariKonsolaYaz called on any instance turns console logging on or off for
        /// all instances.
        /// </summary>
        private static bool writeCons = false;

        /*  *******************************  */

        private System.Collections.ArrayList kokler;


        /// <summary>
        /// SHA-256 is the default until setOcspHashAlgorithm accepts another value.
        /// </summary>
        private string ocspHashAlgorithm = SHA_256;

        /// <summary>
        /// When true, makeOCSPQuery and processBasicOcspResponse download the responder
        /// certificate's CRL. When false, makeOCSPQuery skips that check, and
        /// processBasicOcspResponse falls back to CRLs passed in by the caller.
        /// </summary>
        private bool onlineCheckStatusofResponderCert = true;

        private int islemHatakodu;
        private System.Exception sonException;

        /// <summary>
        /// Set to null at the start of each online query and filled as soon as a response parses,
        /// so it holds the response even when a later check fails.
        /// </summary>
        private Org.BouncyCastle.Ocsp.BasicOcspResp sonBasicResp;
        /// <summary>
        /// Written only when the responder chain fails validation; a successful run leaves the
        /// earlier value in place.
        /// </summary>
        private ZincirKontrolSonucu sonZincirKontrolSonucu;

        public OCSPIslemleri()
        {
            islemHatakodu = 0;
            sonException = null;
        }


        public void loglariKonsolaYaz(bool choice)
        {
            if (choice == true)
            {
                writeCons = true;
            }
            else
            {
                writeCons = false;
            }
        }
        /// <summary>
        /// Null and any value outside the listed identifiers are ignored and the current algorithm
        /// stays. SHA_1 is among the ignored values, so setOcspHashAlgorithm(SHA_1) leaves SHA_256
        /// in place.
        /// </summary>
        public void setOcspHashAlgorithm(string alg)
        {
            if (alg == null)
            {
                return;
            }
            if (alg.Equals(OCSPIslemleri.SHA_224) || alg.Equals(OCSPIslemleri.SHA_256)
                || alg.Equals(OCSPIslemleri.SHA_384) || alg.Equals(OCSPIslemleri.SHA_512) || alg.Equals(OCSPIslemleri.WHIRLPOOL))
            {
                this.ocspHashAlgorithm = alg;
            }
        }

        /*
         * ocsp cevabının ve zincirin kontrol edilmesi için eşhs sertifikaları yüklenmeli 
         */
        public void eshsSertifikaListesiYukle(System.Collections.ArrayList eshsSertifikaListesi)
        {
            // The list is stored by reference, and both validation paths pass it to
            // zincirDogrulaVeOlustur, so it must be loaded before any query.
            this.kokler = eshsSertifikaListesi;
        }


        /// <summary>
        /// The stored response and chain result are not cleared here.
        /// </summary>
        public void reset()
        {
            islemHatakodu = 0;
           
            sonException = null;
        }

        /// <summary>
        /// Only sertifikaOCSPSorgusuYapTumCevabiVer writes this code; the other query methods
        /// return their result directly, and reset sets it back to 0.
        /// </summary>
        public int sonIslemSonucuAl()
        {
            return islemHatakodu;
        }
        public System.Exception sonExceptionAl()
        {
            return sonException;
        }

        /// <summary>
        /// ocsp cevabi basicOCSPResponse olarak encode edilmis config.
        /// icerigini doner
        /// </summary>
        public byte[] sonOcspCevapIcerigiAl()
        {
            // Re-encodes the response last read by an online query or by verilenCevabiKontrolEt;
            // returns null before any response has been parsed.
            if (sonBasicResp == null) { return null; }
            return sonBasicResp.GetEncoded();
        }

        /// <summary>
        /// Turns the online CRL check of the responder certificate on or off for later calls on
        /// this instance.
        /// </summary>
        public void setCevapSertifikasiCevrimiciKontrol(bool deger)
        {
            this.onlineCheckStatusofResponderCert = deger;
        }


        /// <summary>
        /// verilen sertifika icin OCSP kontrolu gerceklestirir. True ise sertifika gecerlidir.
        /// 
        ///  - kökten başlatılan ve iletilen sertifikaya giden zincir / root sertifikasının eşhs dan alınması / eşhs sertifikasının hata bilgisi ile
        ///     zincirin sonuçlandığı sertifikanın alınması
        ///  - ocsp cevabında mevcutsa ilgili ocsp sertifikasının hata durumuna göre önce kökten başlatılan ve iletilen ocsp sertifikasına giden
        ///    zincirin kontrolü / root sertifikasının eşhs dan alınması / eşhs sertifikasının hata bilgisi ile zincirin sonuçlandığı
        ///    sertifikanın alınması
        /// </summary>

        public int sertifikaOCSPSorgusuYap(Org.BouncyCastle.X509.X509Certificate sorgulananSertifika, Org.BouncyCastle.X509.X509Certificate eshsSertifikasi)
        {
            try
            {
                string ocspAdres = getOCSPAddressFromCert(sorgulananSertifika);
                
                if (ocspAdres == null)
                {
                    //ocsp server sertifikada bulunamadi
                    return OCSP_ADRESI_BULUNAMADI;
                }
                if (OCSPIslemleri.writeCons)
                {
                    System.Console.WriteLine("OCSP adresi = " + ocspAdres);
                }
                // CertificateID hashes the ESHS certificate's subject name and public key with
                // ocspHashAlgorithm and pairs them with the serial number. As in the OCSP
                // standard, eshsSertifikasi must be the direct issuer of the queried certificate
                // for the responder to recognise the request.
                Org.BouncyCastle.Ocsp.CertificateID ocspID = new CertificateID(ocspHashAlgorithm, eshsSertifikasi, sorgulananSertifika.SerialNumber);



                // build ocsp query
                OcspReqGenerator ocspRQ = new OcspReqGenerator();
                // Only one entry is added; makeOCSPQuery later reads entry 0 back from these bytes
                // to match the answer.
                ocspRQ.AddRequest(ocspID);

                byte[] encRequest = ocspRQ.Generate().GetEncoded();
               

                if (encRequest == null)
                {
                    return OCSP_SORGU_YAPISI_OLUSTURULAMADI;
                }
                // perform query and save response
                return makeOCSPQuery(ocspAdres, encRequest, DateTime.Now);

            }
            catch (System.Exception e)
            {
                this.sonException = e;
                // Exceptions while building the request are reported as a request-construction
                // error. Those raised inside makeOCSPQuery are handled there and do not reach this
                // catch.
                return OCSP_SORGU_YAPISI_OLUSTURULAMADI;
            }
        }


        


        /// <summary>
        /// verilen sertifika icin OCSP kontrolu gerceklestirir. True ise sertifika gecerlidir.
        /// 
        ///  - kökten başlatılan ve iletilen sertifikaya giden zincir / root sertifikasının eşhs dan alınması / eşhs sertifikasının hata bilgisi ile
        ///     zincirin sonuçlandığı sertifikanın alınması
        ///  - ocsp cevabında mevcutsa ilgili ocsp sertifikasının hata durumuna göre önce kökten başlatılan ve iletilen ocsp sertifikasına giden
        ///    zincirin kontrolü / root sertifikasının eşhs dan alınması / eşhs sertifikasının hata bilgisi ile zincirin sonuçlandığı
        ///    sertifikanın alınması
        /// </summary>
        public int sertifikaOCSPSorgusuYap(Org.BouncyCastle.X509.X509Certificate sorgulananSertifika, Org.BouncyCastle.X509.X509Certificate eshsSertifikasi, System.DateTime referansZaman)
        {
            // Same flow as the overload above, but referansZaman is passed on and used for the
            // revocation-time comparisons in makeOCSPQuery.
            try
            {
                string ocspAdres = getOCSPAddressFromCert(sorgulananSertifika);

                if (ocspAdres == null)
                {

                    return OCSP_ADRESI_BULUNAMADI;
                }
                if (OCSPIslemleri.writeCons)
                {
                    System.Console.WriteLine("OCSP adresi = " + ocspAdres);
                }
                Org.BouncyCastle.Ocsp.CertificateID ocspID = new CertificateID(ocspHashAlgorithm, eshsSertifikasi, sorgulananSertifika.SerialNumber);



                // build ocsp query
                OcspReqGenerator ocspRQ = new OcspReqGenerator();
                ocspRQ.AddRequest(ocspID);
                byte[] encRequest = ocspRQ.Generate().GetEncoded();

                if (encRequest == null)
                {
                    return OCSP_SORGU_YAPISI_OLUSTURULAMADI;
                }
                // perform query and save response
                return makeOCSPQuery(ocspAdres, encRequest, referansZaman);

            }
            catch (System.Exception e)
            {
                this.sonException = e;
                return OCSP_SORGU_YAPISI_OLUSTURULAMADI;
            }
        }



        /// <summary>
        /// verilen sertifika icin OCSP cevabini verir
        /// </summary>
        public byte[] sertifikaOCSPSorgusuYapTumCevabiVer(Org.BouncyCastle.X509.X509Certificate sorgulananSertifika, Org.BouncyCastle.X509.X509Certificate eshsSertifikasi)
        {
            try
            {
                string ocspAdres = getOCSPAddressFromCert(sorgulananSertifika);

                if (ocspAdres == null)
                {
                    // Errors go to islemHatakodu, which callers read through sonIslemSonucuAl,
                    // because the return value carries the response bytes.
                    islemHatakodu = OCSP_ADRESI_BULUNAMADI;
                    return null;
                }
                if (OCSPIslemleri.writeCons)
                {
                    System.Console.WriteLine("OCSP adresi = " + ocspAdres);
                }
                Org.BouncyCastle.Ocsp.CertificateID ocspID = new CertificateID(ocspHashAlgorithm, eshsSertifikasi, sorgulananSertifika.SerialNumber);



                // build ocsp query
                OcspReqGenerator ocspRQ = new OcspReqGenerator();
                ocspRQ.AddRequest(ocspID);
                byte[] encRequest = ocspRQ.Generate().GetEncoded();

                if (encRequest == null)
                {
                    islemHatakodu = OCSP_SORGU_YAPISI_OLUSTURULAMADI;
                    return null;
                }
                // perform query and save response
                islemHatakodu = makeOCSPQuery(ocspAdres, encRequest, DateTime.Now);

                // The encoded response is returned whenever one was parsed, even when its
                // validation failed. The caller must check sonIslemSonucuAl before trusting it.
                // Null means no response was obtained.
                if (sonBasicResp == null) { return null; }
                return sonBasicResp.GetEncoded();

            }
            catch (System.Exception e)
            {
                this.sonException = e;
                islemHatakodu = OCSP_SORGU_YAPISI_OLUSTURULAMADI;
                return null;
            }
        }


        /// <summary>
        /// verilen ocsp cevabindan cevap sertifikasini ayiklar.
        /// </summary>
        /// <param name="basicResponseBytes">basicResponse encoded in byte</param>
        /// <returns></returns>
        public Org.BouncyCastle.X509.X509Certificate ocspCevabindanCevapSertifikasiOku(byte[] basicResponseBytes)
        {
            try
            {

                // The bytes are parsed as a BasicOCSPResponse, not as the outer OCSPResponse
                // wrapper sent over HTTP.
                Org.BouncyCastle.Ocsp.BasicOcspResp basicResponse = new BasicOcspResp(
                    BasicOcspResponse.GetInstance(
                            new Org.BouncyCastle.Asn1.Asn1InputStream(basicResponseBytes).ReadObject()));
                

                // find responder certificate
                RespID responderId = basicResponse.ResponderId;


                Org.BouncyCastle.X509.X509Certificate signerCertificate = null;

                // A responder is identified either by a hash of its public key or by its subject
                // name, so each embedded certificate is tried both ways. The first match is
                // returned; null comes back when none matches or the bytes fail to parse.
                for (int i = 0; i < basicResponse.GetCerts().Length; i++)
                {
                    RespID certID = new RespID(basicResponse.GetCerts()[i].GetPublicKey());

                    if (responderId.Equals(certID) == true)
                    {
                        signerCertificate = basicResponse.GetCerts()[i];
                        break;
                    }
                    else
                    {
                        RespID subjRespID = new RespID(basicResponse.GetCerts()[i].SubjectDN);

                        if (responderId.Equals(subjRespID) == true)
                        {
                            signerCertificate = basicResponse.GetCerts()[i];
                            break;
                        }
                    }
                }
                return signerCertificate;
            }
            catch (System.Exception e)
            {
                this.sonException = e;
                return null;
            }
        }


        // verilen BasicOCSPResponse icerisindeki cevabi kontrol eder
        public int verilenCevabiKontrolEt(byte[] basicResponseBytes, System.DateTime referansZaman, System.Collections.ArrayList availableCrls)
        {
            try
            {
                // Bytes that do not parse as a BasicOCSPResponse throw here and give
                // OCSP_YANIT_GECERSIZ.
                Org.BouncyCastle.Ocsp.BasicOcspResp basicResponse = new BasicOcspResp(
                    BasicOcspResponse.GetInstance(
                            new Org.BouncyCastle.Asn1.Asn1InputStream(basicResponseBytes).ReadObject()));

                return processBasicOcspResponse(basicResponse, referansZaman, availableCrls);

            }
            catch (System.Exception e)
            {
                this.sonException = e;
                return OCSP_YANIT_GECERSIZ;
            }
        }

        // verilen BasicOCSPResponse icerisindeki cevabi kontrol eder
        public int verilenCevabiKontrolEt(Org.BouncyCastle.Ocsp.BasicOcspResp bor, System.DateTime referansZaman, System.Collections.ArrayList availableCrls)
        {
            try
            {
               

                return processBasicOcspResponse(bor, referansZaman, availableCrls);

            }
            catch (System.Exception e)
            {
                this.sonException = e;
                return OCSP_YANIT_GECERSIZ;
            }
        }


        /// <summary>
        /// Holds the chain result from the last responder chain that failed validation; it may be
        /// null if none has failed yet.
        /// </summary>
        public ZincirKontrolSonucu sonZincirKontrolSonucuAl()
        {
            return this.sonZincirKontrolSonucu;
        }

        

       
        

      

        /// <summary>
        /// sertifikayi icindeki URL sine gore ocsp sunucusuna gönderir
        /// </summary>
        private int makeOCSPQuery(string url, byte[] requestBytes, System.DateTime referansZaman)
        {
            try
            {
                // Cleared first so a failed request cannot leave an earlier response readable
                // through sonOcspCevapIcerigiAl or sertifikaOCSPSorgusuYapTumCevabiVer.
                this.sonBasicResp = null;
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
                // The DER request is sent as the POST body with the OCSP media types;
                // ContentLength must equal the number of bytes written below.
                httpReq.ContentLength = requestBytes.Length;
                httpReq.ContentType = "application/ocsp-request";
                httpReq.Accept = "application/ocsp-response";
                httpReq.Method = "POST";

                try
                {
                    System.IO.Stream sm = httpReq.GetRequestStream();
                    sm.Write(requestBytes, 0, requestBytes.Length);
                    sm.Close();

                }
                catch (Exception e)
                {
                    if (OCSPIslemleri.writeCons)
                    {
                        System.Console.WriteLine("OCSP adresine baglanti hatasi");
                    }
                    // Any failure while opening or writing the request stream is reported as a
                    // connection error.
                    return OCSP_BAGLANTISI_KURULAMADI;
                }

                HttpWebResponse res = null;
                try
                {
                    res = (HttpWebResponse) httpReq.GetResponse();


                    // GetResponse throws WebException for most error statuses, and that is caught
                    // below. This test also rejects success codes other than 200.
                    if (res.StatusCode != HttpStatusCode.OK)
                    {
                        if (OCSPIslemleri.writeCons)
                        {
                            System.Console.WriteLine("HTTP hatasi: " + ((int) res.StatusCode).ToString());
                        }
                        return OCSP_BAGLANTISI_KURULAMADI;
                    }
                }
                catch (WebException)
                {
                    return OCSP_BAGLANTISI_KURULAMADI;
                }
                System.IO.Stream resSm = res.GetResponseStream();
                // OcspResp reads the reply from the stream while it is built, so both streams can
                // be closed right after.
                OcspResp ocspResp = new OcspResp(resSm);
                resSm.Close();
                res.Close();
            
                if (ocspResp == null)
                {
                    if (OCSPIslemleri.writeCons)
                    {
                        System.Console.WriteLine("Response null");
                    }
                    return OCSP_BAGLANTISI_KURULAMADI;
                }

                // process response
                Org.BouncyCastle.Ocsp.BasicOcspResp basicResponse = (BasicOcspResp)ocspResp.GetResponseObject();
                // GetResponseObject gives null when the reply carries no response body, and that
                // case ends with OCSP_YANIT_GECERSIZ.
                if (basicResponse != null)
                {
                    // Stored before any validation so callers can read the raw answer even when a
                    // later check fails.
                    this.sonBasicResp = basicResponse;
                    // find response signer cert
                    Org.BouncyCastle.X509.X509Certificate signerCertificate = null;
                    RespID responderId = basicResponse.ResponderId;

                    // Same responder lookup as in ocspCevabindanCevapSertifikasiOku: match by key
                    // hash first, then by subject name, first match wins.
                    for(int i = 0; i < basicResponse.GetCerts().Length; i++)
                    {
                        RespID certID = new RespID(basicResponse.GetCerts()[i].GetPublicKey());

                        if (responderId.Equals(certID) == true)
                        {
                            signerCertificate = basicResponse.GetCerts()[i];
                            break;
                        }
                        else
                        {
                            RespID subjRespID = new RespID(basicResponse.GetCerts()[i].SubjectDN);

                            if (responderId.Equals(subjRespID) == true)
                            {
                                signerCertificate = basicResponse.GetCerts()[i];
                                break;
                            }
                        }
                    }

                

                    if (signerCertificate == null)
                    {
                        // cevap dogrulama sertifikasi bulunamadi
                        return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_BULUNAMADI;
                    }
                    // verify if OCSP signer is authorized
                    try
                    {
                        if (OCSPIslemleri.writeCons)
                        {
                            System.Console.WriteLine("Before OCSP verif");
                        }
                        // The signature must verify with the key of the responder certificate
                        // found above; a false result and an exception both give
                        // OCSP_YANIT_GECERSIZ.
                        bool verifRes = basicResponse.Verify(signerCertificate.GetPublicKey());
                        if (OCSPIslemleri.writeCons)
                        {
                            System.Console.WriteLine("OCSP verif = " + verifRes.ToString());
                        }

                        if (verifRes == false)
                        {
                            // cevap gecersiz
                            return OCSP_YANIT_GECERSIZ;
                        }
                    }
                    catch (Exception ex)
                    {
                 
                        // cevap gecersiz
                        return OCSP_YANIT_GECERSIZ;
                    }



                    //cevap dogrulama serifikasini dogrula
                    SertifikaZincirIslemleri sertIslemleri = new SertifikaZincirIslemleri();
                    // The responder certificate and the loaded roots go to zincirDogrulaVeOlustur.
                    // Any result other than ZINCIR_DOGRULAMA_BASARILI stops here, and the result
                    // is kept for sonZincirKontrolSonucuAl.
                    ZincirKontrolSonucu sonuc = sertIslemleri.zincirDogrulaVeOlustur(signerCertificate, this.kokler);
                    Org.BouncyCastle.X509.X509Certificate issuerSertifikasi = null;
                    if (sonuc.dogrulamaSonucuAl() != ZincirKontrolSonucu.ZINCIR_DOGRULAMA_BASARILI)
                    {
                        sonZincirKontrolSonucu = sonuc;
                        return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_DOGRULANAMADI;

                    }
                    else
                    {
                        ArrayList zincir = sonuc.kokleBaslayanZincirAl();
                        // The element before the last in the returned chain becomes the issuer
                        // whose key checks the responder's CRL; with a chain [A, B, C] that is B.
                        // A chain of fewer than two entries gives index -1, which throws and ends
                        // in the outer catch.
                        issuerSertifikasi = (Org.BouncyCastle.X509.X509Certificate) zincir[zincir.Count-2];
                    }

                    // cevap dogrulama sertifikasini ic verisini test et
                    // (sorgulanan ve cevap dogrulama sertifikasinin sure degerleri ayrica uyumlu olsa da yukaridaki metod onları test ediyor)
                    // 1) sertifika sure kontrolü var mı
                    if (signerCertificate.NotBefore.CompareTo(DateTime.Now) > 0 || signerCertificate.NotAfter.CompareTo(DateTime.Now) < 0)
                    {
                        // In this online path the responder certificate must be valid at the
                        // current local time, not at referansZaman.
                        return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_SURE_HATASI;
                    }
                    // 2) cevap dogrulama sertifikasi=cevap ureticisi sertifikasi(sertifikasonkontrol) ile cevap(bsorsonkontrol) sure reflerinin uyumlulugu
                    if (signerCertificate.NotBefore.CompareTo(basicResponse.ProducedAt) > 0 || signerCertificate.NotAfter.CompareTo(basicResponse.ProducedAt) < 0)
                    {
                        // ProducedAt must lie within the responder certificate's validity; a
                        // response produced one day after NotAfter returns this code.
                        return OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ;
                    }
                    // 3)  cevap dogrulama sertifikasi=cevap ureticisi sertifikasi(sertifikasonkontrol) ile Single cevap(cevapbson sontarih) sure reflerinin uyumlulugu
                    if (signerCertificate.NotBefore.CompareTo(basicResponse.Responses[0].ThisUpdate) > 0 || signerCertificate.NotAfter.CompareTo(basicResponse.Responses[0].ThisUpdate) < 0)
                    {
                        // The test above reads the first single response. A response with none
                        // throws there, and the outer catch returns
                        // OCSP_YANIT_DOGRULAMA_ISLEMINDE_HATA before the empty-list test further
                        // down.
                        return OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ;
                    }

                    //cevap dogrulama sertifikasini kendi icinde crl kontrolü var mı
                    if (signerCertificate.GetExtensionValue(Org.BouncyCastle.Asn1.Ocsp.OcspObjectIdentifiers.PkixOcspNocheck) == null && this.onlineCheckStatusofResponderCert == true)
                    {
                        // idea nocheck=> no crl check so that response sign is not cont(flood attacks)=(online crl check).offlinecrlcheck is also possible if we send all crls as extension in response
                        CRLIslemleri crlIslem1 = new CRLIslemleri();
                        // Runs only when the responder certificate lacks the id-pkix-ocsp-nocheck
                        // extension and online checking is on. This overload judges the CRL
                        // against the current time, so a revoked result already means revoked
                        // before now.
                        int crlKontrolSonuc1 = crlIslem1.sertifikaCrlKontroluYap(signerCertificate, issuerSertifikasi);
                        if (crlKontrolSonuc1 == CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI)
                        {

                        }
                        else if (crlKontrolSonuc1 == CRLIslemleri.CRL_KONTROLU_YAPILAMAZ_SERTIFIKADA_ADRES_BULUNAMADI)
                        {
                            // bulunamamasini alternatif olarak degerlendirilebilir
                            return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                        }
                        else if (crlKontrolSonuc1 == CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS)
                        {
                            // The revocation also has to be earlier than referansZaman. If
                            // referansZaman lies before the revocation date, the responder was
                            // still good at that moment and processing continues.
                            if (crlIslem1.sonKontroldenIptalTarihiAl().CompareTo(referansZaman) < 0)
                            {
                                return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                            }
                        }
                        else
                        {
                            // Every other CRL outcome, such as a download, parse, staleness,
                            // signature or client error, fails the response.
                            return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                        }

                    }

                    // process single response element(for root+sub)(test frame dont have sub so pick zero)
                    SingleResp[] singleResps = basicResponse.Responses;
                    if (singleResps == null || singleResps.Length == 0)
                    {
                        return OCSP_YANIT_GECERSIZ;
                    }

                    // cevap, sorgulanan sertifikaya ait olmali
                    Org.BouncyCastle.Ocsp.CertificateID istenenID = new OcspReq(requestBytes).GetRequestList()[0].GetCertID();
                    // The request bytes are parsed again to recover the CertificateID that was
                    // sent, and the single response with an equal ID is chosen. A reply listing
                    // only other certificates yields OCSP_CEVABI_VERILEN_SERTIFIKA_ICIN_DEGIL.
                    SingleResp resp = null;
                    foreach (SingleResp sr in singleResps)
                    {
                        if (istenenID.Equals(sr.GetCertID()))
                        {
                            resp = sr;
                            break;
                        }
                    }
                    if (resp == null)
                    {
                        return OCSP_CEVABI_VERILEN_SERTIFIKA_ICIN_DEGIL;
                    }
                    // cevap guncel olmali: sonraki guncelleme zamani gecmis, ya da o yoksa simdi uretilmemis
                    // (eski bir cevap tekrar gonderilmis) cevap kabul edilmez
                    DateTime simdi = DateTime.UtcNow;
                    // With a nextUpdate, the answer is refused once that time has passed. Without
                    // one, thisUpdate must be within OCSP_CEVAP_AZAMI_YAS_DAKIKA minutes of the
                    // current UTC time. Example: at 12:00 the limit is 11:55, so a thisUpdate of
                    // 11:54 is refused and 11:56 passes.
                    if (resp.NextUpdate != null ? resp.NextUpdate.Value.CompareTo(simdi) < 0 : resp.ThisUpdate.CompareTo(simdi.AddMinutes(-OCSP_CEVAP_AZAMI_YAS_DAKIKA)) < 0)
                    {
                        return OCSP_YANIT_ZAMANI_REFERANS_ZAMAN_ILE_UYUMSUZ;
                    }
                    object status = resp.GetCertStatus();


                    // The status object is compared by reference with the library's
                    // CertificateStatus.Good value.
                    if (status == Org.BouncyCastle.Ocsp.CertificateStatus.Good)
                    {
                        return OCSP_SERTIFIKA_GECERLI;
                    }
                    else if (status is Org.BouncyCastle.Ocsp.RevokedStatus)
                    {

                        // A revocation counts only if its time is before referansZaman. A later
                        // revocation means the certificate was still good at the reference time,
                        // and OCSP_SERTIFIKA_GECERLI is returned.
                        if (((Org.BouncyCastle.Ocsp.RevokedStatus)resp.GetCertStatus()).RevocationTime.CompareTo(referansZaman) < 0)
                        {
                            return OCSP_SERTIFIKA_IPTAL_EDILMIS;
                        }
                        return OCSP_SERTIFIKA_GECERLI;
                    }
                    else
                    {
                        // Any other status, such as unknown, gives OCSP_SERTIFIKA_BILINMIYOR.
                        return OCSP_SERTIFIKA_BILINMIYOR;
                    }

                }
                else
                {
                    return OCSP_YANIT_GECERSIZ;
                }
            }
            catch (System.Exception e)
            {
                this.sonException = e;
                // These two lines print whatever the writeCons setting is.
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
                return OCSP_YANIT_DOGRULAMA_ISLEMINDE_HATA;
            }
        }

        /// <summary>
        /// OCSP cevabını Kontrol Eder 
        /// gerekli Kontroller
        ///  - cevap ureticisi veriyapisi ile dagitilan eslesmesi iceridekinin
        ///  - sertifikaya doğru zinciri
        ///  - sertifikaya gecerli cevap varmi iceride
        ///  - cevap sertifikasi ile sertifika sure degerleri kontrolü
        /// </summary>

        private int processBasicOcspResponse(Org.BouncyCastle.Ocsp.BasicOcspResp basicResponse, System.DateTime referansZaman, System.Collections.ArrayList availableCrls)
        {
            // Works like makeOCSPQuery but over a response supplied by the caller. Because there
            // is no request to match, the first single response is used. The responder's validity
            // and the production time are checked against referansZaman instead of the current
            // time.
            try
            {


                if (basicResponse != null)
                {
                    // Stored before validation, as in makeOCSPQuery, so sonOcspCevapIcerigiAl
                    // returns it whatever the result.
                    this.sonBasicResp = basicResponse;
                    Org.BouncyCastle.X509.X509Certificate signerCertificate = null;
                    RespID responderId = basicResponse.ResponderId;

                    for (int i = 0; i < basicResponse.GetCerts().Length; i++)
                    {
                        RespID certID = new RespID(basicResponse.GetCerts()[i].GetPublicKey());

                        if (responderId.Equals(certID) == true)
                        {
                            signerCertificate = basicResponse.GetCerts()[i];
                            break;
                        }
                        else
                        {
                            RespID subjRespID = new RespID(basicResponse.GetCerts()[i].SubjectDN);

                            if (responderId.Equals(subjRespID) == true)
                            {
                                signerCertificate = basicResponse.GetCerts()[i];
                                break;
                            }
                        }
                    }
                    if (signerCertificate == null)
                    {
                        // cevap dogrulama sertifikasi bulunamadi
                        return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_BULUNAMADI;
                    }
                    // verify if OCSP signer is authorized
                    try
                    {
                        if (OCSPIslemleri.writeCons)
                        {
                            System.Console.WriteLine("Before OCSP verif");
                        }
                        bool verifRes = basicResponse.Verify(signerCertificate.GetPublicKey());
                        
                        if (OCSPIslemleri.writeCons)
                        {
                            System.Console.WriteLine("OCSP verif = " + verifRes.ToString());
                        }
                        
                        if (verifRes == false)
                        {
                            // cevap gecersiz
                            return OCSP_YANIT_GECERSIZ;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // cevap gecersiz
                        return OCSP_YANIT_GECERSIZ;
                    }



                    //cevap dogrulama serifikasini dogrula
                    SertifikaZincirIslemleri sertIslemleri = new SertifikaZincirIslemleri();
                    ZincirKontrolSonucu sonuc = sertIslemleri.zincirDogrulaVeOlustur(signerCertificate, this.kokler);
                    Org.BouncyCastle.X509.X509Certificate root = null;
                    if (sonuc.dogrulamaSonucuAl() != ZincirKontrolSonucu.ZINCIR_DOGRULAMA_BASARILI)
                    {
                        this.sonZincirKontrolSonucu = sonuc;
                        return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_DOGRULANAMADI;

                    }
                    else
                    {
                        System.Collections.ArrayList zincir = sonuc.kokleBaslayanZincirAl();
                        // Element 0 of the chain is used here as the issuer for the responder's
                        // CRL, whereas makeOCSPQuery uses the element before the responder.
                        root = (Org.BouncyCastle.X509.X509Certificate)zincir[0];
                    }

                

                    // cevap dogrulama sertifikasini ic verisini test et
                    // (sorgulanan ve cevap dogrulama sertifikasinin sure değerleri ayrica uyumlu olsa da yukaridaki metod onları test ediyor)
                    // 1) sertifika sure kontrolü var mı
                    if (signerCertificate.NotBefore.CompareTo(referansZaman) > 0 || signerCertificate.NotAfter.CompareTo(referansZaman) < 0)
                    {
                        // Unlike the online path, the responder certificate must be valid at
                        // referansZaman.
                        return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_SURE_HATASI;
                    }
                    // 2) cevap dogrulama sertifikasi=cevap ureticisi sertifikasi(sertifikasonkontrol) ile cevap(bsorsonkontrol) sure degerlerinin uyumlulugu
                    if (signerCertificate.NotBefore.CompareTo(basicResponse.ProducedAt) > 0 || signerCertificate.NotAfter.CompareTo(basicResponse.ProducedAt) < 0)
                    {
                        return OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ;
                    }
                    // 3)  cevap dogrulama sertifikasi=cevap ureticisi sertifikasi(sertifikasonkontrol) ile Single cevap(cevapbson sontarih) sure reflerinin uyumlulugu
                    if (signerCertificate.NotBefore.CompareTo(basicResponse.Responses[0].ThisUpdate) > 0 || signerCertificate.NotAfter.CompareTo(basicResponse.Responses[0].ThisUpdate) < 0)
                    {
                        return OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ;
                    }

                    // 4)  ocsp basic cevabi referans zaman kontrolu
                    if (basicResponse.ProducedAt.CompareTo(referansZaman) < 0)
                    {
                        // The response must not have been produced before referansZaman. With
                        // referansZaman at 10:00, a response produced at 09:59 is refused and one
                        // produced at 10:01 passes.
                        return OCSP_YANIT_ZAMANI_REFERANS_ZAMAN_ILE_UYUMSUZ;
                    }


                    //cevap dogrulama sertifikasini kendi icinde crl kontrolü var mı
                    if (signerCertificate.GetExtensionValue(Org.BouncyCastle.Asn1.Ocsp.OcspObjectIdentifiers.PkixOcspNocheck) == null)
                    {
                        // idea nocheck=> no crl check so that response sign is not cont(flood attacks)=(online crl check).offlinecrlcheck is also possible if we send all crls as extension in response
                        if (this.onlineCheckStatusofResponderCert)
                        {
                            CRLIslemleri crlIslem1 = new CRLIslemleri();
                            // The two-argument overload judges the CRL against the current time.
                            // The comparison below then accepts revocations dated after
                            // referansZaman.
                            int crlKontrolSonuc1 = crlIslem1.sertifikaCrlKontroluYap(signerCertificate, root);

                            if (crlKontrolSonuc1 == CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI)
                            {

                            }
                            else if (crlKontrolSonuc1 == CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS)
                            {
                                if (crlIslem1.sonKontroldenIptalTarihiAl().CompareTo(referansZaman) < 0)
                                {
                                    return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                                }
                            }
                            else
                            {
                                return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                            }
                        }
                        else if (availableCrls != null && availableCrls.Count > 0)
                        {
                            // With online checking off, the CRL in availableCrls whose issuer
                            // matches the subject of chain element 0 is used. If online checking
                            // is off and no CRLs are supplied, the responder's revocation is not
                            // checked at all.
                            CRLIslemleri crlIslem2 = new CRLIslemleri();
                            Org.BouncyCastle.Asn1.X509.CertificateList cr = crlIslem2.findCrlIssuedBy(availableCrls, root);
                            if (cr == null)
                            {
                                return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                            }
                            // The chosen list is re-encoded to DER and checked at referansZaman,
                            // with its signature verified against the key of chain element 0.
                            int crlSonuc2 = crlIslem2.verilenCrlIleKontrolYap(cr.GetDerEncoded(), signerCertificate, root, referansZaman);
                            if (crlSonuc2 == CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI)
                            {

                            }
                            else if (crlSonuc2 == CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS)
                            {
                                // The dates are only logged when console output is on; the
                                // revocation counts only if dated before referansZaman.
                                System.DateTime rDate = crlIslem2.sonKontroldenIptalTarihiAl();
                                if (OCSPIslemleri.writeCons)
                                {
                                    System.Console.WriteLine("*** responder iptal tarihi = " + rDate.ToLongDateString() + "\n");
                                }
                                if (OCSPIslemleri.writeCons)
                                {
                                    System.Console.WriteLine("*** referans zaman = " + referansZaman.ToLongDateString() + "\n");
                                }
                                if (rDate.CompareTo(referansZaman) < 0)
                                {
                                    return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                                }
                            }
                            else
                            {
                                return OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI;
                            }
                        }
                    }

                    // process single response element(for root+sub)(test frame dont have sub so pick zero)
                    SingleResp[] singleResps = basicResponse.Responses;
                    if (singleResps == null || singleResps.Length == 0)
                    {
                        return OCSP_YANIT_GECERSIZ;
                    }

                    // Without the original request, the first single response is taken as the
                    // answer for the certificate in question.
                    SingleResp resp = singleResps[0];
                    object status = resp.GetCertStatus();


                    if (status == CertificateStatus.Good)
                    {
                        return OCSP_SERTIFIKA_GECERLI;
                    }
                    else if (status is RevokedStatus)
                    {

                        if (((RevokedStatus)resp.GetCertStatus()).RevocationTime.CompareTo(referansZaman) < 0)
                        {
                            return OCSP_SERTIFIKA_IPTAL_EDILMIS;
                        }
                        return OCSP_SERTIFIKA_GECERLI;
                    }
                    else
                    {
                        return OCSP_SERTIFIKA_BILINMIYOR;
                    }

                }
                else
                {
                    return OCSP_YANIT_GECERSIZ;
                }
            }
            catch (System.Exception e)
            {
                this.sonException = e;
                // cevap gecersiz
                return OCSP_YANIT_GECERSIZ;
            }



        }


    }
}

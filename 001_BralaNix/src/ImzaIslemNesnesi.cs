/*
 * Signs with smart-card keys through a PKCS#11 wrapper, wraps the results as CMS signed data, and
 * checks card certificates against a loaded set of ESHS certificates. The caller loads the vendor
 * library, opens a slot session (which caches every certificate), verifies one certificate with
 * sertifikayiDogrula, logs in, and then signs. The card steps check status and the per-slot state
 * array, and answer ISLEM_SIRASI_UYGUN_DEGIL when called out of order. Signing hashes the content,
 * builds signed attributes, hashes their DER and has the card sign that hash. The chain found
 * during verification feeds the OCSP, CRL and content checks.
 */
using System;
using System.Diagnostics;
using Org.BouncyCastle.Asn1;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Org.BouncyCastle.X509;
using System.Collections;
using Org.BouncyCastle.Crypto.Digests;
using SmartcardLibraryWrapper;
using KontrolIslemleri;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;

namespace BralaNix
{
    public partial class ImzaIslemNesnesi
    {

        /* Nesnenin oluşturulması ve Initialize edilmesi */
        public const int DURUM_INIT = 1; //custom nesnesi henüz init edilmemiş.
        /// <summary>
        /// The DURUM values fill two stores. The status field only ever holds DURUM_INIT or
        /// DURUM_FIRMA_KUTUPHANESI_YUKLU. The per-slot isSessionOpenOrLogin array holds 0 for no
        /// session, DURUM_KART_OTURUMU_ACILDI or DURUM_KART_LOGIN_TAMAM. The order checks compare
        /// against these exact values, so renumbering one changes every guard.
        /// </summary>
        public const int DURUM_FIRMA_KUTUPHANESI_YUKLU = 2; //firma kütüphanesi yüklendi ama akıllı kart oturumu açılmadı.
        
        /* Akıllı Kart Oturumu */
        public const int DURUM_KART_OTURUMU_ACILDI = 3; //akıllı kart oturumu (session) açıldı ve sertifikalar okundu. Kart'a login olunabilir.
        public const int DURUM_KART_LOGIN_TAMAM = 4; //imza at işlemi... oturumda login yapıldı.

        /* İşlem sonuçları */
        public const int ISLEM_TAMAM = 11;
        public const int ISLEM_YAPILIRKEN_HATA_OLUSTU = 12;
        public const int ISLEM_SIRASI_UYGUN_DEGIL = 13;
        /// <summary>
        /// Returned instead of a specific code when the real cause sits in hataDetayNo, which the
        /// caller then reads through hataDetayNumarasiAl. The detail is a raw library return code
        /// after session, login and logout failures, and one of this class's own constants in
        /// sertifikaSayisiAl.
        /// </summary>
        public const int ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL = -2;
        public const int PIN_HATALI = 14;
        public const int PIN_BLOKE = 17;
        public const int PIN_GIRISI_KALAN_HAK_SAYISI_BILGISI_SAGLANMIYOR = -1;

        
        /* Service Provider tarafından sağlanan kökler ile Sertifika Doğrulama */
        public const int SERTIFIKA_GECERLI = 30;
        public const int SERTIFIKA_GECERSIZ = 31;
        public const int SERTIFIKA_GECERLILIK_BASLAMAMIS = 32;
        public const int SERTIFIKA_GECERLILIK_SONA_ERMIS = 33;
        public const int SERTIFIKA_ESHS_ZINCIRI_DOGRULANAMADI = 34;

        /* OCSP (Online Certificate Status Protocol) Sorguları */
        public const Int16 OCSP_ADRESI_BULUNAMADI = 60;
        public const Int16 OCSP_BAGLANTISI_KURULAMADI = 61;
        public const Int16 OCSP_YANIT_GECERSIZ = 62;
        public const Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_BULUNAMADI = 63;
        public const Int16 OCSP_YANIT_DOGRULAMA_ISLEMINDE_HATA = 64;
        public const Int16 OCSP_YANIT_BILINMEYEN_IMZA_ALGORITMASI = 65;
        public const Int16 OCSP_SERTIFIKA_GECERLI = 66;
        public const Int16 OCSP_SERTIFIKA_IPTAL_EDILMIS = 67;
        public const Int16 OCSP_SERTIFIKA_BILINMIYOR = 68;
        public const Int16 OCSP_KONTROLU_YAPILAMAZ_ESHS_SERTIFIKASI_BULUNAMADI = 69;
        public const Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_DOGRULANAMADI = 131;
        public const Int16 OCSP_SORGU_YAPISI_OLUSTURULAMADI = 132;
        public const Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_SURE_HATASI = 133;
        public const Int16 OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI = 134;
        public const Int16 OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ = 135;
                
        /* CRL (Certificate Revocation List) Kontrolleri */
        public const int CRL_DOSYA_OKUNAMADI = 110;
        public const int CRL_DOSYA_YAPISI_BOZUK = 111;
        public const int CRL_KONTROLU_YAPILAMAZ_ESHS_SERTIFIKASI_BULUNAMADI = 112;
        public const int CRL_DOSYASI_UZERINDEKI_IMZA_GECERSIZ = 113;
        public const int CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI = 114;
        public const int CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS = 115;
        public const int CRL_DOSYASINI_IMZALAYAN_ESHS_SERTIFIKASI_BILINMIYOR = 116;
        public const int CRL_KONTROLU_YAPILAMAZ_IMZA_VERI_YAPISI_HATALI = 117;
        public const int CRL_DOSYASI_ESKI = 118;
        public const int CRL_KONTROLUNDE_ISTEMCI_HATASI = 119;
        public const int CRL_KONTROLU_YAPILAMAZ_SERTIFIKADA_ADRES_BULUNAMADI = 120;


        /* Service Provider tarafından yüklenen kökler EŞHS için başarısız oldu */
        public const int ESHS_ZINCIRI_DOGRULANDI = 200;
        public const int ESHS_ZINCIRI_DOGRULANAMADI = 201;

        /* ESHS KİK Sertifikalarının Kullanım Şartları */
        public const int NITELIKLI = 300;
        public const int NITELIKLI_DEGIL_ETSI_OID_EKSIK = 301;
        public const int NITELIKLI_DEGIL_BTK_OID_EKSIK = 302;
        public const int NITELIKLI_DEGIL_QC_UZANTI_EKSIK = 303;
        public const int NITELIKLI_DEGIL_QC_ACIKLAMA_EKSIK = 304;

        public const int ILKELER_UYGUN = 310;
        public const int ILKELER_UZANTISI_EKSIK = 311;
        public const int ILKELER_BTK_IBARESI_EKSIK = 312;

        public const int ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_TAMAM = 320;
        public const int ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_EKSIK = 321;
        public const int ANAHTAR_KULLANIMI_UZANTISI_EKSIK = 322;

        public const int GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_TAMAM = 330;
        public const int GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_EKSIK = 331;
        public const int GENISLETILMIS_ANAHTAR_KULLANIMI_UZANTISI_EKSIK = 332;

        public const int ILKELER_FATURA_IMZALAMA_UYGUN = 340;
        public const int ILKELER_FATURA_IBARESI_EKSIK = 341;


        
        /* İmzada kullanılacak özet algoritması */
        public const string SHA_1 = "1.3.14.3.2.26";
        /// <summary>
        /// Digest choices are dotted OID strings. getDigestObject, imzaOzetAlgoritmasiBelirle and
        /// mapHashObjectIdToSignatureAlgObjectId compare them by exact string equality, and the CMS
        /// AlgorithmIdentifier fields embed them as they are.
        /// </summary>
        public const string SHA_224 = "2.16.840.1.101.3.4.2.4";
        public const string SHA_256 = "2.16.840.1.101.3.4.2.1";
        public const string SHA_384 = "2.16.840.1.101.3.4.2.2";
        public const string SHA_512 = "2.16.840.1.101.3.4.2.3";
        public const string WHIRLPOOL = "1.0.10118.3.0.55";

        /* İmzada kullanılacak özet ve imzalama algoritmalarının Headerda yer alacak eşleşmeleri*/

        public const string SHA1WithRSA = "1.2.840.113549.1.1.5";
        /// <summary>
        /// Signature algorithm OIDs written into SignerInfo.signatureAlgorithm.
        /// mapHashObjectIdToSignatureAlgObjectId picks one of these, or one of the ECDSA values
        /// below, from the digest OID and the signer's key algorithm.
        /// </summary>
        public const string SHA224WithRSA = "1.2.840.113549.1.1.14";
        public const string SHA256WithRSA = "1.2.840.113549.1.1.11";
        public const string SHA384WithRSA = "1.2.840.113549.1.1.12";
        public const string SHA512WithRSA = "1.2.840.113549.1.1.13";

        /// <summary>
        /// Besides naming the Whirlpool pairing, this value serves as the RSA key algorithm id.
        /// mapHashObjectIdToSignatureAlgObjectId tests keyAlgId against it, and the older
        /// basitImzaOlustur overload passes it to take the RSA path. It equals the public key
        /// algorithm id that RSA certificates carry, which is why key ids read from certificates
        /// reach the RSA table.
        /// </summary>
        public const string WHIRLPOOLWithRSA = "1.2.840.113549.1.1.1";

        public const string SHA1withECDSA = "1.2.840.10045.4.1";
        public const string SHA224withECDSA = "1.2.840.10045.4.3.1";
        public const string SHA256withECDSA = "1.2.840.10045.4.3.2";
        public const string SHA384withECDSA = "1.2.840.10045.4.3.3";
        public const string SHA512withECDSA = "1.2.840.10045.4.3.4";

        /// <summary>
        /// Compared with the algorithm id in each certificate's SubjectPublicKeyInfo. A match
        /// selects SHA-384 when a session opens, the ECDSA table in the algorithm mapping, and at
        /// signing time the signUsingECC path with getECCFinalValue conversion.
        /// </summary>
        public const string ECC_ALGORITHM_ID = "1.2.840.10045.2.1";


        //Konsol Çıktısı
        private static bool writeCons = false;

        /// <summary>
        /// The flag is static, so switching it affects every instance in the process. Enabling it
        /// also calls CardLibraryW.writeConsole(true); disabling it only clears the local flag and
        /// makes no library call.
        /// </summary>
        public void loglariKonsolaYaz(bool choice)
        {
            if (choice)
            {
                writeCons = true;
                CardLibraryW.writeConsole(true);
            }
            else
            {
                writeCons = false;
            }
        }


        private string pkcs11DLLFilename;

        private int status;
        /// <summary>
        /// Slot count read from the library at load time and not refreshed by any other method
        /// here. The slot index guards compare against it, and it drops to 0 on finalize.
        /// </summary>
        private int slotCount;
        /// <summary>
        /// Per-slot state, allocated with slotCount entries on the first successful session open: 0
        /// for no session, DURUM_KART_OTURUMU_ACILDI after open, DURUM_KART_LOGIN_TAMAM after
        /// login. Null means no slot has been opened since load or finalize, and the guards test
        /// for null before indexing it.
        /// </summary>
        private int[] isSessionOpenOrLogin;
        /// <summary>
        /// Number of certificates read at each slot's last session open; reset to 0 when that
        /// session closes.
        /// </summary>
        private int[] certCountInSlots;
        /// <summary>
        /// Per-certificate verification flag, sized by the slot's certificate count. Opening a
        /// session sets every entry to 0, and only sertifikayiDogrula(slot, cert) sets 1. The card
        /// signing paths and the OCSP, CRL and content checks all refuse to proceed unless the
        /// entry is 1.
        /// </summary>
        private int[][] certStatusInSlots; //-1 kontrol edilecek, 0 geçersiz, 1 geçerli
        /// <summary>
        /// Parsed certificate, id and label for each slot and index, in the order the library
        /// reported them. The same certificate index is what the card signing and decrypt calls
        /// receive.
        /// </summary>
        private AkilliKarttakiSertifika[][] certsInSlots; //ID ve depolanan sertifika
        /// <summary>
        /// Last error detail. Only failures that set it overwrite it, and nothing clears it on
        /// success, so it is meaningful just after a call that returned
        /// ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL or null.
        /// </summary>
        private int hataDetayNo;
        /// <summary>
        /// Store of ESHS certificates used to build chains. It only grows: the loaders append
        /// parsed certificates and downloadSubRootChainIfNotInStore appends downloaded sub-roots.
        /// The loaders do not filter repeats.
        /// </summary>
        private System.Collections.ArrayList eshsSertifikalari;
        /// <summary>
        /// Issuers found by the most recent sertifikayiDogrula call, direct issuer first and
        /// topmost last; the verified certificate itself is not in it. The OCSP, CRL, content and
        /// chain checks read it, so their results reflect whichever certificate was verified last.
        /// </summary>
        private ArrayList sonDogrulamaZincir;
        private Org.BouncyCastle.X509.X509Certificate shsCert;
        private bool atLeastOneWrongPIN;
        private Org.BouncyCastle.X509.X509Certificate karttakiSertifika;

        private int secilenSertifikaIndex;

        /// <summary>
        /// Digest OID used for content hashes, signed-attribute hashes, the signing-certificate
        /// attribute and the digestAlgorithm fields. Opening a session overwrites it once per
        /// certificate. A value chosen with imzaOzetAlgoritmasiBelirle therefore lasts only if it
        /// is set after akilliKartOturumuAc.
        /// </summary>
        private String imzaOzetAlgoritmasi = SHA_256; //SHA256 is selected by default, as some providers do not support SHA1

        /// <summary>
        /// The CMS id-data and id-signedData content type OIDs. id-data types the encapsulated
        /// content and the content-type attribute; id-signedData wraps every SignedData produced
        /// here.
        /// </summary>
        DerObjectIdentifier idData = new DerObjectIdentifier("1.2.840.113549.1.7.1");
        DerObjectIdentifier idSignedData = new DerObjectIdentifier("1.2.840.113549.1.7.2");


        //OCSP-CRL kontrolü için değerler
        private int ocspSonSorgudaIptalNedeni;
        private DateTime ocspSonSorgudaIptalTarihi;
        private int ocspSonSorgudaHataKodu;
        private int crlSonKontroldeIptalNedeni;
        private DateTime crlSonKontroldeIptalTarihi;

        private System.Collections.ArrayList kokCRLVec;

        private Exception sonException;

        /// <summary>
        /// UTF-8 bytes of the name given to icerikDosyaAdiBelirle. When not null they become a
        /// content-identifier signed attribute; while null that attribute is left out.
        /// </summary>
        private byte[] icerikDosyaAdiBytes; //bytes of the string

        /// <summary>
        /// When true, both sertifikayiDogrula overloads first try to fetch absent issuer
        /// certificates into eshsSertifikalari.
        /// </summary>
        private bool altKokleriWebdenIndir = false; //settable

        /// <summary>
        /// Results of the last eshsZinciriGecerlilikKontroluYap run: the code from the failing OCSP
        /// or CRL check, the CN of the certificate that failed, and any exception thrown. Each run
        /// resets all three first.
        /// </summary>
        private string zincirDogrulamaInfo;
        private int zincirDogrulamaHataKodu;
        private Exception zincirDogrulamaException;

        /// <summary>
        /// Starts in DURUM_INIT with no per-slot arrays, an empty store and an empty chain. The
        /// slot arrays stay null until a session is first opened.
        /// </summary>
        public ImzaIslemNesnesi()
        {
            status = DURUM_INIT;
            atLeastOneWrongPIN = false;
            secilenSertifikaIndex = -1;
            eshsSertifikalari = new System.Collections.ArrayList();
            isSessionOpenOrLogin = null;
            certCountInSlots = null;
            certStatusInSlots = null;
            certsInSlots = null;
            sonDogrulamaZincir = new ArrayList();
            altKokleriWebdenIndir = false;
        }


#region Initialization and Closing All 

        /// <summary>
        /// First step of the sequence. It loads the PSD component, initialises the vendor PKCS#11
        /// library from the given file, records the slot count and moves to
        /// DURUM_FIRMA_KUTUPHANESI_YUKLU. Calling it again before akilliKartIslemleriniSonlandir
        /// returns ISLEM_SIRASI_UYGUN_DEGIL.
        /// </summary>
        public int akilliKartFirmaKutuphanesiYukle(String firmaKutuphanesiDosyaAdi)
        {
            try
            {
                if (status == DURUM_INIT)
                {
                    //Önce PSD'yi yükle
                    bool psdLoaded = CardLibraryW.loadPSD();
                    if (!psdLoaded)
                    {
                        // A failed PSD load returns the literal 2001, which is none of this
                        // class's named codes. Status stays at DURUM_INIT, so the load can be
                        // tried again.
                        return 2001;
                    }

                    // A non-zero result is only printed when console output is on. It is not
                    // stored in hataDetayNo, so the caller just sees ISLEM_YAPILIRKEN_HATA_OLUSTU.
                    int res = CardLibraryW.initEnvironmentW(firmaKutuphanesiDosyaAdi);
                    if (res == 0)
                    {
                        this.slotCount = CardLibraryW.getSlotCountW();
                        this.pkcs11DLLFilename = firmaKutuphanesiDosyaAdi;
                        this.status = DURUM_FIRMA_KUTUPHANESI_YUKLU;
                        return ISLEM_TAMAM;
                    }
                    else
                    {
                        if (writeCons)
                        {
                            Console.WriteLine("initEnvironment res = " + res.ToString());
                        }
                        return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    }
                }
                else
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Returns 0 before the library is loaded rather than an error code, so callers can loop
        /// from 0 up to the result without a separate state check.
        /// </summary>
        public int slotSayisiAl()
        {
            if (this.status != DURUM_INIT)
            {
                return this.slotCount;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Only the upper bound is checked. The description bytes come from the library and are
        /// decoded as UTF-8; the result is null when the index is too high or the library returns
        /// nothing.
        /// </summary>
        public string slotIsmiAl(int slotIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                return null;
            }
            byte[] descrArray = CardLibraryW.getSlotDescriptionW(slotIndeks);            
            if (descrArray == null)
            {
                return null;
            }
            else
            {
                return Encoding.UTF8.GetString(descrArray);
            }
        }

#endregion

#region Akilli Kart Islemleri 
        
        /// <summary>
        /// Opens a PKCS#11 session on one slot, then reads and caches every certificate there. The
        /// slot must have no session yet. On success its state becomes DURUM_KART_OTURUMU_ACILDI
        /// and each certificate starts unverified (0). Library failures return
        /// ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL with the library code in hataDetayNo.
        /// </summary>
        public int akilliKartOturumuAc(int slotIndeks)
        {
            try
            {
                if (slotIndeks >= slotCount)
                {
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                else
                {
                    // Checks both the global status and this slot's own state. A slot that is
                    // already open or logged in is rejected, so reopening it needs
                    // akilliKartOturumuKapat first.
                    if (status != ImzaIslemNesnesi.DURUM_FIRMA_KUTUPHANESI_YUKLU || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != 0))
                    {
                        return ISLEM_SIRASI_UYGUN_DEGIL;
                    }

                    /* Open Session ---> Read All Certificates operation sequence must be followed */

                    int res = CardLibraryW.openSessionW(slotIndeks);
                    if (writeCons)
                    {
                        Console.WriteLine("Open session res = " + res.ToString());
                    }
                    if (res != 0)
                    {
                        hataDetayNo = res;
                        return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
                    }
                    res = CardLibraryW.readAllCertificatesW(slotIndeks);
                    if (writeCons)
                    {
                        Console.WriteLine("Read all certs res = " + res.ToString());
                    }
                    if (res != 0)
                    {
                        hataDetayNo = res;
                        return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
                    }
                    else
                    {
                        if (writeCons)
                        {
                            Console.WriteLine("Read all certs complete");
                        }
                    }

                    // The shared arrays are created on the first open of any slot and sized to
                    // slotCount. Later opens on other slots reuse them and replace only their own
                    // rows.
                    if (this.isSessionOpenOrLogin == null)
                    {
                        this.isSessionOpenOrLogin = new int[this.slotCount];
                        for (int i = 0; i < this.slotCount; i++)
                        {
                            this.isSessionOpenOrLogin[i] = 0;
                        }
                    }

                    if (writeCons)
                    {
                        Console.WriteLine("Session array ready");
                    }

                    isSessionOpenOrLogin[slotIndeks] = DURUM_KART_OTURUMU_ACILDI;
                    if (this.certCountInSlots == null)
                    {
                        this.certCountInSlots = new int[this.slotCount];
                        for (int i = 0; i < this.slotCount; i++)
                        {
                            this.certCountInSlots[i] = 0;
                        }
                    }
                    if (this.certStatusInSlots == null)
                    {
                        this.certStatusInSlots = new int[this.slotCount][];
                    }
                    if (this.certsInSlots == null)
                    {
                        this.certsInSlots = new AkilliKarttakiSertifika[this.slotCount][];
                    }
                    // The count and per-index getters take no slot argument. They are read
                    // straight after readAllCertificatesW for this slot, and the results are
                    // copied into this slot's rows before any other slot is read.
                    this.certCountInSlots[slotIndeks] = CardLibraryW.getCertificateCountW();
                    this.certStatusInSlots[slotIndeks] = new int[this.certCountInSlots[slotIndeks]];
                    this.certsInSlots[slotIndeks] = new AkilliKarttakiSertifika[this.certCountInSlots[slotIndeks]];
                    X509CertificateParser parser = new X509CertificateParser();

                    for (int i = 0; i < this.certCountInSlots[slotIndeks]; i++)
                    {
                        this.certStatusInSlots[slotIndeks][i] = 0;
                        byte[] certBytes = CardLibraryW.getCertificateW(i);
                        byte[] certId = CardLibraryW.getCertificateIdW(i);
                        byte[] label = CardLibraryW.getCertificateLabelW(i);                        
                        // A certificate that fails to parse throws. The catch then returns
                        // ISLEM_YAPILIRKEN_HATA_OLUSTU, with the slot already marked open and its
                        // rows partly filled.
                        X509Certificate cert = parser.ReadCertificate(certBytes);
                        
                        String certKeyAlgObjId = cert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();

                        // The digest choice is overwritten for every certificate, so the last one
                        // in the slot decides it. A slot holding an RSA certificate and then an
                        // ECC one ends with SHA-384; in the reverse order it ends with SHA-256.
                        // This also replaces any value set earlier with
                        // imzaOzetAlgoritmasiBelirle.
                        if (certKeyAlgObjId.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
                        {
                            this.imzaOzetAlgoritmasi = ImzaIslemNesnesi.SHA_384;                                
                        }
                        else
                        {
                            this.imzaOzetAlgoritmasi = ImzaIslemNesnesi.SHA_256;
                        }
                        
                        AkilliKarttakiSertifika sertifika = new AkilliKarttakiSertifika(cert, certId, label);
                        this.certsInSlots[slotIndeks][i] = sertifika;
                    }

                    if (writeCons)
                    {
                        Console.WriteLine("Certs array ready");
                    }
                    return ISLEM_TAMAM;
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Closes one slot's session and drops its cached certificates and verification flags. A
        /// slot with no session, or a library that is not loaded, returns ISLEM_SIRASI_UYGUN_DEGIL.
        /// If the library's close call fails, all cached state is left unchanged.
        /// </summary>
        public int akilliKartOturumuKapat(int slotIndeks)
        {
            try
            {
                if (slotIndeks > slotCount)
                {
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                else if (status != ImzaIslemNesnesi.DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                else
                {
                    int res = CardLibraryW.closeSessionW(slotIndeks);
                    if (res != 0)
                    {
                        return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    }
                    // Clearing these rows means that after a later reopen, sertifikayiDogrula must
                    // run again before any signing.
                    this.isSessionOpenOrLogin[slotIndeks] = 0;
                    this.certStatusInSlots[slotIndeks] = null;
                    this.certCountInSlots[slotIndeks] = 0;
                    this.certsInSlots[slotIndeks] = null;
                    return ISLEM_TAMAM;
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }


        /// <summary>
        /// Finalizes the library and returns the object to DURUM_INIT, dropping all slot arrays and
        /// the slot count, so the next step must be akilliKartFirmaKutuphanesiYukle. The store of
        /// ESHS certificates and the last chain are kept.
        /// </summary>
        public int akilliKartIslemleriniSonlandir()
        {
            try
            {
                if (this.status == DURUM_INIT)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                else
                {
                    int res = CardLibraryW.finalizeW();
                    // Besides 0, a library result of 400 also counts as success and resets state
                    // the same way.
                    if (res == 0 || res == 400)
                    {
                        this.isSessionOpenOrLogin = null;
                        this.certCountInSlots = null;
                        this.certStatusInSlots = null;
                        this.certsInSlots = null;
                        this.slotCount = 0;
                        this.status = DURUM_INIT;
                        return ISLEM_TAMAM;
                    }
                    else
                    {
                        return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    }
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }
        
        public int hataDetayNumarasiAl()
        {
            return this.hataDetayNo;
        }

        /// <summary>
        /// Returns the certificate count of an open slot. On error it returns
        /// ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL (-2) and puts one of this class's
        /// constants in hataDetayNo. That constant is 12 for a slot index at or above slotCount and
        /// 13 for a slot without a session.
        /// </summary>
        public int sertifikaSayisiAl(int slotIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
            }
            else
            {
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
                }
                else
                {
                    return this.certCountInSlots[slotIndeks];
                }
            }
        }

        /// <summary>
        /// Returns the stored id bytes of a certificate in an open slot, or null with hataDetayNo
        /// set. The certificate index is not compared with the count here, and the method has no
        /// catch, so an index past the end raises IndexOutOfRangeException to the caller.
        /// </summary>
        public byte[] sertifikaIdAl(int slotIndeks, int sertifikaIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            else
            {
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else
                {
                    return this.certsInSlots[slotIndeks][sertifikaIndeks].getId();
                }
            }

        }

        /// <summary>
        /// Returns the DER encoding of a cached certificate, encoded again from the parsed object.
        /// Both indexes are bounded above, and errors give null with 12 or 13 in hataDetayNo.
        /// </summary>
        public Byte[] sertifikayiAl(int slotIndeks, int sertifikaIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            else
            {
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else
                {
                    if (sertifikaIndeks >= certCountInSlots[slotIndeks])
                    {
                        hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                        return null;
                    }
                    else
                    {
                        return this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika().GetEncoded();
                    }
                }
            }
        }
        #endregion 
        

#region ESHS Sertifikalari ile Dogrulama Metotlari

        /// <summary>
        /// Parses DER certificate bytes and appends the result to the store. No check for repeats
        /// is made, so loading the same certificate twice stores it twice. Order matters, because
        /// the chain climb picks the first store entry whose key verifies.
        /// </summary>
        public int eshsSertifikasiYukle(byte[] sertifikaByteDizisi)
        {
            try
            {
                X509CertificateParser parser = new X509CertificateParser();
                X509Certificate cert = parser.ReadCertificate(sertifikaByteDizisi);
                this.eshsSertifikalari.Add(cert);
                return ISLEM_TAMAM;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Reads the whole file and hands the bytes to eshsSertifikasiYukle. A missing file and a
        /// parse failure both end as ISLEM_YAPILIRKEN_HATA_OLUSTU.
        /// </summary>
        public int eshsSertifikasiDosyadanYukle(string sertifikaPathVeDosyaAdi)
        {
            try
            {
                byte[] sertifikaByteDizisi = File.ReadAllBytes(sertifikaPathVeDosyaAdi);
                return eshsSertifikasiYukle(sertifikaByteDizisi);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Expects the file to hold only Base64 text, read as ASCII and decoded in one piece. PEM
        /// header and footer lines contain dashes, which are not Base64 characters, so such a file
        /// fails to decode and returns ISLEM_YAPILIRKEN_HATA_OLUSTU.
        /// </summary>
        public int eshsSertifikasiBase64DosyadanYukle(string sertifikaPathVeDosyaAdi)
        {
            try
            {
                byte[] sertifikaByteDizisi = File.ReadAllBytes(sertifikaPathVeDosyaAdi);
                byte[] derBytes = Convert.FromBase64String(Encoding.ASCII.GetString(sertifikaByteDizisi));
                return eshsSertifikasiYukle(derBytes);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }
        
        /// <summary>
        /// When set, both sertifikayiDogrula overloads first try to fetch absent issuer
        /// certificates over the network. A failed fetch then makes them return SERTIFIKA_GECERSIZ
        /// before any chain check.
        /// </summary>
        public void altKokleriOtomatikIndir(bool tercih)
        {
            this.altKokleriWebdenIndir = tercih;
        }

        /// <summary>
        /// Verifies a card certificate by climbing the store. At each level it checks the current
        /// certificate's validity dates and finds the first store certificate whose public key
        /// verifies it. It stops with success when that issuer verifies under its own key. Success
        /// sets this certificate's flag to 1, which unlocks signing and the later checks, and the
        /// issuers found stay in sonDogrulamaZincir.
        /// </summary>
        public int sertifikayiDogrula(int slotIndeks, int sertifikaIndeks)
        {
            //eshs sertifikalari ile sertifikanin ust sertifikaya kadar ayni zincirde olup olmadiginin kontrolu
            if (slotIndeks >= slotCount)
            {
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            if (status != ImzaIslemNesnesi.DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                return ISLEM_SIRASI_UYGUN_DEGIL;
            }
            if (sertifikaIndeks >= this.certCountInSlots[slotIndeks])
            {
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }

            X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                       

            // The previous chain is dropped and the flag cleared before anything can fail, so a
            // failed check never leaves an earlier success in place.
            this.sonDogrulamaZincir.Clear();
            this.certStatusInSlots[slotIndeks][sertifikaIndeks] = 0;
            // With downloading on, a failed fetch returns SERTIFIKA_GECERSIZ with the flag already
            // cleared. Downloaded certificates join the store before the climb below starts.
            if (this.altKokleriWebdenIndir)
            {
                if (!downloadSubRootChainIfNotInStore(cert))
                {
                    return ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
                }
            }
            
            // singerCertIndex holds the store index of the latest issuer found. It tells "no
            // issuer at all" (still -1) apart from "chain broke higher up".
            int singerCertIndex = -1;
            int verifyStatus = 0;

            while (true)
            {
                DateTime dateNow = DateTime.Now;
                // Dates are checked on every certificate in the climb, issuers included. An
                // expired intermediate therefore returns SERTIFIKA_GECERLILIK_SONA_ERMIS even when
                // the card certificate itself is current.
                if (cert.NotBefore.CompareTo(dateNow) > 0)
                {
                    return ImzaIslemNesnesi.SERTIFIKA_GECERLILIK_BASLAMAMIS;
                }
                if (cert.NotAfter.CompareTo(dateNow) < 0)
                {
                    return ImzaIslemNesnesi.SERTIFIKA_GECERLILIK_SONA_ERMIS;
                }
                // The first store certificate whose key verifies the signature wins; no name match
                // is required. Failed verifications are swallowed, so the scan moves on to the
                // next entry.
                for (int i = 0; i < this.eshsSertifikalari.Count; i++)
                {
                    try
                    {
                        cert.Verify(((X509Certificate)this.eshsSertifikalari[i]).GetPublicKey());
                        singerCertIndex = i;
                        verifyStatus = 1;
                        this.sonDogrulamaZincir.Add((X509Certificate)this.eshsSertifikalari[i]);
                        break;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                if (verifyStatus != 1)
                {
                    break;
                }
                // Self-signature test: if the issuer found verifies under its own key, it is taken
                // as a root and the chain is accepted. Otherwise the issuer becomes the
                // certificate to check and the loop repeats. Example: card certificate, then a
                // sub-CA that is not self-signed, then a self-signed root takes two rounds and
                // leaves the chain [sub-CA, root].
                try
                {
                    ((X509Certificate)eshsSertifikalari[singerCertIndex]).Verify(((X509Certificate)this.eshsSertifikalari[singerCertIndex]).GetPublicKey());
                    this.certStatusInSlots[slotIndeks][sertifikaIndeks] = 1;
                    return ImzaIslemNesnesi.SERTIFIKA_GECERLI;
                }
                catch (Exception)
                {
                    // The issuer becomes the new current certificate; the next round first checks
                    // its dates, then looks for its own issuer.
                    verifyStatus = 0;
                    cert = (X509Certificate)eshsSertifikalari[singerCertIndex];
                    continue;
                }
            }
            this.certStatusInSlots[slotIndeks][sertifikaIndeks] = 0;
            // Reached when a round finds no issuer. In the first round the card certificate itself
            // has no known issuer, which gives SERTIFIKA_GECERSIZ. In a later round an
            // intermediate's issuer is absent, which gives SERTIFIKA_ESHS_ZINCIRI_DOGRULANAMADI.
            if (singerCertIndex == -1)
            {
                return ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
            }
            return ImzaIslemNesnesi.SERTIFIKA_ESHS_ZINCIRI_DOGRULANAMADI;
        }

        /// <summary>
        /// Same climb as the slot overload, for certificate bytes from outside the card. It sets no
        /// verification flag, so it cannot unlock signing, but it does replace sonDogrulamaZincir.
        /// Parsing runs outside any try, so malformed bytes raise an exception to the caller.
        /// </summary>
        public int sertifikayiDogrula(byte[] certBytes)
        {
            X509CertificateParser parser = new X509CertificateParser();
            X509Certificate cert = parser.ReadCertificate(certBytes);

            this.sonDogrulamaZincir.Clear();
            if (this.altKokleriWebdenIndir)
            {
                if (!downloadSubRootChainIfNotInStore(cert))
                {
                    return ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
                }

            }
            
            int singerCertIndex = -1;
            int verifyStatus = 0;

            while (true)
            {
                DateTime dateNow = DateTime.Now;
                if (cert.NotBefore.CompareTo(dateNow) > 0)
                {
                    return ImzaIslemNesnesi.SERTIFIKA_GECERLILIK_BASLAMAMIS;
                }
                if (cert.NotAfter.CompareTo(dateNow) < 0)
                {
                    return ImzaIslemNesnesi.SERTIFIKA_GECERLILIK_SONA_ERMIS;
                }
                for (int i = 0; i < this.eshsSertifikalari.Count; i++)
                {
                    try
                    {
                        cert.Verify(((X509Certificate)this.eshsSertifikalari[i]).GetPublicKey());
                        singerCertIndex = i;
                        verifyStatus = 1;
                        this.sonDogrulamaZincir.Add((X509Certificate)this.eshsSertifikalari[i]);
                        break;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                if (verifyStatus != 1)
                {
                    break;
                }
                try
                {
                    ((X509Certificate)eshsSertifikalari[singerCertIndex]).Verify(((X509Certificate)this.eshsSertifikalari[singerCertIndex]).GetPublicKey());
                    return ImzaIslemNesnesi.SERTIFIKA_GECERLI;
                }
                catch (Exception)
                {
                    verifyStatus = 0;
                    cert = (X509Certificate)eshsSertifikalari[singerCertIndex];
                    continue;
                }
            }
            if (singerCertIndex == -1)
            {
                return ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
            }
            return ImzaIslemNesnesi.SERTIFIKA_ESHS_ZINCIRI_DOGRULANAMADI;
        }
        
        
        /// <summary>
        /// Returns the DER bytes of each certificate in the last chain, in the same order with the
        /// direct issuer first. An empty list means the last verification found no issuer or none
        /// has run.
        /// </summary>
        public ArrayList sonDogrulamaKokZinciriAl()
        {
            ArrayList zincirBytes = new ArrayList();
            for (int i = 0; i < sonDogrulamaZincir.Count; i++)
            {
                zincirBytes.Add(((Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i]).GetEncoded());
            }
            return zincirBytes;
        }

        /* SertifikaListesi dizisindeki sertifikalarla sertifikayiDogrula(...) ile dogrulanan sertifikanin zincirinin gecerlilik kontrolunu yapar */

        public short eshsZinciriGecerlilikKontroluYap()
        {
            try
            {
                // Checks revocation of the issuers in the last chain, pairwise: each entry is
                // checked against the next one. The topmost entry is never checked, and a
                // one-entry chain passes with no queries. Example: [sub-CA, root] makes one OCSP
                // query for the sub-CA with the root as issuer. The card certificate is not
                // checked here; akilliKarttakiSertifikaOCSPSorgusuYap covers it.
                this.zincirDogrulamaHataKodu = 0;
                this.zincirDogrulamaInfo = "";
                this.zincirDogrulamaException = null;
                // One OCSP helper is given the whole store once and reset before each pair's
                // query.
                OCSPIslemleri ocspIslemiNesnesi = new OCSPIslemleri();
                ocspIslemiNesnesi.eshsSertifikaListesiYukle(this.eshsSertifikalari);
                for (int i = 0; i < sonDogrulamaZincir.Count - 1; i++)
                {
                    ocspIslemiNesnesi.reset();
                    int ocspRes = ocspIslemiNesnesi.sertifikaOCSPSorgusuYap((Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i], (Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i + 1]);
                    // Only a missing OCSP address or a failed connection falls back to a CRL
                    // check. Any other answer that is not OCSP_SERTIFIKA_GECERLI fails the chain
                    // at once, without trying the CRL.
                    if (ocspRes == ImzaIslemNesnesi.OCSP_ADRESI_BULUNAMADI || ocspRes == ImzaIslemNesnesi.OCSP_BAGLANTISI_KURULAMADI)
                    {
                        //OCSP sorgusu yapılamadıysa CRL den bak
                        CRLIslemleri crlIslemiNesnesi = new CRLIslemleri();
                        int crlRes = crlIslemiNesnesi.sertifikaCrlKontroluYap((Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i], (Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i + 1]);
                        if (crlRes != ImzaIslemNesnesi.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI)
                        {
                            this.zincirDogrulamaHataKodu = crlRes;                            
                            // The failing certificate's first subject CN is kept for
                            // eshsZinciriDogrulamadanGecemeyenSertifikaAdiAl. A subject without a
                            // CN makes this lookup throw; the catch then reports
                            // ESHS_ZINCIRI_DOGRULANAMADI with the exception stored and the detail
                            // code already set.
                            this.zincirDogrulamaInfo = ((Org.BouncyCastle.Asn1.X509.X509Name)((Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i]).CertificateStructure.Subject).GetValueList(X509Name.CN)[0].ToString();
                            return ImzaIslemNesnesi.ESHS_ZINCIRI_DOGRULANAMADI;
                        }
                    }
                    else if (ocspRes != ImzaIslemNesnesi.OCSP_SERTIFIKA_GECERLI)
                    {
                        this.zincirDogrulamaHataKodu = ocspRes;
                        this.zincirDogrulamaInfo = ((Org.BouncyCastle.Asn1.X509.X509Name)((Org.BouncyCastle.X509.X509Certificate)sonDogrulamaZincir[i]).CertificateStructure.Subject).GetValueList(X509Name.CN)[0].ToString();
                        return ImzaIslemNesnesi.ESHS_ZINCIRI_DOGRULANAMADI;
                    }
                }
                return ImzaIslemNesnesi.ESHS_ZINCIRI_DOGRULANDI;
            }
            catch (Exception e)
            {
                // On an exception, zincirDogrulamaHataKodu can remain 0 from the reset above; the
                // exception itself is kept in zincirDogrulamaException.
                this.zincirDogrulamaException = e;
                return ImzaIslemNesnesi.ESHS_ZINCIRI_DOGRULANAMADI;
            }
        }

        public int eshsZinciriDogrulamaHataDetayKoduAl()
        {
            return this.zincirDogrulamaHataKodu;
        }

        public string eshsZinciriDogrulamadanGecemeyenSertifikaAdiAl()
        {
            return this.zincirDogrulamaInfo;
        }

#endregion 

#region Akilli Kart Islemleri 
        /// <summary>
        /// Logs in to a slot whose session is open but not logged in, then loads the card's RSA
        /// private key handles for signing. Wrong and locked PINs get their own codes; other
        /// failures put the library code in hataDetayNo.
        /// </summary>
        public int akilliKartLogin(int slotIndeks, String pin)
        {
            if (slotIndeks >= this.slotCount)
            {
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            else
            {
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_OTURUMU_ACILDI))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                int res = CardLibraryW.loginW(slotIndeks, pin);
                if (res == 0)
                {
                    // The slot is marked logged in before the key read. If that read fails, the
                    // method returns an error, but the slot still counts as logged in and
                    // akilliKartLogout accepts it.
                    this.isSessionOpenOrLogin[slotIndeks] = DURUM_KART_LOGIN_TAMAM;
                    /* fetch private keys (needed for C_Sign operation) */
                    if (CardLibraryW.readAllRSAPrivateKeysW(slotIndeks) != 0)
                    {
                        return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    }
                    return ISLEM_TAMAM;
                }
                else if( res == 0x000000A0) //PIN_INCORRECT
                {
                    return PIN_HATALI;
                }
                else if( res == 0x000000A4) //PIN_LOCKED
                {
                    return PIN_BLOKE;
                }
                else
                {
                    hataDetayNo = res;
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
                }
            }


        }

        /// <summary>
        /// Only a logged-in slot can log out. Success drops it back to session-open and keeps the
        /// cached certificates and their flags, so signing after a new login needs no new
        /// verification.
        /// </summary>
        public int akilliKartLogout(int slotIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            else
            {
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_LOGIN_TAMAM))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                int res = CardLibraryW.logoutW(slotIndeks);
                if (res == 0)
                {
                    this.isSessionOpenOrLogin[slotIndeks] = ImzaIslemNesnesi.DURUM_KART_OTURUMU_ACILDI;
                    return ISLEM_TAMAM;
                }
                else
                {
                    hataDetayNo = res;
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
                }
                
            }

        }

        /// <summary>
        /// Accepts only the SHA-2 OIDs for 224, 256, 384 and 512. SHA-1, Whirlpool or anything else
        /// returns ISLEM_YAPILIRKEN_HATA_OLUSTU and keeps the current choice. Opening a session
        /// afterwards overwrites whatever is set here.
        /// </summary>
        public int imzaOzetAlgoritmasiBelirle(string ozetAlgoritmaOid)
        {
            if (ozetAlgoritmaOid.Equals(ImzaIslemNesnesi.SHA_224))
            {
                this.imzaOzetAlgoritmasi = ImzaIslemNesnesi.SHA_224;
                return ImzaIslemNesnesi.ISLEM_TAMAM;
            }
            else if (ozetAlgoritmaOid.Equals(ImzaIslemNesnesi.SHA_256))
            {
                this.imzaOzetAlgoritmasi = ImzaIslemNesnesi.SHA_256;
                return ImzaIslemNesnesi.ISLEM_TAMAM;
            }
            else if (ozetAlgoritmaOid.Equals(ImzaIslemNesnesi.SHA_384))
            {
                this.imzaOzetAlgoritmasi = ImzaIslemNesnesi.SHA_384;
                return ImzaIslemNesnesi.ISLEM_TAMAM;
            }
            else if (ozetAlgoritmaOid.Equals(ImzaIslemNesnesi.SHA_512))
            {
                this.imzaOzetAlgoritmasi = ImzaIslemNesnesi.SHA_512;
                return ImzaIslemNesnesi.ISLEM_TAMAM;
            }

            return ISLEM_YAPILIRKEN_HATA_OLUSTU;
        }

        /// <summary>
        /// The name is stored as UTF-8 and goes into every later signature as a content-identifier
        /// attribute until it is changed. A null argument makes GetBytes throw.
        /// </summary>
        public int icerikDosyaAdiBelirle(string icerikDosyaAdi)
        {
            this.icerikDosyaAdiBytes = Encoding.UTF8.GetBytes(icerikDosyaAdi);
            return ImzaIslemNesnesi.ISLEM_TAMAM;
        }

        /// <summary>
        /// Signs the given bytes directly with the card key, with no CMS wrapping or hashing in
        /// this method, and returns the raw signature. certKeyAlgId chooses the path.
        /// ECC_ALGORITHM_ID sends the bytes to signUsingECC and converts the result to DER with
        /// getECCFinalValue; any other value uses signUsingRSAW and returns its output unchanged.
        /// </summary>
        public byte[] basitImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri, string certKeyAlgId)
        {
            try
            {
                // The checks run in order: slot bound, then loaded library plus logged-in slot,
                // then verification flag 1. Each failure returns null with hataDetayNo set, the
                // first two to ISLEM_SIRASI_UYGUN_DEGIL and the last to SERTIFIKA_GECERSIZ.
                if (slotIndeks>= this.slotCount)
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_LOGIN_TAMAM))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    hataDetayNo = ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
                    return null;
                }
                else
                {
                    if (certKeyAlgId.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
                    {
                        byte[] signOut = CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, imzalanacakVeri);
                        return ImzaIslemNesnesi.getECCFinalValue(signOut);
                    }
                    else
                    {
                        return CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, imzalanacakVeri);
                    }
                    
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }


        /// <summary>
        /// Passes WHIRLPOOLWithRSA as the key id. That value is not ECC_ALGORITHM_ID, so this
        /// overload always takes the RSA path, even for an ECC certificate.
        /// </summary>
        public byte[] basitImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {           
            //For backwards compatibility
            return this.basitImzaOlustur(slotIndeks, sertifikaIndeks, imzalanacakVeri, ImzaIslemNesnesi.WHIRLPOOLWithRSA);
        }

        /// <summary>
        /// Produces an attached CMS SignedData over the given bytes after the same three checks as
        /// basitImzaOlustur. If the input already parses as SignedData with a signer,
        /// formCMSSignedData makes a counter-signature instead.
        /// </summary>
        public byte[] imzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {
            //dışardan gelen veriler asla direkt olarak imzalanmaz
            //Derle data --> CMS Data'sı oluştur --> İmzalanacak veri-- Sign (imzalanacak veri)
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_LOGIN_TAMAM))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    hataDetayNo = ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
                    return null;
                }
                else
                {
                    return formCMSSignedData(slotIndeks, sertifikaIndeks, imzalanacakVeri);
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }


        /// <summary>
        /// Decrypts with the card's RSA key once the slot is logged in. Unlike the signing paths,
        /// it does not require the certificate to have been verified.
        /// </summary>
        public byte[] veriDesifrele(int slotIndeks, int sertifikaIndeks, byte[] sifreliVeri)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_LOGIN_TAMAM))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else
                {
                    return CardLibraryW.decryptUsingRSAW(slotIndeks, sertifikaIndeks, sifreliVeri);
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }


        /// <summary>
        /// Adds one more signer to an existing attached SignedData and keeps its earlier signers
        /// and certificates. Like the other signing paths, it requires login and a verified
        /// certificate.
        /// </summary>
        public byte[] paralelImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzaliVeri)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_LOGIN_TAMAM))
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    hataDetayNo = ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
                    return null;
                }
                else
                {
                    return formParallelSignature(slotIndeks, sertifikaIndeks, imzaliVeri);
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Hashes the whole array with the current digest, then builds a detached SignedData from
        /// that hash. The slot, login and verification checks run inside formDetachedCMSSignedData,
        /// so the hash is computed before they can fail.
        /// </summary>
        public byte[] ayrikImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {            
            try
            {
                //Icerik hash'i
                IDigest digest = this.getDigestObject(imzaOzetAlgoritmasi);
                digest.BlockUpdate(imzalanacakVeri, 0, imzalanacakVeri.Length);
                byte[] outputArray = new byte[digest.GetDigestSize()];
                digest.DoFinal(outputArray, 0);

                return formDetachedCMSSignedData(slotIndeks, sertifikaIndeks, outputArray);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Signs a hash that the caller computed. The hash goes into the messageDigest attribute
        /// unchanged, while digestAlgorithm is filled from imzaOzetAlgoritmasi. The caller must
        /// therefore hash with that same algorithm, or the signature will not match the content.
        /// </summary>
        public byte[] hazirOzetImzala(int slotIndeks, int sertifikaIndeks, byte[] hashVal)
        {
            try
            {
                return formDetachedCMSSignedData(slotIndeks, sertifikaIndeks, hashVal);                
            }
            catch(Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Last step of the external signing flow. It rebuilds the signed attributes from the
        /// certificate, hash and dateParam, and wraps them with a signature made elsewhere. The
        /// signature only matches if dateParam, imzaOzetAlgoritmasi and icerikDosyaAdiBytes are the
        /// same as when createSignatureInput or createDigestInfo produced the signed data, because
        /// all of them are inside the signed attributes.
        /// </summary>
        public byte[] hazirOzetHesaplaImzaylaBirlestir(byte[] certBytes, byte[] hashVal, byte[] signatureOutput, DateTime dateParam, string debugPath)
        {
            try
            {
                return formDetachedCMSSignedData(certBytes, hashVal, signatureOutput, dateParam, debugPath);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Detached signature over a file's contents, hashed as a stream rather than loaded whole.
        /// A missing file returns null without touching hataDetayNo.
        /// </summary>
        public byte[] dosyadanAyrikImzaOlustur(int slotIndeks, int sertifikaIndeks, string dosyaAdi)
        {
            try
            {
                IDigest digest = this.getDigestObject(imzaOzetAlgoritmasi);
                if (!File.Exists(dosyaAdi))
                {
                    return null;
                }
                else
                {
                    // Reads in 10240-byte blocks. A 25000-byte file is fed as 10240, 10240 and
                    // 4520 bytes, and the next read returning 0 ends the loop.
                    byte[] buffer = new byte[10 * 1024];
                    using (FileStream dosya = new FileStream(dosyaAdi, FileMode.Open, FileAccess.Read))
                    {
                        int read = dosya.Read(buffer, 0, buffer.Length);
                        while (read > 0)
                        {
                            digest.BlockUpdate(buffer, 0, read);
                            read = dosya.Read(buffer, 0, buffer.Length);
                        }
                    }
                    byte[] outputArray = new byte[digest.GetDigestSize()];
                    digest.DoFinal(outputArray, 0);
                    return formDetachedCMSSignedData(slotIndeks, sertifikaIndeks, outputArray);
                    
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }
#endregion 



#region CRL - OCSP - Cert Kontrolleri

        /// <summary>
        /// Queries OCSP for a verified card certificate, using the first chain entry (its direct
        /// issuer) as the issuer. The chain comes from the most recent sertifikayiDogrula call, so
        /// that call has to be for this same certificate.
        /// </summary>
        public int akilliKarttakiSertifikaOCSPSorgusuYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // A slot with no open session has no flag row. The resulting exception is caught
                // and returned as ISLEM_YAPILIRKEN_HATA_OLUSTU.
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // An empty chain means no issuer has been found since the last verification
                // cleared it, so there would be no issuer to pass below.
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                OCSPIslemleri ocspIslemiNesnesi = new OCSPIslemleri();
                ocspIslemiNesnesi.eshsSertifikaListesiYukle(this.eshsSertifikalari);
                int res = ocspIslemiNesnesi.sertifikaOCSPSorgusuYap(cert, (X509Certificate)this.sonDogrulamaZincir[0]);
                return res;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// CRL counterpart of the OCSP check, with the same preconditions. The first chain entry is
        /// passed as the issuer, and the CRL helper's result code is returned as it is.
        /// </summary>
        public int akilliKarttakiSertifikaCRLKontroluYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                CRLIslemleri crlIslemNesnesi = new CRLIslemleri();
                int res = crlIslemNesnesi.sertifikaCrlKontroluYap(cert, (X509Certificate)this.sonDogrulamaZincir[0]);
                return res;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Runs the qualified-certificate content check on a verified card certificate. The
        /// checker's -1 becomes ISLEM_YAPILIRKEN_HATA_OLUSTU; every other result passes through
        /// unchanged.
        /// </summary>
        public int akilliKarttakiSertifikaNitelikKontroluYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // This check does not read the chain, but the chain must still be non-empty, so
                // verification must have found at least one issuer.
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                SertifikaIcerikKontrolleri icerikNesnesi = new SertifikaIcerikKontrolleri();
                int res = icerikNesnesi.niteliklilikKontroluYap(cert);

                if (res != -1)
                    return res;

                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }            
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Certificate policy check, with the same preconditions and the same -1 mapping as the
        /// qualified check.
        /// </summary>
        public int akilliKarttakiSertifikaIlkeKontroluYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                SertifikaIcerikKontrolleri icerikNesnesi = new SertifikaIcerikKontrolleri();
                int res = icerikNesnesi.ilkeKontroluYap(cert);

                if (res != -1)
                    return res;

                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }            
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Key-usage check, with the same preconditions and the same -1 mapping.
        /// </summary>
        public int akilliKarttakiSertifikaAnahtarKullanimiKontroluYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                SertifikaIcerikKontrolleri icerikNesnesi = new SertifikaIcerikKontrolleri();
                int res = icerikNesnesi.anahtarKullanimiKontroluYap(cert);

                if (res != -1)
                    return res;

                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }            
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// E-invoice extended key usage check, with the same preconditions and the same -1 mapping.
        /// </summary>
        public int akilliKarttakiSertifikaFaturaAnahtarKullanimiKontroluYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                SertifikaIcerikKontrolleri icerikNesnesi = new SertifikaIcerikKontrolleri();
                int res = icerikNesnesi.efaturaImzalamaAnahtarKullanimiKontroluYap(cert);

                if (res != -1)
                    return res;

                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }            
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// E-invoice policy check, with the same preconditions and the same -1 mapping.
        /// </summary>
        public int akilliKarttakiSertifikaFaturaIlkeKontroluYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if (this.sonDogrulamaZincir == null || this.sonDogrulamaZincir.Count == 0)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                SertifikaIcerikKontrolleri icerikNesnesi = new SertifikaIcerikKontrolleri();
                int res = icerikNesnesi.efaturaImzalamaIlkeKontroluYap(cert);

                if (res != -1)
                    return res;

                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }
        public Exception sonHatayiAl()
        {
            return this.sonException;
        }

#endregion 
        
        
#region İmzalama Metotları

        /// <summary>
        /// Builds an attached CMS SignedData in five steps. It hashes the content, builds signed
        /// attributes holding that hash, hashes the DER of the attributes, and has the card sign
        /// that second hash. It then assembles SignedData with the content, one signer and the
        /// signer's certificate. Input that already parses as SignedData with signers goes to
        /// formCounterSignature instead.
        /// </summary>
        private byte[] formCMSSignedData(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {
            try
            {
                /* If signed data has at least one signerinfo then this is going to be counter signed */
                bool counterSign = false;
                // The counter-sign test is a trial parse: bytes that are not SignedData make the
                // constructor throw and are signed as plain content. Signing data that is itself a
                // signed CMS therefore adds a counter-signature rather than wrapping it.
                try
                {
                    CmsSignedData cms = new CmsSignedData(imzalanacakVeri);
                    if (cms.GetSignerInfos().Count > 0)
                        counterSign = true;
                }
                catch (Exception) //Not a CMSSignedData or some other error happened
                {
                    counterSign = false;
                }
                if(counterSign)
                {
                    return formCounterSignature(slotIndeks, sertifikaIndeks, imzalanacakVeri);
                }

                // The content is embedded as an OCTET STRING under id-data, so the output carries
                // the data it signs.
                DerOctetString content = new DerOctetString(imzalanacakVeri);
                ContentInfo cinfo = new ContentInfo(idData, content);

                byte[] fileContentBytes = imzalanacakVeri;

                X509Certificate signerCert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                // The signer is named by issuer and serial number, which is how verifiers match
                // this SignerInfo to the certificate placed in the certificates set.
                SignerIdentifier signerId = new SignerIdentifier(new IssuerAndSerialNumber(signerCert.IssuerDN, signerCert.SerialNumber));
                
                // Digest and signature AlgorithmIdentifiers are written with explicit NULL
                // parameters.
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                Org.BouncyCastle.Crypto.IDigest contentDigest = this.getDigestObject(this.imzaOzetAlgoritmasi);
                contentDigest.BlockUpdate(fileContentBytes, 0, fileContentBytes.Length);
                byte[] outputBytes = new byte[contentDigest.GetDigestSize()];
                contentDigest.DoFinal(outputBytes, 0);

                /* Content Digest hesaplandı */

                DerSet signedAttributes = formSignedAttributes(outputBytes, signerCert, this.icerikDosyaAdiBytes, counterSign);
                // counterSign is always false here because the true case returned above, so the
                // content-type attribute is included.
                byte[] signatureOutput = null;
                DerOctetString signature = null;
                AlgorithmIdentifier signAlgorithm = null;
               


                // Signed attributes, değişken values'ını DER encoded komple hash'lemek gerekiyor

                String signerKeyAlgObjId = signerCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                // The signature OID comes from the digest and the key algorithm. It is null only
                // for a pair missing from the tables, such as a Whirlpool digest with an ECC key,
                // and that returns null with ISLEM_YAPILIRKEN_HATA_OLUSTU.
                String signAlgoObjId = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, signerKeyAlgObjId);
                if (signAlgoObjId == null)
                {
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }

                signAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(signAlgoObjId), DerNull.Instance);


                // The signed hash covers the DER of the whole attribute set, encoded as a
                // universal SET. CMS requires that form for the signed-attribute digest, although
                // SignerInfo stores the attributes under an implicit tag. Changing the attributes
                // after this point breaks the signature.
                byte[] tbsCntBytes = signedAttributes.GetDerEncoded();
                contentDigest.Reset();
                contentDigest.BlockUpdate(tbsCntBytes, 0, tbsCntBytes.Length);
                byte[] finalOutputBytes = new byte[contentDigest.GetDigestSize()];
                contentDigest.DoFinal(finalOutputBytes, 0);

                // ECC keys sign the bare attribute hash, and the card's raw r and s output is
                // converted to DER. RSA keys sign a DER DigestInfo (digest AlgorithmIdentifier
                // plus hash), the structure PKCS#1 v1.5 signatures carry.
                if (signerKeyAlgObjId.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
                {
                    /* imzalayan kişi sertifikası ecc ile ilgiliyse... */
                    
                    signatureOutput = CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, finalOutputBytes);
                    if (signatureOutput == null)
                    {
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("cms - so null");
                        }
                        this.hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                        return null;
                    }
                    signature = new DerOctetString(getECCFinalValue(signatureOutput));
                }
                else
                {
                    byte[] digestInfoBytes = new DigestInfo(digestAlgorithm, finalOutputBytes).GetDerEncoded();

                    signatureOutput = CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, digestInfoBytes);
                    signature = new DerOctetString(signatureOutput);                    
                }
                
                
                // The unsigned attributes start empty. getOlderSignaturesList and
                // countCounterSignatures look for counter-signatures in that field.
                SignerInfo signerInfo = new SignerInfo(signerId, digestAlgorithm, signedAttributes, signAlgorithm, signature, null);
                DerSet signerInfos = new DerSet(signerInfo);
                DerSet digestAlgs = new DerSet(digestAlgorithm);
                byte[] certEncoded = signerCert.GetEncoded();
                // Only the signer's own certificate is included, not its issuer chain.
                DerSet certs = new DerSet(Asn1Object.FromByteArray(certEncoded));

                SignedData signedData = new SignedData(digestAlgs, cinfo, certs, null, signerInfos);
                /* CMS Standardına göre imzalı bilginin ASN1 olarak dökümü aşağıdaki derlemedir */
                byte[] der = new ContentInfo(idSignedData, signedData).GetDerEncoded();
                return der;
            }
            catch (Exception e)
            {
                // This catch prints whether or not console output is enabled.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
        }

        /// <summary>
        /// Adds a parallel signer. It parses the existing SignedData, hashes the encapsulated
        /// content again with the current digest, and builds a new SignerInfo exactly as
        /// formCMSSignedData does. The output keeps the old signers plus the new one, the old
        /// certificates plus the signer's own when it is absent, and the old digest algorithms and
        /// CRLs.
        /// </summary>
        private byte[] formParallelSignature(int slotIndeks, int sertifikaIndeks, byte[] cmsSignedDataBytes)
        {
            try
            {                
                /* First, check whether the existing signedData varlı is a valid one. If it is not
                * a valid CmsSignedData, than BouncyCastle rightly throws a CMSException */
                CmsSignedData origCms = new CmsSignedData(cmsSignedDataBytes);

                // The low-level SignedData is read again from the parsed object to get the raw
                // SignerInfos, certificates and CRL sets for copying.
                Org.BouncyCastle.Asn1.Cms.SignedData signedData = 
                    Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance(
                    (new Asn1InputStream(origCms.ContentInfo.Content.GetDerEncoded())).ReadObject());

                // The content must be encapsulated: a detached input has no signed content, and
                // the resulting exception returns null.
                byte[] fileContentBytes = (byte[])origCms.SignedContent.GetContent();
                DerOctetString content = new DerOctetString(fileContentBytes);
                ContentInfo cinfo = new ContentInfo(idData, content);

                X509Certificate signerCert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                SignerIdentifier signerId = new SignerIdentifier(new IssuerAndSerialNumber(signerCert.IssuerDN, signerCert.SerialNumber));
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);
                Org.BouncyCastle.Crypto.IDigest contentDigest = this.getDigestObject(this.imzaOzetAlgoritmasi);
                contentDigest.BlockUpdate(fileContentBytes, 0, fileContentBytes.Length);
                byte[] outputBytes = new byte[contentDigest.GetDigestSize()];
                contentDigest.DoFinal(outputBytes, 0);

                /* Content Digest hesaplandı */

                DerSet signedAttributes = formSignedAttributes(outputBytes, signerCert, this.icerikDosyaAdiBytes, false);
                // The new signer's attributes include content-type, so it sits beside the existing
                // signers rather than countersigning one of them.
                byte[] signatureOutput = null;
                DerOctetString signature = null;
                AlgorithmIdentifier signAlgorithm = null;

                /* Signed attributes, değişken values'ını DER encoded komple hash'lemek gerekiyor */

                String signerKeyAlgObjId = signerCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                String signAlgoObjId = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, signerKeyAlgObjId);
                if (signAlgoObjId == null)
                {
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }

                signAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(signAlgoObjId), DerNull.Instance);

                byte[] tbsCntBytes = signedAttributes.GetDerEncoded();
                contentDigest.Reset();
                contentDigest.BlockUpdate(tbsCntBytes, 0, tbsCntBytes.Length);
                byte[] finalOutputBytes = new byte[contentDigest.GetDigestSize()];
                contentDigest.DoFinal(finalOutputBytes, 0);

                if (signerKeyAlgObjId.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
                {
                    /* imzalayan kişi sertifikası ecc ile ilgiliyse... */
                    
                    signatureOutput = CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, finalOutputBytes);
                    if (signatureOutput == null)
                    {
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("cms - so null");
                        }
                        this.hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                        return null;
                    }
                    signature = new DerOctetString(getECCFinalValue(signatureOutput));
                }
                else
                {
                    /* non-ecc işlemler */
                    byte[] digestInfoBytes = new DigestInfo(digestAlgorithm, finalOutputBytes).GetDerEncoded();

                    signatureOutput = CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, digestInfoBytes);
                    signature = new DerOctetString(signatureOutput);
                }

                SignerInfo signerInfo = new SignerInfo(signerId, digestAlgorithm, signedAttributes, signAlgorithm, signature, null);

                // The existing SignerInfos are copied unchanged, and the new one is placed last in
                // the array.
                Asn1Encodable[] newSignerInfos = new Asn1Encodable[signedData.SignerInfos.Count + 1];

                /* attach all of the signer infos that came with encapsulated cms 
                 * to the output of the new cms */
                for (int i = 0; i < signedData.SignerInfos.Count; i++)
                {
                    newSignerInfos[i] = signedData.SignerInfos[i];
                }
                newSignerInfos[newSignerInfos.Length - 1] = signerInfo;

                DerSet signerInfos = new DerSet(newSignerInfos);

                /* Attach the signer's certificate to the certificates field of the user's new CMS object */
                byte[] signerCertBytes = signerCert.GetEncoded();
                // The flag becomes true when a certificate byte-identical to the signer's is
                // already present. The signer's certificate is appended only while it stays false,
                // so it is never added twice.
                bool certDoesNotExist = false;
                Asn1Encodable[] certs = new Asn1Encodable[signedData.Certificates.Count];
                for (int i = 0; i < signedData.Certificates.Count; i++)
                {
                    byte[] certBytes = signedData.Certificates[i].GetDerEncoded();
                    Asn1Object cert = Asn1Object.FromByteArray(certBytes);
                    certs[i] = cert;
                    if (areByteArraysEqual(certBytes, signerCertBytes))
                    {
                        certDoesNotExist = true;
                    }
                }

                // When no certificate needs adding, the existing set object is reused as it is.
                DerSet allCerts = (DerSet)signedData.Certificates;

                if (!certDoesNotExist)
                {
                    Asn1Encodable[] aEnc = new Asn1Encodable[certs.Length + 1];
                    for (int i = 0; i < certs.Length; i++)
                    {
                        aEnc[i] = certs[i];
                    }
                    Asn1Object cert = Asn1Object.FromByteArray(signerCert.GetEncoded());
                    aEnc[aEnc.Length - 1] = cert;
                    allCerts = new DerSet(aEnc);
                }

                SignedData cmssigData = new SignedData(signedData.DigestAlgorithms, cinfo, allCerts,
                    signedData.CRLs, signerInfos);
                /* CMS Standardına göre imzalı bilginin ASN1 olarak dökümü aşağıdaki derlemedir */
                byte[] der = new ContentInfo(idSignedData, cmssigData).GetDerEncoded();
                return der;
            }
            catch (Exception e)
            {
                if (ImzaIslemNesnesi.writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }


        /// <summary>
        /// Builds a detached SignedData around a hash the caller supplies. Unlike
        /// formCMSSignedData, it neither hashes nor embeds any content. It runs the slot, login and
        /// verification checks itself, because ayrikImzaOlustur, hazirOzetImzala and
        /// dosyadanAyrikImzaOlustur call it without checks of their own.
        /// </summary>
        private byte[] formDetachedCMSSignedData(int slotIndeks, int sertifikaIndeks, byte[] veriOzeti)
        {
            try
            {                
                if (slotIndeks >= this.slotCount || this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || this.isSessionOpenOrLogin[slotIndeks] != ImzaIslemNesnesi.DURUM_KART_LOGIN_TAMAM)
                {
                    hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                else if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    hataDetayNo = ImzaIslemNesnesi.SERTIFIKA_GECERSIZ;
                    return null;
                }
                // A ContentInfo with null content is what makes the signature detached. Verifiers
                // must supply the data themselves and compare its hash with the messageDigest
                // attribute.
                ContentInfo cinfo = new ContentInfo(this.idData, null);
                X509Certificate signerCert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                SignerIdentifier signerId = new SignerIdentifier(new IssuerAndSerialNumber(signerCert.IssuerDN, signerCert.SerialNumber));                
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                DerSet signedAttributes = formSignedAttributes(veriOzeti, signerCert, this.icerikDosyaAdiBytes, false);

                byte[] signatureOutput = null;
                DerOctetString signature = null;
                AlgorithmIdentifier signAlgorithm = null;                

                // Signed attributes, değişken values'ını DER encoded komple hash'lemek gerekiyor
                String signerKeyAlgObjId = signerCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();                
                String signAlgoObjId = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, signerKeyAlgObjId);
                if(signAlgoObjId == null)
                {
                    if(ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }

                signAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(signAlgoObjId), DerNull.Instance);
                
                // A fresh digest object hashes the attributes, since no content hash is computed
                // in this method.
                byte[] tbsCntBytes = signedAttributes.GetDerEncoded();
                Org.BouncyCastle.Crypto.IDigest digest = getDigestObject(this.imzaOzetAlgoritmasi);
                digest.BlockUpdate(tbsCntBytes, 0, tbsCntBytes.Length);
                byte[] outputBytes = new byte[digest.GetDigestSize()];
                digest.DoFinal(outputBytes, 0);

                if (signerKeyAlgObjId.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
                {
                    signatureOutput = CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, outputBytes);
                    if (signatureOutput == null)
                    {
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("cms - so null");
                        }
                        this.hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                        return null;
                    }
                    signature = new DerOctetString(getECCFinalValue(signatureOutput));
                }
                else
                {
                    byte[] digestInfoBytes = new DigestInfo(digestAlgorithm, outputBytes).GetDerEncoded();
                    signatureOutput = CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, digestInfoBytes);
                    
                    signature = new DerOctetString(signatureOutput);
                }
                
                SignerInfo signerInfo = new SignerInfo(signerId, digestAlgorithm, signedAttributes, signAlgorithm, signature, null);
                DerSet signerInfos = new DerSet(signerInfo);
                DerSet digestAlgs = new DerSet(digestAlgorithm);
                byte[] certEncoded = signerCert.GetEncoded();
                DerSet certs = new DerSet(Asn1Object.FromByteArray(certEncoded));

                SignedData signedData = new SignedData(digestAlgs, cinfo, certs, null, signerInfos);
                byte[] der = new ContentInfo(idSignedData, signedData).GetDerEncoded();
                return der;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Assembles a detached SignedData from parts made outside the card: the signer certificate
        /// bytes, the content hash, an external signature and the signing time used earlier. The
        /// attributes are rebuilt with dateParam so they match what was signed. The signature bytes
        /// are stored unchanged, so an ECDSA signature must already be DER-encoded, since
        /// getECCFinalValue is not applied here.
        /// </summary>
        private byte[] formDetachedCMSSignedData(byte[] certBytes, byte[] veriOzeti, byte[] signatureOutput, DateTime dateParam, string debugPath)
        {
            try
            {
                ContentInfo cinfo = new ContentInfo(this.idData, null);

                X509CertificateParser parser = new X509CertificateParser();
                X509Certificate signerCert = parser.ReadCertificate(certBytes);

                SignerIdentifier signerId = new SignerIdentifier(new IssuerAndSerialNumber(signerCert.IssuerDN, signerCert.SerialNumber));                
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                DerSet signedAttributes = formSignedAttributes(veriOzeti, signerCert, this.icerikDosyaAdiBytes, false, dateParam);

                // The DER of the rebuilt attributes is written to debugPath before assembly. A
                // null or unwritable path throws, and the method then returns null.
                System.IO.File.WriteAllBytes(debugPath, signedAttributes.GetDerEncoded());

                // Signed attributes, değişken values'ını DER encoded komple hash'lemek gerekiyor
                String signerKeyAlgObjId = signerCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                String signAlgoObjId = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, signerKeyAlgObjId);
                if (signAlgoObjId == null)
                {
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }

                AlgorithmIdentifier signAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(signAlgoObjId), DerNull.Instance);
                DerOctetString signature = new DerOctetString(signatureOutput);

                SignerInfo signerInfo = new SignerInfo(signerId, digestAlgorithm, signedAttributes, signAlgorithm, signature, null);
                DerSet signerInfos = new DerSet(signerInfo);
                DerSet digestAlgs = new DerSet(digestAlgorithm);
                byte[] certEncoded = signerCert.GetEncoded();
                DerSet certs = new DerSet(Asn1Object.FromByteArray(certEncoded));

                SignedData signedData = new SignedData(digestAlgs, cinfo, certs, null, signerInfos);
                byte[] der = new ContentInfo(idSignedData, signedData).GetDerEncoded();
                return der;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// RSA form of the external flow's first step: returns the DER DigestInfo of the hash of
        /// the signed attributes, the bytes an external PKCS#1 v1.5 signer needs.
        /// hazirOzetHesaplaImzaylaBirlestir must later get the same dateParam, or the rebuilt
        /// attributes and their hash will differ.
        /// </summary>
        public byte[] createDigestInfo(byte[] certBytes, byte[] veriOzeti, DateTime dateParam, string debugPath)
        {
            try
            {
                ContentInfo cinfo = new ContentInfo(this.idData, null);

                X509CertificateParser parser = new X509CertificateParser();
                X509Certificate signerCert = parser.ReadCertificate(certBytes);

                SignerIdentifier signerId = new SignerIdentifier(new IssuerAndSerialNumber(signerCert.IssuerDN, signerCert.SerialNumber));
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                DerSet signedAttributes = formSignedAttributes(veriOzeti, signerCert, this.icerikDosyaAdiBytes, false, dateParam);                

                // Signed attributes, değişken values'ını DER encoded komple hash'lemek gerekiyor
                String signerKeyAlgObjId = signerCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                // The signature algorithm is looked up only to reject a digest and key pair that
                // has no mapping; its result is not used further here.
                String signAlgoObjId = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, signerKeyAlgObjId);
                if (signAlgoObjId == null)
                {
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                
                AlgorithmIdentifier signAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(signAlgoObjId), DerNull.Instance);

                byte[] tbsCntBytes = signedAttributes.GetDerEncoded();

                System.IO.File.WriteAllBytes(debugPath, signedAttributes.GetDerEncoded());
                
                Org.BouncyCastle.Crypto.IDigest digest = getDigestObject(this.imzaOzetAlgoritmasi);
                digest.BlockUpdate(tbsCntBytes, 0, tbsCntBytes.Length);
                byte[] outputBytes = new byte[digest.GetDigestSize()];
                digest.DoFinal(outputBytes, 0);

                /* content of digestinfo */
                byte[] digestInfoBytes = new DigestInfo(digestAlgorithm, outputBytes).GetDerEncoded();
                return digestInfoBytes;
                
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the DER signed attributes themselves, for an external signer that does its own
        /// hashing. As with createDigestInfo, the same dateParam and settings must reach
        /// hazirOzetHesaplaImzaylaBirlestir.
        /// </summary>
        public byte[] createSignatureInput(byte[] certBytes, byte[] veriOzeti, DateTime dateParam, string debugPath)
        {
            try
            {
                ContentInfo cinfo = new ContentInfo(this.idData, null);

                X509CertificateParser parser = new X509CertificateParser();
                X509Certificate signerCert = parser.ReadCertificate(certBytes);

                SignerIdentifier signerId = new SignerIdentifier(new IssuerAndSerialNumber(signerCert.IssuerDN, signerCert.SerialNumber));
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                DerSet signedAttributes = formSignedAttributes(veriOzeti, signerCert, this.icerikDosyaAdiBytes, false, dateParam);

                // Signed attributes, değişken values'ını DER encoded komple hash'lemek gerekiyor
                String signerKeyAlgObjId = signerCert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                String signAlgoObjId = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, signerKeyAlgObjId);
                if (signAlgoObjId == null)
                {
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    hataDetayNo = ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }

                AlgorithmIdentifier signAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(signAlgoObjId), DerNull.Instance);

                byte[] tbsCntBytes = signedAttributes.GetDerEncoded();

                System.IO.File.WriteAllBytes(debugPath, signedAttributes.GetDerEncoded());

                // The returned bytes and the bytes written to debugPath are two encodings of the
                // same set, so they are identical.
                return tbsCntBytes;

            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Builds the signed attributes in a fixed order: content-type (left out for a
        /// counter-signature), messageDigest, signing time, the ESS signing-certificate attribute,
        /// and a content identifier when a name is set. With SHA-256 and a name set this gives five
        /// attributes, with a 32-byte messageDigest value. Any exception returns null, which makes
        /// callers fail when they encode the set.
        /// </summary>
        private DerSet formSignedAttributes(byte[] messageDigestVal, X509Certificate signerCert, byte[] contentIdBytes, bool counterSignature)
        {
            try
            {
                ArrayList attrs = new ArrayList();
                // CMS forbids a content-type attribute in a counter-signature, which is why the
                // flag leaves it out.
                if (!counterSignature)
                {
                    /* Bu adım sadece parent (ana) CMS için var. Counter sign eklenirken bu atlanıyor */
                    DerObjectIdentifier contentTypeObj = new DerObjectIdentifier("1.2.840.113549.1.9.3");
                    DerSet contentTypeVal = new DerSet(idData);
                    Org.BouncyCastle.Asn1.Cms.Attribute contentType = new Org.BouncyCastle.Asn1.Cms.Attribute(contentTypeObj, contentTypeVal);
                    attrs.Add(contentType);
                }

                /* İçeriğe ait message digest */
                DerObjectIdentifier messageDigestObj = new DerObjectIdentifier("1.2.840.113549.1.9.4");
                DerOctetString messageDigest = new DerOctetString(messageDigestVal);
                DerSet messageDigestVal2 = new DerSet(messageDigest);
                Org.BouncyCastle.Asn1.Cms.Attribute messageDigestAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(messageDigestObj, messageDigestVal2);
                attrs.Add(messageDigestAttr);

                /* Signing time */
                DerObjectIdentifier signingtimeObj = new DerObjectIdentifier("1.2.840.113549.1.9.5");
                // Signing time is the current local time converted to UTC and encoded as UTCTime,
                // so it differs between calls. For that reason the external flow uses the
                // dateParam overload.
                DerUtcTime signingTime = new DerUtcTime(TimeZoneInfo.ConvertTimeToUtc(DateTime.Now, TimeZoneInfo.Local));
                DerSet signingtimeVal = new DerSet(signingTime);
                Org.BouncyCastle.Asn1.Cms.Attribute sigtimeAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(signingtimeObj, signingtimeVal);
                attrs.Add(sigtimeAttr);

                /* idaa-signingCertificateV2 */
                /* Asn1 idaa-signingCertificateV2 ::= SEQUENCE { 
                 *                                     certs        SEQUENCE OF ESSCertIDv2,
                 *                                     policies     SEQUENCE OF PolicyInformation OPTIONAL }
                 */
                Org.BouncyCastle.Asn1.Cms.Attribute scvAttr = null;
                // SHA-1 uses the version 1 signing-certificate attribute, whose EssCertID has no
                // algorithm field. Every other digest uses the version 2 attribute, which names
                // the hash algorithm next to the certificate hash.
                if (this.imzaOzetAlgoritmasi.Equals(ImzaIslemNesnesi.SHA_1))
                {
                    /* sha-1 id-aa-signingCertificate */
                    /* Asn1 EssCertID ::= SEQUENCE {
                     *                      certHash                 Hash(SHA-1),
                     *                      issuerSerial             IssuerSerial OPTIONAL 
                     * Asn1 PolicyInformation ::= SEQUENCE {
                     *                              policyIdentifier   CertPolicyId,
                     *                              policyQualifiers   SEQUENCE SIZE (1..MAX) OF PolicyQualifierInfo OPTIONAL }
                     * Asn1 IssuerSerial ::= SEQUENCE {
                     *                          issuer         GeneralNames,
                     *                          serialNumber   CertificateSerialNumber }
                     * Asn1 GeneralNames ::= SEQUENCE SIZE (1..MAX) OF GeneralName
                     * Asn1 GeneralName ::= CHOICE {
                     *                        otherName                       [0]     OtherName, (not supported by bouncy castle)
                     *                        rfc822Name                      [1]     IA5String, (not supported by bouncy castle)
                     *                        dNSName                         [2]     IA5String, (not supported by bouncy castle)
                     *                        x400Address                     [3]     ORAddress, (not supported by bouncy castle)
                     *                        directoryName                   [4]     Name,
                     *                        ediPartyName                    [5]     EDIPartyName, (not supported by bouncy castle)
                     *                        uniformResourceIdentifier       [6]     IA5String, (not supported by bouncy castle)
                     *                        iPAddress                       [7]     OCTET STRING, (not supported by bouncy castle)
                     *                        registeredID                    [8]     OBJECT IDENTIFIER } (not supported by bouncy castle)
                     * Asn1 CertificateSerialNumber ::= INTEGER }
                     */

                    DerObjectIdentifier scvID = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.12");
                    // The certificate hash covers the full DER certificate and uses the signing
                    // digest, so the attribute binds this exact certificate.
                    Org.BouncyCastle.Crypto.IDigest digest = getDigestObject(this.imzaOzetAlgoritmasi);
                    byte[] certBytes = signerCert.GetEncoded();
                    digest.BlockUpdate(certBytes, 0, certBytes.Length);
                    byte[] output = new byte[digest.GetDigestSize()];
                    digest.DoFinal(output, 0);


                    /* Second element of SigningCertificate is IssuerSerial object which is made of: */
                    /* GeneralNames */
                    GeneralName name = new GeneralName(signerCert.IssuerDN);
                    // IssuerSerial names the issuer as a directoryName GeneralName plus the serial
                    // number, so the attribute also identifies the certificate by issuer and
                    // serial.
                    GeneralNames generalNames = new GeneralNames(name);
                    /* CertificateSerialNumber */
                    DerInteger serialNumber = new DerInteger(signerCert.SerialNumber);
                    IssuerSerial issuerSerial = new IssuerSerial(generalNames, serialNumber);

                    /* Finally SigningCertificate is constructed from EssCertID 
                     * and IssuerSerial objects which is not mandatory */
                    Org.BouncyCastle.Asn1.Ess.SigningCertificate signingCertificate = new Org.BouncyCastle.Asn1.Ess.SigningCertificate(new Org.BouncyCastle.Asn1.Ess.EssCertID(output, issuerSerial));

                    /* ---id-aa-signingCertificate object (sha1)------*/
                    DerSet setSigningCertificateSHA1 = new DerSet(signingCertificate);

                    scvAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(scvID, setSigningCertificateSHA1);
                }
                else
                {
                    /* sha 224-256-384-512 id-aa-signingCertificateV2 */
                    /* Asn1 SigningCertificateV2  ::=  SEQUENCE {
                     *                                   certs        SEQUENCE OF ESSCertIDv2,
                     *                                   policies     SEQUENCE OF PolicyInformation OPTIONAL }
                     * Asn1 ESSCertIDv2 ::= SEQUENCE {
                     *                        hashAlgorithm           AlgorithmIdentifier DEFAULT {algorithm id-sha256},
                     *                        certHash                Hash,
                     *                        issuerSerial            IssuerSerial OPTIONAL }
                     * Asn1 Hash ::= OCTET STRING
                     * Asn1 PolicyInformation ::= SEQUENCE {
                     *                              policyIdentifier   CertPolicyId,
                     *                              policyQualifiers   SEQUENCE SIZE (1..MAX) OF PolicyQualifierInfo OPTIONAL }
                     * Asn1 IssuerSerial ::= SEQUENCE {
                     *                          issuer         GeneralNames,
                     *                          serialNumber   CertificateSerialNumber }
                     * Asn1 GeneralNames ::= SEQUENCE SIZE (1..MAX) OF GeneralName
                     * Asn1 GeneralName ::= CHOICE {
                     *                        otherName                       [0]     OtherName, (not supported by bouncy castle)
                     *                        rfc822Name                      [1]     IA5String, (not supported by bouncy castle)
                     *                        dNSName                         [2]     IA5String, (not supported by bouncy castle)
                     *                        x400Address                     [3]     ORAddress, (not supported by bouncy castle)
                     *                        directoryName                   [4]     Name,
                     *                        ediPartyName                    [5]     EDIPartyName, (not supported by bouncy castle)
                     *                        uniformResourceIdentifier       [6]     IA5String, (not supported by bouncy castle)
                     *                        iPAddress                       [7]     OCTET STRING, (not supported by bouncy castle)
                     *                        registeredID                    [8]     OBJECT IDENTIFIER } (not supported by bouncy castle)
                     * Asn1 CertificateSerialNumber ::= INTEGER }
                     */

                    /* attribute id of SigningCertificateV2 */
                    DerObjectIdentifier scvID = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.47");

                    /* Hash algorithm used */
                    AlgorithmIdentifier scCertAlgoId = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi));
                    // The hash algorithm is written without parameters, and the certificate is
                    // hashed with the same digest as the signature; for SHA-384 the hash is 48
                    // bytes.
                    Org.BouncyCastle.Crypto.IDigest digest = getDigestObject(this.imzaOzetAlgoritmasi);
                    byte[] certBytes = signerCert.GetEncoded();
                    digest.BlockUpdate(certBytes, 0, certBytes.Length);
                    byte[] hashedCert = new byte[digest.GetDigestSize()];
                    digest.DoFinal(hashedCert, 0);

                    /* Second element of SigningCertificate is IssuerSerial object which is made of: */
                    /* GeneralNames */
                    GeneralName name = new GeneralName(signerCert.IssuerDN);
                    GeneralNames generalNames = new GeneralNames(name);
                    /* CertificateSerialNumber */
                    DerInteger serialNumber = new DerInteger(signerCert.SerialNumber);
                    IssuerSerial issuerSerial = new IssuerSerial(generalNames, serialNumber);

                    /* EssCertIDv2 construction */
                    Org.BouncyCastle.Asn1.Ess.EssCertIDv2 essCertIdv2 = new Org.BouncyCastle.Asn1.Ess.EssCertIDv2(scCertAlgoId, hashedCert, issuerSerial);
                    /* Finally SigningCertificate is constructed from EssCertIDv2 objects and IssuerSerial (is not mandatory) */
                    Org.BouncyCastle.Asn1.Ess.SigningCertificateV2 signingCertificateV2 = new Org.BouncyCastle.Asn1.Ess.SigningCertificateV2(new Org.BouncyCastle.Asn1.Ess.EssCertIDv2[] { essCertIdv2 });

                    /*------- ıd-aa-signingCertificateV2 object (sha224-256-384-512)----- */
                    DerSet setSigningCertificateV2 = new DerSet(signingCertificateV2);
                    scvAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(scvID, setSigningCertificateV2);
                }

                /* add scv to signed attributes*/
                attrs.Add(scvAttr);

                /* Content Identifier */
                Org.BouncyCastle.Asn1.Cms.Attribute contentId = null;
                // The identifier attribute is added only when icerikDosyaAdiBelirle has set bytes;
                // otherwise the set has one entry fewer.
                if (contentIdBytes != null)
                {
                    DerObjectIdentifier contentIdentifierObj = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.7");
                    DerOctetString contentIdOctetStr = new DerOctetString(contentIdBytes);
                    DerSet contentIdValue = new DerSet(contentIdOctetStr);
                    contentId = new Org.BouncyCastle.Asn1.Cms.Attribute(contentIdentifierObj, contentIdValue);
                    attrs.Add(contentId);
                }

                // The ArrayList is copied into an Asn1Encodable array because that is what the
                // DerSet constructor takes.
                Asn1Encodable[] attrsArray = new Asn1Encodable[attrs.Count];
                for (int i = 0; i < attrs.Count; i++)
                    attrsArray[i] = (Asn1Encodable)attrs[i];

                DerSet signedAttributes = new DerSet(attrsArray);
                return signedAttributes;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Same attributes as the overload above, except that the signing time comes from dateParam
        /// instead of the clock. Repeated calls with the same inputs therefore give byte-identical
        /// attributes. That is what lets createSignatureInput, createDigestInfo and
        /// hazirOzetHesaplaImzaylaBirlestir agree on what was signed.
        /// </summary>
        private DerSet formSignedAttributes(byte[] messageDigestVal, X509Certificate signerCert, byte[] contentIdBytes, bool counterSignature, DateTime dateParam)
        {
            try
            {
                ArrayList attrs = new ArrayList();
                if (!counterSignature)
                {
                    /* Bu adım sadece parent (ana) CMS için var. Counter sign eklenirken bu atlanıyor */
                    DerObjectIdentifier contentTypeObj = new DerObjectIdentifier("1.2.840.113549.1.9.3");
                    DerSet contentTypeVal = new DerSet(idData);
                    Org.BouncyCastle.Asn1.Cms.Attribute contentType = new Org.BouncyCastle.Asn1.Cms.Attribute(contentTypeObj, contentTypeVal);
                    attrs.Add(contentType);
                }

                /* İçeriğe ait message digest */
                DerObjectIdentifier messageDigestObj = new DerObjectIdentifier("1.2.840.113549.1.9.4");
                DerOctetString messageDigest = new DerOctetString(messageDigestVal);
                DerSet messageDigestVal2 = new DerSet(messageDigest);
                Org.BouncyCastle.Asn1.Cms.Attribute messageDigestAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(messageDigestObj, messageDigestVal2);
                attrs.Add(messageDigestAttr);

                /* Signing time */
                DerObjectIdentifier signingtimeObj = new DerObjectIdentifier("1.2.840.113549.1.9.5");
                // dateParam is read as local time and converted to UTC before encoding.
                DerUtcTime signingTime = new DerUtcTime(TimeZoneInfo.ConvertTimeToUtc(dateParam, TimeZoneInfo.Local));
                DerSet signingtimeVal = new DerSet(signingTime);
                Org.BouncyCastle.Asn1.Cms.Attribute sigtimeAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(signingtimeObj, signingtimeVal);
                attrs.Add(sigtimeAttr);

                /* idaa-signingCertificateV2 */
                /* Asn1 idaa-signingCertificateV2 ::= SEQUENCE { 
                 *                                     certs        SEQUENCE OF ESSCertIDv2,
                 *                                     policies     SEQUENCE OF PolicyInformation OPTIONAL }
                 */
                Org.BouncyCastle.Asn1.Cms.Attribute scvAttr = null;
                if (this.imzaOzetAlgoritmasi.Equals(ImzaIslemNesnesi.SHA_1))
                {
                    /* sha-1 id-aa-signingCertificate */
                    /* Asn1 EssCertID ::= SEQUENCE {
                     *                      certHash                 Hash(SHA-1),
                     *                      issuerSerial             IssuerSerial OPTIONAL 
                     * Asn1 PolicyInformation ::= SEQUENCE {
                     *                              policyIdentifier   CertPolicyId,
                     *                              policyQualifiers   SEQUENCE SIZE (1..MAX) OF PolicyQualifierInfo OPTIONAL }
                     * Asn1 IssuerSerial ::= SEQUENCE {
                     *                          issuer         GeneralNames,
                     *                          serialNumber   CertificateSerialNumber }
                     * Asn1 GeneralNames ::= SEQUENCE SIZE (1..MAX) OF GeneralName
                     * Asn1 GeneralName ::= CHOICE {
                     *                        otherName                       [0]     OtherName, (not supported by bouncy castle)
                     *                        rfc822Name                      [1]     IA5String, (not supported by bouncy castle)
                     *                        dNSName                         [2]     IA5String, (not supported by bouncy castle)
                     *                        x400Address                     [3]     ORAddress, (not supported by bouncy castle)
                     *                        directoryName                   [4]     Name,
                     *                        ediPartyName                    [5]     EDIPartyName, (not supported by bouncy castle)
                     *                        uniformResourceIdentifier       [6]     IA5String, (not supported by bouncy castle)
                     *                        iPAddress                       [7]     OCTET STRING, (not supported by bouncy castle)
                     *                        registeredID                    [8]     OBJECT IDENTIFIER } (not supported by bouncy castle)
                     * Asn1 CertificateSerialNumber ::= INTEGER }
                     */

                    DerObjectIdentifier scvID = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.12");
                    Org.BouncyCastle.Crypto.IDigest digest = getDigestObject(this.imzaOzetAlgoritmasi);
                    byte[] certBytes = signerCert.GetEncoded();
                    digest.BlockUpdate(certBytes, 0, certBytes.Length);
                    byte[] output = new byte[digest.GetDigestSize()];
                    digest.DoFinal(output, 0);


                    /* Second element of SigningCertificate is IssuerSerial object which is made of: */
                    /* GeneralNames */
                    GeneralName name = new GeneralName(signerCert.IssuerDN);
                    GeneralNames generalNames = new GeneralNames(name);
                    /* CertificateSerialNumber */
                    DerInteger serialNumber = new DerInteger(signerCert.SerialNumber);
                    IssuerSerial issuerSerial = new IssuerSerial(generalNames, serialNumber);

                    /* Finally SigningCertificate is constructed from EssCertID 
                     * and IssuerSerial objects which is not mandatory */
                    Org.BouncyCastle.Asn1.Ess.SigningCertificate signingCertificate = new Org.BouncyCastle.Asn1.Ess.SigningCertificate(new Org.BouncyCastle.Asn1.Ess.EssCertID(output, issuerSerial));

                    /* ---id-aa-signingCertificate object (sha1)------*/
                    DerSet setSigningCertificateSHA1 = new DerSet(signingCertificate);

                    scvAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(scvID, setSigningCertificateSHA1);
                }
                else
                {
                    /* sha 224-256-384-512 id-aa-signingCertificateV2 */
                    /* Asn1 SigningCertificateV2  ::=  SEQUENCE {
                     *                                   certs        SEQUENCE OF ESSCertIDv2,
                     *                                   policies     SEQUENCE OF PolicyInformation OPTIONAL }
                     * Asn1 ESSCertIDv2 ::= SEQUENCE {
                     *                        hashAlgorithm           AlgorithmIdentifier DEFAULT {algorithm id-sha256},
                     *                        certHash                Hash,
                     *                        issuerSerial            IssuerSerial OPTIONAL }
                     * Asn1 Hash ::= OCTET STRING
                     * Asn1 PolicyInformation ::= SEQUENCE {
                     *                              policyIdentifier   CertPolicyId,
                     *                              policyQualifiers   SEQUENCE SIZE (1..MAX) OF PolicyQualifierInfo OPTIONAL }
                     * Asn1 IssuerSerial ::= SEQUENCE {
                     *                          issuer         GeneralNames,
                     *                          serialNumber   CertificateSerialNumber }
                     * Asn1 GeneralNames ::= SEQUENCE SIZE (1..MAX) OF GeneralName
                     * Asn1 GeneralName ::= CHOICE {
                     *                        otherName                       [0]     OtherName, (not supported by bouncy castle)
                     *                        rfc822Name                      [1]     IA5String, (not supported by bouncy castle)
                     *                        dNSName                         [2]     IA5String, (not supported by bouncy castle)
                     *                        x400Address                     [3]     ORAddress, (not supported by bouncy castle)
                     *                        directoryName                   [4]     Name,
                     *                        ediPartyName                    [5]     EDIPartyName, (not supported by bouncy castle)
                     *                        uniformResourceIdentifier       [6]     IA5String, (not supported by bouncy castle)
                     *                        iPAddress                       [7]     OCTET STRING, (not supported by bouncy castle)
                     *                        registeredID                    [8]     OBJECT IDENTIFIER } (not supported by bouncy castle)
                     * Asn1 CertificateSerialNumber ::= INTEGER }
                     */

                    /* attribute id of SigningCertificateV2 */
                    DerObjectIdentifier scvID = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.47");

                    /* Hash algorithm used */
                    AlgorithmIdentifier scCertAlgoId = new AlgorithmIdentifier(new DerObjectIdentifier(this.imzaOzetAlgoritmasi));
                    Org.BouncyCastle.Crypto.IDigest digest = getDigestObject(this.imzaOzetAlgoritmasi);
                    byte[] certBytes = signerCert.GetEncoded();
                    digest.BlockUpdate(certBytes, 0, certBytes.Length);
                    byte[] hashedCert = new byte[digest.GetDigestSize()];
                    digest.DoFinal(hashedCert, 0);

                    /* Second element of SigningCertificate is IssuerSerial object which is made of: */
                    /* GeneralNames */
                    GeneralName name = new GeneralName(signerCert.IssuerDN);
                    GeneralNames generalNames = new GeneralNames(name);
                    /* CertificateSerialNumber */
                    DerInteger serialNumber = new DerInteger(signerCert.SerialNumber);
                    IssuerSerial issuerSerial = new IssuerSerial(generalNames, serialNumber);

                    /* EssCertIDv2 construction */
                    Org.BouncyCastle.Asn1.Ess.EssCertIDv2 essCertIdv2 = new Org.BouncyCastle.Asn1.Ess.EssCertIDv2(scCertAlgoId, hashedCert, issuerSerial);
                    /* Finally SigningCertificate is constructed from EssCertIDv2 objects and IssuerSerial (is not mandatory) */
                    Org.BouncyCastle.Asn1.Ess.SigningCertificateV2 signingCertificateV2 = new Org.BouncyCastle.Asn1.Ess.SigningCertificateV2(new Org.BouncyCastle.Asn1.Ess.EssCertIDv2[] { essCertIdv2 });

                    /*------- ıd-aa-signingCertificateV2 object (sha224-256-384-512)----- */
                    DerSet setSigningCertificateV2 = new DerSet(signingCertificateV2);
                    scvAttr = new Org.BouncyCastle.Asn1.Cms.Attribute(scvID, setSigningCertificateV2);
                }

                /* add scv to signed attributes*/
                attrs.Add(scvAttr);

                /* Content Identifier */
                Org.BouncyCastle.Asn1.Cms.Attribute contentId = null;
                if (contentIdBytes != null)
                {
                    DerObjectIdentifier contentIdentifierObj = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.7");
                    DerOctetString contentIdOctetStr = new DerOctetString(contentIdBytes);
                    DerSet contentIdValue = new DerSet(contentIdOctetStr);
                    contentId = new Org.BouncyCastle.Asn1.Cms.Attribute(contentIdentifierObj, contentIdValue);
                    attrs.Add(contentId);
                }

                Asn1Encodable[] attrsArray = new Asn1Encodable[attrs.Count];
                for (int i = 0; i < attrs.Count; i++)
                    attrsArray[i] = (Asn1Encodable)attrs[i];

                DerSet signedAttributes = new DerSet(attrsArray);
                return signedAttributes;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

#endregion 

#region Counter Signature Encode ve Decode Metotları

        /// <summary>
        /// Walks a chain of nested counter-signatures on the first signer. It returns DER
        /// SignedData objects with their counter-signatures removed, deepest level first and the
        /// top document's signer last. Example: signer S0, countersigned by C1, itself
        /// countersigned by C2, gives [C1 as a SignedData over S0's signature, S0's SignedData]; C2
        /// ends the walk and is not listed. Any failing level returns null.
        /// </summary>
        private ArrayList getOlderSignaturesList(byte[] cinfoBytes)
        {
            try
            {
                /* bu metot bir parent Cms karşılığı için en son tüm counter signature'lardan imza attı hazır bekliyor ise geriye çünkü sırayla imzalar parent imzayla başlayıp parent'la bitiyor */

                ArrayList list = new ArrayList();

                CmsSignedData signedData = new CmsSignedData(cinfoBytes);
                Org.BouncyCastle.Cms.SignerInformationStore signerInfoStore = signedData.GetSignerInfos();
                // A SignedData with no signers has nothing to walk, so the empty list is returned.
                if (signerInfoStore.Count == 0)
                {
                    /* if there is no signature on ecms signed data, then there is no need to check
                     * for a counter signature */
                    return list;
                }
                // Only the first signer is followed; any parallel signers after it are not walked.
                ArrayList si = (ArrayList)signerInfoStore.GetSigners();
                SignerInfo sinfo = ((Org.BouncyCastle.Cms.SignerInformation)si[0]).ToSignerInfo();
                // Counter-signatures live in the signer's unsigned attributes, so an absent or
                // empty set ends the walk with an empty list.
                if (sinfo.UnauthenticatedAttributes == null || sinfo.UnauthenticatedAttributes.Count == 0)
                {
                    /* if no attribute exists in unauthenticated attributes, then
                     * there cannot be a counter signature there, so that
                     * we return the empty list */
                    return list;
                }

                /* if there exists a counter signature, get it and run this method
                 * with the counter signature as a new cms contentinfo. And do
                 * this loop until there is no counter signatures left */
                SignerInfo cosi = getCounterSignatureIfExists(sinfo);
                // A null from getCounterSignatureIfExists also ends the walk here.
                if (cosi == null)
                {
                    return list;
                }
                // The counter-signature is repacked as a standalone SignedData whose content is
                // the parent's signature value, which is the data a CMS counter-signature signs.
                // The same parsing can then recurse into it.
                byte[] grandParentContentInfoBytes = putCounterSigInSeparateContentInfo(
                        cosi,
                        sinfo.EncryptedDigest.GetOctets(),
                        signedData.GetCertificates("COLLECTION"));
                // A null from a deeper level is passed straight up, so a partial list is never
                // returned.
                list = getOlderSignaturesList(grandParentContentInfoBytes);
                if (list == null)
                {
                    return null;
                }
                /* 
                 * Bir onçeki signatureları list dizisi atıyor. Ondan sonra bir üste çıkmadan önce önce yani
                 * Eski imzamızı da buna eklememiz gerekli içindeki counter signature'ı kaldırarak onu da
                 * ekliyoruz böylelce en son parent'ın imzası en başta geliyor.
                 */
                SignerInfo newsi = removeCounterSignatureIfExists(sinfo);
                // This level's signer, without its counter-signature, is put back into its own
                // SignedData and appended after the deeper levels, so the top document comes last.
                byte[] updatedValueBytes = updateSignerInfoInCmsSignedData(
                        signedData.ContentInfo, newsi).GetDerEncoded();
                list.Add(updatedValueBytes);
                return list;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }

                return null;
            }
        }

        /// <summary>
        /// Counts nested counter-signatures along the first signer: 0 when there are none,
        /// otherwise 1 plus the count one level down. Example: S0, C1, C2 gives 2. A failure
        /// returns -1000, and each level above a failure adds 1, giving -999 for a failure one
        /// level down. Any negative result therefore means failure.
        /// </summary>
        private int countCounterSignatures(byte[] cinfoBytes)
        {
            try
            {
                CmsSignedData signedData = new CmsSignedData(cinfoBytes);
                Org.BouncyCastle.Cms.SignerInformationStore signerInfoStore = signedData.GetSignerInfos();
                if (signerInfoStore.Count == 0)
                {
                    /* if there is no signature on ecms signed data, then there is no need to check
                     * for a counter signature */
                    return 0;
                }
                ArrayList si = (ArrayList)signerInfoStore.GetSigners();
                SignerInfo sinfo = ((Org.BouncyCastle.Cms.SignerInformation)si[0]).ToSignerInfo();
                if (sinfo.UnauthenticatedAttributes == null || sinfo.UnauthenticatedAttributes.Count == 0)
                {
                    /* if no attribute exists in unauthenticated attributes, then
                     * there cannot be a counter signature there, so that
                     * we return 0 */
                    return 0;
                }
                int counterSigs = 0;
                /* if there exists a counter signature, get it and run this method
                 * with the counter signature as a new cms contentinfo. And do
                 * this loop until there is no counter signatures left */
                SignerInfo cosi = getCounterSignatureIfExists(sinfo);
                if (cosi != null)
                {
                    byte[] cinfoOfCosi = putCounterSigInSeparateContentInfo(
                        cosi,
                        sinfo.EncryptedDigest.GetOctets(),
                        signedData.GetCertificates("COLLECTION"));
                    counterSigs = 1 + countCounterSignatures(cinfoOfCosi);
                }
                return counterSigs;
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return -1000;
            }
        }

        /// <summary>
        /// Packs one counter-signature SignerInfo into a full SignedData. The digest set comes from
        /// the counter-signer's algorithm, the encapsulated content is the parent's signature bytes
        /// under id-data, and the certificates are every one in the parent's store. The result
        /// parses with CmsSignedData, so the counter-signature can be handled like an ordinary
        /// signature.
        /// </summary>
        private byte[] putCounterSigInSeparateContentInfo(SignerInfo counterSinfo,
            byte[] parentSigValBytes, Org.BouncyCastle.X509.Store.IX509Store certStore)
        {
            try
            {
                DerSet digestAlgorithms =
                    new DerSet(counterSinfo.DigestAlgorithm);

                /* use data as oid since RFC 2630 defines only 'data' as outer einvelope */
                DerOctetString parentSigVal = new DerOctetString(parentSigValBytes);
                ContentInfo cinfoOfCosi = new ContentInfo(idData, parentSigVal);

                /* all certificates used to sign the cms object can be used. */
                System.Collections.ICollection bouncyIteratorForCerts = certStore.GetMatches(new Org.BouncyCastle.X509.Store.X509CertStoreSelector());
                System.Collections.IEnumerator enumerForCerts = bouncyIteratorForCerts.GetEnumerator();
                // The array is sized from the collection count and filled by walking its
                // enumerator, so both cover the same certificates.
                Asn1Encodable[] enumerArray = new Asn1Encodable[bouncyIteratorForCerts.Count];
                int i = 0;
                while (enumerForCerts.MoveNext())
                {
                    /* Attach all certificates found in the user's original CMS object */
                    Asn1Object cert = Asn1Object.FromByteArray(((X509Certificate)enumerForCerts.Current).GetEncoded());
                    enumerArray[i] = cert;
                    i++;
                }

                DerSet certs = new DerSet(enumerArray);

                // The signer set holds only the counter-signer, so the wrapper has exactly one
                // SignerInfo.
                DerSet signerInfos = new DerSet(new Asn1Encodable[] { counterSinfo });

                /* Create SignedData structure for CMS */
                SignedData sigData = new SignedData(digestAlgorithms, cinfoOfCosi, certs,
                    null, signerInfos);

                return new ContentInfo(
                        this.idSignedData, sigData).GetDerEncoded();
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilds a SignedData whose signer set is replaced by the single given SignerInfo.
        /// Digest algorithms, encapsulated content, certificates and CRLs are copied; any other
        /// signers in the input are dropped.
        /// </summary>
        private ContentInfo updateSignerInfoInCmsSignedData(ContentInfo cinfo, SignerInfo updatedSignerInfo)
        {
            try
            {
                DerSet signerInfos =
                    new DerSet(new Asn1EncodableVector(new Asn1Encodable[] { updatedSignerInfo }));

                Org.BouncyCastle.Asn1.Cms.SignedData signedData =
                    Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance((
                    new Asn1InputStream(cinfo.Content.GetDerEncoded())).ReadObject());

                SignedData counterSigSignedData = new SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
                    signedData.Certificates, signedData.CRLs, signerInfos);
                return new ContentInfo(cinfo.ContentType, counterSigSignedData);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;
            }
        }
#endregion

#region Diğer Metotlar

        /// <summary>
        /// Maps a digest OID to a new BouncyCastle digest object, so callers never share digest
        /// state. An unknown OID returns null; the caller's next BlockUpdate then throws, and its
        /// catch reports failure.
        /// </summary>
        private Org.BouncyCastle.Crypto.IDigest getDigestObject(String algorithmOid)
        {
            try
            {
                if (algorithmOid.Equals(ImzaIslemNesnesi.SHA_1))
                {
                    return new Sha1Digest();
                }
                else if (algorithmOid.Equals(ImzaIslemNesnesi.SHA_224))
                {
                    return new Sha224Digest();
                }
                else if (algorithmOid.Equals(ImzaIslemNesnesi.SHA_256))
                {
                    return new Sha256Digest();
                }
                else if (algorithmOid.Equals(ImzaIslemNesnesi.SHA_384))
                {
                    return new Sha384Digest();
                }
                else if (algorithmOid.Equals(ImzaIslemNesnesi.SHA_512))
                {
                    return new Sha512Digest();
                }
                else if (algorithmOid.Equals(ImzaIslemNesnesi.WHIRLPOOL))
                {
                    return new WhirlpoolDigest();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return null;            
            }
            

            
        }
        /// <summary>
        /// Finds a certificate's direct issuer in a list in two steps. It keeps entries whose
        /// subject name equals the certificate's issuer name, then returns the first whose public
        /// key verifies the signature. It returns null when no name matches or no key verifies.
        /// </summary>
        private X509Certificate findDirectIssuer(X509Certificate tbvcert, System.Collections.ArrayList kokler)
        {
            System.Collections.ArrayList issuers = new System.Collections.ArrayList();

            int i;
            for (i = 0; i < kokler.Count; i++)
            {
                if (tbvcert.IssuerDN.Equivalent(((Org.BouncyCastle.X509.X509Certificate)kokler[i]).SubjectDN))
                {
                    issuers.Add(kokler[i]);
                }
            }
            if (issuers.Count == 0)
            {
                return null;
            }

            for (i = 0; i < issuers.Count; i++)
            {
                try
                {
                    tbvcert.Verify(((Org.BouncyCastle.X509.X509Certificate)issuers[i]).GetPublicKey());
                    X509Certificate certOfIssuer = (Org.BouncyCastle.X509.X509Certificate)issuers[i];
                    return certOfIssuer;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return null;
        }


        /// <summary>
        /// Download wrapper with an all-or-nothing effect. Certificates fetched along the way
        /// collect in a scratch list and join the store only when the chain reaches a store
        /// certificate; any failure discards them all.
        /// </summary>
        private bool downloadSubRootChainIfNotInStore(X509Certificate toBeVerifiedCert)
        {
            /* downloaded sub roots are kept aside and only added to the store
             * once the chain reaches a certificate that is already in the store */
            ArrayList indirilenler = new ArrayList();
            if (!downloadSubRootChainIfNotInStore(toBeVerifiedCert, indirilenler))
            {
                return false;
            }
            this.eshsSertifikalari.AddRange(indirilenler);
            return true;
        }

        /// <summary>
        /// Recursive step. It returns true when the store already holds the issuer. Otherwise it
        /// fetches the issuer from the address in the certificate, checks it, collects it and
        /// repeats with it as the new subject. Example: card certificate, sub-CA not in the store,
        /// root in the store: the first call downloads the sub-CA, the second finds the root, and
        /// the sub-CA is collected.
        /// </summary>
        private bool downloadSubRootChainIfNotInStore(X509Certificate toBeVerifiedCert, ArrayList indirilenler)
        {
            try
            {
                // The store is checked before the scratch list, so a certificate whose issuer is
                // already stored never triggers a download.
                X509Certificate issuer = findDirectIssuer(toBeVerifiedCert, this.eshsSertifikalari);
                if (issuer != null)
                {
                    /* root store already contains the issuer cert of signer certificate */
                    return true;
                }
                else
                {
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("Direct issuer not in store");
                    }
                    // If the issuer is already among this walk's downloads, the addresses form a
                    // loop, so the walk ends with false instead of recursing without end.
                    if (findDirectIssuer(toBeVerifiedCert, indirilenler) != null)
                    {
                        /* issuer addresses loop back to an already downloaded certificate */
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("Issuer chain loops without reaching store");
                        }
                        return false;
                    }
                    /* service provider's root store do NOT contain the issuer certficate, we must download it */
                    SertifikaBilgiNesnesi issuedCertInfo = new SertifikaBilgiNesnesi(toBeVerifiedCert.GetEncoded());
                    // The issuer address is read from the certificate itself through
                    // SertifikaBilgiNesnesi; without an address the chain cannot be extended.
                    string issuerCertAddress = issuedCertInfo.sertifikayiImzalayanESHSSertifikasiAdresiniAl();
                    if (issuerCertAddress == null)
                    {
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("Issuer cert address null");
                        }
                        return false; //issuer address even do not exist inside downloaded certificate (it is wrong or there is no such feature)
                    }
                    else
                    {
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("Issuer cert address = " + issuerCertAddress);
                        }
                    }
                    
                    // The fetch is a blocking WebClient download. Network errors and unparsable
                    // bytes throw and end in the catch with false.
                    var download = new System.Net.WebClient();
                    byte[] issuerCertBytes = download.DownloadData(issuerCertAddress);
                    X509Certificate issuerCert = new X509CertificateParser().ReadCertificate(issuerCertBytes);

                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("Downloaded : " + issuerCert.SubjectDN.ToString());
                    }
                   
                    // A downloaded certificate is kept only if its subject matches the issuer name
                    // and its key verifies the certificate below it.
                    if (toBeVerifiedCert.IssuerDN.Equivalent(issuerCert.SubjectDN))
                    {
                        try
                        {
                            toBeVerifiedCert.Verify(issuerCert.GetPublicKey());
                        }
                        catch (Exception)
                        {
                            //issuer public key can not verify the client certificate --> smth wrong
                            if (ImzaIslemNesnesi.writeCons)
                            {
                                Console.WriteLine("tobeVerifiedCert can not be verified by downloaded issuer cert");
                            }
                            return false;
                        }
                    }
                    else
                    {
                        //downloaded issuer subject name is not matching with the client certificate issuer name
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("tobeVerifiedCert can not be verified by downloaded issuer cert");
                        }
                        return false;
                    }

                    /* a downloaded self signed certificate is not in the store, so the chain cannot reach the store */
                    if (issuerCert.SubjectDN.Equivalent(issuerCert.IssuerDN))
                    {
                        //this is a self signed cert which is not one of the loaded roots
                        if (ImzaIslemNesnesi.writeCons)
                        {
                            Console.WriteLine("downloaded self signed issuer cert is not in store");
                        }
                        return false;
                    }

                    //found issuer cert is not self signed, go downup
                    indirilenler.Add(issuerCert);
                    if (ImzaIslemNesnesi.writeCons)
                    {
                        Console.WriteLine("issuer cert downloaded");
                    }
                    // The recursion continues from the downloaded issuer; each level adds one
                    // certificate, and the loop check above stops repeats.
                    return downloadSubRootChainIfNotInStore(issuerCert, indirilenler);
                }
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                return false;
            }
        }

        /// <summary>
        /// Single-argument form: the key id defaults to WHIRLPOOLWithRSA, which selects the RSA
        /// table.
        /// </summary>
        protected internal static String mapHashObjectIdToSignatureAlgObjectId(String hashObjectId)
        {
            return ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(hashObjectId, ImzaIslemNesnesi.WHIRLPOOLWithRSA);

        }

        /// <summary>
        /// Picks the signature OID from a digest OID and a key algorithm id. The RSA table covers
        /// SHA-1, SHA-2 and Whirlpool; the ECC table covers SHA-1 and SHA-2 only. A null argument,
        /// an unknown key id or an unlisted digest gives null. Example: SHA_384 with
        /// ECC_ALGORITHM_ID gives SHA384withECDSA.
        /// </summary>
        public static String mapHashObjectIdToSignatureAlgObjectId(String hashObjectId, String keyAlgId)
        {
            if (hashObjectId == null || keyAlgId == null)
            {
                return null;
            }
            else if(keyAlgId.Equals(ImzaIslemNesnesi.WHIRLPOOLWithRSA))
            {
                if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_1))
                {
                    return ImzaIslemNesnesi.SHA1WithRSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_224))
                {
                    return ImzaIslemNesnesi.SHA224WithRSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_256))
                {
                    return ImzaIslemNesnesi.SHA256WithRSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_384))
                {
                    return ImzaIslemNesnesi.SHA384WithRSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_512))
                {
                    return ImzaIslemNesnesi.SHA512WithRSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.WHIRLPOOL))
                {
                    return ImzaIslemNesnesi.WHIRLPOOLWithRSA;
                }
                else
                {
                    return null;
                }
            }
            else if (keyAlgId.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
            {
                if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_1))
                {
                    return ImzaIslemNesnesi.SHA1withECDSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_224))
                {
                    return ImzaIslemNesnesi.SHA224withECDSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_256))
                {
                    return ImzaIslemNesnesi.SHA256withECDSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_384))
                {
                    return ImzaIslemNesnesi.SHA384withECDSA;
                }
                else if (hashObjectId.Equals(ImzaIslemNesnesi.SHA_512))
                {
                    return ImzaIslemNesnesi.SHA512withECDSA;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Compares element by element. Two null arrays count as unequal, since any null argument
        /// returns false.
        /// </summary>
        protected internal static bool areByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == null || b2 == null)
            {
                return false;
            }
            else if (b1.Length != b2.Length)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < b1.Length; i++)
                {
                    if (b1[i] != b2[i])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Version of the assembly that contains this code, formatted by Version.ToString.
        /// </summary>
        public String getAssemblyVersion()
        {
            System.Reflection.Assembly execAssm = System.Reflection.Assembly.GetExecutingAssembly();
            Version ver = execAssm.GetName().Version;
            return ver.ToString();
        }

        /// <summary>
        /// Turns the card's raw ECDSA output into the DER SEQUENCE { INTEGER r, INTEGER s } that
        /// CMS expects as the signature value. The input is taken as r followed by s, each filling
        /// exactly half the buffer. With an odd length the last byte is dropped, and leading zero
        /// bytes in r or s are dropped, as DER asks.
        /// </summary>
        public static byte[] getECCFinalValue(byte[] signatureOutput)
        {
            // Example with a 64-byte card result: r and s take 32 bytes each. If r starts 0x00
            // 0x7A, it shrinks to 31 bytes; if s starts 0x9C, it gains a zero byte and becomes 33.
            // The output is then 6 + 31 + 33 = 70 bytes, with 68 in the SEQUENCE length byte.
            byte[] r = new byte[signatureOutput.Length / 2];
            byte[] s = new byte[signatureOutput.Length / 2];

            Array.Copy(signatureOutput, 0, r, 0, r.Length);
            Array.Copy(signatureOutput, r.Length, s, 0, s.Length);
            // the card gives r and s at fixed length; a DER INTEGER has no leading zero bytes
            r = new BigInteger(1, r).ToByteArrayUnsigned();
            s = new BigInteger(1, s).ToByteArrayUnsigned();

            // a positive INTEGER needs a leading zero when its high bit is set
            if (r.Length > 0 && (r[0] & 0x80) != 0)
            {
                byte[] padded = new byte[r.Length + 1];
                Array.Copy(r, 0, padded, 1, r.Length);
                r = padded;
            }
            if (s.Length > 0 && (s[0] & 0x80) != 0)
            {
                byte[] padded = new byte[s.Length + 1];
                Array.Copy(s, 0, padded, 1, s.Length);
                s = padded;
            }

            // Six bytes cover the SEQUENCE tag and length plus a tag and a length for each
            // INTEGER, and every length is written as one byte.
            byte[] eccOutput = new byte[6 + r.Length + s.Length];
            eccOutput[0] = 0x30;                        // SEQUENCE tag asn1
            eccOutput[1] = (byte)(eccOutput.Length - 2);    // length of SEQUENCE (r, s, 2 tags + lengths)
            int offset = 2;
            eccOutput[offset++] = 0x02;                 // INTEGER tag asn1
            eccOutput[offset++] = (byte)r.Length;       // length of r
            Array.Copy(r, 0, eccOutput, offset, r.Length);
            offset += r.Length;
            eccOutput[offset++] = 0x02;                 // INTEGER tag asn1
            eccOutput[offset++] = (byte)s.Length;       // length of s
            Array.Copy(s, 0, eccOutput, offset, s.Length);

            return eccOutput;
        }
#endregion
    }
}

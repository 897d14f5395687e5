/*
 * Drives a card or HSM token through the CardLibraryW wrapper to read its certificates and verify
 * them against a locally loaded list of issuer certificates. It also queries revocation and builds
 * raw, attached, parallel and detached CMS signatures with BouncyCastle. Calls must come in order:
 * load the vendor library (status 1 to 2), open a session on a slot (slot state 0 to 3), log in (3
 * to 4), read the slot's certificates, then verify one. Verifying is the only step that sets a
 * certificate's status entry to 1, which signing requires. The last verification chain and the
 * error detail number are single per-instance values that each call overwrites.
 */
namespace BralaNix
{
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Digests;
    using Org.BouncyCastle.X509;
    using SmartcardLibraryWrapper;
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Reflection;

    public partial class HSMImzaIslemNesnesi
    {
        /// <summary>
        /// Overall state values. Only DURUM_INIT and DURUM_FIRMA_KUTUPHANESI_YUKLU are stored in
        /// status. The session and login values are stored per slot in isSessionOpenOrLogin, where
        /// 0 means no session.
        /// </summary>
        public const int DURUM_INIT = 1;
        public const int DURUM_FIRMA_KUTUPHANESI_YUKLU = 2;
        public const int DURUM_KART_OTURUMU_ACILDI = 3;
        public const int DURUM_KART_LOGIN_TAMAM = 4;
        /// <summary>
        /// Result codes returned by most public methods. A method returning
        /// ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL has put the wrapper's own code, or one of
        /// these constants, into hataDetayNo for hataDetayNumarasiAl.
        /// </summary>
        public const int ISLEM_TAMAM = 11;
        public const int ISLEM_YAPILIRKEN_HATA_OLUSTU = 12;
        public const int ISLEM_SIRASI_UYGUN_DEGIL = 13;
        public const int ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL = -2;
        public const int PIN_HATALI = 14;
        public const int PIN_BLOKE = 17;
        public const int PIN_GIRISI_KALAN_HAK_SAYISI_BILGISI_SAGLANMIYOR = -1;
        /// <summary>
        /// Returned by sertifikayiDogrula. SERTIFIKA_GECERSIZ is also written to hataDetayNo by the
        /// signing methods when the chosen certificate has not passed verification.
        /// </summary>
        public const int SERTIFIKA_GECERLI = 30;
        public const int SERTIFIKA_GECERSIZ = 31;
        public const int SERTIFIKA_GECERLILIK_BASLAMAMIS = 32;
        public const int SERTIFIKA_GECERLILIK_SONA_ERMIS = 33;
        /// <summary>
        /// Compared with the results of KontrolIslemleri.OCSPIslemleri.
        /// eshsZinciriGecerlilikKontroluYap treats only OCSP_ADRESI_BULUNAMADI and
        /// OCSP_BAGLANTISI_KURULAMADI as reasons to fall back to a CRL check.
        /// </summary>
        public const short OCSP_ADRESI_BULUNAMADI = 60;
        public const short OCSP_BAGLANTISI_KURULAMADI = 61;
        public const short OCSP_YANIT_GECERSIZ = 62;
        public const short OCSP_YANIT_DOGRULAMA_SERTIFIKASI_BULUNAMADI = 63;
        public const short OCSP_YANIT_DOGRULAMA_ISLEMINDE_HATA = 64;
        public const short OCSP_YANIT_BILINMEYEN_IMZA_ALGORITMASI = 65;
        public const short OCSP_SERTIFIKA_GECERLI = 66;
        public const short OCSP_SERTIFIKA_IPTAL_EDILMIS = 67;
        public const short OCSP_SERTIFIKA_BILINMIYOR = 68;
        public const short OCSP_KONTROLU_YAPILAMAZ_ESHS_SERTIFIKASI_BULUNAMADI = 69;
        public const short OCSP_YANIT_DOGRULAMA_SERTIFIKASI_DOGRULANAMADI = 131;
        public const short OCSP_SORGU_YAPISI_OLUSTURULAMADI = 132;
        public const short OCSP_YANIT_DOGRULAMA_SERTIFIKASI_SURE_HATASI = 133;
        public const short OCSP_YANIT_DOGRULAMA_SERTIFIKASI_CRL_HATASI = 134;
        public const short OCSP_YANIT_ZAMANI_YANIT_SERTIFIKASI_GECERLILIK_SURESI_ILE_UYUMSUZ = 135;
        /// <summary>
        /// Compared with the results of KontrolIslemleri.CRLIslemleri. Only
        /// CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI lets the chain check go on to the next pair of
        /// certificates.
        /// </summary>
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
        /// <summary>
        /// Results of eshsZinciriGecerlilikKontroluYap; the code and name of a failing certificate
        /// are kept separately for the two getters.
        /// </summary>
        public const int ESHS_ZINCIRI_DOGRULANDI = 200;
        public const int ESHS_ZINCIRI_DOGRULANAMADI = 201;
        /// <summary>
        /// Digest OIDs understood by getDigestObject and mapHashObjectIdToSignatureAlgObjectId.
        /// imzaOzetAlgoritmasiBelirle accepts only SHA_224, SHA_256, SHA_384 and SHA_512 of this
        /// group.
        /// </summary>
        public const string SHA_1 = "1.3.14.3.2.26";
        public const string SHA_224 = "2.16.840.1.101.3.4.2.4";
        public const string SHA_256 = "2.16.840.1.101.3.4.2.1";
        public const string SHA_384 = "2.16.840.1.101.3.4.2.2";
        public const string SHA_512 = "2.16.840.1.101.3.4.2.3";
        public const string WHIRLPOOL = "1.0.10118.3.0.55";
        private string pkcs11DLLFilename;
        /// <summary>
        /// Either DURUM_INIT or DURUM_FIRMA_KUTUPHANESI_YUKLU. Most slot operations require the
        /// latter; slotIsmiAl and the OCSP and CRL query methods do not test it.
        /// </summary>
        private int status;
        /// <summary>
        /// Read once from the wrapper at load time and set back to 0 by hsmIslemleriniSonlandir. It
        /// bounds each slot index check and sizes the per-slot arrays.
        /// </summary>
        private int slotCount;
        /// <summary>
        /// One entry per slot: 0 for no session, DURUM_KART_OTURUMU_ACILDI after hsmOturumuAc, and
        /// DURUM_KART_LOGIN_TAMAM after hsmLogin. The array is null until the first session is
        /// opened, and the methods read null as no session on any slot.
        /// </summary>
        private int[] isSessionOpenOrLogin;
        /// <summary>
        /// Certificate data per slot, filled by hsmSertifikaOku and cleared by hsmOturumuKapat.
        /// certStatusInSlots holds 1 for a certificate that passed sertifikayiDogrula and 0
        /// otherwise, and the signing methods refuse any entry other than 1.
        /// </summary>
        private int[] certCountInSlots;
        private int[][] certStatusInSlots;
        private AkilliKarttakiSertifika[][] certsInSlots;
        /// <summary>
        /// Holds the detail of the last failing call. It is not cleared on success, so it only
        /// means something right after a call that reported an error.
        /// </summary>
        private int hataDetayNo;
        /// <summary>
        /// Issuer certificates that card certificates are verified against, kept in load order. The
        /// loaders append without checking for duplicates, and downloadSubRootChainIfNotInStore may
        /// add downloaded intermediates.
        /// </summary>
        private ArrayList eshsSertifikalari;
        /// <summary>
        /// Chain found by the latest sertifikayiDogrula call, with the direct issuer first and the
        /// self-signed certificate last. It is one list for the whole instance, so it describes the
        /// most recently verified certificate, whichever slot that came from.
        /// </summary>
        private ArrayList sonDogrulamaZincir;
        private X509Certificate shsCert;
        private bool atLeastOneWrongPIN;
        private X509Certificate karttakiSertifika;
        private int secilenSertifikaIndex;
        private int ocspSonSorgudaIptalNedeni;
        private DateTime ocspSonSorgudaIptalTarihi;
        private int ocspSonSorgudaHataKodu;
        private int crlSonKontroldeIptalNedeni;
        private DateTime crlSonKontroldeIptalTarihi;
        private ArrayList kokCRLVec;
        private Exception sonException;
        /// <summary>
        /// UTF-8 bytes set by icerikDosyaAdiBelirle. While they are non-null, formSignedAttributes
        /// adds them as an extra signed attribute to every CMS signature this object builds.
        /// </summary>
        private byte[] icerikDosyaAdiBytes;
        /// <summary>
        /// When true, sertifikayiDogrula first tries to fetch missing intermediate issuers over the
        /// network before walking the chain.
        /// </summary>
        private bool altKokleriWebdenIndir;
        /// <summary>
        /// Set by eshsZinciriGecerlilikKontroluYap: the failing code and the common name of the
        /// certificate that failed. Both are reset at the start of each run.
        /// </summary>
        private string zincirDogrulamaInfo;
        private int zincirDogrulamaHataKodu;
        private Exception zincirDogrulamaException;
        /// <summary>
        /// Passing null turns off file logging, since logYaz does nothing for a null path.
        /// </summary>
        public void logDiziniBelirle(string path)
        {
            logPath = path;
        }

        /// <summary>
        /// Signature algorithm OIDs that mapHashObjectIdToSignatureAlgObjectId returns for a pair
        /// of digest and key algorithm. They go into the signature algorithm field of each
        /// SignerInfo built here.
        /// </summary>
        public const string SHA1WithRSA = "1.2.840.113549.1.1.5";
        public const string SHA224WithRSA = "1.2.840.113549.1.1.14";
        public const string SHA256WithRSA = "1.2.840.113549.1.1.11";
        public const string SHA384WithRSA = "1.2.840.113549.1.1.12";
        public const string SHA512WithRSA = "1.2.840.113549.1.1.13";
        public const string WHIRLPOOLWithRSA = "1.2.840.113549.1.1.1";
        public const string SHA1withECDSA = "1.2.840.10045.4.1";
        public const string SHA224withECDSA = "1.2.840.10045.4.3.1";
        public const string SHA256withECDSA = "1.2.840.10045.4.3.2";
        public const string SHA384withECDSA = "1.2.840.10045.4.3.3";
        public const string SHA512withECDSA = "1.2.840.10045.4.3.4";
        /// <summary>
        /// Compared with the key algorithm OID of a certificate's public key. A match chooses the
        /// ECC signing calls and the DER re-encoding in getECCFinalValue; any other value takes the
        /// RSA path.
        /// </summary>
        public const string ECC_ALGORITHM_ID = "1.2.840.10045.2.1";

        /// <summary>
        /// Digest used for every signature, signed attribute hash and signing-certificate hash. It
        /// starts as SHA_256 and changes only through imzaOzetAlgoritmasiBelirle.
        /// </summary>
        private string imzaOzetAlgoritmasi = SHA_256;
        /// <summary>
        /// idData marks the encapsulated content and the value of each content-type attribute.
        /// idSignedData marks the outer ContentInfo of every CMS structure produced here.
        /// </summary>
        private DerObjectIdentifier idData = new DerObjectIdentifier("1.2.840.113549.1.7.1");
        private DerObjectIdentifier idSignedData = new DerObjectIdentifier("1.2.840.113549.1.7.2");

        /// <summary>
        /// Default log directory is the application's base directory; logYaz appends to log.txt
        /// inside it.
        /// </summary>
        public string logPath = AppDomain.CurrentDomain.BaseDirectory.ToString();
        /// <summary>
        /// Gates the console diagnostics in most methods. sertifikayiDogrula and both
        /// basitImzaOlustur overloads write to the console regardless of it.
        /// </summary>
        private static bool writeCons = false;
        public StreamWriter sw;

        /// <summary>
        /// Appends one line to log.txt under path, first creating the directory and an empty file
        /// when either is missing. The separator is a backslash, so the path is built in Windows
        /// form. Each call opens and closes the file, so no handle stays open between calls.
        /// </summary>
        private static void logYaz(string path, string log)
        {
            // A null path skips logging entirely, so an unset directory causes no exception.
            if (path != null)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (!File.Exists(path + "\\log.txt"))
                {
                    File.Create(path + "\\log.txt").Close();
                }
                // The true argument opens the file for appending, so earlier lines are kept.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path + "\\log.txt", true))
                {
                    sw.WriteLine(log);
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Starts in DURUM_INIT with no per-slot arrays. They stay null until hsmOturumuAc, so that
        /// their size can follow the slot count the loaded library reports.
        /// </summary>
        public HSMImzaIslemNesnesi()
        {
            this.status = DURUM_INIT;
            this.atLeastOneWrongPIN = false;
            this.secilenSertifikaIndex = -1;
            this.eshsSertifikalari = new ArrayList();
            this.isSessionOpenOrLogin = null;
            this.certCountInSlots = null;
            this.certStatusInSlots = null;
            this.certsInSlots = null;
            this.sonDogrulamaZincir = new ArrayList();
            this.imzaOzetAlgoritmasi = SHA_256;
            this.altKokleriWebdenIndir = false;
        }

        /// <summary>
        /// Loads the wrapper and the vendor library, and is allowed only in state 1. On success it
        /// records the slot count used to bound every later slot index and moves to state 2. If the
        /// wrapper fails to load it returns 2001; any other failure returns 12.
        /// </summary>
        public int hsmFirmaKutuphanesiYukle(string firmaKutuphanesiDosyaAdi)
        {
            try
            {
                if (writeCons)
                {
                    Console.WriteLine("akıllı kart yukle status=" + this.status.ToString() + " dosyaadı:" + firmaKutuphanesiDosyaAdi);
                }
                if (this.status == DURUM_INIT)
                {
                    if (!CardLibraryW.loadPSD())
                    {
                        return 2001;
                    }
                    // initEnvironmentW reports success with 0. Any other value reaches the caller
                    // only as ISLEM_YAPILIRKEN_HATA_OLUSTU, with no detail stored in hataDetayNo.
                    int num = CardLibraryW.initEnvironmentW(firmaKutuphanesiDosyaAdi);
                    if (num == 0)
                    {
                        // The slot count is read once here. A slot that appears later stays
                        // outside every index check until the library is finalized and loaded
                        // again.
                        this.slotCount = CardLibraryW.getSlotCountW();
                        this.pkcs11DLLFilename = firmaKutuphanesiDosyaAdi;
                        this.status = DURUM_FIRMA_KUTUPHANESI_YUKLU;
                        return ISLEM_TAMAM;
                    }
                    if (writeCons)
                    {
                        Console.WriteLine("initEnvironment res = " + num.ToString());
                    }
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                // Any other state returns ISLEM_SIRASI_UYGUN_DEGIL. Loading again therefore needs
                // hsmIslemleriniSonlandir first, which is what puts the object back into
                // DURUM_INIT.
                return ISLEM_SIRASI_UYGUN_DEGIL;
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        public int slotSayisiAl()
        {
            // Before a load there are no slots to report. After hsmIslemleriniSonlandir, slotCount
            // is also 0, so both paths give 0.
            if (this.status == DURUM_INIT)
            {
                return 0;
            }
            return this.slotCount;
        }

        public string slotIsmiAl(int slotIndeks)
        {
            // No status check is made here. While slotCount is still 0, before any load, every
            // non-negative index is rejected.
            if(slotIndeks >= this.slotCount)
            {
                return null;
            }
            byte[] desc = CardLibraryW.getSlotDescriptionW(slotIndeks);
            if (desc == null)
            {
                return null;
            }
            // The description bytes are decoded as UTF-8. A null from the wrapper gives null, the
            // same result as an out-of-range index.
            return System.Text.Encoding.UTF8.GetString(desc);
        }

        public int hsmSertifikaOku(int slotIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                if (writeCons)
                {
                    Console.WriteLine("slotCount:" + this.slotCount.ToString());
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            // Reading certificates needs a logged-in slot (DURUM_KART_LOGIN_TAMAM), not only an
            // open session. The null test covers an object on which no session has ever been
            // opened.
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
            {
                return ISLEM_SIRASI_UYGUN_DEGIL;
            }
            // readAllCertificatesW is given the slot; the count and per-index getters below are
            // called with an index only, straight after it. A non-zero result is kept in
            // hataDetayNo and the cached arrays are left as they were.
            int res = CardLibraryW.readAllCertificatesW(slotIndeks);
            if (writeCons)
            {
                Console.WriteLine("Read all certs res = " + res.ToString());
            }
            if (res != 0)
            {
                this.hataDetayNo = res;
                return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
            }
            if (writeCons)
            {
                Console.WriteLine("Read all certs complete");
            }
            // Reading again replaces this slot's arrays, so every status entry goes back to 0.
            // Each certificate then has to pass sertifikayiDogrula again before it can sign.
            this.certCountInSlots[slotIndeks] = CardLibraryW.getCertificateCountW();
            this.certStatusInSlots[slotIndeks] = new int[this.certCountInSlots[slotIndeks]];
            this.certsInSlots[slotIndeks] = new AkilliKarttakiSertifika[this.certCountInSlots[slotIndeks]];
            X509CertificateParser certFact = new X509CertificateParser();
            for (int i = 0; i < this.certCountInSlots[slotIndeks]; i++)
            {
                this.certStatusInSlots[slotIndeks][i] = 0;
                byte[] certBytes = CardLibraryW.getCertificateW(i);
                byte[] certId = CardLibraryW.getCertificateIdW(i);
                byte[] certLabel = CardLibraryW.getCertificateLabelW(i);
                // Each entry pairs the parsed certificate with the id and label read at the same
                // index. sertifikaIdAl and sertifikayiAl later return these without calling the
                // wrapper.
                AkilliKarttakiSertifika sertifika = new AkilliKarttakiSertifika(certFact.ReadCertificate(certBytes), certId, certLabel);
                this.certsInSlots[slotIndeks][i] = sertifika;
            }
            if (writeCons)
            {
                Console.WriteLine("Certs array ready");
            }
            return ISLEM_TAMAM;
        }

        public int hsmOturumuAc(int slotIndeks)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                // A slot can be opened only while its entry is 0. The null test lets the very
                // first open pass before the array exists.
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != 0))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // A non-zero wrapper result is stored in hataDetayNo, and the slot state is left
                // unchanged so the open can be retried.
                int res = CardLibraryW.openSessionW(slotIndeks);
                if (writeCons)
                {
                    Console.WriteLine("Open session res = " + res.ToString());
                }
                if (res != 0)
                {
                    this.hataDetayNo = res;
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
                }
                // The per-slot arrays are allocated lazily on the first successful open and sized
                // by slotCount. All slots then share them until hsmIslemleriniSonlandir sets them
                // back to null.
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
                // Set only after the wrapper succeeded, so a failed open keeps the slot at 0.
                this.isSessionOpenOrLogin[slotIndeks] = DURUM_KART_OTURUMU_ACILDI;
                if (this.certCountInSlots == null)
                {
                    this.certCountInSlots = new int[this.slotCount];
                    for (int j = 0; j < this.slotCount; j++)
                    {
                        this.certCountInSlots[j] = 0;
                    }
                }
                if (this.certStatusInSlots == null)
                {
                    // The inner arrays stay null until hsmSertifikaOku fills them for a given
                    // slot.
                    this.certStatusInSlots = new int[this.slotCount][];
                }
                if (this.certsInSlots == null)
                {
                    this.certsInSlots = new AkilliKarttakiSertifika[this.slotCount][];
                }
                return ISLEM_TAMAM;
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        public int hsmOturumuKapat(int slotIndeks)
        {
            try
            {
                if (slotIndeks > this.slotCount)
                {
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                // Any non-zero state, open or logged in, can be closed, so hsmLogout is not needed
                // first.
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // A wrapper failure returns ISLEM_YAPILIRKEN_HATA_OLUSTU without a detail number.
                // The slot state and its certificates are kept as they were.
                int res = CardLibraryW.closeSessionW(slotIndeks);
                if (res != 0)
                {
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                // Closing drops this slot's certificates and their verification results. After
                // reopening, hsmSertifikaOku and sertifikayiDogrula must run again before this
                // slot can sign.
                this.isSessionOpenOrLogin[slotIndeks] = 0;
                this.certStatusInSlots[slotIndeks] = null;
                this.certCountInSlots[slotIndeks] = 0;
                this.certsInSlots[slotIndeks] = null;
                return ISLEM_TAMAM;
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        public int hsmIslemleriniSonlandir()
        {
            try
            {
                if (this.status == DURUM_INIT)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // The finalizeW results 0 and 400 are both treated as success. Any other value
                // leaves all state in place and returns ISLEM_YAPILIRKEN_HATA_OLUSTU.
                switch (CardLibraryW.finalizeW())
                {
                    case 0:
                    case 400:
                        // Going back to DURUM_INIT lets hsmFirmaKutuphanesiYukle run again. The
                        // loaded issuer list, the last chain and the digest setting are not
                        // touched and carry over into the next load.
                        this.isSessionOpenOrLogin = null;
                        this.certCountInSlots = null;
                        this.certStatusInSlots = null;
                        this.certsInSlots = null;
                        this.slotCount = 0;
                        this.status = DURUM_INIT;
                        return ISLEM_TAMAM;
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Returns the detail stored by the last failing call. After a -2 return from a card
        /// operation it is the wrapper's code. The getters and signing methods store this class's
        /// own constants instead, such as ISLEM_SIRASI_UYGUN_DEGIL or SERTIFIKA_GECERSIZ.
        /// </summary>
        public int hataDetayNumarasiAl()
        {
            return this.hataDetayNo;
        }

        public int gizliAnahtarSayisiAl(int slotIndeks)
        {
            // On either failed check the reason goes into hataDetayNo, and the return value is
            // ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL (-2), a negative value distinct from
            // any key count.
            if (slotIndeks >= this.slotCount)
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
            }
            // Only an open session is required here. In this class, keys are read for a slot only
            // by readAllRSAPrivateKeysW during hsmLogin.
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
            }
            // The wrapper call takes no slot index.
            return CardLibraryW.getPrivateKeyCountW();
        }

        public byte[] gizliAnahtarIdAl(int slotIndeks, int anahtarIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                return null;
            }
            // Returns null on a failed check, with the reason in hataDetayNo. The key index goes
            // to the wrapper as given, without a slot.
            return CardLibraryW.getPrivateKeyIdW(anahtarIndeks);
        }

        /// <summary>
        /// Same checks and null convention as gizliAnahtarIdAl, returning the key's label bytes
        /// instead of its id.
        /// </summary>
        public byte[] gizliAnahtarLabelAl(int slotIndeks, int anahtarIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                return null;
            }
            return CardLibraryW.getPrivateKeyLabelW(anahtarIndeks);
        }

        public int sertifikaSayisiAl(int slotIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
            }
            // Comes from the array filled by hsmSertifikaOku, so it is 0 for an open slot whose
            // certificates have not been read yet.
            return this.certCountInSlots[slotIndeks];
        }

        public byte[] sertifikaIdAl(int slotIndeks, int sertifikaIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                return null;
            }
            // Returns the id cached by hsmSertifikaOku; no wrapper call is made here.
            return this.certsInSlots[slotIndeks][sertifikaIndeks].getId();
        }

        public byte[] sertifikayiAl(int slotIndeks, int sertifikaIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                return null;
            }
            // Indexes at or past the cached count are rejected, with ISLEM_YAPILIRKEN_HATA_OLUSTU
            // in hataDetayNo. A slot whose certificates were never read has a count of 0 and
            // rejects every index.
            if (sertifikaIndeks >= this.certCountInSlots[slotIndeks])
            {
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
            // Returns the DER encoding of the cached certificate.
            return this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika().GetEncoded();
        }

        /// <summary>
        /// Appends one DER certificate to the issuer list used by sertifikayiDogrula and the OCSP
        /// queries. A parse exception happens before Add, so the list stays unchanged and the
        /// result is ISLEM_YAPILIRKEN_HATA_OLUSTU.
        /// </summary>
        public int eshsSertifikasiYukle(byte[] sertifikaByteDizisi)
        {
            try
            {
                X509Certificate certFromFileCont = new X509CertificateParser().ReadCertificate(sertifikaByteDizisi);
                this.eshsSertifikalari.Add(certFromFileCont);
                return ISLEM_TAMAM;
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        public int eshsSertifikasiDosyadanYukle(string sertifikaPathVeDosyaAdi)
        {
            try
            {
                // Reads the whole file as binary DER and hands it to eshsSertifikasiYukle. A
                // missing or unreadable file gives ISLEM_YAPILIRKEN_HATA_OLUSTU.
                byte[] certBytesFromFile = System.IO.File.ReadAllBytes(sertifikaPathVeDosyaAdi);
                return this.eshsSertifikasiYukle(certBytesFromFile);
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        public int eshsSertifikasiBase64DosyadanYukle(string sertifikaPathVeDosyaAdi)
        {
            try
            {
                byte[] fileContBytes = System.IO.File.ReadAllBytes(sertifikaPathVeDosyaAdi);
                // The file must hold bare Base64 text in ASCII. Line breaks and spaces are skipped
                // by the decoder, but header lines with dashes are rejected by
                // Convert.FromBase64String and reported as ISLEM_YAPILIRKEN_HATA_OLUSTU.
                byte[] certBytesFromFile = Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(fileContBytes));
                return this.eshsSertifikasiYukle(certBytesFromFile);
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// Takes effect on the next sertifikayiDogrula call; it is off after construction.
        /// </summary>
        public void altKokleriOtomatikIndir(bool tercih)
        {
            this.altKokleriWebdenIndir = tercih;
        }

        public int sertifikayiDogrula(int slotIndeks, int sertifikaIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                Console.WriteLine("SlotIndeks slot sayisindan buyuk veya esit degil !");
                logYaz(logPath, "SlotIndeks slot sayisindan buyuk veya esit degil !");
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] == 0))
            {
                Console.WriteLine("Islem sirasi uygun degil !");
                logYaz(logPath, "Islem sirasi uygun degil !");
                return ISLEM_SIRASI_UYGUN_DEGIL;
            }
            // Also rejects a slot whose certificates were never read, since its count is still 0.
            if (sertifikaIndeks >= this.certCountInSlots[slotIndeks])
            {
                logYaz(logPath, "SertifikaIndeks slot uzerinde bulunan sertifika sayisindan buyuk !");
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }

            X509Certificate akilliKarttakiCertificate = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
            logYaz(logPath, "Sertifika alindi.");
            // The chain and the status entry are reset before anything else. A failed run
            // therefore leaves the certificate unusable for signing, even if it passed before.
            this.sonDogrulamaZincir.Clear();
            this.certStatusInSlots[slotIndeks][sertifikaIndeks] = 0;
            if (this.altKokleriWebdenIndir)
            {
                logYaz(logPath, "altKokleriWebdenIndir islemi basliyor...");
                // A false result ends verification at once. A true result means a direct issuer
                // was already loaded, or that downloaded intermediates were appended to
                // eshsSertifikalari for the loop below to find.
                if (!downloadSubRootChainIfNotInStore(akilliKarttakiCertificate))
                {
                    logYaz(logPath, "kontrolVeIndirmeSonucu gecersiz !");
                    return SERTIFIKA_GECERSIZ;
                }
                else
                {
                    logYaz(logPath, "kontrolVeIndirmeSonucu : Gecerli.");
                }
            }

            // result holds the index in eshsSertifikalari of the issuer found in the current
            // round. decisionDone is 1 only when a round found one.
            int result = -1; // default invalid;
            int decisionDone = 0; // decision continuing;
            while (true)
            {
                logYaz(logPath, "Zaman kontrolu basliyor...");
                // The current certificate is replaced by its issuer at the end of a round, so
                // these date checks also apply to every intermediate. An expired intermediate
                // returns SERTIFIKA_GECERLILIK_SONA_ERMIS even when the card certificate itself is
                // in date.
                DateTime date = DateTime.Now;
                logYaz(logPath, "Sistem zamani : " + date.ToLongDateString());

                DateTime validityStart = akilliKarttakiCertificate.NotBefore;
                if (validityStart.CompareTo(date) > 0)
                {
                    return SERTIFIKA_GECERLILIK_BASLAMAMIS;
                }
                DateTime validityEnd = akilliKarttakiCertificate.NotAfter;
                if (validityEnd.CompareTo(date) < 0)
                {
                    return SERTIFIKA_GECERLILIK_SONA_ERMIS;
                }
                logYaz(logPath, "Imza kontrolu basliyor...");

                int i;
                // Trial verification runs against each loaded certificate in order, and the first
                // public key that verifies wins. With duplicates, the earlier loaded certificate
                // is the one added to the chain.
                for (i = 0; i < this.eshsSertifikalari.Count; i++)
                {
                    logYaz(logPath, "ESHS sertfika sayisi : " + eshsSertifikalari.Count);
                    try
                    {
                        logYaz(logPath, "Dogrulanacak sertifika : " + i);
                        akilliKarttakiCertificate.Verify(((X509Certificate)this.eshsSertifikalari[i]).GetPublicKey());
                        logYaz(logPath, "Dogrulanan sertifika : " + i);
                        result = i;
                        decisionDone = 1; // decision reached;
                        this.sonDogrulamaZincir.Add((X509Certificate)this.eshsSertifikalari[i]);
                        logYaz(logPath, "sonDogrulamaZincir eklenen sertifika : " + i);
                    }
                    catch (Exception exc)
                    {
                        // A failed Verify throws, which moves on to the next candidate. The break
                        // below runs only after a successful Verify.
                        continue;
                    }
                    break;
                }

                // No loaded certificate verified the current one, so the walk leaves the loop and
                // reports SERTIFIKA_GECERSIZ.
                if (decisionDone != 1)
                {
                    break;
                }

                logYaz(logPath, "Self Signed koke ulasildi.");
                System.Console.WriteLine();
                try
                {
                    // The issuer verifying its own signature is the stop condition. The 1 set here
                    // is what the signing, OCSP and CRL methods later check.
                    X509Certificate eshsSertifikalari_i = ((X509Certificate)this.eshsSertifikalari[result]);
                    eshsSertifikalari_i.Verify(((X509Certificate)this.eshsSertifikalari[result]).GetPublicKey());
                    this.certStatusInSlots[slotIndeks][sertifikaIndeks] = 1;
                    logYaz(logPath, "Self Signed kok dogrulama tamam.");
                    return SERTIFIKA_GECERLI;
                }
                catch (Exception exc)
                {
                    // The issuer is not self-signed, so it becomes the certificate checked in the
                    // next round, where its dates and its own issuer are examined.
                    decisionDone = 0;
                    akilliKarttakiCertificate = ((X509Certificate)this.eshsSertifikalari[result]);
                    logYaz(logPath, "Self Signed kok excVerif continue...");
                    continue;
                }
            }
            // Reached only through the break above, when some certificate in the walk had no
            // verifying issuer in the list.
            logYaz(logPath, "alt kökün webden indirilmesi secenegi.");
            this.certStatusInSlots[slotIndeks][sertifikaIndeks] = 0;
            return SERTIFIKA_GECERSIZ;
        }
        /// <summary>
        /// Returns the chain as DER byte arrays in the order found, direct issuer first and
        /// self-signed certificate last. The list is empty before any verification and after a run
        /// that stopped in its first round.
        /// </summary>
        public ArrayList sonDogrulamaKokZinciriAl()
        {
            ArrayList result = new ArrayList();
            for (int i = 0; i < this.sonDogrulamaZincir.Count; i++)
            {
                result.Add(((X509Certificate)this.sonDogrulamaZincir[i]).GetEncoded());
            }
            return result;
        }

        public short eshsZinciriGecerlilikKontroluYap()
        {
            try
            {
                this.zincirDogrulamaHataKodu = 0;
                this.zincirDogrulamaInfo = "";
                this.zincirDogrulamaException = null;
                KontrolIslemleri.OCSPIslemleri oCSPIslemleri = new KontrolIslemleri.OCSPIslemleri();
                oCSPIslemleri.eshsSertifikaListesiYukle(this.eshsSertifikalari);
                for (int i = 0; i < this.sonDogrulamaZincir.Count - 1; i++)
                {
                    oCSPIslemleri.reset();
                    int kokZincirOCSPCevap = oCSPIslemleri.sertifikaOCSPSorgusuYap((X509Certificate)this.sonDogrulamaZincir[i], (X509Certificate)this.sonDogrulamaZincir[i + 1]);
                    if (kokZincirOCSPCevap == OCSP_ADRESI_BULUNAMADI || kokZincirOCSPCevap == OCSP_BAGLANTISI_KURULAMADI)
                    {
                        // The CRL result must be exactly CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI to
                        // continue. Any other CRL code is stored as the detail and fails the
                        // chain.
                        int kokZincirCRLCevap = new KontrolIslemleri.CRLIslemleri().sertifikaCrlKontroluYap((X509Certificate)this.sonDogrulamaZincir[i], (X509Certificate)this.sonDogrulamaZincir[i + 1]);
                        if (kokZincirCRLCevap == CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI)
                        {
                            continue;
                        }
                        else
                        {
                            this.zincirDogrulamaHataKodu = kokZincirCRLCevap;
                            // The reported name is the first CN in the failing certificate's
                            // subject. A subject without a CN throws here, and the catch below
                            // returns ESHS_ZINCIRI_DOGRULANAMADI with the code already stored.
                            this.zincirDogrulamaInfo = (string)((X509Certificate)this.sonDogrulamaZincir[i]).SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN)[0];
                            return ESHS_ZINCIRI_DOGRULANAMADI;
                        }
                    }
                    else if (kokZincirOCSPCevap != OCSP_SERTIFIKA_GECERLI)
                    {
                        // Any OCSP answer other than good or the two fallback codes fails the
                        // chain at once with that code, and no CRL check is made.
                        this.zincirDogrulamaHataKodu = kokZincirOCSPCevap;
                        this.zincirDogrulamaInfo = (string)((X509Certificate)this.sonDogrulamaZincir[i]).SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN)[0];
                        return ESHS_ZINCIRI_DOGRULANAMADI;
                    }
                }
                return ESHS_ZINCIRI_DOGRULANDI;
            }
            catch (Exception exc)
            {
                // Exceptions from the OCSP or CRL objects are kept in zincirDogrulamaException and
                // not rethrown. The stored code and name may be empty in that case.
                this.zincirDogrulamaException = exc;
                return ESHS_ZINCIRI_DOGRULANAMADI;
            }
        }

        public int eshsZinciriDogrulamaHataDetayKoduAl()
        {
            // Only meaningful after eshsZinciriGecerlilikKontroluYap returned
            // ESHS_ZINCIRI_DOGRULANAMADI; otherwise it is 0.
            return this.zincirDogrulamaHataKodu;
        }

        public string eshsZinciriDogrulamadanGecemeyenSertifikaAdiAl()
        {
            return this.zincirDogrulamaInfo;
        }

        public int hsmLogin(int slotIndeks, string pin)
        {
            if (slotIndeks >= this.slotCount)
            {
                if (writeCons)
                {
                    Console.WriteLine("slotCount:" + this.slotCount.ToString());
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            // Login needs an open session that is not yet logged in. A second login on the same
            // slot returns ISLEM_SIRASI_UYGUN_DEGIL.
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_OTURUMU_ACILDI))
            {
                return ISLEM_SIRASI_UYGUN_DEGIL;
            }
            int res = CardLibraryW.loginW(slotIndeks, pin);
            if (res == 0)
            {
                // The slot is marked logged in before the private keys are read. If
                // readAllRSAPrivateKeysW fails, the method returns ISLEM_YAPILIRKEN_HATA_OLUSTU
                // but the slot stays in DURUM_KART_LOGIN_TAMAM.
                this.isSessionOpenOrLogin[slotIndeks] = DURUM_KART_LOGIN_TAMAM;
                if (CardLibraryW.readAllRSAPrivateKeysW(slotIndeks) != 0)
                {
                    return ISLEM_YAPILIRKEN_HATA_OLUSTU;
                }
                return ISLEM_TAMAM;
            }
            // These two wrapper codes map to PIN_HATALI and PIN_BLOKE without storing a detail.
            // Every other non-zero code is kept in hataDetayNo.
            if (res == 0xa0)
            {
                return PIN_HATALI;
            }
            if (res == 0xa4)
            {
                return PIN_BLOKE;
            }
            this.hataDetayNo = res;
            return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
        }

        public int hsmLogout(int slotIndeks)
        {
            if (slotIndeks >= this.slotCount)
            {
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
            {
                return ISLEM_SIRASI_UYGUN_DEGIL;
            }
            int res = CardLibraryW.logoutW(slotIndeks);
            if (res == 0)
            {
                // Logout returns the slot to the open-session state. Cached certificates and their
                // verification status survive, so after a new login, signing can resume without
                // reading or verifying again.
                this.isSessionOpenOrLogin[slotIndeks] = DURUM_KART_OTURUMU_ACILDI;
                return ISLEM_TAMAM;
            }
            this.hataDetayNo = res;
            return ISLEM_YAPILIRKEN_HATA_OLUSTU_HATA_DETAY_NO_AL;
        }

        public int imzaOzetAlgoritmasiBelirle(string ozetAlgoritmaOid)
        {

            // SHA_1 and WHIRLPOOL are known to getDigestObject but are not accepted here. They
            // fall through to ISLEM_YAPILIRKEN_HATA_OLUSTU and leave the current digest in place.
            if (ozetAlgoritmaOid.Equals(SHA_224))
            {
                this.imzaOzetAlgoritmasi = SHA_224;
                return ISLEM_TAMAM;
            }
            else if (ozetAlgoritmaOid.Equals(SHA_256))
            {
                this.imzaOzetAlgoritmasi = SHA_256;
                return ISLEM_TAMAM;
            }
            else if (ozetAlgoritmaOid.Equals(SHA_384))
            {
                this.imzaOzetAlgoritmasi = SHA_384;
                return ISLEM_TAMAM;
            }
            else if (ozetAlgoritmaOid.Equals(SHA_512))
            {
                this.imzaOzetAlgoritmasi = SHA_512;
                return ISLEM_TAMAM;
            }
            return ISLEM_YAPILIRKEN_HATA_OLUSTU;
        }

        public int icerikDosyaAdiBelirle(string icerikDosyaAdi)
        {
            // The bytes stay in place for every later CMS signature built through
            // formSignedAttributes, until this is called again.
            icerikDosyaAdiBytes = System.Text.Encoding.UTF8.GetBytes(icerikDosyaAdi);
            return ISLEM_TAMAM;
        }

        /// <summary>
        /// Signs the caller's bytes directly on the card and returns the bare signature, with no
        /// CMS wrapping and no signed attributes. The key type comes from the certKeyAlgId
        /// argument, not from the certificate.
        /// </summary>
        public byte[] basitImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri, string certKeyAlgId)
        {
            byte[] retSignatureValue = null;
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    // An out-of-range slot is reported here as ISLEM_SIRASI_UYGUN_DEGIL, the same
                    // detail as a state error.
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }

                // Only a certificate whose status entry was set to 1 by sertifikayiDogrula may
                // sign.
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    this.hataDetayNo = SERTIFIKA_GECERSIZ;
                    return null;
                }

                if (certKeyAlgId.Equals(ECC_ALGORITHM_ID))
                {
                    // The ECC result is re-encoded by getECCFinalValue. A null from the card makes
                    // that call throw, and the catch returns null.
                    return getECCFinalValue(CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, imzalanacakVeri));
                }
                else
                {
                    // Any certKeyAlgId other than ECC_ALGORITHM_ID takes the RSA call, and its
                    // output is returned unchanged.
                    retSignatureValue = CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, imzalanacakVeri);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                retSignatureValue = null;
            }
            return retSignatureValue;
        }

        /// <summary>
        /// Same as the overload above, but it names the private key by its own index. Both the key
        /// index and the certificate index go to the wrapper's HSM signing calls.
        /// </summary>
        public byte[] basitImzaOlustur(int slotIndeks, int privKeyIndeks, int sertifikaIndeks, byte[] imzalanacakVeri, string certKeyAlgId)
        {
            byte[] retSignatureValue = null;
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }

                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    this.hataDetayNo = SERTIFIKA_GECERSIZ;
                    return null;
                }


                if (certKeyAlgId.Equals(ECC_ALGORITHM_ID))
                {
                    return getECCFinalValue(CardLibraryW.signUsingECCHSMW(slotIndeks, privKeyIndeks, sertifikaIndeks, imzalanacakVeri));
                }
                else
                {
                    retSignatureValue = CardLibraryW.signUsingRSAHSMW(slotIndeks, privKeyIndeks, sertifikaIndeks, imzalanacakVeri);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                retSignatureValue = null;
            }
            return retSignatureValue;
        }


        /// <summary>
        /// Builds a CMS signature over the given bytes through formCMSSignedData, which turns
        /// already-signed input into a counter signature instead. Null means failure; hataDetayNo
        /// gives the reason when formCMSSignedData set it.
        /// </summary>
        public byte[] imzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {
            
            byte[] retSignatureValue = null;
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }

                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    this.hataDetayNo = SERTIFIKA_GECERSIZ;
                    return null;
                }

                return formCMSSignedData(slotIndeks, sertifikaIndeks, imzalanacakVeri);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                retSignatureValue = null;
            }
            return retSignatureValue;
        }

        /// <summary>
        /// Adds one more signer beside the existing ones in an attached CMS signature. The existing
        /// SignerInfos are copied over as parsed.
        /// </summary>
        public byte[] paralelImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzaliVeri)
        {
            
            byte[] retSignatureValue = null;
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                if (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU || this.isSessionOpenOrLogin == null || (this.isSessionOpenOrLogin != null && this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }

                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    this.hataDetayNo = SERTIFIKA_GECERSIZ;
                    return null;
                }

                return formParallelSignature(slotIndeks, sertifikaIndeks, imzaliVeri);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                retSignatureValue = null;
            }
            return retSignatureValue;
        }

        public byte[] ayrikImzaOlustur(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {
            
            byte[] retSignatureValue = null;
            try
            {
                // Hashes the whole input in memory with the configured digest and passes only the
                // digest on, so the output holds no content.
                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                // The session, login and certificate validation state are checked where the
                // detached package is built.
                dig.BlockUpdate(imzalanacakVeri, 0, imzalanacakVeri.Length);
                byte[] imzaliVeriOzet = new byte[dig.GetDigestSize()];
                dig.DoFinal(imzaliVeriOzet, 0);
                return formDetachedCMSSignedData(slotIndeks, sertifikaIndeks, imzaliVeriOzet);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                retSignatureValue = null;
            }
            return retSignatureValue;
        }

        /// <summary>
        /// File counterpart of ayrikImzaOlustur: the file is hashed in reads of 10240 bytes, so
        /// memory use does not grow with file size. A missing file returns null without setting
        /// hataDetayNo.
        /// </summary>
        public byte[] dosyadanAyrikImzaOlustur(int slotIndeks, int sertifikaIndeks, string dosyaAdi)
        {
            byte[] retSignatureValue = null;
            try
            {
                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                if (!File.Exists(dosyaAdi))
                {
                    return null;
                }

                byte[] buff = new byte[10240];
                using (FileStream fs = new FileStream(dosyaAdi, FileMode.Open, FileAccess.Read))
                {
                    // Read may return fewer bytes than asked, so only len bytes are hashed, and 0
                    // marks the end of the file. A 25000-byte file gives reads of 10240, 10240 and
                    // 4520 bytes, then 0.
                    int len = fs.Read(buff, 0, buff.Length);
                    while (len > 0)
                    {
                        dig.BlockUpdate(buff, 0, len);
                        len = fs.Read(buff, 0, buff.Length);
                    }
                }

                byte[] imzaliOzet = new byte[dig.GetDigestSize()];
                dig.DoFinal(imzaliOzet, 0);
                return formDetachedCMSSignedData(slotIndeks, sertifikaIndeks, imzaliOzet);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                retSignatureValue = null;
            }
            return retSignatureValue;
        }

        /// <summary>
        /// Same as the overload above, but the digest goes to the formDetachedCMSSignedData
        /// overload that takes a separate private key index.
        /// </summary>
        public byte[] dosyadanAyrikImzaOlustur(int slotIndeks, int privKeyIndex, int sertifikaIndeks, string dosyaAdi)
        {
            byte[] retSignatureValue = null;
            try
            {
                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                if (!File.Exists(dosyaAdi))
                {
                    return null;
                }

                byte[] buff = new byte[10240];
                using (FileStream fs = new FileStream(dosyaAdi, FileMode.Open, FileAccess.Read))
                {
                    int len = fs.Read(buff, 0, buff.Length);
                    while (len > 0)
                    {
                        dig.BlockUpdate(buff, 0, len);
                        len = fs.Read(buff, 0, buff.Length);
                    }
                }

                byte[] imzaliOzet = new byte[dig.GetDigestSize()];
                dig.DoFinal(imzaliOzet, 0);
                return formDetachedCMSSignedData(slotIndeks, privKeyIndex, sertifikaIndeks, imzaliOzet);
            }
            catch (Exception e)
            {
                if (writeCons)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                retSignatureValue = null;
            }
            return retSignatureValue;
        }

        /// <summary>
        /// Queries OCSP for a verified card certificate, using the first entry of
        /// sonDogrulamaZincir as its issuer. That chain comes from the most recent
        /// sertifikayiDogrula call, so the issuer matches only when this certificate was the one
        /// verified last. No session or login is required.
        /// </summary>
        public int hsmdekiSertifikaOCSPSorgusuYap(int slotIndeks, int sertifikaIndeks)
        {
            try
            {
                if (slotIndeks >= this.slotCount)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                // A status other than 1 is rejected. A slot whose certificates were never read
                // throws on its null array, and the catch reports ISLEM_YAPILIRKEN_HATA_OLUSTU.
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                if ((this.sonDogrulamaZincir == null) || (this.sonDogrulamaZincir.Count == 0))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                KontrolIslemleri.OCSPIslemleri oi = new KontrolIslemleri.OCSPIslemleri();
                oi.eshsSertifikaListesiYukle(this.eshsSertifikalari);
                // The result is the OCSP code returned by OCSPIslemleri, such as
                // OCSP_SERTIFIKA_GECERLI or OCSP_SERTIFIKA_IPTAL_EDILMIS.
                return oi.sertifikaOCSPSorgusuYap(cert, (X509Certificate)this.sonDogrulamaZincir[0]);
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        /// <summary>
        /// CRL counterpart of the OCSP query above. It has the same preconditions and takes its
        /// issuer from sonDogrulamaZincir[0] as well.
        /// </summary>
        public int hsmdekiSertifikaCRLKontroluYap(int slotIndeks, int sertifikaIndeks)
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
                if ((this.sonDogrulamaZincir == null) || (this.sonDogrulamaZincir.Count == 0))
                {
                    return ISLEM_SIRASI_UYGUN_DEGIL;
                }
                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();
                return new KontrolIslemleri.CRLIslemleri().sertifikaCrlKontroluYap(cert, (X509Certificate)this.sonDogrulamaZincir[0]);
            }
            catch (Exception exception)
            {
                if (writeCons)
                {
                    Console.WriteLine(exception.Message);
                    Console.WriteLine(exception.StackTrace);
                }
                return ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
        }

        public Exception sonHatayiAl()
        {
            return this.sonException;
        }

        /// <summary>
        /// Builds an attached CMS SignedData. The content is hashed into the message-digest
        /// attribute, the DER encoding of the signed attribute set is hashed again, and the card
        /// signs that second hash. Input that already parses as CMS with at least one signer goes
        /// to formCounterSignature instead of being wrapped.
        /// </summary>
        private byte[] formCMSSignedData(int slotIndeks, int sertifikaIndeks, byte[] imzalanacakVeri)
        {
            
            try
            {
                bool isAlreadySigned = false;
                // Parsing is only a probe: any exception means the bytes are treated as plain data
                // to sign.
                try
                {
                    CmsSignedData cmsSigData = new CmsSignedData(imzalanacakVeri);
                    if (cmsSigData.GetSignerInfos().Count > 0)
                    {
                        isAlreadySigned = true;
                    }
                }
                catch (Exception ex)
                {
                    isAlreadySigned = false;
                }

                if (isAlreadySigned)
                {
                    return formCounterSignature(slotIndeks, sertifikaIndeks, imzalanacakVeri);
                }
                // The data is encapsulated, so the result carries both the content and its
                // signature.
                DerOctetString content = new DerOctetString(imzalanacakVeri);
                Org.BouncyCastle.Asn1.Cms.ContentInfo cinfo = new Org.BouncyCastle.Asn1.Cms.ContentInfo(idData, content);
                byte[] imzalanacakVeriBytes = imzalanacakVeri;

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                Org.BouncyCastle.Asn1.Cms.SignerIdentifier signerIdtf = new Org.BouncyCastle.Asn1.Cms.SignerIdentifier(
                     new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber));

                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digAlgID = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                     new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                dig.BlockUpdate(imzalanacakVeriBytes, 0, imzalanacakVeriBytes.Length);
                byte[] imzaliVeriHash = new byte[dig.GetDigestSize()];
                dig.DoFinal(imzaliVeriHash, 0);

                // The same set object is hashed for signing and placed in the SignerInfo. If the
                // two encodings differed, a verifier's recomputed hash would not match.
                DerSet signedAttributes = formSignedAttributes(imzaliVeriHash, cert, this.icerikDosyaAdiBytes);
                byte[] cardSignature = null;
                DerOctetString encDigest = null;
                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digSigAlgId = null;
                // The signature algorithm follows the certificate's key algorithm OID. A key
                // algorithm other than the two the mapping knows gives null and ends here.
                string certKeyAlgId = cert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                string sigAlgoId = mapHashObjectIdToSignatureAlgObjectId(imzaOzetAlgoritmasi, certKeyAlgId);
                if (sigAlgoId == null)
                {

                    if (writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                else
                {
                    digSigAlgId = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(new DerObjectIdentifier(sigAlgoId), DerNull.Instance);

                    // The second hash covers the DER-encoded signed attributes rather than the
                    // content, as CMS requires when signed attributes are present.
                    byte[] signedAttrBytes = signedAttributes.GetDerEncoded();
                    dig.Reset();
                    dig.BlockUpdate(signedAttrBytes, 0, signedAttrBytes.Length);
                    byte[] finalAttrHash = new byte[dig.GetDigestSize()];
                    dig.DoFinal(finalAttrHash, 0);

                    if (certKeyAlgId.Equals(ECC_ALGORITHM_ID))
                    {
                        // For ECC, the card gets the bare attribute hash and returns r and s.
                        // These are re-encoded as a DER sequence before going into the SignerInfo.
                        cardSignature = CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, finalAttrHash);
                        if (cardSignature == null)
                        {
                            if (writeCons)
                            {
                                Console.WriteLine("cms - so null");
                            }
                            this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                            return null;
                        }
                        encDigest = new DerOctetString(getECCFinalValue(cardSignature));
                    }
                    else
                    {
                        // For RSA, the hash is first wrapped in a DER DigestInfo that names the
                        // digest algorithm. The card's result is then used as the signature value
                        // unchanged.
                        byte[] digInfoDerEnc = new Org.BouncyCastle.Asn1.X509.DigestInfo(digAlgID, finalAttrHash).GetDerEncoded();
                        cardSignature = CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, digInfoDerEnc);
                        encDigest = new DerOctetString(cardSignature);
                    }                   
                }

                Org.BouncyCastle.Asn1.Cms.SignerInfo sinfo = new Org.BouncyCastle.Asn1.Cms.SignerInfo(
                    signerIdtf, digAlgID, signedAttributes, digSigAlgId, encDigest, null);
                DerSet sinfoset = new DerSet(sinfo);
                DerSet digAlgIDSet = new DerSet(digAlgID);
                // Only the signer's own certificate is embedded, and no CRLs are included.
                Org.BouncyCastle.Asn1.Cms.SignedData cmsdata = new Org.BouncyCastle.Asn1.Cms.SignedData(digAlgIDSet, cinfo,
                    new DerSet(Asn1Object.FromByteArray(cert.GetEncoded())), null, sinfoset);
                return new Org.BouncyCastle.Asn1.Cms.ContentInfo(idSignedData, cmsdata).GetDerEncoded();
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    System.Console.WriteLine(exc.Message);
                    System.Console.WriteLine(exc.StackTrace);
                }
                this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                return null;
            }
        }

        /// <summary>
        /// Adds one signer to an existing attached CMS SignedData. The encapsulated content is
        /// hashed as in formCMSSignedData, and the new SignerInfo goes after the existing ones. The
        /// signer's certificate is added unless an identical encoding is already present. The
        /// input's digest algorithm set and CRLs are copied unchanged.
        /// </summary>
        private byte[] formParallelSignature(int slotIndeks, int sertifikaIndeks, byte[] cmsSignedDataBytes)
        {
            
            try
            {
                CmsSignedData signedData = new CmsSignedData(cmsSignedDataBytes);

                Org.BouncyCastle.Asn1.Cms.SignedData parsedSignedData = Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance(
                    (Asn1Sequence)new Asn1InputStream(signedData.ContentInfo.Content.GetDerEncoded()).ReadObject());

                // Detached input has no encapsulated content, so this line throws and the method
                // returns null.
                byte[] imzalanacakVeriBytes = (byte[])signedData.SignedContent.GetContent();
                DerOctetString content = new DerOctetString(imzalanacakVeriBytes);
                Org.BouncyCastle.Asn1.Cms.ContentInfo cinfo = new Org.BouncyCastle.Asn1.Cms.ContentInfo(idData, content);

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                Org.BouncyCastle.Asn1.Cms.SignerIdentifier signerIdtf = new Org.BouncyCastle.Asn1.Cms.SignerIdentifier(
                    new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber));

                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digAlgID = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                    new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                dig.BlockUpdate(imzalanacakVeriBytes, 0, imzalanacakVeriBytes.Length);
                byte[] imzaliVeriHash = new byte[dig.GetDigestSize()];
                dig.DoFinal(imzaliVeriHash, 0);

                DerSet signedAttributes = formSignedAttributes(imzaliVeriHash, cert, this.icerikDosyaAdiBytes);

                string certKeyAlgId = cert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                string sigAlgOid = mapHashObjectIdToSignatureAlgObjectId(this.imzaOzetAlgoritmasi, certKeyAlgId);
                if (sigAlgOid == null)
                {

                    if (writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                else
                {
                    Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digSigAlgId = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                        new DerObjectIdentifier(sigAlgOid), DerNull.Instance);

                    byte[] signedAttrBytes = signedAttributes.GetDerEncoded();
                    dig.Reset();
                    dig.BlockUpdate(signedAttrBytes, 0, signedAttrBytes.Length);
                    byte[] finalAttrHash = new byte[dig.GetDigestSize()];
                    dig.DoFinal(finalAttrHash, 0);
                    // The DigestInfo is built for both key types, but only the RSA call uses it;
                    // the ECC call signs finalAttrHash directly.
                    byte[] digInfoDerEnc = new Org.BouncyCastle.Asn1.X509.DigestInfo(digAlgID, finalAttrHash).GetDerEncoded();

                    // The card call follows the key type, as the signature algorithm OID does.
                    byte[] cardSignature = certKeyAlgId.Equals(ECC_ALGORITHM_ID) ? CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, finalAttrHash)
                        : CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, digInfoDerEnc);
                    if (cardSignature == null)
                    {
                        if (writeCons)
                        {
                            Console.WriteLine("cms - so null");
                        }
                        this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                        return null;
                    }
                    DerOctetString encDigest = new DerOctetString(certKeyAlgId.Equals(ECC_ALGORITHM_ID) ? getECCFinalValue(cardSignature) : cardSignature);

                    Org.BouncyCastle.Asn1.Cms.SignerInfo sinfo = new Org.BouncyCastle.Asn1.Cms.SignerInfo(
                    signerIdtf, digAlgID, signedAttributes, digSigAlgId, encDigest, null);


                    // With two existing signers the new array has three places: indexes 0 and 1
                    // take the old SignerInfos and index 2 takes the new one.
                    Asn1Encodable[] oldSignerInfosArr = new Asn1Encodable[parsedSignedData.SignerInfos.Count + 1];
                    for (int i = 0; i < parsedSignedData.SignerInfos.Count; i++)
                    {
                        oldSignerInfosArr[i] = parsedSignedData.SignerInfos[i];
                    }
                    oldSignerInfosArr[oldSignerInfosArr.Length - 1] = sinfo;
                    DerSet newSinfoset = new DerSet(oldSignerInfosArr);

                    // Certificates are compared by their full DER encoding, so a byte-identical
                    // certificate is not added twice.
                    byte[] certBytesArr = cert.GetEncoded();
                    bool alreadyIncluded = false;
                    Asn1Encodable[] parsedCertificates = new Asn1Encodable[parsedSignedData.Certificates.Count];
                    for (int i = 0; i < parsedSignedData.Certificates.Count; i++)
                    {
                        byte[] tmpBytes = parsedSignedData.Certificates[i].GetDerEncoded();
                        Asn1Object readObj = Asn1Object.FromByteArray(tmpBytes);
                        parsedCertificates[i] = readObj;
                        if (areByteArraysEqual(tmpBytes, certBytesArr))
                        {
                            alreadyIncluded = true;
                        }
                    }

                    // When the certificate is already present, the original set is reused as it
                    // is.
                    DerSet retSignCerts = (DerSet)parsedSignedData.Certificates;
                    if (!alreadyIncluded)
                    {
                        Asn1Encodable[] signCertsArray = new Asn1Encodable[parsedCertificates.Length + 1];
                        for (int i = 0; i < parsedCertificates.Length; i++)
                        {
                            signCertsArray[i] = parsedCertificates[i];
                        }
                        Asn1Object signCertObj = Asn1Object.FromByteArray(cert.GetEncoded());
                        signCertsArray[signCertsArray.Length - 1] = signCertObj;
                        retSignCerts = new DerSet(signCertsArray);
                    }

                    Org.BouncyCastle.Asn1.Cms.SignedData cmsdata = new Org.BouncyCastle.Asn1.Cms.SignedData(
                        parsedSignedData.DigestAlgorithms,
                        cinfo,
                        retSignCerts,
                        parsedSignedData.CRLs,
                        newSinfoset);

                    return new Org.BouncyCastle.Asn1.Cms.ContentInfo(idSignedData, cmsdata).GetDerEncoded();
                }
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    System.Console.WriteLine(exc.Message);
                    System.Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }
        /// <summary>
        /// Wraps a digest from the caller into a detached CMS SignedData. The encapsulated content
        /// is left out and the digest goes straight into the message-digest attribute. It must
        /// therefore have been computed with the current imzaOzetAlgoritmasi, as both public
        /// callers do.
        /// </summary>
        private byte[] formDetachedCMSSignedData(int slotIndeks, int sertifikaIndeks, byte[] veriOzeti)
        {
            try
            {
                // Here the slot bound and the state tests share one condition, and every failure
                // reports ISLEM_SIRASI_UYGUN_DEGIL.
                if ((slotIndeks >= this.slotCount) || (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU) || (this.isSessionOpenOrLogin == null) || (this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    this.hataDetayNo = SERTIFIKA_GECERSIZ;
                    return null;
                }
                // A ContentInfo with null content encodes only the content type; that is what
                // makes the signature detached.
                Org.BouncyCastle.Asn1.Cms.ContentInfo cinfo = new Org.BouncyCastle.Asn1.Cms.ContentInfo(idData, null);

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                Org.BouncyCastle.Asn1.Cms.SignerIdentifier signerIdtf = new Org.BouncyCastle.Asn1.Cms.SignerIdentifier(
                     new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber));

                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digAlgID = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                     new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                DerSet signedAttributes = formSignedAttributes(veriOzeti, cert, this.icerikDosyaAdiBytes);
                string certKeyAlgId = cert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                string sigAlgId = mapHashObjectIdToSignatureAlgObjectId(imzaOzetAlgoritmasi, certKeyAlgId);
                if (sigAlgId == null)
                {

                    if (writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digSigAlgId = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                    new DerObjectIdentifier(sigAlgId), DerNull.Instance);


                byte[] signedAttrBytes = signedAttributes.GetDerEncoded();
                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                dig.BlockUpdate(signedAttrBytes, 0, signedAttrBytes.Length);
                byte[] finalAttrHash = new byte[dig.GetDigestSize()];
                dig.DoFinal(finalAttrHash, 0);
                // Built for both key types, but the ECC call below signs finalAttrHash itself.
                byte[] digInfoDerEnc = new Org.BouncyCastle.Asn1.X509.DigestInfo(digAlgID, finalAttrHash).GetDerEncoded();

                byte[] cardSignature = certKeyAlgId.Equals(ECC_ALGORITHM_ID) ? CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, finalAttrHash)
                    : CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, digInfoDerEnc);
                if (cardSignature == null)
                {
                    if (writeCons)
                    {
                        Console.WriteLine("cms - so null");
                    }
                    this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                // Only the ECC result needs re-encoding; the RSA card result is already the final
                // signature value.
                DerOctetString encDigest = new DerOctetString(certKeyAlgId.Equals(ECC_ALGORITHM_ID) ? getECCFinalValue(cardSignature) : cardSignature);

                Org.BouncyCastle.Asn1.Cms.SignerInfo sinfo = new Org.BouncyCastle.Asn1.Cms.SignerInfo(
                    signerIdtf, digAlgID, signedAttributes, digSigAlgId, encDigest, null);
                DerSet sinfoset = new DerSet(sinfo);
                DerSet digAlgIDSet = new DerSet(digAlgID);
                Org.BouncyCastle.Asn1.Cms.SignedData cmsdata = new Org.BouncyCastle.Asn1.Cms.SignedData(digAlgIDSet, cinfo,
                    new DerSet(Asn1Object.FromByteArray(cert.GetEncoded())), null, sinfoset);
                return new Org.BouncyCastle.Asn1.Cms.ContentInfo(idSignedData, cmsdata).GetDerEncoded();
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    System.Console.WriteLine(exc.Message);
                    System.Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Same as the overload above, except that the card is called through the HSM variants with
        /// a separate private key index.
        /// </summary>
        private byte[] formDetachedCMSSignedData(int slotIndeks, int privKeyIndeks, int sertifikaIndeks, byte[] veriOzeti)
        {
            try
            {
                if ((slotIndeks >= this.slotCount) || (this.status != DURUM_FIRMA_KUTUPHANESI_YUKLU) || (this.isSessionOpenOrLogin == null) || (this.isSessionOpenOrLogin[slotIndeks] != DURUM_KART_LOGIN_TAMAM))
                {
                    this.hataDetayNo = ISLEM_SIRASI_UYGUN_DEGIL;
                    return null;
                }
                if (this.certStatusInSlots[slotIndeks][sertifikaIndeks] != 1)
                {
                    this.hataDetayNo = SERTIFIKA_GECERSIZ;
                    return null;
                }
                Org.BouncyCastle.Asn1.Cms.ContentInfo cinfo = new Org.BouncyCastle.Asn1.Cms.ContentInfo(idData, null);

                X509Certificate cert = this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika();

                Org.BouncyCastle.Asn1.Cms.SignerIdentifier signerIdtf = new Org.BouncyCastle.Asn1.Cms.SignerIdentifier(
                     new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber));

                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digAlgID = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                     new DerObjectIdentifier(this.imzaOzetAlgoritmasi), DerNull.Instance);

                DerSet signedAttributes = formSignedAttributes(veriOzeti, cert, this.icerikDosyaAdiBytes);
                string certKeyAlgId = cert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.ObjectID.ToString();
                string sigAlgId = mapHashObjectIdToSignatureAlgObjectId(imzaOzetAlgoritmasi, certKeyAlgId);
                if (sigAlgId == null)
                {

                    if (writeCons)
                    {
                        Console.WriteLine("signature alg id null");
                    }
                    this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier digSigAlgId = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                    new DerObjectIdentifier(sigAlgId), DerNull.Instance);


                byte[] signedAttrBytes = signedAttributes.GetDerEncoded();
                IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                dig.BlockUpdate(signedAttrBytes, 0, signedAttrBytes.Length);
                byte[] finalAttrHash = new byte[dig.GetDigestSize()];
                dig.DoFinal(finalAttrHash, 0);
                byte[] digInfoDerEnc = new Org.BouncyCastle.Asn1.X509.DigestInfo(digAlgID, finalAttrHash).GetDerEncoded();

                byte[] cardSignature = certKeyAlgId.Equals(ECC_ALGORITHM_ID) ? CardLibraryW.signUsingECCHSMW(slotIndeks, privKeyIndeks, sertifikaIndeks, finalAttrHash)
                    : CardLibraryW.signUsingRSAHSMW(slotIndeks, privKeyIndeks, sertifikaIndeks, digInfoDerEnc);
                if (cardSignature == null)
                {
                    if (writeCons)
                    {
                        Console.WriteLine("cms - so null");
                    }
                    this.hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
                    return null;
                }
                DerOctetString encDigest = new DerOctetString(certKeyAlgId.Equals(ECC_ALGORITHM_ID) ? getECCFinalValue(cardSignature) : cardSignature);

                Org.BouncyCastle.Asn1.Cms.SignerInfo sinfo = new Org.BouncyCastle.Asn1.Cms.SignerInfo(
                    signerIdtf, digAlgID, signedAttributes, digSigAlgId, encDigest, null);
                DerSet sinfoset = new DerSet(sinfo);
                DerSet digAlgIDSet = new DerSet(digAlgID);
                Org.BouncyCastle.Asn1.Cms.SignedData cmsdata = new Org.BouncyCastle.Asn1.Cms.SignedData(digAlgIDSet, cinfo,
                    new DerSet(Asn1Object.FromByteArray(cert.GetEncoded())), null, sinfoset);
                return new Org.BouncyCastle.Asn1.Cms.ContentInfo(idSignedData, cmsdata).GetDerEncoded();
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    System.Console.WriteLine(exc.Message);
                    System.Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Builds the signed attributes: content type, message digest, signing time, and a
        /// signing-certificate attribute. That attribute holds a hash of the signer's certificate
        /// with its issuer and serial number. A content identifier is added when one is set. If any
        /// step throws, this returns null, and the callers then fail when they encode it.
        /// </summary>
        private DerSet formSignedAttributes(byte[] messageDigestVal, X509Certificate signerCert, byte[] contentIdBytes)
        {
            try
            {
                //content-type
                DerObjectIdentifier contentTypeOid = new DerObjectIdentifier("1.2.840.113549.1.9.3");
                DerSet atrValueContentType = new DerSet(idData);
                Org.BouncyCastle.Asn1.Cms.Attribute atrContentType = new Org.BouncyCastle.Asn1.Cms.Attribute(contentTypeOid, atrValueContentType);

                //message-digest
                DerObjectIdentifier digestOid = new DerObjectIdentifier("1.2.840.113549.1.9.4");
                DerOctetString encMessageDigest = new DerOctetString(messageDigestVal);
                DerSet atrValueMessageDigest = new DerSet(encMessageDigest);
                Org.BouncyCastle.Asn1.Cms.Attribute atrMessageDigest = new Org.BouncyCastle.Asn1.Cms.Attribute(digestOid, atrValueMessageDigest);

                //signing-time
                DerObjectIdentifier signTimeOid = new DerObjectIdentifier("1.2.840.113549.1.9.5");
                // The local time is converted to UTC and stored as a UTCTime value.
                DerUtcTime signTimeVal = new DerUtcTime(TimeZoneInfo.ConvertTimeToUtc(DateTime.Now, TimeZoneInfo.Local));
                DerSet atrValueSigningTime = new DerSet(signTimeVal);
                Org.BouncyCastle.Asn1.Cms.Attribute atrSigningTime = new Org.BouncyCastle.Asn1.Cms.Attribute(signTimeOid, atrValueSigningTime);

                //signing-certificate
                Org.BouncyCastle.Asn1.Cms.Attribute atrSigningCert = null;
                // SHA_1 gets the original signing-certificate attribute, whose certificate hash
                // carries no algorithm field. Every other digest uses the V2 attribute, which
                // names the digest algorithm beside the hash.
                if (this.imzaOzetAlgoritmasi.Equals(SHA_1))
                { //signing-certificate attribute
                    DerObjectIdentifier signingCertOid = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.12");
                    // The certificate hash uses the same digest as the signature.
                    IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                    byte[] certBytesArr = signerCert.GetEncoded();
                    dig.BlockUpdate(certBytesArr, 0, certBytesArr.Length);
                    byte[] dgst = new byte[dig.GetDigestSize()];
                    dig.DoFinal(dgst, 0);
                    Org.BouncyCastle.Asn1.X509.IssuerSerial issuerSerial = new Org.BouncyCastle.Asn1.X509.IssuerSerial(
                    new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName(signerCert.IssuerDN)),
                    new DerInteger(signerCert.SerialNumber));

                    Org.BouncyCastle.Asn1.Ess.SigningCertificate signCertValue = new Org.BouncyCastle.Asn1.Ess.SigningCertificate(
                    new Org.BouncyCastle.Asn1.Ess.EssCertID(dgst, issuerSerial));
                    DerSet signedValue = new DerSet(signCertValue);
                    atrSigningCert = new Org.BouncyCastle.Asn1.Cms.Attribute(signingCertOid, signedValue);
                }
                else
                { //signing-certificate-V2 attribute
                    DerObjectIdentifier signingCertOid = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.47");
                    IDigest dig = getDigestObject(imzaOzetAlgoritmasi);
                    byte[] certBytesArr = signerCert.GetEncoded();
                    dig.BlockUpdate(certBytesArr, 0, certBytesArr.Length);
                    byte[] dgst = new byte[dig.GetDigestSize()];
                    dig.DoFinal(dgst, 0);
                    Org.BouncyCastle.Asn1.X509.IssuerSerial issuerSerial = new Org.BouncyCastle.Asn1.X509.IssuerSerial(
                        new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName(signerCert.IssuerDN)),
                        new DerInteger(signerCert.SerialNumber));
                    Org.BouncyCastle.Asn1.Ess.EssCertIDv2 essCertIDv2 = new Org.BouncyCastle.Asn1.Ess.EssCertIDv2(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                       new DerObjectIdentifier(imzaOzetAlgoritmasi)), dgst, issuerSerial);
                    Org.BouncyCastle.Asn1.Ess.SigningCertificateV2 signCertValue = new Org.BouncyCastle.Asn1.Ess.SigningCertificateV2(essCertIDv2);
                    DerSet signedValue = new DerSet(signCertValue);
                    atrSigningCert = new Org.BouncyCastle.Asn1.Cms.Attribute(signingCertOid, signedValue);
                }

                Asn1EncodableVector vector = new Asn1EncodableVector();
                vector.Add(atrContentType);
                vector.Add(atrMessageDigest);
                vector.Add(atrSigningTime);
                vector.Add(atrSigningCert);
                // The content identifier appears only after icerikDosyaAdiBelirle has been called.
                if (contentIdBytes != null)
                {
                    DerObjectIdentifier contentIdOid = new DerObjectIdentifier("1.2.840.113549.1.9.16.2.7");
                    DerOctetString encContentId = new DerOctetString(contentIdBytes);
                    DerSet atrValueContentId = new DerSet(encContentId);
                    Org.BouncyCastle.Asn1.Cms.Attribute atrContentId = new Org.BouncyCastle.Asn1.Cms.Attribute(contentIdOid, atrValueContentId);
                    vector.Add(atrContentId);
                }

                // A DER set encodes its elements in sorted order, not in the order they were
                // added.
                return new DerSet(vector);
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    System.Console.WriteLine(exc.Message);
                    System.Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Unwinds nested counter signatures on the first signer. Each level's counter signature is
        /// put into a SignedData of its own, the method recurses into it, and on the way back each
        /// level is added with its counter signature removed. The deepest level comes first and the
        /// original last: for S countersigned by C1, and C1 by C2, the result is [C1 without C2, S
        /// without C1].
        /// </summary>
        private ArrayList getOlderSignaturesList(byte[] cinfoBytes)
        {
            
            try
            {
                ArrayList retList = new ArrayList();
                CmsSignedData signData = new CmsSignedData(cinfoBytes);
                SignerInformationStore sinfoStore = signData.GetSignerInfos();
                // With no signer, no unsigned attributes or no counter signature, an empty list
                // comes back and this level is not added.
                if (sinfoStore.Count == 0)
                {
                    return retList;
                }
                Org.BouncyCastle.Asn1.Cms.SignerInfo signerInfo = ((SignerInformation)((ArrayList)sinfoStore.GetSigners())[0]).ToSignerInfo();
                if (signerInfo.UnauthenticatedAttributes == null || signerInfo.UnauthenticatedAttributes.Count == 0)
                {
                    return retList;
                }
                Org.BouncyCastle.Asn1.Cms.SignerInfo counterSig = getCounterSignatureIfExists(signerInfo);
                if (counterSig == null)
                {
                    return retList;
                }
                byte[] cSigBytes = putCounterSigInSeparateContentInfo(
                    counterSig, signerInfo.EncryptedDigest.GetOctets(), signData.GetCertificates("COLLECTION"));
                // A null from deeper down means parsing failed somewhere, and it is passed up
                // unchanged.
                retList = getOlderSignaturesList(cSigBytes);
                if (retList == null)
                {
                    return null;
                }
                Org.BouncyCastle.Asn1.Cms.SignerInfo newSignerInfo = removeCounterSignatureIfExists(signerInfo);
                Org.BouncyCastle.Asn1.Cms.ContentInfo updatedCinfo = updateSignerInfoInCmsSignedData(signData.ContentInfo, newSignerInfo);
                byte[] newCmsContInfo = updatedCinfo.GetDerEncoded();
                retList.Add(newCmsContInfo);
                return retList;
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Counts how deeply counter signatures nest on the first signer: S with C1, and C1
        /// countersigned by C2, gives 1 + (1 + 0) = 2. Failure returns -1000. A failure deeper down
        /// adds up to values such as 1 + -1000 = -999, so any negative result means failure.
        /// </summary>
        private int countCounterSignatures(byte[] cinfoBytes)
        {
            try
            {
                CmsSignedData signData = new CmsSignedData(cinfoBytes);
                SignerInformationStore sinfoStore = signData.GetSignerInfos();
                if (sinfoStore.Count == 0)
                {
                    return 0;
                }
                Org.BouncyCastle.Asn1.Cms.SignerInfo signerInfo = ((SignerInformation)((ArrayList)sinfoStore.GetSigners())[0]).ToSignerInfo();
                if (signerInfo.UnauthenticatedAttributes == null || signerInfo.UnauthenticatedAttributes.Count == 0)
                {
                    return 0;
                }

                int retCounterSigNo = 0;
                Org.BouncyCastle.Asn1.Cms.SignerInfo counterSig = getCounterSignatureIfExists(signerInfo);
                if (counterSig != null)
                {
                    byte[] cSigBytes = putCounterSigInSeparateContentInfo(
                        counterSig, signerInfo.EncryptedDigest.GetOctets(), signData.GetCertificates("COLLECTION"));

                    retCounterSigNo = 1 + countCounterSignatures(cSigBytes);
                }
                return retCounterSigNo;
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
                return -1000;
            }
        }

        /// <summary>
        /// Builds a stand-alone SignedData for one counter signature. Its encapsulated content is
        /// the parent signer's signature value, which is what a counter signature signs, so the
        /// result can be parsed like an ordinary CMS signature. All of the parent's certificates
        /// are copied in.
        /// </summary>
        private byte[] putCounterSigInSeparateContentInfo(Org.BouncyCastle.Asn1.Cms.SignerInfo counterSinfo, byte[] parentSigValBytes, Org.BouncyCastle.X509.Store.IX509Store certStore)
        {
            
            try
            {
                DerSet digAlgIDSet = new DerSet(counterSinfo.DigestAlgorithm);

                DerOctetString encapContentOctetStr = new DerOctetString(parentSigValBytes);
                Org.BouncyCastle.Asn1.Cms.ContentInfo encapContentInfo = new Org.BouncyCastle.Asn1.Cms.ContentInfo(idData, encapContentOctetStr);

                ICollection coll = certStore.GetMatches(new Org.BouncyCastle.X509.Store.X509CertStoreSelector());
                IEnumerator it = coll.GetEnumerator();

                // The array is sized from the collection count. Each certificate is re-parsed as
                // an X509CertificateStructure so the DerSet can hold it.
                Asn1Encodable[] certsArr = new Asn1Encodable[coll.Count];
                int i = 0;
                while (it.MoveNext())
                {
                    Org.BouncyCastle.Asn1.X509.X509CertificateStructure cert =
                    Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(new Asn1InputStream(
                ((X509Certificate)it.Current).GetEncoded()).ReadObject());
                    certsArr[i] = cert;
                    i++;
                }

                DerSet certs = new DerSet(certsArr);

                DerSet counterSinfoSet = new DerSet(counterSinfo);
                Org.BouncyCastle.Asn1.Cms.SignedData tmpSignData = new Org.BouncyCastle.Asn1.Cms.SignedData(
                    digAlgIDSet, encapContentInfo, certs, null, counterSinfoSet);


                return new Org.BouncyCastle.Asn1.Cms.ContentInfo(
                    idSignedData, tmpSignData).GetDerEncoded();
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a copy of the SignedData in which the whole signer set is replaced by the single
        /// given SignerInfo. Digest algorithms, content, certificates and CRLs are kept, and any
        /// other signers in the input are dropped.
        /// </summary>
        private Org.BouncyCastle.Asn1.Cms.ContentInfo updateSignerInfoInCmsSignedData(
            Org.BouncyCastle.Asn1.Cms.ContentInfo cinfo, Org.BouncyCastle.Asn1.Cms.SignerInfo updatedSignerInfo)
        {
            try
            {
                DerSet sinfoset = new DerSet(new Asn1EncodableVector(updatedSignerInfo));
                Org.BouncyCastle.Asn1.Cms.SignedData parsedData = Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance((Asn1Sequence)new Asn1InputStream(cinfo.Content.GetDerEncoded()).ReadObject());
                Org.BouncyCastle.Asn1.Cms.SignedData newParsedData = new Org.BouncyCastle.Asn1.Cms.SignedData(parsedData.DigestAlgorithms, parsedData.EncapContentInfo,
                                                        parsedData.Certificates, parsedData.CRLs, sinfoset);
                return new Org.BouncyCastle.Asn1.Cms.ContentInfo(cinfo.ContentType, newParsedData);
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a new digest for one of the six known OIDs, or null for any other. The callers'
        /// next BlockUpdate then throws, and their catch blocks turn that into a null or error
        /// result.
        /// </summary>
        private IDigest getDigestObject(string algorithmOid)
        {
            try
            {
                if (algorithmOid.Equals(SHA_1))
                {
                    return new Sha1Digest();
                }
                else if (algorithmOid.Equals(SHA_224))
                {
                    return new Sha224Digest();
                }
                else if (algorithmOid.Equals(SHA_256))
                {
                    return new Sha256Digest();
                }
                else if (algorithmOid.Equals(SHA_384))
                {
                    return new Sha384Digest();
                }
                else if (algorithmOid.Equals(SHA_512))
                {
                    return new Sha512Digest();
                }
                else if (algorithmOid.Equals(WHIRLPOOL))
                {
                    return new WhirlpoolDigest();
                }
                return null;
            }
            catch (Exception exc)
            {
                if (writeCons)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Finds the issuer among kokler in two steps. First it collects candidates whose subject
        /// matches the certificate's issuer name, then it takes the first whose public key verifies
        /// the signature. Returns null when no name matches or no candidate verifies.
        /// </summary>
        private X509Certificate findDirectIssuer(X509Certificate tbvcert, ArrayList kokler)
        {
            ArrayList matchingRoots = new ArrayList();
            int i;
            for (i = 0; i < kokler.Count; i++)
            {
                if (tbvcert.IssuerDN.Equivalent(((X509Certificate)kokler[i]).SubjectDN))
                {
                    matchingRoots.Add(kokler[i]);
                }
            }
            if (matchingRoots.Count == 0)
            {
                return null;
            }
            X509Certificate retCert = null;
            for (i = 0; i < matchingRoots.Count; i++)
            {
                try
                {
                    tbvcert.Verify(((X509Certificate)matchingRoots[i]).GetPublicKey());
                    retCert = (X509Certificate)matchingRoots[i];
                    break;
                }
                catch (Exception verif)
                {
                    continue;
                }
            }
            return retCert;
        }

        /// <summary>
        /// Makes sure the certificate's direct issuer is in eshsSertifikalari. When it is missing,
        /// the issuer is downloaded from the address SertifikaBilgiNesnesi reads from the
        /// certificate, and the same is done one level up. Returns true only when some level finds
        /// its direct issuer already loaded.
        /// </summary>
        private bool downloadSubRootChainIfNotInStore(X509Certificate toBeVerifiedCert)
        {
            try
            {
                X509Certificate issuer = findDirectIssuer(toBeVerifiedCert, this.eshsSertifikalari);
                if (issuer != null)
                {
                    return true;
                }
                else
                {
                    if (writeCons)
                    {
                        Console.WriteLine("Direct issuer not in store");
                    }
                    SertifikaBilgiNesnesi sbn = new SertifikaBilgiNesnesi(toBeVerifiedCert.GetEncoded());
                    string issuerCertAddr = sbn.sertifikayiImzalayanESHSSertifikasiAdresiniAl();
                    if (issuerCertAddr == null)
                    {
                        if (writeCons)
                        {
                            Console.WriteLine("Issuer cert address null");
                        }
                        return false;
                    }
                    if (writeCons)
                    {
                        Console.WriteLine("Issuer cert address = " + issuerCertAddr);
                    }

                    WebClient client = new WebClient();
                    // Network and parse errors throw out to the outer catch, which returns false.
                    byte[] issuerCertBytes = client.DownloadData(issuerCertAddr);
                    X509Certificate issuerCert = new X509CertificateParser().ReadCertificate(issuerCertBytes);
                    if (writeCons)
                    {
                        Console.WriteLine("Downloaded : " + issuerCert.SubjectDN.ToString());
                    }

                    // The downloaded certificate is accepted only if its subject matches the
                    // issuer name and its key verifies the certificate's signature.
                    if (toBeVerifiedCert.IssuerDN.Equivalent(issuerCert.SubjectDN))
                    {
                        try
                        {
                            toBeVerifiedCert.Verify(issuerCert.GetPublicKey());
                        }
                        catch (Exception verif)
                        {
                            if (writeCons)
                            {
                                Console.WriteLine("tobeVerifiedCert can not be verified by downloaded issuer cert");
                            }
                            return false;
                        }
                    }
                    else
                    {
                        if (writeCons)
                        {
                            Console.WriteLine("tobeVerifiedCert can not be verified by downloaded issuer cert");
                        }
                        return false;
                    }

                    // A downloaded self-signed root is not one of the loaded roots (findDirectIssuer
                    // would have found it), so the chain does not reach the store.
                    if (issuerCert.SubjectDN.Equivalent(issuerCert.IssuerDN))
                    { //self signed - kok sertifika
                        try
                        {
                            issuerCert.Verify(issuerCert.GetPublicKey());
                            return false;
                        }
                        catch (Exception verif)
                        {
                            if (writeCons)
                            {
                                Console.WriteLine("issuer cert verification failure");
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Added before recursing, so that sertifikayiDogrula's loop can find it as
                        // an issuer once the walk succeeds.
                        this.eshsSertifikalari.Add(issuerCert);
                        if (writeCons)
                        {
                            Console.WriteLine("issuer cert added to store");
                        }
                        // The recursion moves one level up per downloaded intermediate, and any
                        // failure along the way makes the whole result false and takes the
                        // downloaded certificate out of the store again.
                        if (downloadSubRootChainIfNotInStore(issuerCert))
                        {
                            return true;
                        }
                        this.eshsSertifikalari.Remove(issuerCert);
                        return false;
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
                return false;
            }
        }

        /// <summary>
        /// This overload always passes WHIRLPOOLWithRSA as the key algorithm, so it only ever
        /// returns RSA signature OIDs.
        /// </summary>
        protected internal static string mapHashObjectIdToSignatureAlgObjectId(string hashObjectId)
        {
            return mapHashObjectIdToSignatureAlgObjectId(hashObjectId, WHIRLPOOLWithRSA);
        }

        /// <summary>
        /// Maps a digest OID and a key algorithm OID to the combined signature algorithm OID; for
        /// example, SHA_256 with ECC_ALGORITHM_ID gives SHA256withECDSA. The RSA branch is taken
        /// when keyAlgId equals WHIRLPOOLWithRSA. Any other key algorithm, a null argument, or
        /// WHIRLPOOL with an ECC key gives null.
        /// </summary>
        public static string mapHashObjectIdToSignatureAlgObjectId(string hashObjectId, string keyAlgId)
        {
            if ((hashObjectId == null) || (keyAlgId == null))
            {
                return null;
            }
            if (keyAlgId.Equals(WHIRLPOOLWithRSA))
            {
                if (hashObjectId.Equals(SHA_1))
                {
                    return SHA1WithRSA;
                }
                else if (hashObjectId.Equals(SHA_224))
                {
                    return SHA224WithRSA;
                }
                else if (hashObjectId.Equals(SHA_256))
                {
                    return SHA256WithRSA;
                }
                else if (hashObjectId.Equals(SHA_384))
                {
                    return SHA384WithRSA;
                }
                else if (hashObjectId.Equals(SHA_512))
                {
                    return SHA512WithRSA;
                }
                else if (hashObjectId.Equals(WHIRLPOOL))
                {
                    return WHIRLPOOLWithRSA;
                }
                else
                {
                    return null;
                }
            }
            else if (keyAlgId.Equals(ECC_ALGORITHM_ID))
            {
                if (hashObjectId.Equals(SHA_1))
                {
                    return SHA1withECDSA;
                }
                else if (hashObjectId.Equals(SHA_224))
                {
                    return SHA224withECDSA;
                }
                else if (hashObjectId.Equals(SHA_256))
                {
                    return SHA256withECDSA;
                }
                else if (hashObjectId.Equals(SHA_384))
                {
                    return SHA384withECDSA;
                }
                else if (hashObjectId.Equals(SHA_512))
                {
                    return SHA512withECDSA;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Compares byte by byte. Two nulls, or a single null, compare as not equal.
        /// </summary>
        protected internal static bool areByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == null || b2 == null)
            {
                return false;
            }
            if (b1.Length != b2.Length)
            {
                return false;
            }
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports the version of the assembly this class is compiled into.
        /// </summary>
        public string getAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Re-encodes a raw ECDSA signature as the DER SEQUENCE { INTEGER r, INTEGER s } that CMS
        /// and X.509 expect. The card returns r and s concatenated, with each half the same length.
        /// For example, a 64-byte input gives r and s of 32 bytes each; each INTEGER then holds at
        /// most 33 bytes, so the result is at most 72 bytes.
        /// </summary>
        public static byte[] getECCFinalValue(byte[] signatureOutput)
        {

            // The first half of the card output is taken as r and the second half as s.
            byte[] bytesR = new byte[signatureOutput.Length / 2];
            byte[] bytesS = new byte[signatureOutput.Length / 2];
            Array.Copy(signatureOutput, 0, bytesR, 0, bytesR.Length);
            Array.Copy(signatureOutput, bytesR.Length, bytesS, 0, bytesS.Length);
            // DER INTEGER: no leading zero bytes, and a leading zero when the high bit is set
            bytesR = new Org.BouncyCastle.Math.BigInteger(1, bytesR).ToByteArray();
            bytesS = new Org.BouncyCastle.Math.BigInteger(1, bytesS).ToByteArray();
            // The 6 extra bytes are the SEQUENCE tag and length plus the tag and length of each
            // INTEGER, and the length byte counts everything after the first two bytes. For
            // example, if r has its high bit set it grows to 33 bytes while s stays 32. That gives
            // 71 bytes in all, with a sequence length of 69.
            byte[] finalValue = new byte[bytesR.Length + bytesS.Length + 6];
            finalValue[0] = 0x30;
            finalValue[1] = (byte)(finalValue.Length - 2);
            int cnt = 2;

            finalValue[cnt++] = 0x02;
            finalValue[cnt++] = (byte)(bytesR.Length);
            Array.Copy(bytesR, 0, finalValue, cnt, bytesR.Length);
            cnt += bytesR.Length;

            finalValue[cnt++] = 0x02;
            finalValue[cnt++] = (byte)(bytesS.Length);
            Array.Copy(bytesS, 0, finalValue, cnt, bytesS.Length);
            return finalValue;
        }
    }
}

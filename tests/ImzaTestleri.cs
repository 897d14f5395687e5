/*
 * Runs ImzaIslemNesnesi and HSMImzaIslemNesnesi end to end against the token behind CardLibraryW
 * and the certificates of a shared SanalEshsOrtami fixture, and checks each produced signature
 * independently with BouncyCastle. Most tests first take the signing object through a fixed order:
 * load the PKCS#11 library, open a session on slot 0, log in, pick a digest, load root and
 * sub-root, and validate the card certificates. Skipping a step gives ISLEM_SIRASI_UYGUN_DEGIL or
 * SERTIFIKA_GECERSIZ instead of a signature. Card certificate index 0 is the RSA certificate and 1
 * the EC one. Dispose finalizes the static CardLibraryW so a loaded library does not carry into
 * the next test.
 */
using System;
using System.IO;
using System.Linq;
using BralaNix;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SanalEshs;
using SmartcardLibraryWrapper;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another and passes the same fixture
    /// instance to each constructor; running in parallel would let two tests load and finalize the
    /// single static CardLibraryW at the same time.
    /// </summary>
    [Collection("SanalEshs")]
    public class ImzaTestleri : IDisposable
    {
        const int TAMAM = ImzaIslemNesnesi.ISLEM_TAMAM;
        readonly SanalEshsOrtami o;
        /// <summary>
        /// This is the sample content signed in most tests. The detached-signature tests give these
        /// same bytes back to BouncyCastle as the external content, so the signed data and the
        /// verified data must stay the same array.
        /// </summary>
        readonly byte[] veri = System.Text.Encoding.UTF8.GetBytes("imzalanacak belge");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with a fresh signing
        /// object; only CardLibraryW's static state is shared, and Dispose resets it.
        /// </summary>
        ImzaIslemNesnesi imza = new ImzaIslemNesnesi();

        public ImzaTestleri(SanalEshsOrtami ortam) { o = ortam; }

        public void Dispose()
        {
            // The return code is ignored, so tests that never loaded the library, or that ended
            // card operations themselves, still dispose. The CardLibraryW shown here returns
            // CKR_CRYPTOKI_NOT_INITIALIZED in that case rather than throwing.
            CardLibraryW.finalizeW();
        }

        // kütüphane yüklü, oturum açık, PIN girilmiş, kök ve alt kök yüklü, sertifikalar doğrulanmış
        ImzaIslemNesnesi hazir()
        {
            // Both card certificates are validated at the end because signing calls refuse a
            // certificate that has not passed sertifikayiDogrula, as
            // Imza_SiraDisiVeDogrulanmamisSertifikaReddedilir shows. The object returned is the
            // imza field itself.
            Assert.Equal(TAMAM, imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll"));
            Assert.Equal(TAMAM, imza.akilliKartOturumuAc(0));
            Assert.Equal(TAMAM, imza.akilliKartLogin(0, Kurulum.KART_PIN));
            Assert.Equal(TAMAM, imza.imzaOzetAlgoritmasiBelirle(ImzaIslemNesnesi.SHA_256));
            imza.eshsSertifikasiYukle(o.Sertifika("kok").GetEncoded());
            imza.eshsSertifikasiYukle(o.Sertifika("alt").GetEncoded());
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERLI, imza.sertifikayiDogrula(0, 0));
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERLI, imza.sertifikayiDogrula(0, 1));
            return imza;
        }

        static SignerInformation tekImzaci(CmsSignedData cms)
        {
            // Single throws when the package holds no top-level signer or more than one, which
            // fails the calling test.
            return cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        }

        // imzacı, paketteki sertifikasıyla doğrulanır; signing-certificate-v2 özeti de kontrol edilir
        static void dogrula(CmsSignedData cms, SignerInformation imzaci)
        {
            // GetMatches with the SignerID takes the certificate the signer points at from the
            // package's own certificate set. The check fails if that certificate was left out or a
            // different one was embedded.
            X509Certificate sertifika = cms.GetCertificates("Collection").GetMatches(imzaci.SignerID).Cast<X509Certificate>().Single();
            Assert.True(imzaci.Verify(sertifika));
            // This is the OID of the ESS signing-certificate-v2 signed attribute. If the attribute
            // is absent, the indexer gives null and the next line throws, which fails the test.
            var v2 = imzaci.SignedAttributes[new DerObjectIdentifier("1.2.840.113549.1.9.16.2.47")];
            var essCert = Org.BouncyCastle.Asn1.Ess.SigningCertificateV2.GetInstance(v2.AttrValues[0]).GetCerts()[0];
            // The hash stored in the attribute must equal a fresh hash of the embedded
            // certificate, computed with the algorithm the attribute itself names.
            Assert.Equal(DigestUtilities.CalculateDigest(essCert.HashAlgorithm.Algorithm, sertifika.GetEncoded()), essCert.GetCertHash());
        }

        [Fact]
        public void KutuphaneYuklenirSlotlarOkunur()
        {
            // The library name is passed unchanged. The CardLibraryW shown here loads that path
            // only when such a file exists; otherwise it takes the module path from the
            // PKCS11_MODULE environment variable.
            Assert.Equal(TAMAM, imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll"));
            // Exactly one slot is expected, and its description must start with "SoftHSM".
            Assert.Equal(1, imza.slotSayisiAl());
            Assert.StartsWith("SoftHSM", imza.slotIsmiAl(0));
            // A second load on the same object is refused as out of order rather than reloading.
            // After akilliKartIslemleriniSonlandir the slot count drops back to 0.
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll"));
            Assert.Equal(TAMAM, imza.akilliKartIslemleriniSonlandir());
            Assert.Equal(0, imza.slotSayisiAl());
        }

        [Fact]
        public void OturumAcilirSertifikalarOkunur()
        {
            imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll");
            Assert.Equal(TAMAM, imza.akilliKartOturumuAc(0));
            // Certificates can be read right after the session opens, with no login. There are two
            // of them, RSA first and EC second. CardLibraryW as shown sorts them by the hex text
            // of their CKA_ID, so the token's IDs decide this order.
            Assert.Equal(2, imza.sertifikaSayisiAl(0));
            Assert.Equal(o.Sertifika("rsa").GetEncoded(), imza.sertifikayiAl(0, 0));
            Assert.Equal(o.Sertifika("ec").GetEncoded(), imza.sertifikayiAl(0, 1));
            // Opening a slot that is already open is refused. Closing it first lets a second open
            // succeed.
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.akilliKartOturumuAc(0));
            Assert.Equal(TAMAM, imza.akilliKartOturumuKapat(0));
            Assert.Equal(TAMAM, imza.akilliKartOturumuAc(0));
        }

        [Fact]
        public void EshsKokleriUcBicimdeYuklenir()
        {
            // The root is written as base64 text so the same certificate can be loaded from bytes,
            // from a file and from a base64 file. None of these loads needs a library or a
            // session.
            string base64 = Path.Combine(o.Klasor, "kok.b64");
            File.WriteAllText(base64, Convert.ToBase64String(o.Sertifika("kok").GetEncoded()));
            Assert.Equal(TAMAM, imza.eshsSertifikasiYukle(o.Sertifika("alt").GetEncoded()));
            Assert.Equal(TAMAM, imza.eshsSertifikasiDosyadanYukle(Path.Combine(o.Klasor, "kok.crt")));
            // Loading the same root a second time, this time from base64, still returns TAMAM.
            Assert.Equal(TAMAM, imza.eshsSertifikasiBase64DosyadanYukle(base64));
            // The base64 loader rejects kok.crt, the file that the plain file loader accepted two
            // lines earlier.
            Assert.Equal(ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU, imza.eshsSertifikasiBase64DosyadanYukle(Path.Combine(o.Klasor, "kok.crt")));
            // Validation from raw bytes needs no card session. The fixture's "iptal" certificate
            // chains up to the loaded roots and this call reports it as valid.
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERLI, imza.sertifikayiDogrula(o.Sertifika("iptal").GetEncoded()));
        }

        [Fact]
        public void EksikAltKokIndirilirYanlisiReddedilir()
        {
            imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll");
            imza.akilliKartOturumuAc(0);
            imza.eshsSertifikasiDosyadanYukle(Path.Combine(o.Klasor, "kok.crt"));
            // Only the root is loaded and downloading is off, so card certificate 0 has no
            // sub-root to chain through and is rejected.
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERSIZ, imza.sertifikayiDogrula(0, 0));
            imza.altKokleriOtomatikIndir(true);
            // This certificate is signed with the real sub-root key, but its CA-issuers address
            // points at kok.crt instead of alt.crt. The file it downloads is not its issuer, so
            // validation must fail even with downloading switched on.
            X509Certificate yanlisAdresli = Kurulum.sertifikaUret(new X509Name("CN=Yanlis Adres"), Kurulum.ecAnahtarUret().Public, o.Sertifika("alt"),
                new Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair(o.Sertifika("alt").GetPublicKey(), o.Anahtar("alt")), DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddYears(1),
                g => g.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(AccessDescription.IdADCAIssuers,
                    new GeneralName(GeneralName.UniformResourceIdentifier, o.Adres + "/kok.crt"))));
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERSIZ, imza.sertifikayiDogrula(yanlisAdresli.GetEncoded()));
            // SertifikaBilgileriOkunur shows that the RSA certificate names alt.crt, so the
            // download now completes the chain. sonDogrulamaKokZinciriAl lists that chain from the
            // sub-root up to the root.
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERLI, imza.sertifikayiDogrula(0, 0));
            Assert.Equal(new[] { o.Sertifika("alt").GetEncoded(), o.Sertifika("kok").GetEncoded() }, imza.sonDogrulamaKokZinciriAl().Cast<byte[]>());
        }

        [Fact]
        public void EshsZinciriOcspYoksaCrlIleKontrolEdilir()
        {
            // With both roots loaded by hazir, the chain check succeeds and leaves the detail code
            // at 0.
            hazir();
            Assert.Equal(ImzaIslemNesnesi.ESHS_ZINCIRI_DOGRULANDI, imza.eshsZinciriGecerlilikKontroluYap());
            Assert.Equal(0, imza.eshsZinciriDogrulamaHataDetayKoduAl());
        }

        [Fact]
        public void PinGirisiVeCikisi()
        {
            imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll");
            imza.akilliKartOturumuAc(0);
            // A wrong PIN gives PIN_HATALI and still allows the right PIN next. A second login
            // while logged in and a second logout are both refused as out of order.
            Assert.Equal(ImzaIslemNesnesi.PIN_HATALI, imza.akilliKartLogin(0, "000000"));
            Assert.Equal(TAMAM, imza.akilliKartLogin(0, Kurulum.KART_PIN));
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.akilliKartLogin(0, Kurulum.KART_PIN));
            Assert.Equal(TAMAM, imza.akilliKartLogout(0));
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.akilliKartLogout(0));
        }

        [Fact]
        public void OzetAlgoritmasiVeIcerikAdiImzayaYansir()
        {
            hazir();
            // SHA-1 is refused, and the earlier SHA-256 choice is replaced by SHA-512 for the next
            // signature.
            Assert.Equal(ImzaIslemNesnesi.ISLEM_YAPILIRKEN_HATA_OLUSTU, imza.imzaOzetAlgoritmasiBelirle(ImzaIslemNesnesi.SHA_1));
            Assert.Equal(TAMAM, imza.imzaOzetAlgoritmasiBelirle(ImzaIslemNesnesi.SHA_512));
            imza.icerikDosyaAdiBelirle("belge.txt");
            SignerInformation imzaci = tekImzaci(new CmsSignedData(imza.imzaOlustur(0, 0, veri)));
            // The constants are OID strings. The signature OID equals SHA512WithRSA because
            // certificate 0 is the RSA one.
            Assert.Equal(ImzaIslemNesnesi.SHA_512, imzaci.DigestAlgOid);
            Assert.Equal(ImzaIslemNesnesi.SHA512WithRSA, imzaci.EncryptionAlgOid);
            // 1.2.840.113549.1.9.16.2.7 is the content-identifier attribute. Its octet string
            // holds, as UTF-8 bytes, the name given to icerikDosyaAdiBelirle.
            var icerikAdi = imzaci.SignedAttributes[new DerObjectIdentifier("1.2.840.113549.1.9.16.2.7")];
            Assert.Equal("belge.txt", System.Text.Encoding.UTF8.GetString(((Asn1OctetString)icerikAdi.AttrValues[0]).GetOctets()));
        }

        [Fact]
        public void BasitImzaRsaVeEcc()
        {
            hazir();
            byte[] ozet = DigestUtilities.CalculateDigest("SHA-256", veri);
            // SHA256withRSA verification over veri succeeds only if exactly this DER DigestInfo
            // was padded and signed. The DigestInfo holds the SHA-256 OID, NULL parameters and the
            // 32-byte hash, 51 bytes in all. "1.2.840.113549.1.1.1" is the rsaEncryption OID.
            byte[] digestInfo = new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(ImzaIslemNesnesi.SHA_256), DerNull.Instance), ozet).GetDerEncoded();
            byte[] rsaImza = imza.basitImzaOlustur(0, 0, digestInfo, "1.2.840.113549.1.1.1");
            var dogrulayici = SignerUtilities.GetSigner("SHA256withRSA");
            dogrulayici.Init(false, o.Sertifika("rsa").GetPublicKey());
            dogrulayici.BlockUpdate(veri, 0, veri.Length);
            Assert.True(dogrulayici.VerifySignature(rsaImza));

            // The EC path takes the bare 32-byte hash instead. BouncyCastle's SHA256withECDSA
            // verifier accepts the result, so it comes back DER encoded.
            byte[] ecImza = imza.basitImzaOlustur(0, 1, ozet, ImzaIslemNesnesi.ECC_ALGORITHM_ID);
            dogrulayici = SignerUtilities.GetSigner("SHA256withECDSA");
            dogrulayici.Init(false, o.Sertifika("ec").GetPublicKey());
            dogrulayici.BlockUpdate(veri, 0, veri.Length);
            Assert.True(dogrulayici.VerifySignature(ecImza));
        }

        [Fact]
        public void KapsayanCadesImzasi()
        {
            hazir();
            CmsSignedData cms = new CmsSignedData(imza.imzaOlustur(0, 0, veri));
            // In an enveloping signature the content is embedded in the package and must come back
            // byte for byte.
            Assert.Equal(veri, (byte[])cms.SignedContent.GetContent());
            dogrula(cms, tekImzaci(cms));
        }

        [Fact]
        public void SeriImzaHerSeviyedeDogrulanir()
        {
            hazir();
            byte[] ilk = imza.imzaOlustur(0, 0, veri);
            // Passing an existing signature to imzaOlustur adds a counter-signature instead of
            // wrapping it. The EC signature lands under the first RSA signer, and the third
            // signature (RSA) lands under the EC counter-signature.
            byte[] ikinci = imza.imzaOlustur(0, 1, ilk);
            byte[] ucuncu = imza.imzaOlustur(0, 0, ikinci);
            CmsSignedData cms = new CmsSignedData(ucuncu);
            // The package holds only two certificates although the RSA certificate signed twice,
            // so a repeated signer certificate is not added again.
            Assert.Equal(2, cms.GetCertificates("Collection").GetMatches(null).Count);
            SignerInformation dis = tekImzaci(cms);
            dogrula(cms, dis);
            // Counter-signatures are checked directly against the fixture's certificates; only the
            // outer signer goes through dogrula.
            SignerInformation seri1 = dis.GetCounterSignatures().GetSigners().Cast<SignerInformation>().Single();
            Assert.True(seri1.Verify(o.Sertifika("ec")));
            SignerInformation seri2 = seri1.GetCounterSignatures().GetSigners().Cast<SignerInformation>().Single();
            Assert.True(seri2.Verify(o.Sertifika("rsa")));
            // 1.2.840.113549.1.9.3 is the content-type attribute, which the innermost
            // counter-signature must not carry.
            Assert.Null(seri2.SignedAttributes[new DerObjectIdentifier("1.2.840.113549.1.9.3")]);
        }

        [Fact]
        public void ParalelImzaIkiImzaciylaDogrulanir()
        {
            hazir();
            // paralelImzaOlustur adds the EC signer beside the existing RSA signer of the same
            // content. Each of the two top-level signers must pass the full check, including its
            // own certificate hash.
            CmsSignedData cms = new CmsSignedData(imza.paralelImzaOlustur(0, 1, imza.imzaOlustur(0, 0, veri)));
            Assert.Equal(2, cms.GetSignerInfos().Count);
            foreach (SignerInformation imzaci in cms.GetSignerInfos().GetSigners())
            {
                dogrula(cms, imzaci);
            }
        }

        [Fact]
        public void AyrikImzaVeriDosyaVeHazirOzet()
        {
            hazir();
            string dosya = Path.Combine(o.Klasor, "belge.bin");
            File.WriteAllBytes(dosya, veri);
            byte[] dosyadan;
            // başka bir programın yalnız okumak için açtığı belge de imzalanır
            using (new FileStream(dosya, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // This works only if dosyadanAyrikImzaOlustur opens the file for reading alone and
                // lets other readers share it, because the open handle above allows nothing but
                // reading.
                dosyadan = imza.dosyadanAyrikImzaOlustur(0, 1, dosya);
            }
            // There are three detached forms: from bytes, from the file with the EC certificate,
            // and from a ready SHA-256 hash. Each must verify once BouncyCastle is given veri as
            // the external content.
            byte[][] imzalar = {
                imza.ayrikImzaOlustur(0, 0, veri),
                dosyadan,
                imza.hazirOzetImzala(0, 0, DigestUtilities.CalculateDigest("SHA-256", veri)) };
            foreach (byte[] ayrik in imzalar)
            {
                CmsSignedData cms = new CmsSignedData(new CmsProcessableByteArray(veri), ayrik);
                dogrula(cms, tekImzaci(cms));
            }
            // A missing file gives null instead of an exception.
            Assert.Null(imza.dosyadanAyrikImzaOlustur(0, 0, dosya + ".yok"));
        }

        [Fact]
        public void DisaridaImzalananOzetBirlestirilir()
        {
            hazir();
            byte[] sertifika = o.Sertifika("rsa").GetEncoded();
            byte[] ozet = DigestUtilities.CalculateDigest("SHA-256", veri);
            DateTime zaman = DateTime.Now;
            string iz = Path.Combine(o.Klasor, "oznitelikler.der");
            // The input to sign is built from the certificate, hash, time and path iz. It is
            // signed with the card's RSA key the same way a DigestInfo is in BasitImzaRsaVeEcc.
            // The merge call then gets the same four values plus that signature and must give a
            // detached package that verifies over veri.
            byte[] imzaGirdisi = imza.createDigestInfo(sertifika, ozet, zaman, iz);
            byte[] disImza = imza.basitImzaOlustur(0, 0, imzaGirdisi, "1.2.840.113549.1.1.1");
            CmsSignedData cms = new CmsSignedData(new CmsProcessableByteArray(veri), imza.hazirOzetHesaplaImzaylaBirlestir(sertifika, ozet, disImza, zaman, iz));
            dogrula(cms, tekImzaci(cms));
            // createSignatureInput is only checked for returning something for the same values.
            Assert.NotNull(imza.createSignatureInput(sertifika, ozet, zaman, iz));
        }

        [Fact]
        public void RsaIleSifrelenenVeriCozulur()
        {
            hazir();
            // The data is encrypted with PKCS#1 v1.5 under the RSA certificate's public key, so
            // only the matching card key, reached through certificate index 0, can return veri.
            Pkcs1Encoding sifreleyici = new Pkcs1Encoding(new RsaEngine());
            sifreleyici.Init(true, o.Sertifika("rsa").GetPublicKey());
            byte[] sifreli = sifreleyici.ProcessBlock(veri, 0, veri.Length);
            Assert.Equal(veri, imza.veriDesifrele(0, 0, sifreli));
        }

        [Fact]
        public void KarttakiSertifikaOcspVeCrl()
        {
            // Before the library is loaded, the OCSP query is refused as out of order rather than
            // reported as a certificate status.
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.akilliKarttakiSertifikaOCSPSorgusuYap(0, 0));
            hazir();
            Assert.Equal(ImzaIslemNesnesi.OCSP_SERTIFIKA_GECERLI, imza.akilliKarttakiSertifikaOCSPSorgusuYap(0, 0));
            // The CRL check runs on the EC certificate (index 1), while OCSP ran on the RSA one.
            Assert.Equal(ImzaIslemNesnesi.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI, imza.akilliKarttakiSertifikaCRLKontroluYap(0, 1));
        }

        [Fact]
        public void KarttakiSertifikaIcerikKontrolleri()
        {
            hazir();
            // The qualified-status and policy checks use the RSA certificate. The non-repudiation
            // key usage and the e-invoice extended key usage and policies are checked on the EC
            // certificate. Each check returns its own success constant rather than TAMAM.
            Assert.Equal(ImzaIslemNesnesi.NITELIKLI, imza.akilliKarttakiSertifikaNitelikKontroluYap(0, 0));
            Assert.Equal(ImzaIslemNesnesi.ILKELER_UYGUN, imza.akilliKarttakiSertifikaIlkeKontroluYap(0, 0));
            Assert.Equal(ImzaIslemNesnesi.ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_TAMAM, imza.akilliKarttakiSertifikaAnahtarKullanimiKontroluYap(0, 1));
            Assert.Equal(ImzaIslemNesnesi.GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_TAMAM, imza.akilliKarttakiSertifikaFaturaAnahtarKullanimiKontroluYap(0, 1));
            Assert.Equal(ImzaIslemNesnesi.ILKELER_FATURA_IMZALAMA_UYGUN, imza.akilliKarttakiSertifikaFaturaIlkeKontroluYap(0, 1));
        }

        [Fact]
        public void SertifikaBilgileriOkunur()
        {
            // SertifikaBilgiNesnesi parses the certificate bytes on its own, with no library,
            // session or roots loaded.
            SertifikaBilgiNesnesi bilgi = new SertifikaBilgiNesnesi(o.Sertifika("rsa").GetEncoded());
            Assert.Equal("Sanal Kisi RSA", bilgi.sertifikaSahibiIsimAl());
            Assert.Equal("TR", bilgi.sertifikaSahibiUlkeKoduAl());
            Assert.Equal(Kurulum.TCKN, bilgi.sertifikaSahibiTCKNAl());
            // An absent organization comes back as null, not as an empty string.
            Assert.Null(bilgi.sertifikaSahibiKurumAl());
            Assert.Equal("Sanal ESHS Alt", bilgi.sertifikaESHSIsimAl());
            // The serial number is expected in the form BouncyCastle's BigInteger gives in base
            // 16.
            Assert.Equal(o.Sertifika("rsa").SerialNumber.ToString(16), bilgi.sertifikaSeriNoHexAl());
            Assert.Equal(o.Adres + "/alt.crt", bilgi.sertifikayiImzalayanESHSSertifikasiAdresiniAl());
            // A certificate with no CA-issuers address gives null. So do bytes that are not a
            // certificate at all, instead of an exception.
            Assert.Null(new SertifikaBilgiNesnesi(o.Sertifika("kok").GetEncoded()).sertifikayiImzalayanESHSSertifikasiAdresiniAl());
            Assert.Null(new SertifikaBilgiNesnesi(new byte[] { 1, 2, 3 }).sertifikayiImzalayanESHSSertifikasiAdresiniAl());
        }

        [Fact]
        public void Imza_SiraDisiVeDogrulanmamisSertifikaReddedilir()
        {
            imza.akilliKartFirmaKutuphanesiYukle("akisp11.dll");
            imza.akilliKartOturumuAc(0);
            // Signing calls report failure by returning null and leave the reason in
            // hataDetayNumarasiAl. First the reason is out of order, because no PIN was entered;
            // after login it is SERTIFIKA_GECERSIZ, because no certificate was validated.
            Assert.Null(imza.imzaOlustur(0, 0, veri));
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.hataDetayNumarasiAl());
            Assert.Null(imza.ayrikImzaOlustur(0, 0, veri));
            Assert.Equal(ImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, imza.hataDetayNumarasiAl());
            imza.akilliKartLogin(0, Kurulum.KART_PIN);
            Assert.Null(imza.imzaOlustur(0, 0, veri));
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERSIZ, imza.hataDetayNumarasiAl());
            string dosya = Path.Combine(o.Klasor, "dogrulanmamis.bin");
            File.WriteAllBytes(dosya, veri);
            // Every signing form (detached, from file and from a ready hash) meets the same
            // validation rule.
            Assert.Null(imza.ayrikImzaOlustur(0, 0, veri));
            Assert.Null(imza.dosyadanAyrikImzaOlustur(0, 0, dosya));
            Assert.Null(imza.hazirOzetImzala(0, 0, DigestUtilities.CalculateDigest("SHA-256", veri)));
            Assert.Equal(ImzaIslemNesnesi.SERTIFIKA_GECERSIZ, imza.hataDetayNumarasiAl());
        }

        /// <summary>
        /// This is the HSM counterpart of hazir, but it stops after the certificates are read. No
        /// roots are loaded and nothing is validated, which each HSM test then does in its own way.
        /// </summary>
        HSMImzaIslemNesnesi hsmHazir()
        {
            HSMImzaIslemNesnesi hsm = new HSMImzaIslemNesnesi();
            Assert.Equal(TAMAM, hsm.hsmFirmaKutuphanesiYukle("akisp11.dll"));
            Assert.Equal(TAMAM, hsm.hsmOturumuAc(0));
            Assert.Equal(TAMAM, hsm.hsmLogin(0, Kurulum.KART_PIN));
            // hsmSertifikaOku needs the login first;
            // Hsm_GirisSonrasiSertifikaAnahtarIndeksiyleImza shows it refused before login.
            Assert.Equal(TAMAM, hsm.hsmSertifikaOku(0));
            return hsm;
        }

        [Fact]
        public void Hsm_AyrikVeParalelEcImzaDogrulanmisSertifikaIster()
        {
            HSMImzaIslemNesnesi hsm = hsmHazir();
            string dosya = Path.Combine(o.Klasor, "hsm-ec.bin");
            File.WriteAllBytes(dosya, veri);
            // Without validation, all three detached forms return null with SERTIFIKA_GECERSIZ,
            // including the overload that takes an extra index.
            Assert.Null(hsm.ayrikImzaOlustur(0, 1, veri));
            Assert.Null(hsm.dosyadanAyrikImzaOlustur(0, 1, dosya));
            Assert.Null(hsm.dosyadanAyrikImzaOlustur(0, 1, 1, dosya));
            Assert.Equal(HSMImzaIslemNesnesi.SERTIFIKA_GECERSIZ, hsm.hataDetayNumarasiAl());

            hsm.eshsSertifikasiYukle(o.Sertifika("kok").GetEncoded());
            hsm.eshsSertifikasiYukle(o.Sertifika("alt").GetEncoded());
            Assert.Equal(HSMImzaIslemNesnesi.SERTIFIKA_GECERLI, hsm.sertifikayiDogrula(0, 1));
            // EC imzanın r ve s değerleri her seferinde başka; DER kodlaması birkaç imzada sınanır
            for (int i = 0; i < 4; i++)
            {
                // Four rounds of three forms give twelve EC signatures, and each one goes through
                // the full CMS check.
                foreach (byte[] ayrik in new[] { hsm.ayrikImzaOlustur(0, 1, veri), hsm.dosyadanAyrikImzaOlustur(0, 1, dosya), hsm.dosyadanAyrikImzaOlustur(0, 1, 1, dosya) })
                {
                    CmsSignedData cms = new CmsSignedData(new CmsProcessableByteArray(veri), ayrik);
                    dogrula(cms, tekImzaci(cms));
                }
            }
            // The HSM object also signs enveloping and parallel signatures. Here both signers use
            // the EC certificate, and each must verify.
            CmsSignedData paralel = new CmsSignedData(hsm.paralelImzaOlustur(0, 1, hsm.imzaOlustur(0, 1, veri)));
            Assert.Equal(2, paralel.GetSignerInfos().Count);
            foreach (SignerInformation imzaci in paralel.GetSignerInfos().GetSigners())
            {
                dogrula(paralel, imzaci);
            }
        }

        [Fact]
        public void Hsm_KokeBaglanmayanIndirilenAltKokSaklanmaz()
        {
            HSMImzaIslemNesnesi hsm = hsmHazir();
            hsm.altKokleriOtomatikIndir(true);
            // kök yüklü değil: indirilen alt kök yüklü bir köke bağlanmaz
            Assert.Equal(HSMImzaIslemNesnesi.SERTIFIKA_GECERSIZ, hsm.sertifikayiDogrula(0, 0));
            hsm.altKokleriOtomatikIndir(false);
            hsm.eshsSertifikasiYukle(o.Sertifika("kok").GetEncoded());
            // With the root loaded but downloading off, the sub-root is still missing. Only the
            // root and downloading together validate certificate 0.
            Assert.Equal(HSMImzaIslemNesnesi.SERTIFIKA_GECERSIZ, hsm.sertifikayiDogrula(0, 0));
            hsm.altKokleriOtomatikIndir(true);
            Assert.Equal(HSMImzaIslemNesnesi.SERTIFIKA_GECERLI, hsm.sertifikayiDogrula(0, 0));
        }

        [Fact]
        public void Hsm_GirisSonrasiSertifikaAnahtarIndeksiyleImza()
        {
            HSMImzaIslemNesnesi hsm = new HSMImzaIslemNesnesi();
            Assert.Equal(TAMAM, hsm.hsmFirmaKutuphanesiYukle("akisp11.dll"));
            Assert.Equal(TAMAM, hsm.hsmOturumuAc(0));
            // Reading certificates before login is refused. ImzaIslemNesnesi, by contrast, lists
            // them right after the session opens.
            Assert.Equal(HSMImzaIslemNesnesi.ISLEM_SIRASI_UYGUN_DEGIL, hsm.hsmSertifikaOku(0));
            Assert.Equal(TAMAM, hsm.hsmLogin(0, Kurulum.KART_PIN));
            Assert.Equal(TAMAM, hsm.hsmSertifikaOku(0));
            // Private keys are counted and indexed separately from certificates.
            Assert.Equal(2, hsm.gizliAnahtarSayisiAl(0));
            Assert.Equal(new byte[] { 2 }, hsm.gizliAnahtarIdAl(0, 1));
            hsm.eshsSertifikasiYukle(o.Sertifika("kok").GetEncoded());
            hsm.altKokleriOtomatikIndir(true);
            // Only the root is loaded; with downloading on, certificate 0 validates by fetching
            // its sub-root.
            Assert.Equal(HSMImzaIslemNesnesi.SERTIFIKA_GECERLI, hsm.sertifikayiDogrula(0, 0));

            string dosya = Path.Combine(o.Klasor, "hsm.bin");
            File.WriteAllBytes(dosya, veri);
            // This uses the four-argument overload with both indexes 0, and its detached result
            // must verify over veri.
            CmsSignedData ayrik = new CmsSignedData(new CmsProcessableByteArray(veri), hsm.dosyadanAyrikImzaOlustur(0, 0, 0, dosya));
            dogrula(ayrik, tekImzaci(ayrik));

            hsm.sertifikayiDogrula(0, 1);
            byte[] ozet = DigestUtilities.CalculateDigest("SHA-256", veri);
            var ecDogrulayici = SignerUtilities.GetSigner("SHA256withECDSA");
            ecDogrulayici.Init(false, o.Sertifika("ec").GetPublicKey());
            ecDogrulayici.BlockUpdate(veri, 0, veri.Length);
            // For EC, the HSM basitImzaOlustur takes the bare SHA-256 hash and, like the card
            // version, returns a signature that BouncyCastle verifies over veri with the EC
            // certificate's key.
            Assert.True(ecDogrulayici.VerifySignature(hsm.basitImzaOlustur(0, 1, 1, ozet, HSMImzaIslemNesnesi.ECC_ALGORITHM_ID)));

            // Signing the same content twice with certificate 0 nests the second signature as a
            // counter-signature, which verifies with the RSA certificate.
            CmsSignedData seri = new CmsSignedData(hsm.imzaOlustur(0, 0, hsm.imzaOlustur(0, 0, veri)));
            SignerInformation dis = tekImzaci(seri);
            dogrula(seri, dis);
            Assert.True(dis.GetCounterSignatures().GetSigners().Cast<SignerInformation>().Single().Verify(o.Sertifika("rsa")));
            Assert.Equal(TAMAM, hsm.hsmIslemleriniSonlandir());
        }
    }
}

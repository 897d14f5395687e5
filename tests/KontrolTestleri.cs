/*
 * Exercises the certificate-checking classes against the shared virtual ESHS fixture: chain
 * building, CRL checks, OCSP queries and certificate content checks. Each test reads the fixture's
 * certificates and keys by name. Where a case needs a certificate the fixture lacks, altinVerdigi
 * issues one under the "alt" certificate. OCSP and CRL lookups follow addresses embedded in the
 * certificates to the fixture's loopback server. Failure cases instead point at ports from bosPort
 * with nothing listening, or at a one-shot HttpListener.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using KontrolIslemleri;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using SanalEshs;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Joins the "SanalEshs" collection, so xUnit injects the single shared SanalEshsOrtami
    /// instance into the constructor instead of building a new environment per class.
    /// </summary>
    [Collection("SanalEshs")]
    public class KontrolTestleri
    {
        readonly SanalEshsOrtami o;
        public KontrolTestleri(SanalEshsOrtami ortam) { o = ortam; }

        /// <summary>
        /// Pairs the "alt" certificate's public key with its stored private key; it is rebuilt on
        /// every access because both parts are read through the fixture's file-backed accessors.
        /// </summary>
        AsymmetricCipherKeyPair AltAnahtar => new AsymmetricCipherKeyPair(o.Sertifika("alt").GetPublicKey(), o.Anahtar("alt"));

        /// <summary>
        /// Issues an EC-keyed certificate for C=TR,CN=Test Kisi with "alt" as issuer, valid from
        /// one hour ago until bitis or one year ahead. uzantilar adds extensions, and tests pass
        /// null when they want a certificate the content checks treat as lacking them. Passing
        /// imzalayan keeps "alt" as the issuer name but signs with another key.
        /// </summary>
        X509Certificate altinVerdigi(Action<X509V3CertificateGenerator> uzantilar, DateTime? bitis = null, AsymmetricCipherKeyPair imzalayan = null)
        {
            return Kurulum.sertifikaUret(new X509Name("C=TR,CN=Test Kisi"), Kurulum.ecAnahtarUret().Public, o.Sertifika("alt"), imzalayan ?? AltAnahtar,
                DateTime.UtcNow.AddHours(-1), bitis ?? DateTime.UtcNow.AddYears(1), uzantilar);
        }

        [Fact]
        public void ZincirKokleBaslayarakDogrulanir()
        {
            // The chain is built from the "rsa" leaf using the two anchors from Eshsler, root and
            // alt.
            ZincirKontrolSonucu sonuc = new SertifikaZincirIslemleri().zincirDogrulaVeOlustur(o.Sertifika("rsa"), o.Eshsler);
            Assert.Equal(ZincirKontrolSonucu.ZINCIR_DOGRULAMA_BASARILI, sonuc.dogrulamaSonucuAl());
            Assert.Equal("Sertifika zinciri geçerli", sonuc.dogrulamaSonucMesajiAl());
            ArrayList zincir = sonuc.kokleBaslayanZincirAl();
            // Three entries ordered root, alt, leaf; the root is at index 0 because the returned
            // list starts from the root.
            Assert.Equal(3, zincir.Count);
            Assert.Equal(o.Sertifika("kok"), zincir[0]);
            Assert.Equal(o.Sertifika("rsa"), zincir[2]);
        }

        [Fact]
        public void ZincirHatalariSertifikaAdiylaBildirilir()
        {
            SertifikaZincirIslemleri islem = new SertifikaZincirIslemleri();
            // The trusted list holds only the root, so nothing signed the leaf directly; the
            // message names the leaf by its CN.
            ZincirKontrolSonucu imzalayanYok = islem.zincirDogrulaVeOlustur(o.Sertifika("rsa"), new ArrayList { o.Sertifika("kok") });
            Assert.Equal(ZincirKontrolSonucu.ZINCIRDE_IMZALAYAN_SERTIFIKA_BULUNAMADI, imzalayanYok.dogrulamaSonucuAl());
            Assert.Equal("Sanal Kisi RSA isimli sertifikayi imzalayan sertifika bulunamadı", imzalayanYok.dogrulamaSonucMesajiAl());

            // The issuer name points to alt but the signature comes from an unrelated RSA key, so
            // the failure is an invalid signature rather than a missing issuer.
            X509Certificate sahteImzali = altinVerdigi(null, null, Kurulum.rsaAnahtarUret());
            ZincirKontrolSonucu imzaGecersiz = islem.zincirDogrulaVeOlustur(sahteImzali, o.Eshsler);
            Assert.Equal(ZincirKontrolSonucu.ZINCIRDE_IMZA_GECERSIZ, imzaGecersiz.dogrulamaSonucuAl());
            Assert.Contains("imzası doğrulanamadı", imzaGecersiz.dogrulamaSonucMesajiAl());

            // güvenilir kümede aynı isimli, başka anahtarlı bir alt kök önce gelse de zincir kurulur
            X509Certificate yeniAnahtarliAlt = Kurulum.sertifikaUret(o.Sertifika("alt").SubjectDN, Kurulum.rsaAnahtarUret().Public, o.Sertifika("kok"),
                new AsymmetricCipherKeyPair(o.Sertifika("kok").GetPublicKey(), o.Anahtar("kok")), DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(5), null);
            // The first entry has alt's name but a fresh RSA key, so it cannot verify the leaf;
            // success shows the later real alt is still tried after a same-named candidate fails.
            ZincirKontrolSonucu ayniIsimli = islem.zincirDogrulaVeOlustur(o.Sertifika("rsa"), new ArrayList { yeniAnahtarliAlt, o.Sertifika("kok"), o.Sertifika("alt") });
            Assert.Equal(ZincirKontrolSonucu.ZINCIR_DOGRULAMA_BASARILI, ayniIsimli.dogrulamaSonucuAl());

            // Expires one day after alt does, so its validity reaches past its issuer's;
            // Assert.Same checks that the result points back at this exact instance.
            X509Certificate uzun = altinVerdigi(null, o.Sertifika("alt").NotAfter.AddDays(1));
            ZincirKontrolSonucu sureDisi = islem.zincirDogrulaVeOlustur(uzun, o.Eshsler);
            Assert.Equal(ZincirKontrolSonucu.ZINCIRDE_SURE_UST_SERTIFIKA_SURESININ_DISINDA, sureDisi.dogrulamaSonucuAl());
            Assert.Same(uzun, sureDisi.dogrulanamayanSertifikaAl());
        }

        [Fact]
        public void CrlSertifikadakiAdrestenKontrolEdilir()
        {
            CRLIslemleri crl = new CRLIslemleri();
            // Only the certificate and its issuer are passed; the CRL itself is fetched from the
            // address carried in the certificate.
            Assert.Equal(CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_GECERLI, crl.sertifikaCrlKontroluYap(o.Sertifika("rsa"), o.Sertifika("alt")));
            Assert.Equal(CRLIslemleri.CRL_KONTROLUNE_GORE_SERTIFIKA_IPTAL_EDILMIS, crl.sertifikaCrlKontroluYap(o.Sertifika("iptal"), o.Sertifika("alt")));
            // After the "iptal" check the instance keeps that certificate's revocation date, which
            // must lie in the past.
            Assert.True(crl.sonKontroldenIptalTarihiAl() < DateTime.UtcNow);
        }

        [Fact]
        public void VerilenCrlHatalari()
        {
            CRLIslemleri crl = new CRLIslemleri();
            X509Certificate alt = o.Sertifika("alt");
            // Signed by alt but with a next update of yesterday, so the list is stale at
            // DateTime.Now.
            byte[] eski = crlUret(o.Anahtar("alt"), DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(-1));
            Assert.Equal(CRLIslemleri.CRL_DOSYASI_ESKI, crl.verilenCrlIleKontrolYap(eski, o.Sertifika("rsa"), alt, DateTime.Now));
            // Times are current, but it is signed with the root key while naming alt as issuer, so
            // signature verification fails.
            byte[] baskaAnahtar = crlUret(o.Anahtar("kok"), DateTime.UtcNow, DateTime.UtcNow.AddDays(1));
            Assert.Equal(CRLIslemleri.CRL_DOSYASI_UZERINDEKI_IMZA_GECERSIZ, crl.verilenCrlIleKontrolYap(baskaAnahtar, o.Sertifika("rsa"), alt, DateTime.Now));
            // A certificate from altinVerdigi(null) carries no CRL address, so the check stops
            // before any download.
            Assert.Equal(CRLIslemleri.CRL_KONTROLU_YAPILAMAZ_SERTIFIKADA_ADRES_BULUNAMADI, crl.sertifikaCrlKontroluYap(altinVerdigi(null), alt));
        }

        /// <summary>
        /// Builds a DER-encoded CRL with no entries, alt as issuer name and the given update times,
        /// signed SHA256withRSA by the supplied key; the key alone decides whether the signature
        /// matches alt.
        /// </summary>
        byte[] crlUret(AsymmetricKeyParameter anahtar, DateTime bu, DateTime sonraki)
        {
            X509V2CrlGenerator uretici = new X509V2CrlGenerator();
            uretici.SetIssuerDN(o.Sertifika("alt").SubjectDN);
            uretici.SetThisUpdate(bu);
            uretici.SetNextUpdate(sonraki);
            return uretici.Generate(new Asn1SignatureFactory("SHA256WITHRSA", anahtar)).GetEncoded();
        }

        [Fact]
        public void OcspSorgusuSertifikadakiAdreseYapilir()
        {
            OCSPIslemleri ocsp = new OCSPIslemleri();
            // Each OCSP test loads root and alt into the instance before querying.
            ocsp.eshsSertifikaListesiYukle(o.Eshsler);
            Assert.Equal(OCSPIslemleri.OCSP_SERTIFIKA_GECERLI, ocsp.sertifikaOCSPSorgusuYap(o.Sertifika("rsa"), o.Sertifika("alt")));
            Assert.Equal(OCSPIslemleri.OCSP_SERTIFIKA_IPTAL_EDILMIS, ocsp.sertifikaOCSPSorgusuYap(o.Sertifika("iptal"), o.Sertifika("alt")));
        }

        [Fact]
        public void OcspBilinmeyenAdressizVeBaglantisiz()
        {
            OCSPIslemleri ocsp = new OCSPIslemleri();
            ocsp.eshsSertifikaListesiYukle(o.Eshsler);
            // Points OCSP at the fixture's own responder for a freshly issued serial, which the
            // responder reports as unknown.
            X509Certificate verilmemis = altinVerdigi(g => g.AddExtension(X509Extensions.AuthorityInfoAccess, false,
                new AuthorityInformationAccess(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, o.Adres + "/ocsp"))));
            Assert.Equal(OCSPIslemleri.OCSP_SERTIFIKA_BILINMIYOR, ocsp.sertifikaOCSPSorgusuYap(verilmemis, o.Sertifika("alt")));
            // alt carries no OCSP address, so the query ends before any request is sent.
            Assert.Equal(OCSPIslemleri.OCSP_ADRESI_BULUNAMADI, ocsp.sertifikaOCSPSorgusuYap(o.Sertifika("alt"), o.Sertifika("kok")));
            // bosPort hands back a port that was just released, so nothing accepts the connection.
            X509Certificate dinlenmeyen = altinVerdigi(g => g.AddExtension(X509Extensions.AuthorityInfoAccess, false,
                new AuthorityInformationAccess(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, "http://127.0.0.1:" + SanalEshsOrtami.bosPort() + "/ocsp"))));
            Assert.Equal(OCSPIslemleri.OCSP_BAGLANTISI_KURULAMADI, ocsp.sertifikaOCSPSorgusuYap(dinlenmeyen, o.Sertifika("alt")));
            // bağlantı kurulamayınca önceki sorgunun cevabı verilmez
            Assert.NotNull(ocsp.sertifikaOCSPSorgusuYapTumCevabiVer(o.Sertifika("rsa"), o.Sertifika("alt")));
            // Null right after a successful call shows the full response is not reused across
            // calls; the failure code remains readable through sonIslemSonucuAl.
            Assert.Null(ocsp.sertifikaOCSPSorgusuYapTumCevabiVer(dinlenmeyen, o.Sertifika("alt")));
            Assert.Equal(OCSPIslemleri.OCSP_BAGLANTISI_KURULAMADI, ocsp.sonIslemSonucuAl());
        }

        [Fact]
        public void SuresiGecmisEskiCevapKabulEdilmez()
        {
            // Free loopback prefix for a one-shot HttpListener that stands in as responder.
            string adres = "http://127.0.0.1:" + SanalEshsOrtami.bosPort() + "/";
            X509Certificate sertifika = altinVerdigi(g => g.AddExtension(X509Extensions.AuthorityInfoAccess, false,
                new AuthorityInformationAccess(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, adres))));
            // The response is produced 50 minutes ago with a next update 10 minutes ago, so it has
            // already expired when served.
            DateTime once = DateTime.UtcNow.AddMinutes(-50);
            BasicOcspRespGenerator uretici = new BasicOcspRespGenerator(o.Sertifika("ocsp").GetPublicKey());
            // The CertificateID uses SHA_256 with alt as issuer so it matches the queried
            // certificate; status is Good, so only timing can cause rejection.
            uretici.AddResponse(new CertificateID(OCSPIslemleri.SHA_256, o.Sertifika("alt"), sertifika.SerialNumber), CertificateStatus.Good, once, DateTime.UtcNow.AddMinutes(-10), null);
            // Signed with the "ocsp" key, with that certificate attached to the response.
            byte[] eskiCevap = new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful,
                uretici.Generate(new Asn1SignatureFactory("SHA256WITHRSA", o.Anahtar("ocsp")), new[] { o.Sertifika("ocsp") }, once)).GetEncoded();
            HttpListener sunucu = new HttpListener();
            sunucu.Prefixes.Add(adres);
            sunucu.Start();
            try
            {
                // Answers exactly one request in the background: it drains the request body, then
                // writes the prebuilt bytes whatever was asked.
                Task.Run(() =>
                {
                    HttpListenerContext istek = sunucu.GetContext();
                    istek.Request.InputStream.CopyTo(Stream.Null);
                    istek.Response.OutputStream.Write(eskiCevap, 0, eskiCevap.Length);
                    istek.Response.Close();
                });
                OCSPIslemleri ocsp = new OCSPIslemleri();
                ocsp.eshsSertifikaListesiYukle(o.Eshsler);
                Assert.Equal(OCSPIslemleri.OCSP_YANIT_ZAMANI_REFERANS_ZAMAN_ILE_UYUMSUZ, ocsp.sertifikaOCSPSorgusuYap(sertifika, o.Sertifika("alt")));
            }
            finally { sunucu.Close(); }
        }

        [Fact]
        public void VerilenCevapReferansZamanaGoreKontrolEdilir()
        {
            OCSPIslemleri ocsp = new OCSPIslemleri();
            ocsp.eshsSertifikaListesiYukle(o.Eshsler);
            // Takes real response bytes from the fixture responder so they can be replayed against
            // chosen reference times.
            byte[] cevap = ocsp.sertifikaOCSPSorgusuYapTumCevabiVer(o.Sertifika("rsa"), o.Sertifika("alt"));
            // A reference one minute back is accepted, while one hour ahead is rejected as a
            // timing mismatch.
            Assert.Equal(OCSPIslemleri.OCSP_SERTIFIKA_GECERLI, ocsp.verilenCevabiKontrolEt(cevap, DateTime.UtcNow.AddMinutes(-1), null));
            Assert.Equal(OCSPIslemleri.OCSP_YANIT_ZAMANI_REFERANS_ZAMAN_ILE_UYUMSUZ, ocsp.verilenCevabiKontrolEt(cevap, DateTime.UtcNow.AddHours(1), null));
            // The signer certificate is read out of the response bytes and equals the fixture's
            // "ocsp" certificate.
            Assert.Equal(o.Sertifika("ocsp"), ocsp.ocspCevabindanCevapSertifikasiOku(cevap));
        }

        [Fact]
        public void NesSertifikasiIcerikKontrollerindenGecer()
        {
            SertifikaIcerikKontrolleri icerik = new SertifikaIcerikKontrolleri();
            // The fixture's "ec" certificate carries the contents all five checks require.
            X509Certificate nes = o.Sertifika("ec");
            Assert.Equal(SertifikaIcerikKontrolleri.NITELIKLI, icerik.niteliklilikKontroluYap(nes));
            Assert.Equal(SertifikaIcerikKontrolleri.ILKELER_UYGUN, icerik.ilkeKontroluYap(nes));
            Assert.Equal(SertifikaIcerikKontrolleri.ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_TAMAM, icerik.anahtarKullanimiKontroluYap(nes));
            Assert.Equal(SertifikaIcerikKontrolleri.GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_TAMAM, icerik.efaturaImzalamaAnahtarKullanimiKontroluYap(nes));
            Assert.Equal(SertifikaIcerikKontrolleri.ILKELER_FATURA_IMZALAMA_UYGUN, icerik.efaturaImzalamaIlkeKontroluYap(nes));
        }

        [Fact]
        public void EksikIcerikHerKontroldeAyriBildirilir()
        {
            SertifikaIcerikKontrolleri icerik = new SertifikaIcerikKontrolleri();
            // It has no extensions, so each check reports its own missing-extension code; both
            // policy checks share ILKELER_UZANTISI_EKSIK.
            X509Certificate bos = altinVerdigi(null);
            Assert.Equal(SertifikaIcerikKontrolleri.NITELIKLI_DEGIL_QC_UZANTI_EKSIK, icerik.niteliklilikKontroluYap(bos));
            Assert.Equal(SertifikaIcerikKontrolleri.ILKELER_UZANTISI_EKSIK, icerik.ilkeKontroluYap(bos));
            Assert.Equal(SertifikaIcerikKontrolleri.ANAHTAR_KULLANIMI_UZANTISI_EKSIK, icerik.anahtarKullanimiKontroluYap(bos));
            Assert.Equal(SertifikaIcerikKontrolleri.GENISLETILMIS_ANAHTAR_KULLANIMI_UZANTISI_EKSIK, icerik.efaturaImzalamaAnahtarKullanimiKontroluYap(bos));
            Assert.Equal(SertifikaIcerikKontrolleri.ILKELER_UZANTISI_EKSIK, icerik.efaturaImzalamaIlkeKontroluYap(bos));

            // etsi and btk are combined below so each QC case lacks exactly one required item.
            DerObjectIdentifier etsi = new DerObjectIdentifier("0.4.0.1862.1.1"), btk = new DerObjectIdentifier("2.16.792.1.61.0.1.5070.1.1");
            // Only btk with the NES_IBARESI text is present, so etsi is missing.
            Assert.Equal(SertifikaIcerikKontrolleri.NITELIKLI_DEGIL_ETSI_OID_EKSIK, icerik.niteliklilikKontroluYap(qcIle(new QCStatement(btk, new DerUtf8String(Kurulum.NES_IBARESI)))));
            // Only etsi is present, so btk is missing.
            Assert.Equal(SertifikaIcerikKontrolleri.NITELIKLI_DEGIL_BTK_OID_EKSIK, icerik.niteliklilikKontroluYap(qcIle(new QCStatement(etsi))));
            // Both are present, but btk lacks the NES_IBARESI text, so the description check
            // fails.
            Assert.Equal(SertifikaIcerikKontrolleri.NITELIKLI_DEGIL_QC_ACIKLAMA_EKSIK, icerik.niteliklilikKontroluYap(qcIle(new QCStatement(etsi), new QCStatement(btk))));

            // Has each extension but with the wrong contents: digital signature only, client auth
            // only, and a policy notice without the wording the checks look for.
            X509Certificate ibaresiz = altinVerdigi(g =>
            {
                g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature));
                g.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPClientAuth));
                g.AddExtension(X509Extensions.CertificatePolicies, false, new DerSequence(new PolicyInformation(btk, new DerSequence(
                    new PolicyQualifierInfo(PolicyQualifierID.IdQtUnotice, new UserNotice(null, "Test sertifikasidir."))))));
            });
            Assert.Equal(SertifikaIcerikKontrolleri.ILKELER_BTK_IBARESI_EKSIK, icerik.ilkeKontroluYap(ibaresiz));
            Assert.Equal(SertifikaIcerikKontrolleri.ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_EKSIK, icerik.anahtarKullanimiKontroluYap(ibaresiz));
            Assert.Equal(SertifikaIcerikKontrolleri.GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_EKSIK, icerik.efaturaImzalamaAnahtarKullanimiKontroluYap(ibaresiz));
            Assert.Equal(SertifikaIcerikKontrolleri.ILKELER_FATURA_IBARESI_EKSIK, icerik.efaturaImzalamaIlkeKontroluYap(ibaresiz));
        }

        /// <summary>
        /// Certificate whose only added extension is a QCStatements sequence holding the given
        /// statements in order.
        /// </summary>
        X509Certificate qcIle(params QCStatement[] ifadeler)
        {
            return altinVerdigi(g => g.AddExtension(X509Extensions.QCStatements, false, new DerSequence(ifadeler)));
        }
    }
}

// STAND-IN: the certificate provider's (ESHS) issuing side. Issues a test PKI into a folder and
// writes a virtual card (a SoftHSM2 token) holding the end-entity keys and certificates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SanalEshs
{
    public static class Kurulum
    {
        public const string NES_IBARESI = "Bu sertifika, 5070 sayılı Elektronik İmza Kanununa göre nitelikli elektronik sertifikadır.";
        public const string KART_ETIKETI = "SANAL KART";
        public const string KART_PIN = "123456";
        // kartın okunan seri numarası; program bunu servise gönderir ve tohumu bununla doğrular
        public const string CIP_SERI_NO = "A35E91026";
        public const string BELGE_SERI_NO = CIP_SERI_NO;
        public const string TCKN = "10000000146";

        static readonly SecureRandom rastgele = new SecureRandom();
        static long seriSayaci = DateTime.UtcNow.Ticks;

        public static void kur(string klasor, string adres)
        {
            Directory.CreateDirectory(klasor);
            adres = adres.TrimEnd('/');
            DateTime simdi = DateTime.UtcNow;

            AsymmetricCipherKeyPair kokAnahtar = rsaAnahtarUret();
            X509Certificate kok = sertifikaUret(new X509Name("C=TR,O=Sanal ESHS,CN=Sanal ESHS Kok"), kokAnahtar.Public, null, kokAnahtar,
                simdi.AddDays(-2), simdi.AddYears(20), g => caUzantilari(g, null, null));
            AsymmetricCipherKeyPair altAnahtar = rsaAnahtarUret();
            X509Certificate alt = sertifikaUret(new X509Name("C=TR,O=Sanal ESHS,CN=Sanal ESHS Alt"), altAnahtar.Public, kok, kokAnahtar,
                simdi.AddDays(-1), simdi.AddYears(10), g => caUzantilari(g, adres + "/kok.crl", adres + "/kok.crt"));
            AsymmetricCipherKeyPair ocspAnahtar = rsaAnahtarUret();
            X509Certificate ocsp = sertifikaUret(new X509Name("C=TR,O=Sanal ESHS,CN=Sanal ESHS OCSP"), ocspAnahtar.Public, alt, altAnahtar,
                simdi.AddHours(-1), simdi.AddYears(2), g =>
                {
                    g.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPOcspSigning));
                    g.AddExtension(OcspObjectIdentifiers.PkixOcspNocheck, false, DerNull.Instance);
                });
            kaydet(klasor, "kok", kok, kokAnahtar.Private);
            kaydet(klasor, "alt", alt, altAnahtar.Private);
            kaydet(klasor, "ocsp", ocsp, ocspAnahtar.Private);

            AsymmetricCipherKeyPair rsaAnahtar = rsaAnahtarUret();
            X509Certificate rsa = nesSertifikasiUret("Sanal Kisi RSA", TCKN, rsaAnahtar.Public, alt, altAnahtar, adres);
            AsymmetricCipherKeyPair ecAnahtar = ecAnahtarUret();
            X509Certificate ec = nesSertifikasiUret("Sanal Kisi EC", TCKN, ecAnahtar.Public, alt, altAnahtar, adres);
            AsymmetricCipherKeyPair iptalAnahtar = rsaAnahtarUret();
            X509Certificate iptal = nesSertifikasiUret("Sanal Kisi Iptal", "10000000078", iptalAnahtar.Public, alt, altAnahtar, adres);
            kaydet(klasor, "rsa", rsa, rsaAnahtar.Private);
            kaydet(klasor, "ec", ec, ecAnahtar.Private);
            kaydet(klasor, "iptal", iptal, iptalAnahtar.Private);
            // iptal kaydı: seri no (hex) ve iptal zamanı
            File.WriteAllText(Path.Combine(klasor, "iptaller.txt"), iptal.SerialNumber.ToString(16) + " " + simdi.AddMinutes(-5).Ticks + "\n");

            // sanal kart: PUK, yetkili (SO) PIN'dir
            byte[] cipSeriNo = new BigInteger(CIP_SERI_NO, 16).ToByteArray();
            byte[] parmakIzi = VALNOTIA.csActivationUtils.getPublicKeyThumbprintFromCertificate(rsa.GetEncoded()).ToByteArray();
            string tohum = VALNOTIA.csActivationUtils.generatePUKActivationCode(cipSeriNo, parmakIzi);
            string puk = VALNOTIA.csActivationUtils.computePUKFromActivationCode(tohum, rsa.GetEncoded());
            string smsKodu = rastgele.Next(100000, 999999).ToString();
            File.WriteAllLines(Path.Combine(klasor, "kart.txt"), new[] {
                "etiket=" + KART_ETIKETI, "pin=" + KART_PIN, "puk=" + puk, "tohum=" + tohum, "smsKodu=" + smsKodu,
                "cipSeriNo=" + CIP_SERI_NO, "belgeSeriNo=" + BELGE_SERI_NO, "tckn=" + TCKN, "sertifika=rsa.crt" });
            // kartın okunan dosyası: 4 baslik baytı ve belge seri no
            File.WriteAllBytes(Path.Combine(klasor, "kart.ef"), new byte[] { 0x30, 0x0D, 0x04, 0x09 }.Concat(System.Text.Encoding.ASCII.GetBytes(BELGE_SERI_NO)).ToArray());

            kartYaz(klasor, puk, new[] { Tuple.Create("RSA", rsa, rsaAnahtar.Private), Tuple.Create("EC", ec, ecAnahtar.Private) });
        }

        public static Dictionary<string, string> kayitOku(string klasor)
        {
            return File.ReadAllLines(Path.Combine(klasor, "kart.txt")).Where(s => s.Contains("="))
                .ToDictionary(s => s.Substring(0, s.IndexOf('=')), s => s.Substring(s.IndexOf('=') + 1));
        }

        public static string modulYolu()
        {
            string modul = Environment.GetEnvironmentVariable("PKCS11_MODULE");
            return string.IsNullOrEmpty(modul) ? "/usr/lib/softhsm/libsofthsm2.so" : modul;
        }

        static void kartYaz(string klasor, string soPin, Tuple<string, X509Certificate, AsymmetricKeyParameter>[] icerik)
        {
            string tokenKlasoru = Path.Combine(Path.GetFullPath(klasor), "tokens");
            Directory.CreateDirectory(tokenKlasoru);
            string conf = Path.Combine(Path.GetFullPath(klasor), "softhsm2.conf");
            File.WriteAllText(conf, "directories.tokendir = " + tokenKlasoru + "\nobjectstore.backend = file\nlog.level = ERROR\nslots.removable = false\n");
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", conf);

            Pkcs11InteropFactories f = new Pkcs11InteropFactories();
            using (IPkcs11Library kutuphane = f.Pkcs11LibraryFactory.LoadPkcs11Library(f, modulYolu(), AppType.MultiThreaded))
            {
                kutuphane.GetSlotList(SlotsType.WithTokenPresent).First(s => !s.GetTokenInfo().TokenFlags.TokenInitialized).InitToken(soPin, KART_ETIKETI);
                ISlot slot = kutuphane.GetSlotList(SlotsType.WithTokenPresent).First(s => s.GetTokenInfo().Label.Trim() == KART_ETIKETI);
                using (ISession oturum = slot.OpenSession(SessionType.ReadWrite))
                {
                    oturum.Login(CKU.CKU_SO, soPin);
                    oturum.InitPin(KART_PIN);
                    oturum.Logout();
                    oturum.Login(CKU.CKU_USER, KART_PIN);
                    for (int i = 0; i < icerik.Length; i++)
                    {
                        byte[] id = new byte[] { (byte)(i + 1) };
                        X509Certificate sertifika = icerik[i].Item2;
                        oturum.CreateObject(new List<IObjectAttribute> {
                            f.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                            f.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                            f.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                            f.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, false),
                            f.ObjectAttributeFactory.Create(CKA.CKA_ID, id),
                            f.ObjectAttributeFactory.Create(CKA.CKA_LABEL, icerik[i].Item1),
                            f.ObjectAttributeFactory.Create(CKA.CKA_SUBJECT, sertifika.SubjectDN.GetDerEncoded()),
                            f.ObjectAttributeFactory.Create(CKA.CKA_VALUE, sertifika.GetEncoded()) });
                        List<IObjectAttribute> anahtar = new List<IObjectAttribute> {
                            f.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                            f.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                            f.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE, true),
                            f.ObjectAttributeFactory.Create(CKA.CKA_SIGN, true),
                            f.ObjectAttributeFactory.Create(CKA.CKA_ID, id),
                            f.ObjectAttributeFactory.Create(CKA.CKA_LABEL, icerik[i].Item1) };
                        if (icerik[i].Item3 is RsaPrivateCrtKeyParameters r)
                        {
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_DECRYPT, true));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_MODULUS, r.Modulus.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_PUBLIC_EXPONENT, r.PublicExponent.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_PRIVATE_EXPONENT, r.Exponent.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_PRIME_1, r.P.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_PRIME_2, r.Q.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_EXPONENT_1, r.DP.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_EXPONENT_2, r.DQ.ToByteArrayUnsigned()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_COEFFICIENT, r.QInv.ToByteArrayUnsigned()));
                        }
                        else
                        {
                            ECPrivateKeyParameters e = (ECPrivateKeyParameters)icerik[i].Item3;
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_EC));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_EC_PARAMS, e.PublicKeyParamSet.GetDerEncoded()));
                            anahtar.Add(f.ObjectAttributeFactory.Create(CKA.CKA_VALUE, e.D.ToByteArrayUnsigned()));
                        }
                        oturum.CreateObject(anahtar);
                    }
                    oturum.Logout();
                }
            }
        }

        public static AsymmetricCipherKeyPair rsaAnahtarUret()
        {
            RsaKeyPairGenerator uretici = new RsaKeyPairGenerator();
            uretici.Init(new KeyGenerationParameters(rastgele, 2048));
            return uretici.GenerateKeyPair();
        }

        public static AsymmetricCipherKeyPair ecAnahtarUret()
        {
            ECKeyPairGenerator uretici = new ECKeyPairGenerator("EC");
            uretici.Init(new ECKeyGenerationParameters(Org.BouncyCastle.Asn1.Sec.SecObjectIdentifiers.SecP256r1, rastgele));
            return uretici.GenerateKeyPair();
        }

        // imzalayan null ise kendinden imzalı
        public static X509Certificate sertifikaUret(X509Name konu, AsymmetricKeyParameter acikAnahtar, X509Certificate imzalayan, AsymmetricCipherKeyPair imzalayanAnahtar,
            DateTime baslangic, DateTime bitis, Action<X509V3CertificateGenerator> uzantilar)
        {
            X509V3CertificateGenerator g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(System.Threading.Interlocked.Increment(ref seriSayaci)));
            g.SetSubjectDN(konu);
            g.SetIssuerDN(imzalayan == null ? konu : imzalayan.SubjectDN);
            g.SetNotBefore(baslangic);
            g.SetNotAfter(bitis);
            g.SetPublicKey(acikAnahtar);
            uzantilar?.Invoke(g);
            string algoritma = imzalayanAnahtar.Private is ECPrivateKeyParameters ? "SHA256WITHECDSA" : "SHA256WITHRSA";
            return g.Generate(new Asn1SignatureFactory(algoritma, imzalayanAnahtar.Private, rastgele));
        }

        static void caUzantilari(X509V3CertificateGenerator g, string crlAdresi, string ustAdres)
        {
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            if (crlAdresi != null)
            {
                g.AddExtension(X509Extensions.CrlDistributionPoints, false, crlNoktasi(crlAdresi));
                g.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(
                    new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, ustAdres))));
            }
        }

        public static CrlDistPoint crlNoktasi(string adres)
        {
            return new CrlDistPoint(new[] { new DistributionPoint(new DistributionPointName(
                new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, adres))), null, null) });
        }

        // Türkiye nitelikli elektronik sertifika (NES) profili
        public static X509Certificate nesSertifikasiUret(string isim, string tckn, AsymmetricKeyParameter acikAnahtar, X509Certificate alt, AsymmetricCipherKeyPair altAnahtar, string adres)
        {
            System.Collections.IList oidler = new System.Collections.ArrayList { X509Name.C, X509Name.CN, X509Name.SerialNumber };
            System.Collections.IList degerler = new System.Collections.ArrayList { "TR", isim, tckn };
            DateTime simdi = DateTime.UtcNow;
            return sertifikaUret(new X509Name(oidler, degerler), acikAnahtar, alt, altAnahtar, simdi.AddHours(-1), simdi.AddYears(3), g =>
            {
                g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.NonRepudiation));
                g.AddExtension(X509Extensions.ExtendedKeyUsage, false, new DerSequence(new DerObjectIdentifier("2.16.792.1.2.1.1.5.7.50.1")));
                g.AddExtension(X509Extensions.CertificatePolicies, false, new DerSequence(
                    new PolicyInformation(new DerObjectIdentifier("2.16.792.1.61.0.1.5070.1.1"), new DerSequence(
                        new PolicyQualifierInfo(PolicyQualifierID.IdQtUnotice, new UserNotice(null, new DisplayText(DisplayText.ContentTypeUtf8String, NES_IBARESI))))),
                    new PolicyInformation(new DerObjectIdentifier("2.16.792.1.2.1.1.5.7.4.1"))));
                g.AddExtension(X509Extensions.QCStatements, false, new DerSequence(
                    new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.1")),
                    new QCStatement(new DerObjectIdentifier("2.16.792.1.61.0.1.5070.1.1"), new DerUtf8String(NES_IBARESI))));
                g.AddExtension(X509Extensions.CrlDistributionPoints, false, crlNoktasi(adres + "/alt.crl"));
                g.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(new[] {
                    new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, adres + "/ocsp")),
                    new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, adres + "/alt.crt")) }));
            });
        }

        static void kaydet(string klasor, string ad, X509Certificate sertifika, AsymmetricKeyParameter anahtar)
        {
            File.WriteAllBytes(Path.Combine(klasor, ad + ".crt"), sertifika.GetEncoded());
            File.WriteAllBytes(Path.Combine(klasor, ad + ".key"), PrivateKeyInfoFactory.CreatePrivateKeyInfo(anahtar).GetDerEncoded());
        }

        public static X509Certificate sertifikaOku(string klasor, string ad)
        {
            return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(klasor, ad + ".crt")));
        }

        public static AsymmetricKeyParameter anahtarOku(string klasor, string ad)
        {
            return PrivateKeyFactory.CreateKey(File.ReadAllBytes(Path.Combine(klasor, ad + ".key")));
        }
    }
}

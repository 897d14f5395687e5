/*
 * Builds a counter signature with smart-card keys through CardLibraryW, while the digest,
 * signed-attribute, older-signature and count logic comes from delegates supplied by the owning
 * object. seriImzaOlustur walks down the first signer's counterSignature chain and hashes the
 * innermost signature value. The card then signs the hash of the attribute set, and seriImzaKoy
 * wraps the new SignerInfo back up level by level before the SignedData is re-encoded. Every
 * failure inside seriImzaOlustur, thrown exceptions included, returns null.
 */
using System;
using System.Collections;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using SmartcardLibraryWrapper;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace BralaNix
{
    /// <summary>
    /// Seri (karsi) imza mantigi; ImzaIslemNesnesi ve HSMImzaIslemNesnesi kendi yardimci
    /// metotlarini vererek ortak kullanir. Yeni imzaci, ilk imzacinin seri imza zincirindeki en
    /// icteki imzayi imzalar ve zincir en distaki imzaciya kadar yeniden kurulur.
    /// </summary>
    internal class SeriImzaIslemleri
    {
        static readonly DerObjectIdentifier idCounterSignature = new DerObjectIdentifier("1.2.840.113549.1.9.6");
        static readonly DerObjectIdentifier idContentType = new DerObjectIdentifier("1.2.840.113549.1.9.3");

        /// <summary>
        /// The algorithm string given to ozetNesnesi is also parsed as an OID when the
        /// AlgorithmIdentifier is built, so it must be in dotted OID form.
        /// </summary>
        readonly Func<string, IDigest> ozetNesnesi;
        /// <summary>
        /// imzaliOznitelikler receives the digest of the countersigned signature value and the
        /// signing certificate; any content-type entry it returns is dropped afterwards.
        /// </summary>
        readonly Func<byte[], X509Certificate, DerSet> imzaliOznitelikler;
        /// <summary>
        /// Both eskiImzalar and seriImzaSayisi get the original encoded data; only a null list or a
        /// negative count counts as failure.
        /// </summary>
        readonly Func<byte[], ArrayList> eskiImzalar;
        readonly Func<byte[], int> seriImzaSayisi;

        internal SeriImzaIslemleri(Func<string, IDigest> ozetNesnesi, Func<byte[], X509Certificate, DerSet> imzaliOznitelikler,
            Func<byte[], ArrayList> eskiImzalar, Func<byte[], int> seriImzaSayisi)
        {
            this.ozetNesnesi = ozetNesnesi;
            this.imzaliOznitelikler = imzaliOznitelikler;
            this.eskiImzalar = eskiImzalar;
            this.seriImzaSayisi = seriImzaSayisi;
        }

        /// <summary>
        /// Only the first counterSignature attribute and its first value are followed, so the
        /// signer is read as a single chain; null means there is no unsigned attribute set or no
        /// such attribute.
        /// </summary>
        internal static SignerInfo seriImzaAl(SignerInfo sinfo)
        {
            if (sinfo.UnauthenticatedAttributes == null)
                return null;
            foreach (Asn1Encodable a in sinfo.UnauthenticatedAttributes)
            {
                Attribute oznitelik = Attribute.GetInstance(a);
                if (oznitelik.AttrType.Equals(idCounterSignature) && oznitelik.AttrValues.Count > 0)
                    return SignerInfo.GetInstance(oznitelik.AttrValues[0]);
            }
            return null;
        }

        internal static SignerInfo seriImzaKaldir(SignerInfo sinfo)
        {
            return seriImzaKoy(sinfo, null);
        }

        // counterSignature ozniteligini verilen imzayla degistirir, null ise kaldirir
        static SignerInfo seriImzaKoy(SignerInfo sinfo, SignerInfo seriImza)
        {
            // All counterSignature attributes are removed and at most one is added back, while
            // other attributes keep their order. For example, {X, counterSig A} with B gives {X,
            // counterSig B}, and removing from {counterSig A} yields null, because an empty set is
            // not written.
            Asn1EncodableVector kalan = new Asn1EncodableVector();
            if (sinfo.UnauthenticatedAttributes != null)
            {
                foreach (Asn1Encodable a in sinfo.UnauthenticatedAttributes)
                {
                    if (!Attribute.GetInstance(a).AttrType.Equals(idCounterSignature))
                        kalan.Add(a);
                }
            }
            if (seriImza != null)
                kalan.Add(new Attribute(idCounterSignature, new DerSet(seriImza)));
            return new SignerInfo(sinfo.SignerID, sinfo.DigestAlgorithm, sinfo.AuthenticatedAttributes,
                sinfo.DigestEncryptionAlgorithm, sinfo.EncryptedDigest, kalan.Count > 0 ? new DerSet(kalan) : null);
        }

        static SignerInfo ilkImzaci(CmsSignedData cms)
        {
            // Takes the first signer in GetSigners order; an empty signer set throws, which
            // seriImzaOlustur turns into null.
            return ((SignerInformation)new ArrayList(cms.GetSignerInfos().GetSigners())[0]).ToSignerInfo();
        }

        internal byte[] seriImzaOlustur(int slotIndeks, int sertifikaIndeks, X509Certificate imzalayanSertifika, string ozetAlgoritmasi, byte[] imzaliVeri)
        {
            try
            {
                CmsSignedData cms = new CmsSignedData(imzaliVeri);
                SignedData signedData = SignedData.GetInstance(cms.ContentInfo.Content);
                ArrayList eskiler = eskiImzalar(imzaliVeri);
                if (seriImzaSayisi(imzaliVeri) < 0 || eskiler == null)
                    return null;

                SignerInfo enIcteki = ilkImzaci(cms);
                // The loop stops at the signer without a counterSignature, which for data with no
                // counter signatures is the first signer itself.
                while (seriImzaAl(enIcteki) != null)
                    enIcteki = seriImzaAl(enIcteki);

                /* seri imza, imzalanan imzanin degerini imzalar */
                byte[] imzaDegeri = enIcteki.EncryptedDigest.GetOctets();
                IDigest ozet = ozetNesnesi(ozetAlgoritmasi);
                ozet.BlockUpdate(imzaDegeri, 0, imzaDegeri.Length);
                byte[] mesajOzeti = new byte[ozet.GetDigestSize()];
                ozet.DoFinal(mesajOzeti, 0);

                /* seri imzada content-type ozniteligi bulunmaz */
                Asn1EncodableVector ozniteliklerVec = new Asn1EncodableVector();
                foreach (Asn1Encodable a in imzaliOznitelikler(mesajOzeti, imzalayanSertifika))
                {
                    if (!Attribute.GetInstance(a).AttrType.Equals(idContentType))
                        ozniteliklerVec.Add(a);
                }
                DerSet oznitelikler = new DerSet(ozniteliklerVec);

                // The signed bytes are the DER encoding with the SET tag, while SignerInfo stores
                // the same set under the implicit [0] tag, as CMS verification expects.
                byte[] tbs = oznitelikler.GetDerEncoded();
                ozet.Reset();
                ozet.BlockUpdate(tbs, 0, tbs.Length);
                byte[] oznitelikOzeti = new byte[ozet.GetDigestSize()];
                ozet.DoFinal(oznitelikOzeti, 0);

                AlgorithmIdentifier ozetAlg = new AlgorithmIdentifier(new DerObjectIdentifier(ozetAlgoritmasi), DerNull.Instance);
                string anahtarAlg = imzalayanSertifika.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.Algorithm.Id;
                string imzaAlg = ImzaIslemNesnesi.mapHashObjectIdToSignatureAlgObjectId(ozetAlgoritmasi, anahtarAlg);
                if (imzaAlg == null)
                    return null;
                byte[] imza;
                // ECC keys get the raw attribute hash and getECCFinalValue converts the card
                // output; other keys get a DER DigestInfo that wraps the hash.
                if (anahtarAlg.Equals(ImzaIslemNesnesi.ECC_ALGORITHM_ID))
                {
                    byte[] kartCiktisi = CardLibraryW.signUsingECC(slotIndeks, sertifikaIndeks, oznitelikOzeti);
                    imza = kartCiktisi == null ? null : ImzaIslemNesnesi.getECCFinalValue(kartCiktisi);
                }
                else
                {
                    imza = CardLibraryW.signUsingRSAW(slotIndeks, sertifikaIndeks, new DigestInfo(ozetAlg, oznitelikOzeti).GetDerEncoded());
                }
                if (imza == null)
                    return null;

                SignerInfo yeniImza = new SignerInfo(new SignerIdentifier(new IssuerAndSerialNumber(imzalayanSertifika.IssuerDN, imzalayanSertifika.SerialNumber)),
                    ozetAlg, oznitelikler, new AlgorithmIdentifier(new DerObjectIdentifier(imzaAlg), DerNull.Instance), new DerOctetString(imza), null);

                /* zincir en icten en distaki imzaciya kadar yeniden kurulur */
                SignerInfo cocuk = seriImzaKoy(enIcteki, yeniImza);
                // Entries are used in list order, and each entry's first signer takes the previous
                // result as its counterSignature. The last entry therefore becomes the first
                // signer of the output; with an empty list, the innermost signer plus the new
                // counter signature takes that place.
                foreach (byte[] seviye in eskiler)
                {
                    cocuk = seriImzaKoy(ilkImzaci(new CmsSignedData(seviye)), cocuk);
                }

                // Signers after the first are copied unchanged.
                Asn1EncodableVector imzacilar = new Asn1EncodableVector(cocuk);
                for (int i = 1; i < signedData.SignerInfos.Count; i++)
                    imzacilar.Add(signedData.SignerInfos[i]);

                byte[] imzalayanBytes = imzalayanSertifika.GetEncoded();
                Asn1EncodableVector sertifikalar = new Asn1EncodableVector();
                bool sertifikaVar = false;
                if (signedData.Certificates != null)
                {
                    foreach (Asn1Encodable s in signedData.Certificates)
                    {
                        sertifikalar.Add(s);
                        sertifikaVar |= Org.BouncyCastle.Utilities.Arrays.AreEqual(s.GetDerEncoded(), imzalayanBytes);
                    }
                }
                // The signing certificate is added only when no existing entry has byte-identical
                // DER, so signing again with the same certificate does not duplicate it.
                if (!sertifikaVar)
                    sertifikalar.Add(Asn1Object.FromByteArray(imzalayanBytes));

                // Digest algorithms, encapsulated content and CRLs are carried over from the input
                // unchanged.
                SignedData yeniSignedData = new SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
                    new DerSet(sertifikalar), signedData.CRLs, new DerSet(imzacilar));
                return new ContentInfo(CmsObjectIdentifiers.SignedData, yeniSignedData).GetDerEncoded();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

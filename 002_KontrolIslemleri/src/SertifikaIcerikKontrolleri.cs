/*
 * Checks the content of a single X.509 certificate, parsed with BouncyCastle, against several
 * profile rules: key usage, one extended key usage purpose, certificate policy identifiers, QC
 * statements and a policy user-notice text. Each public check reads one extension by its OID,
 * decodes the DER bytes it holds and returns an int code from the block of constants reserved for
 * that check. Any exception inside a check is turned into KONTROL_SIRASINDA_HATA. The checks are
 * independent and can be called in any order; their only shared state is the last caught
 * exception, which sonExceptioniVer exposes.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.X509;

namespace KontrolIslemleri
{
    public class SertifikaIcerikKontrolleri
    {

        /// <summary>
        /// Shared by every check; when a method returns it, the exception that caused it can be
        /// read from sonExceptioniVer until another check fails.
        /// </summary>
        public const int KONTROL_SIRASINDA_HATA = -1;

        // nitelikli olup olmadığı kontolü
        public const int NITELIKLI = 300;
        /// <summary>
        /// The order of the tests decides which code comes back: a missing extension gives 303,
        /// then a missing compliance statement gives 301, then a missing national statement gives
        /// 302, then an empty description gives 304.
        /// </summary>
        public const int NITELIKLI_DEGIL_ETSI_OID_EKSIK = 301;
        public const int NITELIKLI_DEGIL_BTK_OID_EKSIK = 302;
        public const int NITELIKLI_DEGIL_QC_UZANTI_EKSIK = 303;
        public const int NITELIKLI_DEGIL_QC_ACIKLAMA_EKSIK = 304;
       

        // İlkeler kontrolü
        public const int ILKELER_UYGUN = 310;
        /// <summary>
        /// Returned by both policy checks when the certificate has no certificate policies
        /// extension at all.
        /// </summary>
        public const int ILKELER_UZANTISI_EKSIK = 311;
        public const int ILKELER_BTK_IBARESI_EKSIK = 312;

        //İnkar edilemezlik anahtar kullanımı
        public const int ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_TAMAM = 320;
        /// <summary>
        /// 321 means the key usage extension exists but its nonRepudiation bit is clear, while 322
        /// means the extension is absent.
        /// </summary>
        public const int ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_EKSIK = 321;
        public const int ANAHTAR_KULLANIMI_UZANTISI_EKSIK = 322;

        //Genişletilmiş anahtar kullanımı

        public const int GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_TAMAM = 330;
        public const int GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_EKSIK = 331;
        public const int GENISLETILMIS_ANAHTAR_KULLANIMI_UZANTISI_EKSIK = 332;

        //İletler kontrolü

        public const int ILKELER_FATURA_IMZALAMA_UYGUN = 340;
        public const int ILKELER_FATURA_IBARESI_EKSIK = 341;

        /// <summary>
        /// Holds only the most recent exception; a successful call does not clear it, so a value
        /// here may come from an earlier call.
        /// </summary>
        private Exception sonException;

        /// <summary>
        /// Matched anywhere in the notice text, since it is not anchored; the " *" runs and the
        /// character classes let spacing vary, along with an optional comma, dotted or undotted
        /// letters, an optional word group and an optional last character.
        /// </summary>
        private const string nesProfilPattern = " *Bu *sertifika,? *5070 *say[ıi]l[ıi] *Elektronik *[İI]mza *Kanununa *g[öo]re *(olu[sş]turulmu[sş])* *nitelikli *elektronik *sertifikad[ıi]r.? *";

        public SertifikaIcerikKontrolleri(){
            sonException = null;
        }

        // İnkar edilemezlik anahtar kullanım kontrolü yapılar.

        public int anahtarKullanimiKontroluYap(X509Certificate kontrolEdilenSertifika)
        {
            try
            {

                //
                // Anahtar kullanım kontrolü yapılıyor.
                // Sertifikaya eklenen anahtar kullanımı değeri, nonRepudiation biti 1 ise
                // bu imzalama sertifikasıdır, eğer başka bir değer eklenmiş ise bu sertifika
                // imzalama sertifikası değildir.
                //

                Asn1OctetString keyUsageExtValueData = kontrolEdilenSertifika.GetExtensionValue(X509Extensions.KeyUsage);
                if (keyUsageExtValueData == null)
                {
                    return ANAHTAR_KULLANIMI_UZANTISI_EKSIK;
                }

                // anahtar kullanımını çiz
                Asn1InputStream derInput = new Asn1InputStream(keyUsageExtValueData.GetOctets());
                // The extension value is itself DER, and reading it yields the key usage BIT
                // STRING; if it is some other type, the cast throws and the method returns -1.
                DerBitString derBitString = (DerBitString)derInput.ReadObject();

                // Only the first content byte is examined, because BouncyCastle's
                // KeyUsage.NonRepudiation is 0x40 in that byte. For example, digitalSignature plus
                // nonRepudiation gives 0xC0, and 0xC0 & 0x40 = 0x40, so 320 is returned. An empty
                // bit string throws here and gives -1.
                int value = derBitString.GetBytes()[0];
                int nonRepudiation = (value & KeyUsage.NonRepudiation);

                if (nonRepudiation == KeyUsage.NonRepudiation)
                {
                    // inkar edilemezlik tamam
                    return ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_TAMAM;
                }
                else
                {
                    return ANAHTAR_KULLANIMI_INKAR_EDILEMEZLIK_EKSIK;
                }
            }
            catch (Exception x)
            {
                sonException = x;
                return KONTROL_SIRASINDA_HATA;
            }
        }

        /// <summary>
        /// Scans the extended key usage sequence for one fixed purpose OID and returns 330 on the
        /// first hit. An element that is not an object identifier, if it comes before a match,
        /// makes the cast throw and the method returns -1.
        /// </summary>
        public int efaturaImzalamaAnahtarKullanimiKontroluYap(X509Certificate kontrolEdilenSertifika)
        {
            try
            {
                // fatura imzalama anahtar kullanımı için kontrol et

                Asn1OctetString extKeyUsageExtValueData = kontrolEdilenSertifika.GetExtensionValue(X509Extensions.ExtendedKeyUsage);

                if (extKeyUsageExtValueData == null)
                {
                    return GENISLETILMIS_ANAHTAR_KULLANIMI_UZANTISI_EKSIK;
                }

                Asn1InputStream os = new Asn1InputStream(extKeyUsageExtValueData.GetOctets());
                DerSequence derSeq = (DerSequence)os.ReadObject();
                for (int i = 0; i < derSeq.Count; ++i)
                {
                    DerObjectIdentifier keyPurposeId = (DerObjectIdentifier)derSeq[i];
                    if(keyPurposeId.Id.Equals("2.16.792.1.2.1.1.5.7.50.1")){

                        return GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_TAMAM;
                    }

                   
                }

                // Reached when the sequence is empty or holds only other purposes.
                return GENISLETILMIS_FATURA_IMZALAMA_OZELLIGI_EKSIK;

            }
            catch (Exception x)
            {
                sonException = x;
                return KONTROL_SIRASINDA_HATA;
            }
               
        }

        /// <summary>
        /// Looks for one fixed policy identifier among the certificate policies. Unlike
        /// ilkeKontroluYap, it ignores qualifiers and compares only the policy OID, returning 340
        /// on the first match and 341 otherwise.
        /// </summary>
        public int efaturaImzalamaIlkeKontroluYap(X509Certificate kontrolEdilenSertifika)
        {
            try{
                // fatura imzalama politikalarını kontrol et.

                Asn1OctetString certPoliciesExtValueData = kontrolEdilenSertifika.GetExtensionValue(X509Extensions.CertificatePolicies);
                if (certPoliciesExtValueData == null)
                {
                    return ILKELER_UZANTISI_EKSIK;
                }

                // anahtar kullanımını çiz
                Asn1InputStream certPolDerInput = new Asn1InputStream(certPoliciesExtValueData.GetOctets());
                Asn1Sequence certPolDerSeq = ((Asn1Sequence)certPolDerInput.ReadObject());

                System.Collections.IEnumerator policyEnumerator = certPolDerSeq.GetEnumerator();
                while (policyEnumerator.MoveNext())
                {
                    // Each element is re-encoded to DER and parsed again before
                    // PolicyInformation.GetInstance; an element that cannot be read as policy
                    // information throws, and the method returns -1.
                    Org.BouncyCastle.Asn1.X509.PolicyInformation pInfo = Org.BouncyCastle.Asn1.X509.PolicyInformation.GetInstance(new Asn1InputStream(((Asn1Encodable)policyEnumerator.Current).GetDerEncoded()).ReadObject());


                    if (pInfo.PolicyIdentifier.Id.Equals("2.16.792.1.2.1.1.5.7.4.1"))
                    {
                        return ILKELER_FATURA_IMZALAMA_UYGUN;
                    }
                }

                return ILKELER_FATURA_IBARESI_EKSIK;

                 
                
            }
            catch (Exception e)
            {
                sonException = e;
                return KONTROL_SIRASINDA_HATA;
            }
        }


        // Nitelikli elektronik sertifika kontrolü (qcStatements uzantısı)
        public int niteliklilikKontroluYap(X509Certificate kontrolEdilenSertifika)
        {
            try
            {
                Asn1OctetString qcExtValueData = kontrolEdilenSertifika.GetExtensionValue(X509Extensions.QCStatements);
                if (qcExtValueData == null)
                {
                    return NITELIKLI_DEGIL_QC_UZANTI_EKSIK;
                }

                Asn1Sequence qcDerSeq = (Asn1Sequence)new Asn1InputStream(qcExtValueData.GetOctets()).ReadObject();
                // The whole sequence is scanned before deciding, so the order of the statements in
                // the certificate does not matter; if the national statement occurs more than
                // once, the last one is kept.
                bool etsiVar = false;
                QCStatement btkIfadesi = null;
                for (int i = 0; i < qcDerSeq.Count; ++i)
                {
                    QCStatement ifade = QCStatement.GetInstance(qcDerSeq[i]);
                    if (ifade.StatementId.Equals(EtsiQCObjectIdentifiers.IdEtsiQcsQcCompliance))
                    {
                        etsiVar = true;
                    }
                    else if (ifade.StatementId.Id.Equals("2.16.792.1.61.0.1.5070.1.1"))
                    {
                        btkIfadesi = ifade;
                    }
                }

                // The compliance statement is tested before the national one, so a certificate
                // lacking both gets 301, not 302.
                if (!etsiVar)
                {
                    return NITELIKLI_DEGIL_ETSI_OID_EKSIK;
                }
                if (btkIfadesi == null)
                {
                    return NITELIKLI_DEGIL_BTK_OID_EKSIK;
                }
                // The national statement counts only if its info is an ASN.1 string type with
                // non-whitespace text. Absent info, a sequence, or a string such as "   " gives
                // 304.
                IAsn1String aciklama = btkIfadesi.StatementInfo as IAsn1String;
                if (aciklama == null || aciklama.GetString().Trim().Length == 0)
                {
                    return NITELIKLI_DEGIL_QC_ACIKLAMA_EKSIK;
                }
                return NITELIKLI;
            }
            catch (Exception x)
            {
                sonException = x;
                return KONTROL_SIRASINDA_HATA;
            }
        }

        // Sertifika ilkelerinde BTK nitelikli sertifika ibaresi kontrolü
        public int ilkeKontroluYap(X509Certificate kontrolEdilenSertifika)
        {
            try
            {
                Asn1OctetString certPoliciesExtValueData = kontrolEdilenSertifika.GetExtensionValue(X509Extensions.CertificatePolicies);
                if (certPoliciesExtValueData == null)
                {
                    return ILKELER_UZANTISI_EKSIK;
                }

                Asn1Sequence certPolDerSeq = (Asn1Sequence)new Asn1InputStream(certPoliciesExtValueData.GetOctets()).ReadObject();
                for (int i = 0; i < certPolDerSeq.Count; ++i)
                {
                    // Policy OIDs are not compared here: a policy qualifies only through a user
                    // notice whose explicit text matches nesProfilPattern, and the first such
                    // notice in any policy returns 310.
                    PolicyInformation pInfo = PolicyInformation.GetInstance(certPolDerSeq[i]);
                    // Policies without qualifiers have a null PolicyQualifiers, so they are
                    // skipped before the inner loop touches it.
                    if (pInfo.PolicyQualifiers == null)
                    {
                        continue;
                    }
                    for (int j = 0; j < pInfo.PolicyQualifiers.Count; ++j)
                    {
                        PolicyQualifierInfo niteleyici = PolicyQualifierInfo.GetInstance(pInfo.PolicyQualifiers[j]);
                        // Qualifiers of any kind other than user notice, such as CPS pointers, are
                        // skipped.
                        if (!niteleyici.PolicyQualifierId.Equals(PolicyQualifierID.IdQtUnotice))
                        {
                            continue;
                        }
                        UserNotice bildirim = new UserNotice(Asn1Sequence.GetInstance(niteleyici.Qualifier));
                        // A notice that has only a notice reference and no explicit text is
                        // skipped instead of being matched.
                        if (bildirim.ExplicitText != null && System.Text.RegularExpressions.Regex.IsMatch(bildirim.ExplicitText.GetString(), nesProfilPattern))
                        {
                            return ILKELER_UYGUN;
                        }
                    }
                }

                // Reached when no policy carries a matching notice, including when no policy has
                // any qualifiers.
                return ILKELER_BTK_IBARESI_EKSIK;
            }
            catch (Exception e)
            {
                sonException = e;
                return KONTROL_SIRASINDA_HATA;
            }
        }

        /// <summary>
        /// Returns null if no check on this instance has failed yet.
        /// </summary>
        public Exception sonExceptioniVer() {
            return sonException;
        }
    }
}

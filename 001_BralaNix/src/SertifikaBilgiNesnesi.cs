using System;
using System.Collections;
using KontrolIslemleri;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;


namespace BralaNix
{
    /// <summary>
    /// Sertifikanin kaynak dosya veya betik sertifikasina ait bilgileri,
    /// ilgili degiskenleri ve fonksiyonlari iceren sinif.
    /// </summary>
    public class SertifikaBilgiNesnesi
    {
        // Aktif sertifika nesnesi.
        X509Certificate sertifika;

        /// <summary>
        /// Sertifika nesnesinin olusturuldugu SertifikaBilgiNesnesi sinifi.
        /// </summary>
        /// <param name="sertifikaByteDizisi">
        /// Sertifika nesnesi olusturmak icin kullanilacak
        /// sertifika byte dizisi
        /// </param>
        public SertifikaBilgiNesnesi(byte[] sertifikaByteDizisi)
        {
            // A parse failure is not rethrown. Only the message and stack trace are written to the
            // console, and the object is still built with a null certificate. Every getter below
            // must handle that null case.
            try
            {
                X509CertificateParser parser = new X509CertificateParser();
                sertifika = parser.ReadCertificate(sertifikaByteDizisi);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                sertifika = null;
            }
        }

        /// <summary>
        /// Sertifikanin sahibinin adini alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikanin sahibinin adi
        /// </returns>
        public string sertifikaSahibiIsimAl()
        {
            if (sertifika != null)
            {
                // CN -> CommonNames
                System.Collections.IList CommonNames = sertifika.SubjectDN.GetValueList(X509Name.CN);

                // An absent attribute yields null rather than an empty string, so callers can tell
                // a missing value from an empty one.
                if (CommonNames == null || CommonNames.Count == 0)
                    return null;

                // When the name holds several CN values, only the first is returned and the rest
                // are ignored.
                return (string)CommonNames[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin sahibinin bulundugu ulkenin kodunu alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikanin sahibinin bulundugu ulke kodu
        /// </returns>
        public string sertifikaSahibiUlkeKoduAl()
        {
            if (sertifika != null)
            {
                // C -> Countries
                System.Collections.IList Countries = sertifika.SubjectDN.GetValueList(X509Name.C);

                if (Countries == null || Countries.Count == 0)
                    return null;

                // Only the first C value is used. A country code is normally two letters, but it
                // is returned as found, without checking.
                return (string)Countries[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin sahibinin bulundugu sehirin adini alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikanin sahibinin bulundugu sehrin adi
        /// </returns>
        public string sertifikaSahibiSehirAl()
        {
            if (sertifika != null)
            {
                // L -> Localities
                System.Collections.IList Localities = sertifika.SubjectDN.GetValueList(X509Name.L);

                if (Localities == null || Localities.Count == 0)
                    return null;

                // Only the first L value is returned.
                return (string)Localities[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin sahibinin bagli oldugu kurumun adini alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikanin sahibinin bagli oldugu kurumun adi
        /// </returns>
        public string sertifikaSahibiKurumAl()
        {
            if (sertifika != null)
            {
                // O -> OrganizationName
                System.Collections.IList OrganizationNames = sertifika.SubjectDN.GetValueList(X509Name.O);

                if (OrganizationNames == null || OrganizationNames.Count == 0)
                    return null;

                // Only the first O value is returned.
                return (string)OrganizationNames[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin sahibinin bagli oldugu kurumun birim adini alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikanin sahibinin bagli oldugu kurumun birim adi
        /// </returns>
        public string sertifikaSahibiKurumsalBirimAl()
        {
            if (sertifika != null)
            {
                // OU -> OrganizationalUnits
                System.Collections.IList OrganizationalUnits = sertifika.SubjectDN.GetValueList(X509Name.OU);

                if (OrganizationalUnits == null || OrganizationalUnits.Count == 0)
                    return null;

                // Only the first OU value is returned, even though a subject often carries more
                // than one OU.
                return (string)OrganizationalUnits[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin sahibinin T.C. kimlik numarasini alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikanin sahibinin T.C. kimlik numarasi
        /// </returns>
        public string sertifikaSahibiTCKNAl()
        {
            if (sertifika != null)
            {
                // SN -> SerialNumber
                System.Collections.IList SerialNumber = sertifika.SubjectDN.GetValueList(X509Name.SerialNumber);

                if (SerialNumber == null || SerialNumber.Count == 0)
                    return null;

                // The value is returned as the raw attribute text, with no format or length check.
                return (string)SerialNumber[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin seri numarasinin hexadecimal hali alinir.
        /// </summary>
        /// <returns>
        /// Sertifikanin seri numarasi
        /// </returns>
        public string sertifikaSeriNoHexAl()
        {
            try
            {
                // There is no null check here. When the certificate is null, the
                // NullReferenceException is caught and null is returned, matching the other
                // getters. ToString(16) gives lowercase hex with no leading zeros, so a serial of
                // 255 becomes "ff".
                return sertifika.SerialNumber.ToString(16);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sertifikayi veren elektronik sertifika hizmet saglayicisinin adini alir.
        /// </summary>
        /// <returns>
        /// "X509Name Nitelik Nesnesi":
        /// Sertifikayi veren hizmet saglayicinin adi
        /// </returns>
        public string sertifikaESHSIsimAl()
        {
            if (sertifika != null)
            {
                // CN -> CommonNames
                System.Collections.IList CommonNames = sertifika.IssuerDN.GetValueList(X509Name.CN);

                if (CommonNames == null || CommonNames.Count == 0)
                    return null;

                return (string)CommonNames[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Sertifikanin gecerlilik zamani baslangicini alir
        /// </summary>
        /// <returns>
        /// Sertifikanin gecerlilik baslangicini DateTime turunde dondurur
        /// </returns>
        public DateTime sertifikaGecerlilikBaslangicAl()
        {
            if (sertifika != null)
            {
                // NotBefore is treated as UTC and moved to the machine's local zone. On a UTC+3
                // machine, 12:00 UTC is returned as 15:00. The result therefore depends on where
                // the code runs.
                return TimeZoneInfo.ConvertTimeFromUtc(sertifika.NotBefore, TimeZoneInfo.Local);
            }
            // Zero ticks (0001-01-01 00:00) is the sentinel for a missing certificate. Callers
            // must test for it, because it is a valid DateTime and would otherwise read as a real
            // date.
            return new DateTime(0);
        }

        /// <summary>
        /// Sertifikanin gecerlilik zamani sonunu alir
        /// </summary>
        /// <returns>
        /// Sertifikanin gecerlilik sonunu DateTime turunde dondurur
        /// </returns>
        public DateTime sertifikaGecerlilikBitisAl()
        {
            if (sertifika != null)
            {
                // Like the start time, the end time is converted from UTC to local time, so a
                // comparison against DateTime.Now uses the same clock basis.
                return TimeZoneInfo.ConvertTimeFromUtc(sertifika.NotAfter, TimeZoneInfo.Local);
            }
            // This is the same zero-tick sentinel as the start time when no certificate was
            // parsed.
            return new DateTime(0);
        }

        /// <summary>
        /// Sertifikayi imzalayan ESHS sertifikasinin adresini (Authority Information Access,
        /// id-ad-caIssuers) alir.
        /// </summary>
        /// <returns>
        /// Adres; uzanti yoksa veya sertifika okunamadiysa null
        /// </returns>
        public string sertifikayiImzalayanESHSSertifikasiAdresiniAl()
        {
            try
            {
                Asn1OctetString aiaExt = sertifika.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
                if (aiaExt == null)
                    return null;

                AuthorityInformationAccess aia = AuthorityInformationAccess.GetInstance(
                    Asn1Object.FromByteArray(aiaExt.GetOctets()));
                foreach (AccessDescription adres in aia.GetAccessDescriptions())
                {
                    if (adres.AccessMethod.Equals(AccessDescription.IdADCAIssuers)
                        && adres.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                        return DerIA5String.GetInstance(adres.AccessLocation.Name).GetString();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

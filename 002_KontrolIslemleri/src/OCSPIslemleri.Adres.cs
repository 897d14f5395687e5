/*
 * Reads the OCSP responder URI from a certificate's Authority Information Access extension; a
 * missing extension, a missing URI or any parse error all give null.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace KontrolIslemleri
{
    public partial class OCSPIslemleri
    {
        //returns URI of OCSP responder (Authority Information Access, id-ad-ocsp)
        public string getOCSPAddressFromCert(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            try
            {
                Asn1OctetString aiaExt = certificate.GetExtensionValue(X509Extensions.AuthorityInfoAccess);

                if (aiaExt == null)
                    return null;

                // GetExtensionValue returns the octet string wrapper, so its contents are parsed
                // again to get the AIA sequence.
                Asn1InputStream derObjectStream = new Asn1InputStream(aiaExt.GetOctets());
                AuthorityInformationAccess aia = AuthorityInformationAccess.GetInstance(derObjectStream.ReadObject());
                AccessDescription[] adresler = aia.GetAccessDescriptions();
                for (int i = 0; i < adresler.Length; i++)
                {
                    // The first OCSP entry in URI form wins; any later entries and non-URI
                    // locations are ignored.
                    if (adresler[i].AccessMethod.Equals(AccessDescription.IdADOcsp)
                        && adresler[i].AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                    {
                        return DerIA5String.GetInstance(adresler[i].AccessLocation.Name).GetString();
                    }
                }
                return null;
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }
    }
}

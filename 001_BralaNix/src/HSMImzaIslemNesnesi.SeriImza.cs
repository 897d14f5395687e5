/*
 * Wires the HSM signing object into SeriImzaIslemleri by passing its own digest, attribute,
 * older-signature and count methods as delegates, with the content file name bytes bound into the
 * attribute builder; a null result sets a general error code.
 */
using Org.BouncyCastle.Asn1.Cms;

namespace BralaNix
{
    public partial class HSMImzaIslemNesnesi
    {
        private byte[] formCounterSignature(int slotIndeks, int sertifikaIndeks, byte[] imzaliVeri)
        {
            SeriImzaIslemleri seriImza = new SeriImzaIslemleri(getDigestObject,
                (ozet, sertifika) => formSignedAttributes(ozet, sertifika, this.icerikDosyaAdiBytes),
                getOlderSignaturesList, countCounterSignatures);
            // The certificate is looked up outside the helper's try block, so a bad slot or
            // certificate index throws here instead of returning null.
            byte[] sonuc = seriImza.seriImzaOlustur(slotIndeks, sertifikaIndeks, this.certsInSlots[slotIndeks][sertifikaIndeks].getSertifika(), this.imzaOzetAlgoritmasi, imzaliVeri);
            if (sonuc == null)
            {
                hataDetayNo = ISLEM_YAPILIRKEN_HATA_OLUSTU;
            }
            return sonuc;
        }

        private SignerInfo getCounterSignatureIfExists(SignerInfo sinfo)
        {
            return SeriImzaIslemleri.seriImzaAl(sinfo);
        }

        private SignerInfo removeCounterSignatureIfExists(SignerInfo sinfo)
        {
            return SeriImzaIslemleri.seriImzaKaldir(sinfo);
        }
    }
}

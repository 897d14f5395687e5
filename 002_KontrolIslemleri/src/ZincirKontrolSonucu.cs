/*
 * Holds the outcome of a certificate chain validation: one constructor records success together
 * with the chain, the other records a failure code and the certificate where validation stopped.
 * The getters return whichever of these was stored. dogrulamaSonucMesajiAl turns the code and
 * certificate into a Turkish message that names that certificate.
 */
using System.Collections;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace KontrolIslemleri
{
    public class ZincirKontrolSonucu
    {
        // sonuçlar
        public const int ZINCIR_DOGRULAMA_BASARILI = 0;
        public const int ZINCIRDE_IMZALAYAN_SERTIFIKA_BULUNAMADI = 1;
        public const int ZINCIRDE_IMZA_GECERSIZ = 2;
        public const int ZINCIRDE_SURE_UST_SERTIFIKA_SURESININ_DISINDA = 3;
        public const int ZINCIR_DOGRULAMA_SIRASINDA_HATA_OLUSTU = 4;


        /// <summary>
        /// Set to 0 by the success constructor; the failure constructor stores the given code
        /// unchecked, so any int value is possible.
        /// </summary>
        private int dogrulamaSonucu;

        // ilk eleman kök sertifika
        private ArrayList kokleBaslayanZincir;

        // imzalanamayan sertifika
        private X509Certificate dogrulanamayanSertifika;

        public ZincirKontrolSonucu(ArrayList kokleBaslayanGecerliZincir)
        {
            // eger bu constructor kullaniliyorsa zincir duogrulamasi basarili demektir.
            // zincir baslangici kok sertifika
            dogrulamaSonucu = ZINCIR_DOGRULAMA_BASARILI;
            // The list reference is stored as given, so later changes the caller makes to it show
            // through kokleBaslayanZincirAl.
            kokleBaslayanZincir = kokleBaslayanGecerliZincir;

            dogrulanamayanSertifika = null;
        }

        public ZincirKontrolSonucu(int olumsuzSonuc, X509Certificate imzasiDogrulanamayanSertifika)
        {
            dogrulamaSonucu = olumsuzSonuc;
            // A failure result has no chain, so kokleBaslayanZincirAl returns null for it.
            kokleBaslayanZincir = null;
            dogrulanamayanSertifika = imzasiDogrulanamayanSertifika;
        }

        public int dogrulamaSonucuAl()
        {
            return dogrulamaSonucu;
        }

        public ArrayList kokleBaslayanZincirAl()
        {
            return kokleBaslayanZincir;
        }

        public X509Certificate dogrulanamayanSertifikaAl() {
            return dogrulanamayanSertifika;
        }
        public string dogrulamaSonucMesajiAl()
        {
            if (dogrulamaSonucu == ZINCIR_DOGRULAMA_BASARILI)
            {
                return "Sertifika zinciri geçerli";
            }
            else
            {
                if (dogrulanamayanSertifika != null)
                {
                    // Uses the first CN value of the subject if there is one, else the whole
                    // subject DN string. For example, a subject with CN=X gives "X", while a
                    // subject with only O and C gives the full DN text.
                    string subjectIsmi = dogrulanamayanSertifika.SubjectDN.GetValueList(X509Name.CN).Count > 0 ? (string)((dogrulanamayanSertifika.SubjectDN.GetValueList(X509Name.CN))[0]) : dogrulanamayanSertifika.SubjectDN.ToString();
                    if (dogrulamaSonucu == ZINCIRDE_IMZALAYAN_SERTIFIKA_BULUNAMADI)
                    {
                        return subjectIsmi + " isimli sertifikayi imzalayan sertifika bulunamadı";
                    }
                    else if (dogrulamaSonucu == ZINCIRDE_IMZA_GECERSIZ)
                    {
                        return subjectIsmi + " isimli sertifikanın imzası doğrulanamadı";
                    }
                    else if (dogrulamaSonucu == ZINCIRDE_SURE_UST_SERTIFIKA_SURESININ_DISINDA)
                    {
                        return subjectIsmi + " isimli sertifika, imzalayan sertifikanın geçerlilik süresinin dışında";
                    }
                    else
                    {
                        // Code 4, and any code other than 1, 2 or 3 passed to the failure
                        // constructor, falls here.
                        return subjectIsmi + " isimli sertifikanın doğrulanmasında hata oluştu";
                    }
                }
                else {
                    // A failure result built with a null certificate gets this generic message
                    // whatever its code.
                    return "Sertifika zinciri oluşturulamadı";
                }                
            }

           
        }
    }
}

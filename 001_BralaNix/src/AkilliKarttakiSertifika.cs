/*
 * Holds an X509 certificate together with its id and label byte arrays, set through the
 * constructor or the setters and read back through the matching getters.
 */
using Org.BouncyCastle.X509;

namespace BralaNix
{
    class AkilliKarttakiSertifika
    {
        //X509 Sertifika Nesnesi
        private X509Certificate sertifika;

        //Sertifika Id
        byte[] id;

        //Sertifika Etiketi
        byte[] label;

        /// <summary>
        /// Leaves all three fields null until the setters are called.
        /// </summary>
        public AkilliKarttakiSertifika()
        {
            
        }

        public AkilliKarttakiSertifika(X509Certificate sertifikaVal, byte[] idVal, byte[] labelVal)
        {
            // Keeps references to the caller's arrays, so later changes to those arrays show
            // through getId and getLabel.
            this.sertifika = sertifikaVal;
            this.id = idVal;
            this.label = labelVal;
        }

        public void setSertifika(X509Certificate value)
        {
            this.sertifika = value;
        }

        public X509Certificate getSertifika()
        {
            return this.sertifika;
        }

        public void setId(byte[] value)
        {
            this.id = value;
        }

        public byte[] getId()
        {
            return this.id;
        }

        public void setLabel(byte[] value)
        {
            this.label = value;
        }

        public byte[] getLabel()
        {
            return this.label;
        }
    }
}

using System;
using System.Linq;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Digests;

namespace VALNOTIA
{
    /// <summary>
    /// Activation codes are six characters from a 32-symbol alphabet. Positions 2, 4 and 5 come
    /// from the card serial and the public key thumbprint, and positions 0, 1 and 3 are random. The
    /// PIN or PUK is derived from all six characters.
    /// </summary>
    class csActivationUtils
    {
        /* converts a big int into a char  {A to Z, 2 to 9} */
        public static char alphanumTranslate(BigInteger input)
        {
            // Mod always gives a non-negative remainder, so value is 0..31 and every branch below
            // can be reached; for example 33 gives 1, which is 'B'.
            BigInteger mod32 = input.Mod(new BigInteger("32"));
            int value = mod32.IntValue; // [0 ... 31] portion of p//
            char res;
            // The 32 symbols are A-Z and 2-9 without I, O, 0 and 1, and each value maps to exactly
            // one of them; for example 10 gives 'L', 24 gives '2' and 31 gives '9'.
            if (value < 8)
                res = (char)(65 + value);  // A is ascii 65, this translates into a char ['A'...'H'] //
            else if (value >= 8 && value < 13)
                res = (char)(66 + value);  // skips 'I', this translates into char ['J' ... 'N'] //
            else if (value >= 13 && value < 24)
                res = (char)(67 + value);   // skips 'O', this translates into char ['P' ... 'Z'] //
            else
                res = (char)(26 + value);  // this translates into char ['2' ... '9'] //

            return res;
        }

        /* takes in a certificate and returns a hash of the public key */
        public static BigInteger getPublicKeyThumbprintFromCertificate(byte[] certBytes)
        {
            try
            {
                X509CertificateParser certParser = new X509CertificateParser();
                X509Certificate cert = certParser.ReadCertificate(certBytes);
                // Only the DER SubjectPublicKeyInfo is hashed, not the whole certificate, so two
                // certificates with the same public key give the same thumbprint.
                SubjectPublicKeyInfo spki = Org.BouncyCastle.X509.SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(cert.GetPublicKey());
                byte[] pbytes = spki.GetDerEncoded();

                Org.BouncyCastle.Crypto.IDigest alg = new Sha1Digest();
                alg.BlockUpdate(pbytes, 0, pbytes.Length);
                byte[] thumbprintBytes = new byte[20];
                alg.DoFinal(thumbprintBytes, 0);

                // Sign 1 reads the 20 SHA-1 bytes as unsigned, so the value lies in 0..2^160-1.
                BigInteger thumbprintBigInt = new BigInteger(1, thumbprintBytes);
                return thumbprintBigInt;
            }
            catch (Exception)
            {
                // Any parse or encoding failure returns null instead of throwing.
                return null;
            }
        }

        /* generates an activation code for the given card serial number and public key */
        public static String generatePINActivationCode(byte[] cardSerialBytes, byte[] thumbprintBytes)
        {
            try
            {
                BigInteger thumbprintBigInt = new BigInteger(1, thumbprintBytes);
                BigInteger c = new BigInteger(1, cardSerialBytes);

                // The PIN code uses c^2+t, c^3+t^2 and c^5+t^3. The PUK code swaps c and t, so the
                // same inputs give different check characters.
                BigInteger q1 = c.Pow(2).Add(thumbprintBigInt);
                BigInteger t1 = thumbprintBigInt.Pow(2);
                BigInteger r1 = c.Pow(3).Add(t1);
                BigInteger s1 = thumbprintBigInt.Pow(3);
                BigInteger u1 = c.Pow(5).Add(s1);

                char a1 = alphanumTranslate(q1);
                char a2 = alphanumTranslate(r1);
                char a3 = alphanumTranslate(u1);

                // A 5-bit random value is 0..31, so each random position can be any of the 32
                // symbols. Because of these, every call returns a different code.
                BigInteger f1 = new BigInteger(5, new SecureRandom());
                BigInteger f2 = new BigInteger(5, new SecureRandom());
                BigInteger f3 = new BigInteger(5, new SecureRandom());

                char v1 = alphanumTranslate(f1);
                char v2 = alphanumTranslate(f2);
                char v3 = alphanumTranslate(f3);

                // The order v1 v2 a1 v3 a2 a3 puts the derived characters at indices 2, 4 and 5,
                // which are the only ones verification compares.
                String acode = "" + v1 + v2 + a1 + v3 + a2 + a3;
                return acode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* computes the PIN from a six-character activation code */
        public static String computePINFromActivationCode(String acode, byte[] certBytes)
        {
            try
            {
                // A null code throws here and is caught, so the result is null.
                if (acode.Length != 6)
                    return null;

                BigInteger thumbprintBigInt = getPublicKeyThumbprintFromCertificate(certBytes);

                BigInteger bsum = new BigInteger("0");  // use this to store our p value //
                for (int i = 0; i < acode.Length; i++)
                {
                    // This packs the six character codes as bytes with the first character
                    // highest. Shifts run 40, 32, ..., 0, so "AAAAAA" gives 0x414141414141.
                    int value = acode[i]; // 'A' is value 65 in ASCII, 'B' is 66, etc.. //
                    BigInteger bvalue = new BigInteger(value.ToString());   // bvalue is the BigInteger version of value //
                    int shiftValue = (5 - i) * 8;  // a shift left operation to do c <<= 8, c <<= 16, ... , c <<= 40 //
                    BigInteger base2 = BigInteger.Two.Pow(shiftValue);   // base2 = 2^8, 2^16, ..., 2^40 //
                    bsum = bsum.Add(bvalue.Multiply(base2));
                }

                // mod 10^6 // 
                BigInteger modulus6 = new BigInteger("1000000");

                // The result is in 0..999999; the random characters also feed bsum, so a new code
                // for the same card gives a new PIN.
                BigInteger res = (bsum.Pow(2).Add(thumbprintBigInt)).Mod(modulus6);

                // convert result to a string of form NNNNNN where N is number //
                String pin = res.ToString(10);
                int currLength = pin.Length;

                // This left-pads to exactly six digits; for example 4207 becomes "004207".
                if (currLength < 6)
                {
                    for (int i = 0; i < 6 - currLength; i++)
                        pin = "0" + pin;
                }

                return pin;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* generates an activation code for the given card serial number and public key */
        public static String generatePUKActivationCode(byte[] cardSerialBytes, byte[] thumbprintBytes)
        {
            try
            {
                BigInteger thumbprintBigInt = new BigInteger(1, thumbprintBytes);
                BigInteger c = new BigInteger(1, cardSerialBytes);

                BigInteger q1 = thumbprintBigInt.Pow(2).Add(c);
                BigInteger t1 = c.Pow(2);
                BigInteger r1 = thumbprintBigInt.Pow(3).Add(t1);
                BigInteger s1 = c.Pow(3);
                BigInteger u1 = thumbprintBigInt.Pow(5).Add(s1);

                char a1 = alphanumTranslate(q1);
                char a2 = alphanumTranslate(r1);
                char a3 = alphanumTranslate(u1);

                BigInteger f1 = new BigInteger(5, new SecureRandom());
                BigInteger f2 = new BigInteger(5, new SecureRandom());
                BigInteger f3 = new BigInteger(5, new SecureRandom());

                char v1 = alphanumTranslate(f1);
                char v2 = alphanumTranslate(f2);
                char v3 = alphanumTranslate(f3);

                String acode = "" + v1 + v2 + a1 + v3 + a2 + a3;
                return acode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* computes the PUK from a six-character activation code */
        public static String computePUKFromActivationCode(String acode, byte[] certBytes)
        {
            try
            {
                if (acode.Length != 6)
                    return null;

                BigInteger thumbprintBigInt = getPublicKeyThumbprintFromCertificate(certBytes);

                BigInteger bsum = new BigInteger("0");  // use this to store our p value //
                for (int i = 0; i < acode.Length; i++)
                {
                    int value = acode[i]; // 'A' is value 65 in ASCII, 'B' is 66, etc.. //
                    BigInteger bvalue = new BigInteger(value.ToString());   // bvalue is the BigInteger version of value //
                    int shiftValue = (5 - i) * 8;  // a shift left operation to do c <<= 8, c <<= 16, ... , c <<= 40 //
                    BigInteger base2 = BigInteger.Two.Pow(shiftValue);   // base2 = 2^8, 2^16, ..., 2^40 //
                    bsum = bsum.Add(bvalue.Multiply(base2));
                }

                // mod 10^6 // 
                BigInteger modulus6 = new BigInteger("1000000");

                // This is the same packing as the PIN but cubed, so one code gives different PIN
                // and PUK values.
                BigInteger res = (bsum.Pow(3).Add(thumbprintBigInt)).Mod(modulus6);

                // convert result to a string of form NNNNNN where N is number //
                String puk = res.ToString(10);
                int currLength = puk.Length;

                if (currLength < 6)
                {
                    for (int i = 0; i < 6 - currLength; i++)
                        puk = "0" + puk;
                }

                return puk;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* checks that activation code is valid for the user with the provided card serial number, certificate
        * returns true if so, false otherwise */
        public static bool verifyPINActivationCode(String acode, byte[] cardSerialBytes, byte[] certBytes)
        {
            try
            {
                // If the certificate cannot be parsed, the thumbprint is null, ToByteArray throws,
                // and the result is false.
                byte[] thumbprintBytes = getPublicKeyThumbprintFromCertificate(certBytes).ToByteArray();

                String generatedACode = generatePINActivationCode(cardSerialBytes, thumbprintBytes);

                // Positions 0, 1 and 3 are regenerated at random, so they are not compared. A code
                // shorter than six characters throws, which gives false.
                if ((acode[2] == generatedACode[2]) && (acode[4] == generatedACode[4]) && (acode[5] == generatedACode[5]))
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /* checks that activation code is valid for the user with the provided card serial number, certificate
        * returns true if so, false otherwise */
        public static bool verifyPUKActivationCode(String acode, byte[] cardSerialBytes, byte[] certBytes)
        {
            try
            {
                byte[] thumbprintBytes = getPublicKeyThumbprintFromCertificate(certBytes).ToByteArray();

                String generatedACode = generatePUKActivationCode(cardSerialBytes, thumbprintBytes);

                // This is the same check as the PIN, with the PUK formulas.
                if ((acode[2] == generatedACode[2]) && (acode[4] == generatedACode[4]) && (acode[5] == generatedACode[5]))
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

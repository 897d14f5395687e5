/*
 * Turns a PKCS#11 mechanism flags value, given as a string of eight hex digits with the most
 * significant digit first, into a comma-separated list of CKF_ flag names. Each examined digit is
 * matched on its own to the names of the bits it holds, and the elliptic-curve bits are tested one
 * at a time. The collected fragments are then normalised into a single list at the end.
 */
using System;

namespace VALNOTIA
{
    class csMechanismFlag
    {
        /// <summary>
        /// sayi must have at least eight characters, because index 7 is read first; shorter input
        /// throws IndexOutOfRangeException. Only uppercase 'A' to 'F' match the switch cases, and a
        /// character with no matching case adds nothing. Example: "00000301" gives CKF_HW from the
        /// last digit and CKF_ENCRYPT, CKF_DECRYPT from digit 5 (0x100 + 0x200), so the result is
        /// "CKF_HW, CKF_ENCRYPT, CKF_DECRYPT". "00000000" gives an empty string.
        /// </summary>
        public string Sayi(string sayi)
        {
            string sonuc = string.Empty;
            char[] karakter = sayi.ToCharArray();

            // The last digit holds bits 0x1 to 0x8, but only 0x1 (CKF_HW) is named here, so only
            // '0' and '1' are handled and any other value adds nothing.
            switch (karakter[7])
            {
                case '0':
                    break;
                case '1':
                    sonuc = sonuc + "CKF_HW";
                    break;
            }
            // This comma separates CKF_HW from the names that follow. Doubled or trailing
            // separators do no harm, because the final Split/Join rebuilds the list.
            if (sonuc.Length > 0)
            {
                sonuc += ",";
            }
            // Digit 5 is the 0x100 to 0x800 group: 1 = CKF_ENCRYPT, 2 = CKF_DECRYPT, 4 =
            // CKF_DIGEST, 8 = CKF_SIGN. Each case lists the names of its set bits; for example 'D'
            // = 8+4+1 gives SIGN, DIGEST, ENCRYPT.
            switch (karakter[5])
            {
                case '0':
                    break;
                case '1':
                    sonuc = sonuc + " CKF_ENCRYPT";
                    break;
                case '2':
                    sonuc = sonuc + " CKF_DECRYPT";
                    break;
                case '3':
                    sonuc = sonuc + " CKF_ENCRYPT, CKF_DECRYPT";
                    break;
                case '4':
                    sonuc = sonuc + " CKF_DIGEST";
                    break;
                case '5':
                    sonuc = sonuc + " CKF_DIGEST, CKF_ENCRYPT";
                    break;
                case '6':
                    sonuc = sonuc + " CKF_DIGEST, CKF_DECRYPT";
                    break;
                case '7':
                    sonuc = sonuc + " CKF_DIGEST, CKF_ENCRYPT, CKF_DECRYPT";
                    break;
                case '8':
                    sonuc = sonuc + " CKF_SIGN";
                    break;
                case '9':
                    sonuc = sonuc + " CKF_SIGN, CKF_ENCRYPT";
                    break;
                case 'A':
                    sonuc = sonuc + " CKF_SIGN, CKF_DECRYPT";
                    break;
                case 'B':
                    sonuc = sonuc + " CKF_SIGN, CKF_ENCRYPT, CKF_DECRYPT";
                    break;
                case 'C':
                    sonuc = sonuc + " CKF_SIGN, CKF_DIGEST";
                    break;
                case 'D':
                    sonuc = sonuc + " CKF_SIGN, CKF_DIGEST, CKF_ENCRYPT";
                    break;
                case 'E':
                    sonuc = sonuc + " CKF_SIGN, CKF_DIGEST, CKF_DECRYPT";
                    break;
                case 'F':
                    sonuc = sonuc + " CKF_SIGN, CKF_DIGEST, CKF_ENCRYPT, CKF_DECRYPT";
                    break;
            }
            // Digit 4 covers 0x1000 to 0x8000: 1 = CKF_SIGN_RECOVER, 2 = CKF_VERIFY, 4 =
            // CKF_VERIFY_RECOVER, 8 = CKF_GENERATE, combined the same way; for example '6' = 4+2
            // gives VERIFY_RECOVER and VERIFY.
            switch (karakter[4])
            {
                case '0':
                    break;
                case '1':
                    sonuc = sonuc + " CKF_SIGN_RECOVER";
                    break;
                case '2':
                    sonuc = sonuc + " CKF_VERIFY";
                    break;
                case '3':
                    sonuc = sonuc + " CKF_SIGN_RECOVER, CKF_VERIFY";
                    break;
                case '4':
                    sonuc = sonuc + " CKF_VERIFY_RECOVER";
                    break;
                case '5':
                    sonuc = sonuc + " CKF_VERIFY_RECOVER, CKF_SIGN_RECOVER";
                    break;
                case '6':
                    sonuc = sonuc + " CKF_VERIFY_RECOVER, CKF_VERIFY";
                    break;
                case '7':
                    sonuc = sonuc + " CKF_VERIFY_RECOVER, CKF_SIGN_RECOVER, CKF_VERIFY";
                    break;
                case '8':
                    sonuc = sonuc + " CKF_GENERATE";
                    break;
                case '9':
                    sonuc = sonuc + " CKF_GENERATE, CKF_SIGN_RECOVER";
                    break;
                case 'A':
                    sonuc = sonuc + " CKF_GENERATE, CKF_VERIFY";
                    break;
                case 'B':
                    sonuc = sonuc + " CKF_GENERATE, CKF_SIGN_RECOVER, CKF_VERIFY";
                    break;
                case 'C':
                    sonuc = sonuc + " CKF_GENERATE, CKF_VERIFY_RECOVER";
                    break;
                case 'D':
                    sonuc = sonuc + " CKF_GENERATE, CKF_VERIFY_RECOVER, CKF_SIGN_RECOVER";
                    break;
                case 'E':
                    sonuc = sonuc + " CKF_GENERATE, CKF_VERIFY_RECOVER, CKF_VERIFY";
                    break;
                case 'F':
                    sonuc = sonuc + " CKF_GENERATE, CKF_VERIFY_RECOVER, CKF_SIGN_RECOVER, CKF_VERIFY";
                    break;
            }
            // Digit 3 covers 0x10000 to 0x80000: 1 = CKF_GENERATE_KEY_PAIR, 2 = CKF_WRAP, 4 =
            // CKF_UNWRAP, 8 = CKF_DERIVE, combined as in the digits above.
            switch (karakter[3])
            {
                case '0':
                    break;
                case '1':
                    sonuc = sonuc + " CKF_GENERATE_KEY_PAIR";
                    break;
                case '2':
                    sonuc = sonuc + " CKF_WRAP";
                    break;
                case '3':
                    sonuc = sonuc + " CKF_GENERATE_KEY_PAIR, CKF_WRAP";
                    break;
                case '4':
                    sonuc = sonuc + " CKF_UNWRAP";
                    break;
                case '5':
                    sonuc = sonuc + " CKF_UNWRAP, CKF_GENERATE_KEY_PAIR";
                    break;
                case '6':
                    sonuc = sonuc + " CKF_UNWRAP, CKF_WRAP";
                    break;
                case '7':
                    sonuc = sonuc + " CKF_UNWRAP, CKF_GENERATE_KEY_PAIR, CKF_WRAP";
                    break;
                case '8':
                    sonuc = sonuc + " CKF_DERIVE";
                    break;
                case '9':
                    sonuc = sonuc + " CKF_DERIVE, CKF_GENERATE_KEY_PAIR";
                    break;
                case 'A':
                    sonuc = sonuc + " CKF_DERIVE, CKF_WRAP";
                    break;
                case 'B':
                    sonuc = sonuc + " CKF_DERIVE, CKF_GENERATE_KEY_PAIR, CKF_WRAP";
                    break;
                case 'C':
                    sonuc = sonuc + " CKF_DERIVE, CKF_UNWRAP";
                    break;
                case 'D':
                    sonuc = sonuc + " CKF_DERIVE, CKF_UNWRAP, CKF_GENERATE_KEY_PAIR";
                    break;
                case 'E':
                    sonuc = sonuc + " CKF_DERIVE, CKF_UNWRAP, CKF_WRAP";
                    break;
                case 'F':
                    sonuc = sonuc + " CKF_DERIVE, CKF_UNWRAP, CKF_GENERATE_KEY_PAIR, CKF_WRAP";
                    break;
            }
            // eliptik egri bayraklari: ucuncu ve ikinci hane (0x00100000 - 0x02000000)
            string[] ecBayraklari = { "CKF_EC_F_P", "CKF_EC_F_2M", "CKF_EC_ECPARAMETERS", "CKF_EC_NAMEDCURVE", "CKF_EC_UNCOMPRESS", "CKF_EC_COMPRESS" };
            // Digits 1 and 2 are parsed together as one byte, so bit i of ecBitleri is flag bit 20
            // + i and array index i names that bit. Only the low six bits are tested, one per
            // name. Example: "01800000" gives 0x18, which sets bits 3 and 4, so CKF_EC_NAMEDCURVE
            // and CKF_EC_UNCOMPRESS are added. Convert.ToInt32 throws FormatException if either
            // digit is not hex.
            int ecBitleri = Convert.ToInt32(sayi.Substring(1, 2), 16);
            for (int i = 0; i < ecBayraklari.Length; i++)
            {
                if ((ecBitleri & (1 << i)) != 0)
                {
                    sonuc = sonuc + " " + ecBayraklari[i];
                }
            }

            // Digit 0 only recognises '8', the 0x80000000 CKF_EXTENSION bit; any other value there
            // adds nothing.
            switch (karakter[0])
            {
                case '0':
                    break;
                case '8':
                    sonuc = sonuc + " CKF_EXTENSION";
                    break;
                default:
                    break;

            }

            // Splitting on spaces and commas, dropping empty entries and joining with ", " turns
            // the leading spaces and the comma after CKF_HW into uniform separators; for example
            // "CKF_HW, CKF_SIGN CKF_VERIFY" becomes "CKF_HW, CKF_SIGN, CKF_VERIFY".
            return string.Join(", ", sonuc.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}

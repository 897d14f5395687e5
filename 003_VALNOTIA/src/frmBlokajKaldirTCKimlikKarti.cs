/*
 * Lifts the block on an ID card's PIN in two steps driven by two buttons. The first step checks
 * the SMS code by opening a card-library session and reading certificate 0's subject serial
 * number. It then reads a card serial over PC/SC and sends both with the SMS code to the pukSeedAl
 * web service. The service's activation value is verified and turned into a PUK, which is used to
 * log in as security officer. Only then is the PIN group enabled, and the second step sets and
 * tests a new user PIN inside that still-open session. The reader index in indexDegisken and the
 * PUK in PukDeger carry the state between the two clicks.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using VALNOTIA.PALMAWS;
using PCSC;
using PCSC.Iso7816;
using SmartcardLibraryWrapper;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

namespace VALNOTIA
{
    public partial class frmBlokajKaldirTCKimlikKarti : Form
    {
        /// <summary>
        /// Parsed form of the card's certificate at index 0, filled in during the SMS check.
        /// </summary>
        X509Certificate certON = null;
        /// <summary>
        /// Built again on every SMS check from the binding and endpoint held by kontrollerSinObj.
        /// </summary>
        public VALNOTIA.PALMAWS.SertifikaAktivasyonClient wsClient = null;
        /// <summary>
        /// Matches only strings of one or more ASCII digits, so "1234" passes while "12a4" and an
        /// empty string fail.
        /// </summary>
        System.Text.RegularExpressions.Regex regModel = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");
        csKontrollerSinifi kontrollerSinObj;
        byte[] tokenSerialBytes;
        bool sertifikaMevcut = false;
        int indexDegisken;
        public string ekranKodu = "BK";
        /// <summary>
        /// Holds the service's objVal as bytes; it is passed both to the verification and to the
        /// PUK computation.
        /// </summary>
        byte[] certBytesFromPUKSeedAlService = null;
        /// <summary>
        /// Holds the service's strVal, the activation value from which the PUK is checked and
        /// derived.
        /// </summary>
        string pukAktivasyonDeger = null;
        private const string OID_SHA256 = "2.16.840.1.101.3.4.2.1";
        string pukDeger;
        string tckNo;
        string tcON;
        /// <summary>
        /// The PUK derived in the SMS step; tekrarLoginAsSecurityOfficer reuses it, so that step
        /// must have succeeded first.
        /// </summary>
        public string PukDeger
        {
            get { return pukDeger; }
            set { pukDeger = value; }
        }

        /// <summary>
        /// Stores the reader index used by every CardLibraryW call and the shared helper object
        /// that holds the service settings and library choice.
        /// </summary>
        public frmBlokajKaldirTCKimlikKarti(int okuyucuIndexi, csKontrollerSinifi kontrollerSinNes)
        {
            InitializeComponent();
            indexDegisken = okuyucuIndexi;
            kontrollerSinObj = kontrollerSinNes;
        }

        /// <summary>
        /// Sets the help texts and keeps the PIN and explanation groups disabled until the SMS
        /// check succeeds.
        /// </summary>
        private void frmBlokajKaldirTCKimlikKarti_Load(object sender, EventArgs e)
        {
            this.Dock = DockStyle.Fill;
            lbl_Acıklama.Text = "Güvenliğiniz açısından PIN "+Environment.NewLine+"kodunuz sadece rakamlardan"+Environment.NewLine+"oluşan en az 4 ve en fazla 9"+ Environment.NewLine + "karakterden oluşmalıdır.";
            lbl_Acıklama2.Text = "Telefonunuza SMS ile gönderilmiş olan onay kodunu giriniz.";
            groupBox1.Enabled = false;
            groupBox4.Enabled = false;
        }

        /// <summary>
        /// Runs the first step. Any failure shows a message, closes the card session and returns
        /// with the PIN group still disabled.
        /// </summary>
        private void btn_KontrolEt_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.AppStarting;
            // Only an exactly empty box is rejected here; a whitespace-only entry passes and is
            // trimmed to empty before it is sent.
            if (txt_SMSKontrolKodu.Text == string.Empty)
            {
                MessageBox.Show("SMS onay kodu boş bırakılamaz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            ISCardContext sContext = null;
            try
            {
                bool ok = kontrollerSinObj.InitEnvirKontrolOpenSession(indexDegisken);
                // A non-zero return is the library's error code and is shown to the user as is.
                int opSession = CardLibraryW.openSessionW(indexDegisken);
                if (opSession != 0)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Karta oturum acilamadi. Lütfen kontrol ediniz. Hata Kodu : " + opSession, "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                bool isTCKimlik = false;
                // Called before getCertificateW(0) so that the first certificate can be fetched
                // right after it.
                CardLibraryW.readAllCertificatesW(indexDegisken);    //Sertifikalari oku

                byte[] bytesOnSertifika = CardLibraryW.getCertificateW(0);
                if (bytesOnSertifika != null)
                {
                    X509CertificateParser parser = new X509CertificateParser();
                    certON = parser.ReadCertificate(bytesOnSertifika);
                    // isTCKimlik becomes true only when certificate 0 exists and its subject has
                    // at least one SerialNumber value, and only the first value is kept.
                    IList values = certON.SubjectDN.GetValueList(X509Name.SerialNumber);
                    if (values == null || values.Count == 0)
                    {
                        isTCKimlik = false;
                    }
                    else
                    {
                        tcON = values[0].ToString();
                        isTCKimlik = true;
                    }
                }
                else
                {
                    isTCKimlik = false;
                }

                // A separate PC/SC context, used alongside the card-library session and disposed
                // in the finally block on every path.
                sContext = ContextFactory
                    .Instance
                    .Establish(SCardScope.User);

                // The reader is picked by the same index the card library uses; ElementAtOrDefault
                // gives null when the index is past the end of the list.
                String readerName = sContext.GetReaders()
                    .ElementAtOrDefault(indexDegisken);

                if (readerName == null)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Kart okuyucu bulunamadı.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CardLibraryW.closeSessionW(indexDegisken);
                    return;
                }

                //HardCode ayar istek
                byte[] sendDataPrev = { 0x00, 0xa4, 0x08, 0x00, 0x06, 0x3D, 0x10, 0x3D, 0x20, 0x2F, 0x1A, 0x00 };
                //HardCode ayar cevap
                byte[] receiveDataPrev = { 0x00, 0xA4, 0x00, 0x00, 0x02, 0x3D, 0x01, 0x00 };

                //Gonderilecek data icin dizi olusturuluyor
                byte[] sendData_ = { 0x00, 0xB0, 0x00, 0x00, 0x00 };

                // Sends the first fixed command, then the read command; only the second response's
                // data is used.
                SCardReader reader = new SCardReader(sContext);

                reader.Connect(readerName, SCardShareMode.Shared, SCardProtocol.Any);

                SendAPDU2(sendDataPrev, reader);

                var responseAPDUSelect = SendAPDU2(sendData_, reader);

                byte[] selectResponse = null;
                if (responseAPDUSelect != null && responseAPDUSelect.HasData)
                {
                    selectResponse = responseAPDUSelect.GetData();
                }
                // A null here covers both a failed transmit (SendAPDU2 returned null) and a
                // response with no data.
                if (selectResponse == null)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Kart seri numarası okunamadı.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CardLibraryW.closeSessionW(indexDegisken);
                    return;
                }

                // The hex text skips its first 8 characters (4 bytes) and keeps 18 characters (9
                // bytes), and ConvertHex turns each byte into a character. For example, bytes 41
                // 42 become "AB". A response shorter than 13 bytes makes Substring throw, which
                // the catch below handles.
                string dosyaHex = BitConverter.ToString(selectResponse).Replace("-", "");
                string kartSeriNoHex = dosyaHex.Substring(8, 18);
                string kartSeriNo = ConvertHex(kartSeriNoHex);


                reader.EndTransaction(SCardReaderDisposition.Leave);
                reader.Disconnect(SCardReaderDisposition.Reset);

                // The client is built only after the card serial has been read, so a card-reading
                // failure returns before any service call.
                wsClient = new VALNOTIA.PALMAWS.SertifikaAktivasyonClient(kontrollerSinObj.bindingAktivBlok, kontrollerSinObj.endPointAktivBlok);


                // The two calls differ only in the first identity argument: the certificate's
                // serial number when one was found, otherwise "-".
                if (isTCKimlik)
                {
                    VALNOTIA.PALMAWS.platanResponse wsResponse = wsClient.pukSeedAl(kontrollerSinObj.ValnotiaWsKullaniciAdi, kontrollerSinObj.ValnotiaWsParola, tcON, "-", kartSeriNo, txt_SMSKontrolKodu.Text.Trim());
                    // A non-null exVal means the service reported an error; its code is shown with
                    // an "S-" prefix and the step stops.
                    if (wsResponse.exVal != null)
                    {
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Hata kodu: S-" + wsResponse.exVal.hataKodu.ToString() + Environment.NewLine + "Hata : " + wsResponse.exVal.hataMesaji.ToString(), "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        CardLibraryW.closeSessionW(indexDegisken);
                        return;
                    }
                    else
                    {
                        pukAktivasyonDeger = wsResponse.strVal;
                        certBytesFromPUKSeedAlService = (byte[])wsResponse.objVal;
                    }
                }
                else
                {
                    VALNOTIA.PALMAWS.platanResponse wsResponse = wsClient.pukSeedAl(kontrollerSinObj.ValnotiaWsKullaniciAdi, kontrollerSinObj.ValnotiaWsParola, "-", "-", kartSeriNo, txt_SMSKontrolKodu.Text.Trim());
                    if (wsResponse.exVal != null)
                    {
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Hata kodu: S-" + wsResponse.exVal.hataKodu.ToString() + Environment.NewLine + "Hata : " + wsResponse.exVal.hataMesaji.ToString(), "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        CardLibraryW.closeSessionW(indexDegisken);
                        return;
                    }
                    else
                    {
                        pukAktivasyonDeger = wsResponse.strVal;
                        certBytesFromPUKSeedAlService = (byte[])wsResponse.objVal;
                    }
                }

                // The serial text is parsed as base 16, so it must consist of hex digits or the
                // parse throws into the catch. ToByteArray gives big-endian two's-complement
                // bytes, so "FF" becomes 00 FF.
                BigInteger bi = new BigInteger(kartSeriNo, 16);
                bool activationDeger = csActivationUtils.verifyPUKActivationCode(pukAktivasyonDeger, bi.ToByteArray(), certBytesFromPUKSeedAlService);
                if (!activationDeger)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Karta yetkili erişim gerçekleştirilemedi.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CardLibraryW.closeSessionW(indexDegisken);
                    return;
                }

                // The PUK is derived only after the activation value has been verified against the
                // card serial and the returned bytes.
                PukDeger = csActivationUtils.computePUKFromActivationCode(pukAktivasyonDeger, certBytesFromPUKSeedAlService);
                // For that library choice the PUK is padded on the left with 18 zeros, so an
                // 8-character PUK becomes 26 characters.
                if (kontrollerSinObj.firmaDLL.Equals(Sabitler.GEMALTO))
                {
                    PukDeger = "000000000000000000" + PukDeger;
                }

                // A second connection sends the other fixed command before the security-officer
                // login and is disconnected with Leave once the login returns.
                SCardReader reader2 = new SCardReader(sContext);

                reader2.Connect(readerName, SCardShareMode.Shared, SCardProtocol.Any);
                ResponseApdu responseAPDU2 = SendAPDU2(receiveDataPrev, reader2);

                if (responseAPDU2.HasData)
                {
                    byte[] aldigim = responseAPDU2.GetData();
                }

                int securityOfficer = CardLibraryW.loginAsSecurityOfficerW(indexDegisken, PukDeger);
                reader2.Disconnect(SCardReaderDisposition.Leave);
                if (securityOfficer != 0)
                {
                    // After a failed login the library is finalized, initialized again for the
                    // same library and reopened, then the session is closed before returning.
                    CardLibraryW.finalizeW();
                    CardLibraryW.initEnvironmentW(kontrollerSinObj.firmaDLL);
                    CardLibraryW.openSessionW(indexDegisken);
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Yetkilendirme erişimi başarısız! Hata kodu : " + securityOfficer + Environment.NewLine +"Lütfen TELRIMEX çağrı merkezini bilgilendiriniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    CardLibraryW.closeSessionW(indexDegisken);
                    return;
                }

                // On success the card-library session stays open and logged in as security
                // officer; btn_PINDegistir_Click depends on this.
                Cursor.Current = Cursors.Default;
                groupBox1.Enabled = true;
                groupBox4.Enabled = true;

            }
            catch (Exception ex)
            {
                // Any exception from the service, the parsing or PC/SC ends up here and closes the
                // card session.
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Sunucu bağlantısı veya karta ulaşımda hata" + Environment.NewLine + ex.Message, "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                CardLibraryW.closeSessionW(indexDegisken);
            }
            finally
            {
                if (sContext != null)
                {
                    sContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs the second step. The inputs are checked in a fixed order: empty, digits only,
        /// length, then that both entries match, with the helper checks reporting through
        /// errorProvider_PINOlustur. The new PIN is set under the security-officer login, the
        /// session is logged out, and the new PIN is then used to log in.
        /// </summary>
        private void btn_PINDegistir_Click(object sender, EventArgs e)
        {
            if (!kontrollerSinObj.TextBoxSifreKontBosmu(txt_YeniPIN, txt_YeniPINTekrar, errorProvider_PINOlustur))
            {
                return;
            }

            // Both boxes are checked, so a non-digit in either one stops the change.
            if (!regModel.IsMatch(txt_YeniPIN.Text) || !regModel.IsMatch(txt_YeniPINTekrar.Text))
            {
                MessageBox.Show("PIN sadece rakamlardan oluşmalıdır!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!kontrollerSinObj.TextBoxSifreKontUznlk(txt_YeniPIN, txt_YeniPINTekrar, errorProvider_PINOlustur))
            {
                return;
            }

            if (!kontrollerSinObj.TextBoxSifreKontOnay(txt_YeniPIN, txt_YeniPINTekrar, errorProvider_PINOlustur))
            {
                return;
            }

            try
            {
                Cursor.Current = Cursors.AppStarting;
                // Sets the user PIN under the security-officer login left open by
                // btn_KontrolEt_Click.
                int initUserPIN = CardLibraryW.initUserPINW(indexDegisken, txt_YeniPIN.Text.Trim());
                if (initUserPIN != 0)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Yeni PIN belirleme işleminde hata oluştu. Hata kodu : " +initUserPIN, "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    PINGiristemizle();
                    return;
                }

                // If logout or the following login fails, the fields are cleared and the
                // security-officer login is restored, so a retry can skip a new SMS check.
                int logout = CardLibraryW.logoutW(indexDegisken);
                if (logout != 0)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("PIN belirleme işlemi başa döndürülüyor. Hata kodu : " + logout + Environment.NewLine + "Lütfen tekrar deneyiniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    PINGiristemizle();
                    tekrarLoginAsSecurityOfficer();
                    return;
                }


                // Logging in with the new PIN confirms that the card accepts it.
                int login = CardLibraryW.loginW(indexDegisken, txt_YeniPIN.Text);
                if (login != 0)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("PIN belirleme işlemini tekrar ediniz. Hata kodu : " + login, "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    PINGiristemizle();
                    tekrarLoginAsSecurityOfficer();
                    return;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show("Musteri Hizmetleri ile iletişime geçiniz. Genel Hata : " + ex.Message);
                CardLibraryW.closeSessionW(indexDegisken);
                return;
            }
            // Success path: log out, close the session and close the form, which raises
            // FormClosing.
            MessageBox.Show("Blokaj kaldırılarak yeni PIN belirlenmiştir.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            CardLibraryW.logoutW(indexDegisken);
            CardLibraryW.closeSessionW(indexDegisken);
            Close();
        }

        /// <summary>
        /// Only changes which reader index later card calls use.
        /// </summary>
        public void setOkuyucuIndex(int oIndex)
        {
            indexDegisken = oIndex;
        }

        /// <summary>
        /// Only sets the reader index, in the same way as setOkuyucuIndex.
        /// </summary>
        public void blokajKaldırIslem(int oIndex)
        {
            indexDegisken = oIndex;
        }

        /// <summary>
        /// Runs on every close, including the Close() at the end of a successful PIN change.
        /// </summary>
        private void frmBlokajKaldir_FormClosing(object sender, FormClosingEventArgs e)
        {
            kontrollerSinObj.formKapanirken();
        }

        /// <summary>
        /// Logs out, then logs in again as security officer with the stored PukDeger; if that
        /// fails, the PIN groups are turned off.
        /// </summary>
        public void tekrarLoginAsSecurityOfficer()
        {
            CardLibraryW.logoutW(indexDegisken);
            int securityOfficer = CardLibraryW.loginAsSecurityOfficerW(indexDegisken, PukDeger);
            if (securityOfficer != 0)
            {
                // yetkili oturum yok: PIN alanlari SMS kontrolu yeniden yapilana dek kapatilir
                groupBox1.Enabled = false;
                groupBox4.Enabled = false;
                MessageBox.Show("Yetkilendirme erişimi başarısız! Hata kodu : " + securityOfficer + Environment.NewLine + "Lütfen SMS onay kodunu tekrar kontrol ediniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void PINGiristemizle()
        {
            txt_YeniPIN.Clear();
            txt_YeniPINTekrar.Clear();
        }

        /// <summary>
        /// Finalizes and reinitializes the library, reopens the session and logs in with the
        /// trimmed new PIN; the return codes are not checked.
        /// </summary>
        public void kapatVeTekrarAc()
        {
            CardLibraryW.finalizeW();
            CardLibraryW.initEnvironmentW(kontrollerSinObj.firmaDLL);
            CardLibraryW.openSessionW(indexDegisken);
            CardLibraryW.loginW(indexDegisken, txt_YeniPIN.Text.Trim());
        }

        /// <summary>
        /// Transmits into the caller's buffer and wraps the whole buffer as a Case1 response,
        /// whatever the number of bytes received.
        /// </summary>
        public ResponseApdu SendAPDU(ICardReader reader, byte[] sendData, byte[] receiveData)
        {
            reader.Transmit(sendData, receiveData);
            return new ResponseApdu(receiveData, IsoCase.Case1, reader.Protocol);
        }

        /// <summary>
        /// Uses the protocol control info of the reader's active protocol and a 256-byte receive
        /// buffer. Any result other than Success returns null, so callers must check for null.
        /// </summary>
        public static ResponseApdu SendAPDU2(byte[] giden, SCardReader reader)
        {
            SCardPCI pioSendPci = new SCardPCI();
            IntPtr DefaultNVT = SCardPCI.GetPci(reader.ActiveProtocol);
            byte[] rBuffer = new byte[256];
            SCardError response = reader.Transmit(DefaultNVT, giden, pioSendPci, ref rBuffer);
            if (response != SCardError.Success)
            {
                return null;
            }
            else
                return new ResponseApdu(rBuffer, IsoCase.Case1, reader.ActiveProtocol);
        }

        /// <summary>
        /// Turns each pair of hex digits into one character, so "3041" becomes "0A". An empty input
        /// gives an empty string, and an odd length or a non-hex pair throws and also returns an
        /// empty string.
        /// </summary>
        public string ConvertHex(String hexString)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    sb.Append(Convert.ToChar(int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber)));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }
    }
}

/*
 * Holds the settings read from app configuration at construction and wraps the CardLibraryW
 * start-up and shutdown steps. InitEnvirKontrolOpenSession runs load, init and open-session in
 * that order, stopping at the first failure, and formKapanirken finalizes the library. The three
 * PIN checks each report at most one error through the given ErrorProvider.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Windows.Forms;
using SmartcardLibraryWrapper;

namespace VALNOTIA
{
    public class csKontrollerSinifi
    {
        private const int CKR_CRYPTOKI_ALREADY_INITIALIZED = 0x191;

        public BasicHttpBinding bindingAktivBlok;
        public EndpointAddress endPointAktivBlok;
        public string ValnotiaWsKullaniciAdi;
        public string ValnotiaWsParola;
        public string firmaDLL;
        public string surumNo;

        public csKontrollerSinifi()
        {
            bindingAktivBlok = new BasicHttpBinding();
            string servisAdresi = ConfigurationManager.AppSettings["AktivasyonServisAdresi"];
            // A missing or empty address leaves the endpoint null instead of throwing in the
            // EndpointAddress constructor.
            endPointAktivBlok = string.IsNullOrEmpty(servisAdresi) ? null : new EndpointAddress(servisAdresi);
            ValnotiaWsKullaniciAdi = ConfigurationManager.AppSettings["ValnotiaWsKullaniciAdi"];
            ValnotiaWsParola = ConfigurationManager.AppSettings["ValnotiaWsParola"];
            // Only a missing key falls back to Sabitler.AKISP11; an empty value is kept as is.
            firmaDLL = ConfigurationManager.AppSettings["FirmaDLL"] ?? Sabitler.AKISP11;
            surumNo = typeof(csKontrollerSinifi).Assembly.GetName().Version.ToString();
        }

        public bool InitEnvirKontrolOpenSession(int okuyucuIndexi)
        {
            if (!CardLibraryW.loadPSD())
            {
                return false;
            }
            int initEnv = CardLibraryW.initEnvironmentW(firmaDLL);
            // Besides zero, the already-initialized code is also accepted, so calling this again
            // after a first success still goes on to open a session.
            if (initEnv != 0 && initEnv != CKR_CRYPTOKI_ALREADY_INITIALIZED)
            {
                return false;
            }
            return CardLibraryW.openSessionW(okuyucuIndexi) == 0;
        }

        public bool TextBoxSifreKontBosmu(TextBox txtSifre, TextBox txtSifreTekrar, ErrorProvider errorProvider)
        {
            // Each check clears the provider first, so only the latest error is shown.
            errorProvider.Clear();
            if (txtSifre.Text.Trim() == string.Empty)
            {
                errorProvider.SetError(txtSifre, "PIN boş bırakılamaz.");
                return false;
            }
            if (txtSifreTekrar.Text.Trim() == string.Empty)
            {
                errorProvider.SetError(txtSifreTekrar, "PIN tekrarı boş bırakılamaz.");
                return false;
            }
            return true;
        }

        public bool TextBoxSifreKontUznlk(TextBox txtSifre, TextBox txtSifreTekrar, ErrorProvider errorProvider)
        {
            errorProvider.Clear();
            // Length is counted after trimming, so "  1234 " passes as four characters.
            if (txtSifre.Text.Trim().Length < 4 || txtSifre.Text.Trim().Length > 9)
            {
                errorProvider.SetError(txtSifre, "PIN en az 4, en fazla 9 karakter olmalıdır.");
                return false;
            }
            return true;
        }

        public bool TextBoxSifreKontOnay(TextBox txtSifre, TextBox txtSifreTekrar, ErrorProvider errorProvider)
        {
            errorProvider.Clear();
            // This compares the raw text without trimming, so "1234 " and "1234" do not match,
            // even though both pass the length check.
            if (txtSifre.Text != txtSifreTekrar.Text)
            {
                errorProvider.SetError(txtSifreTekrar, "PIN ve PIN tekrarı aynı olmalıdır.");
                return false;
            }
            return true;
        }

        public void formKapanirken()
        {
            CardLibraryW.finalizeW();
        }
    }
}

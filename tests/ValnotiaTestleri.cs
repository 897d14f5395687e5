/*
 * Drives the VALNOTIA forms and helpers against the virtual ESHS: version check, SMS code check,
 * setting a new PIN, PIN rules, proxy reading and activation codes. The constructor points
 * csKontrollerSinifi at the fixture's service with its credentials, reads the virtual card's
 * record, and sets SANAL_KART to the fixture folder. Forms are filled through controls found by
 * name and clicked while a timer collects and closes message boxes. Dispose finalizes the card
 * library after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using SanalEshs;
using SmartcardLibraryWrapper;
using VALNOTIA;
using Xunit;

namespace Security.Tests
{
    [Collection("SanalEshs")]
    public class ValnotiaTestleri : IDisposable
    {
        readonly SanalEshsOrtami o;
        readonly csKontrollerSinifi kontroller = new csKontrollerSinifi();
        readonly Dictionary<string, string> kart;

        public ValnotiaTestleri(SanalEshsOrtami ortam)
        {
            o = ortam;
            // Record keys used below: smsKodu, puk and tohum.
            kart = Kurulum.kayitOku(o.Klasor);
            Environment.SetEnvironmentVariable("SANAL_KART", o.Klasor);
            kontroller.endPointAktivBlok = new EndpointAddress(o.Adres + "/SertifikaAktivasyon");
            kontroller.ValnotiaWsKullaniciAdi = Sunucu.WS_KULLANICI_ADI;
            kontroller.ValnotiaWsParola = Sunucu.WS_PAROLA;
        }

        public void Dispose()
        {
            CardLibraryW.finalizeW();
        }

        /// <summary>
        /// Searches the whole control tree by name; Single throws if the name is missing or
        /// repeated.
        /// </summary>
        static T bul<T>(Form form, string ad) where T : Control => (T)form.Controls.Find(ad, true).Single();

        // tiklama sirasinda acilan mesaj kutularinin metinleri; kutular kapatilir
        static List<string> mesajlar(Action tikla)
        {
            // Texts are collected in the order the boxes are found.
            List<string> metinler = new List<string>();
            // A WinForms timer ticks on the UI thread, which keeps pumping messages while a modal
            // box is open, so it can read and close boxes during tikla.
            Timer zamanlayici = new Timer { Interval = 50 };
            zamanlayici.Tick += (s, e) =>
            {
                // Boxes are matched by type name and their text is read from a private field by
                // reflection; ToList snapshots OpenForms because Close changes it.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    metinler.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            };
            zamanlayici.Start();
            try { tikla(); } finally { zamanlayici.Stop(); zamanlayici.Dispose(); }
            return metinler;
        }

        /// <summary>
        /// Opens the unblock form, types the code and clicks check, returning the form so the
        /// caller can inspect and close it.
        /// </summary>
        frmBlokajKaldirTCKimlikKarti smsKontrolu(string smsKodu, out List<string> metinler)
        {
            frmBlokajKaldirTCKimlikKarti form = new frmBlokajKaldirTCKimlikKarti(0, kontroller);
            form.Show();
            bul<TextBox>(form, "txt_SMSKontrolKodu").Text = smsKodu;
            metinler = mesajlar(() => bul<Button>(form, "btn_KontrolEt").PerformClick());
            return form;
        }

        [Fact]
        public void SurumServisIleKarsilastirilir()
        {
            Assert.True(new csUpdater(kontroller).surumGuncelmi());
            string baskaAdres = "http://127.0.0.1:" + SanalEshsOrtami.bosPort();
            Sunucu yeniSurumlu = new Sunucu(o.Klasor, baskaAdres, "9.9.9.9");
            yeniSurumlu.baslat();
            try
            {
                // The endpoint changes only on this test's controller, as xUnit builds a new class
                // instance per test.
                kontroller.endPointAktivBlok = new EndpointAddress(baskaAdres + "/SertifikaAktivasyon");
                Assert.False(new csUpdater(kontroller).surumGuncelmi());
            }
            finally { yeniSurumlu.durdur(); }
        }

        [Fact]
        public void SmsKoduIleYetkiliGirisYapilirPinAlanlariAcilir()
        {
            List<string> metinler;
            frmBlokajKaldirTCKimlikKarti form = smsKontrolu(kart["smsKodu"], out metinler);
            Assert.Empty(metinler);
            // groupBox1 becomes enabled only after a correct code, and PukDeger then holds the
            // card's PUK.
            Assert.True(bul<GroupBox>(form, "groupBox1").Enabled);
            Assert.Equal(kart["puk"], form.PukDeger);
            form.Close();
        }

        [Fact]
        public void SmsKoduHatalari()
        {
            List<string> metinler;
            frmBlokajKaldirTCKimlikKarti form = smsKontrolu("", out metinler);
            // An empty code yields one message; a wrong code yields one message and leaves the PIN
            // group disabled.
            Assert.Equal(new[] { "SMS onay kodu boş bırakılamaz." }, metinler);
            form.Close();
            form = smsKontrolu("000000", out metinler);
            Assert.Contains("SMS onay kodu hatalı", metinler.Single());
            Assert.False(bul<GroupBox>(form, "groupBox1").Enabled);
            form.Close();
        }

        [Fact]
        public void YeniPinBelirlenirKartYeniPinleAcilir()
        {
            List<string> metinler;
            frmBlokajKaldirTCKimlikKarti form = smsKontrolu(kart["smsKodu"], out metinler);
            bul<TextBox>(form, "txt_YeniPIN").Text = "4321";
            bul<TextBox>(form, "txt_YeniPINTekrar").Text = "4321";
            try
            {
                metinler = mesajlar(() => bul<Button>(form, "btn_PINDegistir").PerformClick());
                Assert.Equal(new[] { "Blokaj kaldırılarak yeni PIN belirlenmiştir." }, metinler);
                // A successful change closes and disposes the form itself.
                Assert.True(form.IsDisposed);
                // Finalizes the library left open after the form's change, asserting the returned
                // code, so the checks below start from a new initEnvironmentW.
                Assert.Equal((int)0x190, CardLibraryW.finalizeW());

                Assert.Equal(0, CardLibraryW.initEnvironmentW(Sabitler.AKISP11));
                Assert.Equal(0, CardLibraryW.openSessionW(0));
                // The old PIN must now fail with the asserted non-zero code, while the new PIN
                // logs in with 0.
                Assert.Equal(0xA0, CardLibraryW.loginW(0, Kurulum.KART_PIN));
                Assert.Equal(0, CardLibraryW.loginW(0, "4321"));
                CardLibraryW.logoutW(0);
            }
            finally
            {
                // kartin PIN'i diger testler icin geri alinir
                CardLibraryW.initEnvironmentW(Sabitler.AKISP11);
                CardLibraryW.openSessionW(0);
                // The PUK login as security officer is what allows initUserPINW to reset the user
                // PIN.
                CardLibraryW.loginAsSecurityOfficerW(0, kart["puk"]);
                CardLibraryW.initUserPINW(0, Kurulum.KART_PIN);
                CardLibraryW.finalizeW();
            }
        }

        [Fact]
        public void PinKurallari()
        {
            List<string> metinler;
            frmBlokajKaldirTCKimlikKarti form = smsKontrolu(kart["smsKodu"], out metinler);
            // The form's private error provider is read by reflection, since several rule
            // violations show no box and only mark a field.
            ErrorProvider hata = (ErrorProvider)typeof(frmBlokajKaldirTCKimlikKarti).GetField("errorProvider_PINOlustur", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            TextBox pin = bul<TextBox>(form, "txt_YeniPIN"), tekrar = bul<TextBox>(form, "txt_YeniPINTekrar");
            Func<string, string, List<string>> dene = (p, t) => { pin.Text = p; tekrar.Text = t; return mesajlar(() => bul<Button>(form, "btn_PINDegistir").PerformClick()); };

            // Empty, too-short and mismatched entries report through the error provider; only
            // non-digit input raises a box.
            Assert.Empty(dene("", "1234"));
            Assert.Equal("PIN boş bırakılamaz.", hata.GetError(pin));
            Assert.Equal(new[] { "PIN sadece rakamlardan oluşmalıdır!" }, dene("12a4", "12a4"));
            Assert.Empty(dene("123", "123"));
            Assert.Equal("PIN en az 4, en fazla 9 karakter olmalıdır.", hata.GetError(pin));
            Assert.Empty(dene("1234", "1235"));
            Assert.Equal("PIN ve PIN tekrarı aynı olmalıdır.", hata.GetError(tekrar));
            // None of the failed attempts closes the form.
            Assert.False(form.IsDisposed);
            form.Close();
        }

        [Fact]
        public void SistemProxyPortsuzOkunur()
        {
            // Writes a port-less proxy value to the current user's Internet Settings, then
            // restores the previous value or deletes it if there was none.
            using (Microsoft.Win32.RegistryKey ayar = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                object onceki = ayar.GetValue("ProxyServer");
                ayar.SetValue("ProxyServer", "proxy.sanal");
                try
                {
                    TextBox adres = new TextBox(), port = new TextBox();
                    new csProxyIslemler().SistemProxyOku(adres, port);
                    Assert.Equal("proxy.sanal", adres.Text);
                    // The value has no port part, so the port box stays empty.
                    Assert.Equal("", port.Text);
                }
                finally
                {
                    if (onceki == null) ayar.DeleteValue("ProxyServer"); else ayar.SetValue("ProxyServer", onceki);
                }
            }
        }

        [Fact]
        public void AktivasyonKodKurallari()
        {
            byte[] sertifika = o.Sertifika("rsa").GetEncoded();
            // The chip serial is parsed from hex; ToByteArray gives big-endian signed bytes,
            // possibly with a leading zero.
            byte[] cipSeriNo = new Org.BouncyCastle.Math.BigInteger(Kurulum.CIP_SERI_NO, 16).ToByteArray();
            string tohum = kart["tohum"];
            Assert.True(csActivationUtils.verifyPUKActivationCode(tohum, cipSeriNo, sertifika));
            // Swaps the fifth character for a different letter so exactly one position differs
            // from the valid seed.
            char degisik = tohum[4] == 'A' ? 'B' : 'A';
            Assert.False(csActivationUtils.verifyPUKActivationCode(tohum.Substring(0, 4) + degisik + tohum.Substring(5), cipSeriNo, sertifika));
            // One extra trailing character makes the code unusable, giving null instead of a PUK.
            Assert.Null(csActivationUtils.computePUKFromActivationCode(tohum + "X", sertifika));
        }
    }
}

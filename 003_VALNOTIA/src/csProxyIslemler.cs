/*
 * Stores the user's proxy choice in a small text file under the roaming application data folder,
 * and reads the system proxy from the current user's Internet Settings registry key. The file
 * holds up to three lines: the name of the chosen radio button, the saved proxy as host:port, and
 * the saved credentials as user:password. The methods share the reader, the writer and the
 * last-read line fields, so each read overwrites values left by earlier calls. ProxyDosyasiOlustur
 * creates the folder and the empty file; the other file methods either check that the file exists
 * or expect it to.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace VALNOTIA
{
    class csProxyIslemler
    {
        String dosyaYolu = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Valnotia");
        String textDosyasiYolu = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Valnotia\ProxySet.txt");
        StreamWriter sYaz;
        StreamReader sOku;
        string secim;
        string proxyPort;
        string kullaniciAdSifre;
        public void ProxyDosyasiOlustur()
        {
            try
            {
                // The folder must exist before File.Create, which does not create missing
                // directories. The stream returned by File.Create is closed at once so that later
                // readers and writers can open the file.
                if (!Directory.Exists(dosyaYolu))
                {
                    Directory.CreateDirectory(dosyaYolu);
                }
                if (!File.Exists(textDosyasiYolu))
                {
                    FileStream fs1 = File.Create(textDosyasiYolu);
                    fs1.Close();
                }
            }
            catch (Exception hata)
            {
                // Any I/O or permission error is only shown to the user, so the file may still be
                // missing after this call.
                MessageBox.Show(hata.Message);
            }
        }

        /// <summary>
        /// Opened for writing when the object is constructed, and reused by both methods that read
        /// the system proxy.
        /// </summary>
        RegistryKey regNesne = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);

        /// <summary>
        /// Returns the first line of the file, which is the saved radio button name. An empty file
        /// (ReadLine returns null) has the default "rdbtn_ProxyYok" written into it, and the
        /// default is returned. A missing file returns the default without being created. A blank
        /// first line comes back as "", since ReadLine returns an empty string there, not null.
        /// </summary>
        public string ProxyTercihiniOkuTut()
        {
            if (File.Exists(textDosyasiYolu))
            {
                sOku = File.OpenText(textDosyasiYolu);
                secim = sOku.ReadLine();
                sOku.Close();

                if (secim != null)
                {
                    return secim;
                }
                else
                {
                    // new StreamWriter(path) overwrites the file, so this runs only after the
                    // reader above has been closed.
                    sYaz = new StreamWriter(textDosyasiYolu);
                    sYaz.WriteLine("rdbtn_ProxyYok");
                    sYaz.Close();
                    return "rdbtn_ProxyYok";
                }
            }
            else
            {
                return "rdbtn_ProxyYok";
            }
        }

        public string SistemProxyOkuTut()
        {

            // ProxyServer is the raw registry string, for example "host:8080". It is returned
            // whole and also kept in proxyPort. When the value is absent, a warning box is shown
            // and an empty string is returned.
            if (regNesne.GetValue("ProxyServer") != null)
            {
                proxyPort = regNesne.GetValue("ProxyServer").ToString();

                return proxyPort;
            }
            else
            {
                MessageBox.Show("Sisteminizde kayitlı proxy bulunmamaktadır", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return "";
            }


        }

        public void SistemProxyOku(TextBox txt_Proxy, TextBox txt_Port)
        {
            // When the value is missing, both boxes keep their current text.
            if (regNesne.GetValue("ProxyServer") != null)
            {

                // The value is split at the last colon: "host:3128" puts "host" in the proxy box
                // and "3128" in the port box.
                int port = (regNesne.GetValue("ProxyServer")).ToString().LastIndexOf(':');

                // port yazilmamis ise (iki nokta yok) tum deger proxy adresidir
                string txtPORT = port < 0 ? string.Empty : ((regNesne.GetValue("ProxyServer")).ToString().Substring(port + 1));
                string txtIP = port < 0 ? (regNesne.GetValue("ProxyServer")).ToString() : ((regNesne.GetValue("ProxyServer")).ToString().Substring(0, port));

                txt_Proxy.Text = txtIP;
                txt_Port.Text = txtPORT;
            }
        }

        /// <summary>
        /// Returns the second line, the saved host:port, or null if the file has fewer than two
        /// lines. File.OpenText throws if the file does not exist. As a side effect, secim is
        /// refreshed.
        /// </summary>
        public string KayitliProxyPortVer()
        {

            sOku = File.OpenText(textDosyasiYolu);
            secim = sOku.ReadLine();
            proxyPort = sOku.ReadLine();
            sOku.Close();

            return proxyPort;
        }

        /// <summary>
        /// Returns the third line, the raw user:password pair, or null when the file has no third
        /// line.
        /// </summary>
        public string KayitliKullaniciAdiSifreVer()
        {
            sOku = File.OpenText(textDosyasiYolu);
            secim = sOku.ReadLine();
            proxyPort = sOku.ReadLine();
            kullaniciAdSifre = sOku.ReadLine();
            sOku.Close();

            return kullaniciAdSifre;
        }

        public void KayitliProxyOku(TextBox txt_Proxy, TextBox txt_Port, TextBox txt_KullaniciAdi, TextBox txt_Sifre)
        {
            if (File.Exists(textDosyasiYolu))
            {

                sOku = File.OpenText(textDosyasiYolu);
                secim = sOku.ReadLine();
                if (!String.IsNullOrEmpty(secim))
                {
                    secim = secim.Trim();
                }
                proxyPort = sOku.ReadLine();
                if (!String.IsNullOrEmpty(proxyPort))
                {
                    proxyPort = proxyPort.Trim();
                }
                kullaniciAdSifre = sOku.ReadLine();
                // A third line that is null, blank or a bare ":" is left untrimmed. A bare ":"
                // still reaches the split below and yields an empty name and password.
                if (!String.IsNullOrWhiteSpace(kullaniciAdSifre) && !(kullaniciAdSifre == String.Empty) && !kullaniciAdSifre.Equals(":"))
                {
                    kullaniciAdSifre = kullaniciAdSifre.Trim();
                }
                if (!String.IsNullOrEmpty(proxyPort))
                {
                    int port = proxyPort.LastIndexOf(':');
                    string txtIP = proxyPort.Remove(port);
                    string txtPORT = proxyPort.Substring(port + 1);

                    txt_Proxy.Text = txtIP;
                    txt_Port.Text = txtPORT;

                    if (kullaniciAdSifre != null)
                    {
                        int ks = kullaniciAdSifre.LastIndexOf(':');
                        string kullaniciAdi = kullaniciAdSifre.Remove(ks);
                        string sifre = kullaniciAdSifre.Substring(ks + 1);

                        txt_KullaniciAdi.Text = kullaniciAdi;
                        txt_Sifre.Text = sifre;
                    }

                }
                sOku.Close();
            }

        }

        public void ProxyTercihYaz(RadioButton rdbtn)
        {
            string[] dizi = File.ReadAllLines(textDosyasiYolu, Encoding.Default);
            sYaz = new StreamWriter(textDosyasiYolu);

            if (dizi.Length == 0)
            {
                sYaz.WriteLine(rdbtn.Name);
            }
            else
            {
                switch (rdbtn.Name)
                {
                    case "rdbtn_ProxyYok":
                        dizi[0] = "rdbtn_ProxyYok";
                        break;
                    case "rdbtn_SistemProxy":
                        dizi[0] = "rdbtn_SistemProxy";
                        break;
                    case "rdbtn_KayitliProxy":
                        dizi[0] = "rdbtn_KayitliProxy";
                        break;

                }

                for (int i = 0; i < dizi.Length; i++)
                {
                    sYaz.WriteLine(dizi[i]);
                }
            }

            sYaz.Close();

        }

        public void KayitliProxyiDosyayaYaz(String txt_Proxy, String txt_Port, String txt_KullaniciAdi, String txt_Sifre, String rdbtn)
        {
            if (File.Exists(textDosyasiYolu))
            {
                sYaz = new StreamWriter(textDosyasiYolu);
                sYaz.WriteLine(rdbtn);
                if (txt_Proxy != String.Empty && txt_Port != String.Empty)
                {
                    sYaz.WriteLine(txt_Proxy + ":" + txt_Port);
                    if (txt_KullaniciAdi != String.Empty && txt_Sifre != String.Empty)
                    {
                        sYaz.WriteLine(txt_KullaniciAdi + ":" + txt_Sifre);
                    }
                }
                sYaz.Close();
            }
        }


    }

}

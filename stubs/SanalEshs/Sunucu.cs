// STAND-IN: the certificate provider's (ESHS) servers on a loopback address: issuer
// certificates, CRLs, OCSP and the PALMAWS activation SOAP service, over HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace SanalEshs
{
    public class Sunucu
    {
        public const string VARSAYILAN_SURUM = "1.0.0.0";
        public const string WS_KULLANICI_ADI = "valnotia";
        public const string WS_PAROLA = "sanal-parola";

        readonly string klasor;
        readonly string surum;
        readonly HttpListener dinleyici = new HttpListener();

        public Sunucu(string klasor, string adres, string surum)
        {
            this.klasor = klasor;
            this.surum = surum;
            dinleyici.Prefixes.Add(adres.TrimEnd('/') + "/");
        }

        public void baslat()
        {
            dinleyici.Start();
            new System.Threading.Thread(dinle) { IsBackground = true }.Start();
        }

        public void durdur()
        {
            dinleyici.Close();
        }

        void dinle()
        {
            while (dinleyici.IsListening)
            {
                HttpListenerContext istek;
                try
                {
                    istek = dinleyici.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    cevapla(istek);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    istek.Response.StatusCode = 500;
                }
                try { istek.Response.Close(); } catch (Exception) { }
            }
        }

        void cevapla(HttpListenerContext istek)
        {
            string yol = istek.Request.Url.AbsolutePath.TrimStart('/');
            byte[] govde = new byte[0];
            if (istek.Request.HasEntityBody)
            {
                MemoryStream ms = new MemoryStream();
                istek.Request.InputStream.CopyTo(ms);
                govde = ms.ToArray();
            }
            if (yol == "kok.crt" || yol == "alt.crt")
            {
                yaz(istek, "application/pkix-cert", File.ReadAllBytes(Path.Combine(klasor, yol)));
            }
            else if (yol == "kok.crl" || yol == "alt.crl")
            {
                yaz(istek, "application/pkix-crl", crlUret(yol.Substring(0, 3)));
            }
            else if (yol == "ocsp" && istek.Request.HttpMethod == "POST")
            {
                yaz(istek, "application/ocsp-response", ocspCevabi(new OcspReq(govde)));
            }
            else if (yol == "SertifikaAktivasyon" && istek.Request.HttpMethod == "POST")
            {
                yaz(istek, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(soapCevabi(XDocument.Parse(Encoding.UTF8.GetString(govde)))));
            }
            else
            {
                istek.Response.StatusCode = 404;
            }
        }

        static void yaz(HttpListenerContext istek, string tur, byte[] veri)
        {
            istek.Response.ContentType = tur;
            istek.Response.ContentLength64 = veri.Length;
            istek.Response.OutputStream.Write(veri, 0, veri.Length);
        }

        // seri no (hex) -> iptal zamanı
        Dictionary<string, DateTime> iptaller()
        {
            return File.ReadAllLines(Path.Combine(klasor, "iptaller.txt")).Where(s => s.Trim().Length > 0).Select(s => s.Split(' '))
                .ToDictionary(p => p[0], p => new DateTime(long.Parse(p[1]), DateTimeKind.Utc));
        }

        public byte[] crlUret(string ca)
        {
            X509Certificate caSertifikasi = Kurulum.sertifikaOku(klasor, ca);
            Dictionary<string, DateTime> iptalListesi = iptaller();
            X509V2CrlGenerator uretici = new X509V2CrlGenerator();
            uretici.SetIssuerDN(caSertifikasi.SubjectDN);
            uretici.SetThisUpdate(DateTime.UtcNow.AddMinutes(-1));
            uretici.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            foreach (X509Certificate verilen in verilenler().Where(s => s.IssuerDN.Equivalent(caSertifikasi.SubjectDN)))
            {
                string seri = verilen.SerialNumber.ToString(16);
                if (iptalListesi.ContainsKey(seri))
                {
                    uretici.AddCrlEntry(verilen.SerialNumber, iptalListesi[seri], CrlReason.KeyCompromise);
                }
            }
            return uretici.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Kurulum.anahtarOku(klasor, ca))).GetEncoded();
        }

        IEnumerable<X509Certificate> verilenler()
        {
            return Directory.GetFiles(klasor, "*.crt").Select(d => Kurulum.sertifikaOku(klasor, Path.GetFileNameWithoutExtension(d)));
        }

        byte[] ocspCevabi(OcspReq sorgu)
        {
            X509Certificate cevapSertifikasi = Kurulum.sertifikaOku(klasor, "ocsp");
            Dictionary<string, DateTime> iptalListesi = iptaller();
            BasicOcspRespGenerator uretici = new BasicOcspRespGenerator(cevapSertifikasi.GetPublicKey());
            foreach (Req r in sorgu.GetRequestList())
            {
                CertificateID id = r.GetCertID();
                X509Certificate sertifika = verilenler().FirstOrDefault(s => s.SerialNumber.Equals(id.SerialNumber)
                    && verilenler().Any(ca => ca.SubjectDN.Equivalent(s.IssuerDN) && id.MatchesIssuer(ca)));
                string seri = id.SerialNumber.ToString(16);
                if (sertifika == null)
                {
                    uretici.AddResponse(id, new UnknownStatus());
                }
                else if (iptalListesi.ContainsKey(seri))
                {
                    uretici.AddResponse(id, new RevokedStatus(iptalListesi[seri], CrlReason.KeyCompromise));
                }
                else
                {
                    uretici.AddResponse(id, CertificateStatus.Good);
                }
            }
            BasicOcspResp cevap = uretici.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Kurulum.anahtarOku(klasor, "ocsp")),
                new[] { cevapSertifikasi }, DateTime.UtcNow);
            return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, cevap).GetEncoded();
        }

        // PALMAWS.SertifikaAktivasyon: pukSeedAl ve guncelValnotiaVersiyonuAl
        string soapCevabi(XDocument istek)
        {
            XElement islem = istek.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
            Func<string, string> alan = ad => islem.Elements().Where(e => e.Name.LocalName == ad).Select(e => e.Value).FirstOrDefault();
            string strVal = null, objVal = null, hata = null;
            if (islem.Name.LocalName == "guncelValnotiaVersiyonuAl")
            {
                strVal = surum;
            }
            else if (islem.Name.LocalName == "pukSeedAl")
            {
                Dictionary<string, string> kart = Kurulum.kayitOku(klasor);
                if (alan("kullaniciAdi") != WS_KULLANICI_ADI || alan("kullaniciParola") != WS_PAROLA)
                {
                    hata = "<hataKodu>101</hataKodu><hataMesaji>Kullanıcı adı veya parola hatalı</hataMesaji>";
                }
                else if (alan("kartSeriNo") != kart["belgeSeriNo"] || (alan("tckn") != "-" && alan("tckn") != kart["tckn"]))
                {
                    hata = "<hataKodu>102</hataKodu><hataMesaji>Kart bulunamadı</hataMesaji>";
                }
                else if (alan("onayKodu") != kart["smsKodu"])
                {
                    hata = "<hataKodu>103</hataKodu><hataMesaji>SMS onay kodu hatalı</hataMesaji>";
                }
                else
                {
                    strVal = kart["tohum"];
                    objVal = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(klasor, kart["sertifika"])));
                }
            }
            else
            {
                hata = "<hataKodu>100</hataKodu><hataMesaji>Bilinmeyen işlem</hataMesaji>";
            }
            StringBuilder donus = new StringBuilder();
            if (hata != null) donus.Append("<exVal>" + hata + "</exVal>");
            if (objVal != null) donus.Append("<objVal xsi:type=\"xsd:base64Binary\">" + objVal + "</objVal>");
            if (strVal != null) donus.Append("<strVal>" + System.Security.SecurityElement.Escape(strVal) + "</strVal>");
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<" + islem.Name.LocalName + "Response xmlns=\"http://as.pellevo.com.tr\"><return xmlns=\"\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                + donus + "</return></" + islem.Name.LocalName + "Response></s:Body></s:Envelope>";
        }
    }
}

// STAND-IN: the maker's native PKCS#11 wrapper (SmartcardLibraryWrapper.CardLibraryW), which
// cannot be had. Written over Pkcs11Interop; a SoftHSM2 token stands in for the card or HSM.
// Every int result is the PKCS#11 CKR code (0 is CKR_OK), as the callers read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace SmartcardLibraryWrapper
{
    public static class CardLibraryW
    {
        class KartNesnesi
        {
            public IObjectHandle tutamac;
            public byte[] deger, id, etiket;
        }

        static readonly Pkcs11InteropFactories fabrikalar = new Pkcs11InteropFactories();
        static IPkcs11Library kutuphane;
        static List<ISlot> slotlar = new List<ISlot>();
        static readonly Dictionary<int, ISession> oturumlar = new Dictionary<int, ISession>();
        static List<KartNesnesi> sertifikalar = new List<KartNesnesi>();
        static List<KartNesnesi> gizliAnahtarlar = new List<KartNesnesi>();
        static bool konsolaYaz;

        public static bool loadPSD()
        {
            return true;
        }

        public static void writeConsole(bool secim)
        {
            konsolaYaz = secim;
        }

        static int hata(Exception e)
        {
            if (konsolaYaz) Console.WriteLine("CardLibraryW: " + e.Message);
            Pkcs11Exception p = e as Pkcs11Exception;
            return p != null ? (int)p.RV : (int)CKR.CKR_GENERAL_ERROR;
        }

        public static int initEnvironmentW(string kutuphaneAdi)
        {
            if (kutuphane != null) return (int)CKR.CKR_CRYPTOKI_ALREADY_INITIALIZED;
            try
            {
                string yol = File.Exists(kutuphaneAdi) ? kutuphaneAdi : Environment.GetEnvironmentVariable("PKCS11_MODULE");
                if (string.IsNullOrEmpty(yol)) return (int)CKR.CKR_GENERAL_ERROR;
                kutuphane = fabrikalar.Pkcs11LibraryFactory.LoadPkcs11Library(fabrikalar, yol, AppType.MultiThreaded);
                slotlar = kutuphane.GetSlotList(SlotsType.WithTokenPresent).Where(s => s.GetTokenInfo().TokenFlags.TokenInitialized).ToList();
                return 0;
            }
            catch (Exception e)
            {
                kutuphane = null;
                return hata(e);
            }
        }

        public static int finalizeW()
        {
            if (kutuphane == null) return (int)CKR.CKR_CRYPTOKI_NOT_INITIALIZED;
            foreach (ISession o in oturumlar.Values) { try { o.Dispose(); } catch (Exception) { } }
            oturumlar.Clear();
            sertifikalar.Clear();
            gizliAnahtarlar.Clear();
            kutuphane.Dispose();
            kutuphane = null;
            slotlar.Clear();
            return 0;
        }

        public static int getSlotCountW()
        {
            return slotlar.Count;
        }

        public static byte[] getSlotDescriptionW(int slot)
        {
            try { return Encoding.UTF8.GetBytes(slotlar[slot].GetSlotInfo().SlotDescription.Trim()); }
            catch (Exception) { return null; }
        }

        public static int openSessionW(int slot)
        {
            if (kutuphane == null) return (int)CKR.CKR_CRYPTOKI_NOT_INITIALIZED;
            if (slot < 0 || slot >= slotlar.Count) return (int)CKR.CKR_SLOT_ID_INVALID;
            if (oturumlar.ContainsKey(slot)) return 0;
            try
            {
                oturumlar[slot] = slotlar[slot].OpenSession(SessionType.ReadWrite);
                return 0;
            }
            catch (Exception e) { return hata(e); }
        }

        public static int closeSessionW(int slot)
        {
            ISession o;
            if (!oturumlar.TryGetValue(slot, out o)) return (int)CKR.CKR_SESSION_HANDLE_INVALID;
            oturumlar.Remove(slot);
            try { o.CloseSession(); return 0; }
            catch (Exception e) { return hata(e); }
        }

        static int islem(int slot, Action<ISession> yap)
        {
            ISession o;
            if (!oturumlar.TryGetValue(slot, out o)) return (int)CKR.CKR_SESSION_HANDLE_INVALID;
            try { yap(o); return 0; }
            catch (Exception e) { return hata(e); }
        }

        public static int loginW(int slot, string pin) => islem(slot, o => o.Login(CKU.CKU_USER, pin));
        public static int loginAsSecurityOfficerW(int slot, string pin) => islem(slot, o => o.Login(CKU.CKU_SO, pin));
        public static int initUserPINW(int slot, string pin) => islem(slot, o => o.InitPin(pin));
        public static int logoutW(int slot) => islem(slot, o => o.Logout());

        static List<KartNesnesi> nesneleriOku(ISession o, CKO sinif, bool degerli)
        {
            List<KartNesnesi> liste = new List<KartNesnesi>();
            foreach (IObjectHandle t in o.FindAllObjects(new List<IObjectAttribute> { fabrikalar.ObjectAttributeFactory.Create(CKA.CKA_CLASS, sinif) }))
            {
                List<CKA> alanlar = degerli ? new List<CKA> { CKA.CKA_ID, CKA.CKA_LABEL, CKA.CKA_VALUE } : new List<CKA> { CKA.CKA_ID, CKA.CKA_LABEL };
                List<IObjectAttribute> d = o.GetAttributeValue(t, alanlar);
                liste.Add(new KartNesnesi { tutamac = t, id = d[0].GetValueAsByteArray(), etiket = d[1].GetValueAsByteArray(), deger = degerli ? d[2].GetValueAsByteArray() : null });
            }
            return liste.OrderBy(n => BitConverter.ToString(n.id ?? new byte[0])).ToList();
        }

        public static int readAllCertificatesW(int slot) => islem(slot, o => sertifikalar = nesneleriOku(o, CKO.CKO_CERTIFICATE, true));
        public static int readAllRSAPrivateKeysW(int slot) => islem(slot, o => gizliAnahtarlar = nesneleriOku(o, CKO.CKO_PRIVATE_KEY, false));

        public static int getCertificateCountW() => sertifikalar.Count;
        public static byte[] getCertificateW(int i) => i >= 0 && i < sertifikalar.Count ? sertifikalar[i].deger : null;
        public static byte[] getCertificateIdW(int i) => i >= 0 && i < sertifikalar.Count ? sertifikalar[i].id : null;
        public static byte[] getCertificateLabelW(int i) => i >= 0 && i < sertifikalar.Count ? sertifikalar[i].etiket : null;
        public static int getPrivateKeyCountW() => gizliAnahtarlar.Count;
        public static byte[] getPrivateKeyIdW(int i) => i >= 0 && i < gizliAnahtarlar.Count ? gizliAnahtarlar[i].id : null;
        public static byte[] getPrivateKeyLabelW(int i) => i >= 0 && i < gizliAnahtarlar.Count ? gizliAnahtarlar[i].etiket : null;

        // sertifikanın CKA_ID'sini taşıyan gizli anahtarla
        static byte[] anahtarla(int slot, int sertifikaIndeks, CKM mekanizma, byte[] veri, bool coz)
        {
            try
            {
                ISession o = oturumlar[slot];
                IObjectHandle anahtar = o.FindAllObjects(new List<IObjectAttribute> {
                    fabrikalar.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                    fabrikalar.ObjectAttributeFactory.Create(CKA.CKA_ID, sertifikalar[sertifikaIndeks].id) }).First();
                return isle(o, anahtar, mekanizma, veri, coz);
            }
            catch (Exception e) { hata(e); return null; }
        }

        static byte[] isle(ISession o, IObjectHandle anahtar, CKM mekanizma, byte[] veri, bool coz)
        {
            IMechanism m = fabrikalar.MechanismFactory.Create(mekanizma);
            return coz ? o.Decrypt(m, anahtar, veri) : o.Sign(m, anahtar, veri);
        }

        static byte[] anahtarIndeksiyle(int slot, int anahtarIndeks, CKM mekanizma, byte[] veri)
        {
            try { return isle(oturumlar[slot], gizliAnahtarlar[anahtarIndeks].tutamac, mekanizma, veri, false); }
            catch (Exception e) { hata(e); return null; }
        }

        public static byte[] signUsingRSAW(int slot, int sertifikaIndeks, byte[] veri) => anahtarla(slot, sertifikaIndeks, CKM.CKM_RSA_PKCS, veri, false);
        public static byte[] signUsingECC(int slot, int sertifikaIndeks, byte[] ozet) => anahtarla(slot, sertifikaIndeks, CKM.CKM_ECDSA, ozet, false);
        public static byte[] decryptUsingRSAW(int slot, int sertifikaIndeks, byte[] veri) => anahtarla(slot, sertifikaIndeks, CKM.CKM_RSA_PKCS, veri, true);
        public static byte[] signUsingRSAHSMW(int slot, int anahtarIndeks, int sertifikaIndeks, byte[] veri) => anahtarIndeksiyle(slot, anahtarIndeks, CKM.CKM_RSA_PKCS, veri);
        public static byte[] signUsingECCHSMW(int slot, int anahtarIndeks, int sertifikaIndeks, byte[] ozet) => anahtarIndeksiyle(slot, anahtarIndeks, CKM.CKM_ECDSA, ozet);
    }
}

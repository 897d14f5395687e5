namespace VALNOTIA.PALMAWS
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SertifikaAktivasyonClient : System.ServiceModel.ClientBase<VALNOTIA.PALMAWS.SertifikaAktivasyon>, VALNOTIA.PALMAWS.SertifikaAktivasyon
    {
        
        public SertifikaAktivasyonClient()
        {
        }
        
        public SertifikaAktivasyonClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public SertifikaAktivasyonClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public SertifikaAktivasyonClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public SertifikaAktivasyonClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.PALMAWS.guncelValnotiaVersiyonuAlResponse1 VALNOTIA.PALMAWS.SertifikaAktivasyon.guncelValnotiaVersiyonuAl(VALNOTIA.PALMAWS.guncelValnotiaVersiyonuAlRequest request)
        {
            return baglamsizCagir(() => base.Channel.guncelValnotiaVersiyonuAl(request));
        }
        
        public VALNOTIA.PALMAWS.platanResponse guncelValnotiaVersiyonuAl()
        {
            VALNOTIA.PALMAWS.guncelValnotiaVersiyonuAlRequest inValue = new VALNOTIA.PALMAWS.guncelValnotiaVersiyonuAlRequest();
            VALNOTIA.PALMAWS.guncelValnotiaVersiyonuAlResponse1 retVal = ((VALNOTIA.PALMAWS.SertifikaAktivasyon)(this)).guncelValnotiaVersiyonuAl(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.PALMAWS.sertifikaAktivasyonSMSGonderResponse1 VALNOTIA.PALMAWS.SertifikaAktivasyon.sertifikaAktivasyonSMSGonder(VALNOTIA.PALMAWS.sertifikaAktivasyonSMSGonderRequest request)
        {
            return baglamsizCagir(() => base.Channel.sertifikaAktivasyonSMSGonder(request));
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.PALMAWS.sertifikaAktivasyonBildirPUKResponse1 VALNOTIA.PALMAWS.SertifikaAktivasyon.sertifikaAktivasyonBildirPUK(VALNOTIA.PALMAWS.sertifikaAktivasyonBildirPUKRequest request)
        {
            return baglamsizCagir(() => base.Channel.sertifikaAktivasyonBildirPUK(request));
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.PALMAWS.sertifikaAktivasyonBildirResponse1 VALNOTIA.PALMAWS.SertifikaAktivasyon.sertifikaAktivasyonBildir(VALNOTIA.PALMAWS.sertifikaAktivasyonBildirRequest request)
        {
            return baglamsizCagir(() => base.Channel.sertifikaAktivasyonBildir(request));
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.PALMAWS.pukSeedAlResponse1 VALNOTIA.PALMAWS.SertifikaAktivasyon.pukSeedAl(VALNOTIA.PALMAWS.pukSeedAlRequest request)
        {
            return baglamsizCagir(() => base.Channel.pukSeedAl(request));
        }
        
        public VALNOTIA.PALMAWS.platanResponse pukSeedAl(string kullaniciAdi, string kullaniciParola, string tckn, string sertifikaSeriNo, string kartSeriNo, string onayKodu)
        {
            VALNOTIA.PALMAWS.pukSeedAlRequest inValue = new VALNOTIA.PALMAWS.pukSeedAlRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.tckn = tckn;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            inValue.onayKodu = onayKodu;
            VALNOTIA.PALMAWS.pukSeedAlResponse1 retVal = ((VALNOTIA.PALMAWS.SertifikaAktivasyon)(this)).pukSeedAl(inValue);
            return retVal.@return;
        }
        
        // Mono'nun HttpWebRequest'i yanitin devamini cagiranin SynchronizationContext'ine gonderebilir; senkron
        // cagrida bekleyen WinForms is parcacigi onu hic islemez. Servis cagrisi baglamsiz yapilir.
        static T baglamsizCagir<T>(System.Func<T> cagri)
        {
            System.Threading.SynchronizationContext baglam = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return cagri();
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(baglam);
            }
        }
    }
}

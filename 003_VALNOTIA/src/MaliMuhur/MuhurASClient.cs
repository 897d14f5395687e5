namespace VALNOTIA.MaliMuhur
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MuhurASClient : System.ServiceModel.ClientBase<VALNOTIA.MaliMuhur.MuhurAS>, VALNOTIA.MaliMuhur.MuhurAS
    {
        
        public MuhurASClient()
        {
        }
        
        public MuhurASClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public MuhurASClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public MuhurASClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public MuhurASClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderResponse1 VALNOTIA.MaliMuhur.MuhurAS.sertifikaAktivasyonSMSGonder(VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest request)
        {
            return base.Channel.sertifikaAktivasyonSMSGonder(request);
        }
        
        public VALNOTIA.MaliMuhur.muhurResponse sertifikaAktivasyonSMSGonder(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo, string tckn)
        {
            VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest inValue = new VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            inValue.tckn = tckn;
            VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderResponse1 retVal = ((VALNOTIA.MaliMuhur.MuhurAS)(this)).sertifikaAktivasyonSMSGonder(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderResponse1> VALNOTIA.MaliMuhur.MuhurAS.sertifikaAktivasyonSMSGonderAsync(VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest request)
        {
            return base.Channel.sertifikaAktivasyonSMSGonderAsync(request);
        }
        
        public System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderResponse1> sertifikaAktivasyonSMSGonderAsync(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo, string tckn)
        {
            VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest inValue = new VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            inValue.tckn = tckn;
            return ((VALNOTIA.MaliMuhur.MuhurAS)(this)).sertifikaAktivasyonSMSGonderAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.MaliMuhur.pukSeedAlResponse1 VALNOTIA.MaliMuhur.MuhurAS.pukSeedAl(VALNOTIA.MaliMuhur.pukSeedAlRequest request)
        {
            return base.Channel.pukSeedAl(request);
        }
        
        public VALNOTIA.MaliMuhur.muhurResponse pukSeedAl(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo, string tckn, string onayKodu)
        {
            VALNOTIA.MaliMuhur.pukSeedAlRequest inValue = new VALNOTIA.MaliMuhur.pukSeedAlRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            inValue.tckn = tckn;
            inValue.onayKodu = onayKodu;
            VALNOTIA.MaliMuhur.pukSeedAlResponse1 retVal = ((VALNOTIA.MaliMuhur.MuhurAS)(this)).pukSeedAl(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.pukSeedAlResponse1> VALNOTIA.MaliMuhur.MuhurAS.pukSeedAlAsync(VALNOTIA.MaliMuhur.pukSeedAlRequest request)
        {
            return base.Channel.pukSeedAlAsync(request);
        }
        
        public System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.pukSeedAlResponse1> pukSeedAlAsync(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo, string tckn, string onayKodu)
        {
            VALNOTIA.MaliMuhur.pukSeedAlRequest inValue = new VALNOTIA.MaliMuhur.pukSeedAlRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            inValue.tckn = tckn;
            inValue.onayKodu = onayKodu;
            return ((VALNOTIA.MaliMuhur.MuhurAS)(this)).pukSeedAlAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirResponse1 VALNOTIA.MaliMuhur.MuhurAS.sertifikaAktivasyonBildir(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest request)
        {
            return base.Channel.sertifikaAktivasyonBildir(request);
        }
        
        public VALNOTIA.MaliMuhur.muhurResponse sertifikaAktivasyonBildir(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo)
        {
            VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest inValue = new VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirResponse1 retVal = ((VALNOTIA.MaliMuhur.MuhurAS)(this)).sertifikaAktivasyonBildir(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirResponse1> VALNOTIA.MaliMuhur.MuhurAS.sertifikaAktivasyonBildirAsync(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest request)
        {
            return base.Channel.sertifikaAktivasyonBildirAsync(request);
        }
        
        public System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirResponse1> sertifikaAktivasyonBildirAsync(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo)
        {
            VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest inValue = new VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            return ((VALNOTIA.MaliMuhur.MuhurAS)(this)).sertifikaAktivasyonBildirAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKResponse1 VALNOTIA.MaliMuhur.MuhurAS.sertifikaAktivasyonBildirPUK(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest request)
        {
            return base.Channel.sertifikaAktivasyonBildirPUK(request);
        }
        
        public VALNOTIA.MaliMuhur.muhurResponse sertifikaAktivasyonBildirPUK(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo)
        {
            VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest inValue = new VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKResponse1 retVal = ((VALNOTIA.MaliMuhur.MuhurAS)(this)).sertifikaAktivasyonBildirPUK(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKResponse1> VALNOTIA.MaliMuhur.MuhurAS.sertifikaAktivasyonBildirPUKAsync(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest request)
        {
            return base.Channel.sertifikaAktivasyonBildirPUKAsync(request);
        }
        
        public System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKResponse1> sertifikaAktivasyonBildirPUKAsync(string kullaniciAdi, string kullaniciParola, string vergiNo, string sertifikaSeriNo, string kartSeriNo)
        {
            VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest inValue = new VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.vergiNo = vergiNo;
            inValue.sertifikaSeriNo = sertifikaSeriNo;
            inValue.kartSeriNo = kartSeriNo;
            return ((VALNOTIA.MaliMuhur.MuhurAS)(this)).sertifikaAktivasyonBildirPUKAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALNOTIA.MaliMuhur.muhurKartSorgulaResponse1 VALNOTIA.MaliMuhur.MuhurAS.muhurKartSorgula(VALNOTIA.MaliMuhur.muhurKartSorgulaRequest request)
        {
            return base.Channel.muhurKartSorgula(request);
        }
        
        public VALNOTIA.MaliMuhur.muhurResponse muhurKartSorgula(string kullaniciAdi, string kullaniciParola, string kartSeriNo)
        {
            VALNOTIA.MaliMuhur.muhurKartSorgulaRequest inValue = new VALNOTIA.MaliMuhur.muhurKartSorgulaRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.kartSeriNo = kartSeriNo;
            VALNOTIA.MaliMuhur.muhurKartSorgulaResponse1 retVal = ((VALNOTIA.MaliMuhur.MuhurAS)(this)).muhurKartSorgula(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.muhurKartSorgulaResponse1> VALNOTIA.MaliMuhur.MuhurAS.muhurKartSorgulaAsync(VALNOTIA.MaliMuhur.muhurKartSorgulaRequest request)
        {
            return base.Channel.muhurKartSorgulaAsync(request);
        }
        
        public System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.muhurKartSorgulaResponse1> muhurKartSorgulaAsync(string kullaniciAdi, string kullaniciParola, string kartSeriNo)
        {
            VALNOTIA.MaliMuhur.muhurKartSorgulaRequest inValue = new VALNOTIA.MaliMuhur.muhurKartSorgulaRequest();
            inValue.kullaniciAdi = kullaniciAdi;
            inValue.kullaniciParola = kullaniciParola;
            inValue.kartSeriNo = kartSeriNo;
            return ((VALNOTIA.MaliMuhur.MuhurAS)(this)).muhurKartSorgulaAsync(inValue);
        }
    }
}

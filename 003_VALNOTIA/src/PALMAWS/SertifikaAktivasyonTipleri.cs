namespace VALNOTIA.PALMAWS
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class platanResponse
    {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public platanException exVal;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public object objVal;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string strVal;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class platanException
    {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public int hataKodu;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string hataMesaji;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class sertifikaAktivasyonBildirResponse
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class sertifikaAktivasyonBildir
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class guncelValnotiaVersiyonuAlResponse
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class guncelValnotiaVersiyonuAl
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class pukSeedAlResponse
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class pukSeedAl
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class sertifikaAktivasyonSMSGonderResponse
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class sertifikaAktivasyonSMSGonder
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class sertifikaAktivasyonBildirPUKResponse
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://as.pellevo.com.tr")]
    public partial class sertifikaAktivasyonBildirPUK
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="guncelValnotiaVersiyonuAl", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class guncelValnotiaVersiyonuAlRequest
    {
        public guncelValnotiaVersiyonuAlRequest()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="guncelValnotiaVersiyonuAlResponse", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class guncelValnotiaVersiyonuAlResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VALNOTIA.PALMAWS.platanResponse @return;
        
        public guncelValnotiaVersiyonuAlResponse1()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sertifikaAktivasyonSMSGonder", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class sertifikaAktivasyonSMSGonderRequest
    {
        public sertifikaAktivasyonSMSGonderRequest()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sertifikaAktivasyonSMSGonderResponse", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class sertifikaAktivasyonSMSGonderResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VALNOTIA.PALMAWS.platanResponse @return;
        
        public sertifikaAktivasyonSMSGonderResponse1()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sertifikaAktivasyonBildirPUK", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class sertifikaAktivasyonBildirPUKRequest
    {
        public sertifikaAktivasyonBildirPUKRequest()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sertifikaAktivasyonBildirPUKResponse", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class sertifikaAktivasyonBildirPUKResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VALNOTIA.PALMAWS.platanResponse @return;
        
        public sertifikaAktivasyonBildirPUKResponse1()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sertifikaAktivasyonBildir", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class sertifikaAktivasyonBildirRequest
    {
        public sertifikaAktivasyonBildirRequest()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sertifikaAktivasyonBildirResponse", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class sertifikaAktivasyonBildirResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VALNOTIA.PALMAWS.platanResponse @return;
        
        public sertifikaAktivasyonBildirResponse1()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="pukSeedAl", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class pukSeedAlRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string kullaniciAdi;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string kullaniciParola;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tckn;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sertifikaSeriNo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string kartSeriNo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string onayKodu;
        
        public pukSeedAlRequest()
        {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="pukSeedAlResponse", WrapperNamespace="http://as.pellevo.com.tr", IsWrapped=true)]
    public partial class pukSeedAlResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VALNOTIA.PALMAWS.platanResponse @return;
        
        public pukSeedAlResponse1()
        {
        }
    }
}

using System;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace VALNOTIA.MaliMuhur {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://services.as.muhur.turktrust.com/", ConfigurationName="MaliMuhur.MuhurAS")]
    public interface MuhurAS
    {
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonSMSGonderRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonSMSGonderResponse")]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUKResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUK))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildir))]
        [ServiceKnownType(typeof(muhurKartSorgulaResponse))]
        [ServiceKnownType(typeof(muhurKartSorgula))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonderResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonder))]
        [ServiceKnownType(typeof(pukSeedAlResponse))]
        [ServiceKnownType(typeof(pukSeedAl))]
        [ServiceKnownType(typeof(sirketYetkilisiWS))]
        [XmlSerializerFormat(SupportFaults=true)]
        [return: MessageParameter(Name="return")]
        VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderResponse1 sertifikaAktivasyonSMSGonder(VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonSMSGonderRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonSMSGonderResponse")]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderResponse1> sertifikaAktivasyonSMSGonderAsync(VALNOTIA.MaliMuhur.sertifikaAktivasyonSMSGonderRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/pukSeedAlRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/pukSeedAlResponse")]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUKResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUK))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildir))]
        [ServiceKnownType(typeof(muhurKartSorgulaResponse))]
        [ServiceKnownType(typeof(muhurKartSorgula))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonderResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonder))]
        [ServiceKnownType(typeof(pukSeedAlResponse))]
        [ServiceKnownType(typeof(pukSeedAl))]
        [ServiceKnownType(typeof(sirketYetkilisiWS))]
        [XmlSerializerFormat(SupportFaults=true)]
        [return: MessageParameter(Name="return")]
        VALNOTIA.MaliMuhur.pukSeedAlResponse1 pukSeedAl(VALNOTIA.MaliMuhur.pukSeedAlRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/pukSeedAlRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/pukSeedAlResponse")]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.pukSeedAlResponse1> pukSeedAlAsync(VALNOTIA.MaliMuhur.pukSeedAlRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirResponse")]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUKResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUK))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildir))]
        [ServiceKnownType(typeof(muhurKartSorgulaResponse))]
        [ServiceKnownType(typeof(muhurKartSorgula))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonderResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonder))]
        [ServiceKnownType(typeof(pukSeedAlResponse))]
        [ServiceKnownType(typeof(pukSeedAl))]
        [ServiceKnownType(typeof(sirketYetkilisiWS))]
        [XmlSerializerFormat(SupportFaults=true)]
        [return: MessageParameter(Name="return")]
        VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirResponse1 sertifikaAktivasyonBildir(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirResponse")]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirResponse1> sertifikaAktivasyonBildirAsync(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirPUKRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirPUKResponse")]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUKResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUK))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildir))]
        [ServiceKnownType(typeof(muhurKartSorgulaResponse))]
        [ServiceKnownType(typeof(muhurKartSorgula))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonderResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonder))]
        [ServiceKnownType(typeof(pukSeedAlResponse))]
        [ServiceKnownType(typeof(pukSeedAl))]
        [ServiceKnownType(typeof(sirketYetkilisiWS))]
        [XmlSerializerFormat(SupportFaults=true)]
        [return: MessageParameter(Name="return")]
        VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKResponse1 sertifikaAktivasyonBildirPUK(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirPUKRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/sertifikaAktivasyonBildirPUKResponse")]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKResponse1> sertifikaAktivasyonBildirPUKAsync(VALNOTIA.MaliMuhur.sertifikaAktivasyonBildirPUKRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/muhurKartSorgulaRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/muhurKartSorgulaResponse")]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUKResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirPUK))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildirResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonBildir))]
        [ServiceKnownType(typeof(muhurKartSorgulaResponse))]
        [ServiceKnownType(typeof(muhurKartSorgula))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonderResponse))]
        [ServiceKnownType(typeof(sertifikaAktivasyonSMSGonder))]
        [ServiceKnownType(typeof(pukSeedAlResponse))]
        [ServiceKnownType(typeof(pukSeedAl))]
        [ServiceKnownType(typeof(sirketYetkilisiWS))]
        [XmlSerializerFormat(SupportFaults=true)]
        [return: MessageParameter(Name="return")]
        VALNOTIA.MaliMuhur.muhurKartSorgulaResponse1 muhurKartSorgula(VALNOTIA.MaliMuhur.muhurKartSorgulaRequest request);
        
        [OperationContractAttribute(Action="http://services.as.muhur.turktrust.com/MuhurAS/muhurKartSorgulaRequest", ReplyAction="http://services.as.muhur.turktrust.com/MuhurAS/muhurKartSorgulaResponse")]
        System.Threading.Tasks.Task<VALNOTIA.MaliMuhur.muhurKartSorgulaResponse1> muhurKartSorgulaAsync(VALNOTIA.MaliMuhur.muhurKartSorgulaRequest request);
    }
}

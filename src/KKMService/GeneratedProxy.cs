namespace SoundAgent.KKMService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AllowPrint", Namespace="http://schemas.datacontract.org/2004/07/KKMService")]
    public enum AllowPrint : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Allow = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Deny = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllowAfterZReport = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KkmDepartmentSetting", Namespace="http://schemas.datacontract.org/2004/07/KKMService")]
    public partial class KkmDepartmentSetting : object {
    }
}

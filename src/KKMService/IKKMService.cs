namespace SoundAgent.KKMService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="KKMService.IKKMService")]
    public interface IKKMService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/AddTask", ReplyAction="http://tempuri.org/IKKMService/AddTaskResponse")]
        int AddTask(long departmentId, decimal amount, int hours, System.Nullable<int> type, System.Nullable<int> authorId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/AddTask", ReplyAction="http://tempuri.org/IKKMService/AddTaskResponse")]
        System.IAsyncResult BeginAddTask(long departmentId, decimal amount, int hours, System.Nullable<int> type, System.Nullable<int> authorId, System.AsyncCallback callback, object asyncState);
        
        int EndAddTask(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/UpdateDepartment", ReplyAction="http://tempuri.org/IKKMService/UpdateDepartmentResponse")]
        void UpdateDepartment(KkmDepartmentSetting department);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/UpdateDepartment", ReplyAction="http://tempuri.org/IKKMService/UpdateDepartmentResponse")]
        System.IAsyncResult BeginUpdateDepartment(KkmDepartmentSetting department, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateDepartment(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/UpdateSessionSettings", ReplyAction="http://tempuri.org/IKKMService/UpdateSessionSettingsResponse")]
        void UpdateSessionSettings( long departmentId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/UpdateSessionSettings", ReplyAction="http://tempuri.org/IKKMService/UpdateSessionSettingsResponse")]
        System.IAsyncResult BeginUpdateSessionSettings(long departmentId, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateSessionSettings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/CancelTask", ReplyAction="http://tempuri.org/IKKMService/CancelTaskResponse")]
        void CancelTask(int taskId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/CancelTask", ReplyAction="http://tempuri.org/IKKMService/CancelTaskResponse")]
        System.IAsyncResult BeginCancelTask(int taskId, System.AsyncCallback callback, object asyncState);
        
        void EndCancelTask(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/UpdateTaskAmount", ReplyAction="http://tempuri.org/IKKMService/UpdateTaskAmountResponse")]
        void UpdateTaskAmount(int taskId, decimal amount);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/UpdateTaskAmount", ReplyAction="http://tempuri.org/IKKMService/UpdateTaskAmountResponse")]
        System.IAsyncResult BeginUpdateTaskAmount(int taskId, decimal amount, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateTaskAmount(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/SetTaskPaused", ReplyAction="http://tempuri.org/IKKMService/SetTaskPausedResponse")]
        void SetTaskPaused(int taskId, bool isPause);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/SetTaskPaused", ReplyAction="http://tempuri.org/IKKMService/SetTaskPausedResponse")]
        System.IAsyncResult BeginSetTaskPaused(int taskId, bool isPause, System.AsyncCallback callback, object asyncState);
        
        void EndSetTaskPaused(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/IsAllowPrint", ReplyAction="http://tempuri.org/IKKMService/IsAllowPrintResponse")]
        SoundAgent.KKMService.AllowPrint IsAllowPrint(string agentId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/IsAllowPrint", ReplyAction="http://tempuri.org/IKKMService/IsAllowPrintResponse")]
        System.IAsyncResult BeginIsAllowPrint(string agentId, System.AsyncCallback callback, object asyncState);
        
        SoundAgent.KKMService.AllowPrint EndIsAllowPrint(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/SetZalCheckPrinted", ReplyAction="http://tempuri.org/IKKMService/SetZalCheckPrintedResponse")]
        bool SetZalCheckPrinted(string agentId, System.DateTime sessionDate);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/SetZalCheckPrinted", ReplyAction="http://tempuri.org/IKKMService/SetZalCheckPrintedResponse")]
        System.IAsyncResult BeginSetZalCheckPrinted(string agentId, System.DateTime sessionDate, System.AsyncCallback callback, object asyncState);
        
        bool EndSetZalCheckPrinted(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/ConfirmCheck", ReplyAction="http://tempuri.org/IKKMService/ConfirmCheckResponse")]
        void ConfirmCheck(long orderId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/ConfirmCheck", ReplyAction="http://tempuri.org/IKKMService/ConfirmCheckResponse")]
        System.IAsyncResult BeginConfirmCheck(long orderId, System.AsyncCallback callback, object asyncState);
        
        void EndConfirmCheck(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKKMService/SaveZReport", ReplyAction="http://tempuri.org/IKKMService/SaveZReportResponse")]
        void SaveZReport(string agentId, decimal amount);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IKKMService/SaveZReport", ReplyAction="http://tempuri.org/IKKMService/SaveZReportResponse")]
        System.IAsyncResult BeginSaveZReport(string agentId, decimal amount, System.AsyncCallback callback, object asyncState);
        
        void EndSaveZReport(System.IAsyncResult result);
    }
}

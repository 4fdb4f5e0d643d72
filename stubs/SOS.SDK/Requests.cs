// Stands in for the outside backup SDK: one request a call.
using SOS.SDK.Contracts.DataContracts.Enums;

namespace SOS.SDK.Contracts.DataContracts.Requests
{
    public class Request { public string Identity { get; set; } }
    public class SignInRequest : Request { public string Login { get; set; } public string Password { get; set; } }
    public class SignOutRequest : Request { }
    public class BackupNowRequest : Request { public string TaskId { get; set; } public bool Scheduled { get; set; } }
    public class RestoreRequest : Request
    {
        public string TaskId { get; set; }
        public string RecoveryDirectory { get; set; }
        public ConflictResolutionContract ConflictResolution { get; set; }
    }
    public class PauseBackupRequest : Request { }
    public class ResumeBackupRequest : Request { }
    public class CancelBackupRequest : Request { }
    public class SetProxyRequest : Request
    {
        public bool Enabled { get; set; }
        public string Address { get; set; }
        public ushort Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}

/*
 * Asks the SDK to resume the current identity's backup and reports nothing to DataManager.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerResumeBackup : CommandHandler
    {
        public override void Handle()
        {
            InfrascaleClient.Get().ResumeBackup(new ResumeBackupRequest { Identity = InfrascaleClient.GetIdentity() });
        }
    }
}

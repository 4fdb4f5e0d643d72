/*
 * Asks the SDK to cancel the current identity's backup and sends nothing to DataManager.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerCancelBackup : CommandHandler
    {
        public override void Handle()
        {
            InfrascaleClient.Get().CancelBackup(new CancelBackupRequest { Identity = InfrascaleClient.GetIdentity() });
        }
    }
}

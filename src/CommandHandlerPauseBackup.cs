/*
 * Asks the SDK to pause the current identity's backup, with no session event sent.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerPauseBackup : CommandHandler
    {
        public override void Handle()
        {
            InfrascaleClient.Get().PauseBackup(new PauseBackupRequest { Identity = InfrascaleClient.GetIdentity() });
        }
    }
}

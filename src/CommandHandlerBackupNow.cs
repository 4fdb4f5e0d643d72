/*
 * Builds a backup request from the task id and the scheduled flag. Handle adds the current
 * identity and runs the backup inside RunSession, so every progress report the SDK makes reaches
 * DataManager.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerBackupNow : CommandHandler
    {
        private readonly DataManager _dataManager;
        private readonly BackupNowRequest _request;

        public CommandHandlerBackupNow(DataManager dataManager, string taskId, bool scheduled)
        {
            _dataManager = dataManager;
            _request = new BackupNowRequest { TaskId = taskId, Scheduled = scheduled };
        }

        public override void Handle()
        {
            _request.Identity = InfrascaleClient.GetIdentity();
            RunSession(_dataManager, progress => InfrascaleClient.Get().BackupNow(_request, progress));
        }
    }
}

/*
 * Restores a task's backed-up files into the recovery directory, with the conflict resolution
 * deciding what happens to files already there. Handle adds the current identity and runs the
 * restore inside RunSession, so each progress report reaches DataManager.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Enums;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerRestore : CommandHandler
    {
        private readonly DataManager _dataManager;
        private readonly RestoreRequest _request;

        public CommandHandlerRestore(DataManager dataManager, string taskId, string recoveryDir, ConflictResolutionContract conflictResolution)
        {
            _dataManager = dataManager;
            _request = new RestoreRequest { TaskId = taskId, RecoveryDirectory = recoveryDir, ConflictResolution = conflictResolution };
        }

        public override void Handle()
        {
            _request.Identity = InfrascaleClient.GetIdentity();
            RunSession(_dataManager, progress => InfrascaleClient.Get().Restore(_request, progress));
        }
    }
}

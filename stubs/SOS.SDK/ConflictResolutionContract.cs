// Stands in for the outside backup SDK.
namespace SOS.SDK.Contracts.DataContracts.Enums
{
    public enum ConflictResolutionContract
    {
        PUSH,
        PULL
    }
}

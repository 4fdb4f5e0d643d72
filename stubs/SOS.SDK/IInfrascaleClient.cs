// Stands in for the outside backup SDK.
using SOS.SDK.Contracts.DataContracts.Requests;

namespace SOS.SDK
{
    public interface IInfrascaleClient
    {
        void Connect();
        void Disconnect();
        void SignOut(SignOutRequest request);
    }
}

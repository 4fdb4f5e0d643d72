/*
 * Packs the five proxy settings into one request when the handler is built, and sends them with
 * the current identity on Handle. Port is a ushort, so it must fit 0 to 65535.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerProxy : CommandHandler
    {
        private readonly SetProxyRequest _request;

        public CommandHandlerProxy(bool enabled, string address, ushort port, string user, string password)
        {
            _request = new SetProxyRequest { Enabled = enabled, Address = address, Port = port, User = user, Password = password };
        }

        public override void Handle()
        {
            _request.Identity = InfrascaleClient.GetIdentity();
            InfrascaleClient.Get().SetProxy(_request);
        }
    }
}

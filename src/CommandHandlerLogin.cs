/*
 * Keeps the login and password in a sign-in request and sends it with the current identity when
 * Handle runs; nothing is reported back.
 */
using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Requests;

namespace OlbConnector
{
    class CommandHandlerLogin : CommandHandler
    {
        private readonly SignInRequest _request;

        public CommandHandlerLogin(string login, string password)
        {
            _request = new SignInRequest { Login = login, Password = password };
        }

        public override void Handle()
        {
            _request.Identity = InfrascaleClient.GetIdentity();
            InfrascaleClient.Get().SignIn(_request);
        }
    }
}

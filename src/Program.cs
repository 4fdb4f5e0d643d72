/*
 * Runs one connector command per process. It reads the command either from standard input (a count
 * line followed by that many lines) or from the process arguments, then checks the first three
 * entries. It opens shared memory, connects the SDK client, signs in and runs the chosen handler,
 * with an optional sign-out afterwards. Any exception is printed as a JSON array and becomes a
 * fixed error exit code.
 */
using System;
using System.Collections.ObjectModel;
using System.Web;

using SOS.SDK;
using SOS.SDK.Contracts.DataContracts.Enums;
using SOS.SDK.Contracts.DataContracts.Requests;
using SOS.SDK.Exceptions;

namespace OlbConnector
{
    internal class Program
    {
        private string _login;
        private string _password;
        private DataManager _dataManager;

        /// <summary>
        /// Entries 0 to 2 are the same for every command, but later positions depend on the
        /// command: backup uses 3 and 4, restore uses 3 to 6, and proxy uses 3 to 7.
        /// </summary>
        private const int COMMAND_PARAM_IDX = 0;
        private const int LOGIN_PARAM_IDX = 1;
        private const int PASSWORD_PARAM_IDX = 2;
        private const int TASK_ID_PARAM_IDX = 3;
        private const int SCHEDULED_PARAM_IDX = 4;

        private const int RECOVERY_DIR_PARAM_IDX = 4;
        private const int OVERRIDE_PARAM_IDX = 5;
        private const int LOGOUT_PARAM_IDX = 6;

        private const int PROXY_ENABLED_PARAM_IDX = 3;
        private const int PROXY_ADDRESS_PARAM_IDX = 4;
        private const int PROXY_PORT_PARAM_IDX = 5;
        private const int PROXY_USER_PARAM_IDX = 6;
        private const int PROXY_PASSWORD_PARAM_IDX = 7;

        private void initialize(string login, string password)
        {
            _login = login;
            _password = password;
            _dataManager = new DataManager(Constants.DataSharedMemoryName, Constants.DataSharedMemorySize, 0);
            _dataManager.Init(Constants.BackupEventName, Constants.SharedMemoryMutexName);
            InfrascaleClient.Get().Connect();
        }

        private void uninitialize()
        {
            // The null check covers an initialize that threw inside the DataManager constructor,
            // before the field was set.
            _dataManager?.Uninitialize();
        }

        public DataManager GetDataManager()
        {
            return _dataManager;
        }

        public static string ReadConsoleLine()
        {
            // End of input yields an empty string, so a missing line fails the empty checks in
            // Main instead of causing a null reference.
            return Console.ReadLine() ?? "";
        }

        /// <summary>
        /// Exit code for every exception caught in Main; unchecked lets the high-bit constant fit a
        /// signed int.
        /// </summary>
        private static readonly int ErrException = unchecked((int)0x80000029);

        static int Main(string[] args)
        {
            Program program = null;
            try
            {
                int cnt = 0;
                Collection<string> command = new Collection<string>();
                // A negative count reads no lines, and the empty command fails below.
                if (Int32.TryParse(ReadConsoleLine(), out cnt))
                {
                    for (int i = 0; i < cnt; ++i)
                    {
                        command.Add(ReadConsoleLine());
                    }
                }

                // TryParse leaves cnt at 0 when the first line is not a number, so an unparsable
                // count and a zero count both fall back to the process arguments.
                if (cnt == 0)
                {
                    command = new Collection<string>(args);
                }

                // Fewer than three entries makes these indexers throw ArgumentOutOfRangeException,
                // which the catch block reports like any other error.
                string commandId = command[COMMAND_PARAM_IDX];
                string login = command[LOGIN_PARAM_IDX];
                string password = command[PASSWORD_PARAM_IDX];

                bool logout = false;
 
                // Empty values are reported as ArgumentNullException, and these checks run before
                // initialize, so bad input never opens shared memory or connects.
                if (commandId == "")
                {
                    throw new ArgumentNullException(nameof(command));
                }

                if (login == "")
                {
                    throw new ArgumentNullException(nameof(login));
                }

                if (password == "")
                {
                    throw new ArgumentNullException(nameof(password));
                }

                CommandHandler handler = null;

                // program is assigned before initialize so that the finally block still releases
                // shared memory if initialize throws.
                program = new Program();
                program.initialize(login, password);

                // Only all-lowercase or all-uppercase spellings match. Any other value leaves
                // handler null, so only the sign-in runs.
                switch (commandId)
                {
                    case "backup":
                    case "BACKUP":
                        {
                            string taskId = (command.Count > TASK_ID_PARAM_IDX ? command[TASK_ID_PARAM_IDX] : "");
                            // Only the exact value "1" marks a scheduled backup; a missing entry
                            // or any other value gives false.
                            bool scheduled = (command.Count > SCHEDULED_PARAM_IDX ? command[SCHEDULED_PARAM_IDX] == "1" : false);
                            handler = new CommandHandlerBackupNow(program.GetDataManager(), taskId, scheduled);
                        }
                        break;
                    case "restore":
                    case "RESTORE":
                        {
                            string taskId = (command.Count > TASK_ID_PARAM_IDX ? command[TASK_ID_PARAM_IDX] : "");
                            string recoveryDir = (command.Count > RECOVERY_DIR_PARAM_IDX ? command[RECOVERY_DIR_PARAM_IDX] : "");
                            if (string.IsNullOrWhiteSpace(recoveryDir))
                            {
                                throw new ArgumentNullException("recovery directory");
                            }
                            // PUSH stays when the entry is absent or exactly OVERRIDE, while any
                            // other value, such as SKIP, switches to PULL.
                            ConflictResolutionContract conflictResolution = ConflictResolutionContract.PUSH;
                            if (command.Count > OVERRIDE_PARAM_IDX)
                            {
                                if (!command[OVERRIDE_PARAM_IDX].Equals("OVERRIDE"))
                                {
                                    conflictResolution = ConflictResolutionContract.PULL;
                                }
                            }
                            // Only restore can request a sign-out, and only with the exact text
                            // LOGOUT at position 6.
                            logout = (command.Count > LOGOUT_PARAM_IDX ? command[LOGOUT_PARAM_IDX].Equals("LOGOUT") : false);
                            handler = new CommandHandlerRestore(program.GetDataManager(), taskId, recoveryDir, conflictResolution);
                        }
                        break;
                    case "pause":
                    case "PAUSE":
                        handler = new CommandHandlerPauseBackup();
                        break;
                    case "resume":
                    case "RESUME":
                        handler = new CommandHandlerResumeBackup();
                        break;
                    case "cancel":
                    case "CANCEL":
                        handler = new CommandHandlerCancelBackup();
                        break;
                    case "proxy":
                    case "PROXY":
                        // Unlike backup and restore, these entries are read without count checks,
                        // so fewer than eight entries throws. UInt16.Parse also throws for a port
                        // such as 70000 or a non-number.
                        bool proxyEnabled = command[PROXY_ENABLED_PARAM_IDX] == "1" ? true : false;
                        string proxyAddress = command[PROXY_ADDRESS_PARAM_IDX];
                        UInt16 proxyPort = UInt16.Parse(command[PROXY_PORT_PARAM_IDX]);
                        string proxyUser = command[PROXY_USER_PARAM_IDX];
                        string proxyPassword = command[PROXY_PASSWORD_PARAM_IDX];
                        handler = new CommandHandlerProxy(proxyEnabled, proxyAddress, proxyPort, proxyUser, proxyPassword);
                        break;
                    case "login":
                    case "LOGIN":
                        break;
                }

                // Sign-in always runs before the command handler, including for login and
                // unrecognized commands.
                CommandHandlerLogin login_handler = new CommandHandlerLogin(login, password);
                login_handler.Handle();

                if (handler != null)
                {
                    handler.Handle();
                }

                if (logout)
                {
                    IInfrascaleClient client = InfrascaleClient.Get();
                    SignOutRequest request = new SignOutRequest();
                    request.Identity = InfrascaleClient.GetIdentity();
                    client.SignOut(request);
                    InfrascaleClient.Get().Disconnect();
                }
            }
            catch (Exception e)
            {
                // Writes the exception chain, outermost first, as a JSON array of objects;
                // JavaScriptStringEncode with true escapes each value and wraps it in quotes.
                System.Console.Write("[ ");
                while (e != null)
                {
                    System.Console.Write("{\"type\": " + HttpUtility.JavaScriptStringEncode(e.GetType().ToString(), true) + ", \"message\" : " + HttpUtility.JavaScriptStringEncode(e.Message, true) + ", \"stacktrace\": " + HttpUtility.JavaScriptStringEncode(e.StackTrace, true) + " }");
                    e = e.InnerException;
                    if (e != null)
                    {
                        System.Console.Write(", ");
                    }
                }
                System.Console.WriteLine(" ]");
                // The finally block still runs before this value is returned.
                return ErrException;
            }
            finally
            {
                if (program != null)
                {
                    program.uninitialize();
                }
            }

            return 0;
        }
    }
}

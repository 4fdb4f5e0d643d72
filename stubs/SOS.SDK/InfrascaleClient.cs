// Stands in for the outside backup SDK and its service (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SOS.SDK.Contracts.DataContracts.Enums;
using SOS.SDK.Contracts.DataContracts.Requests;
using SOS.SDK.Exceptions;

namespace SOS.SDK
{
    public class InfrascaleClient : IInfrascaleClient
    {
        private static readonly InfrascaleClient _client = new InfrascaleClient();
        private static string _identity;
        private string _data;

        public static InfrascaleClient Get() => _client;
        public static string GetIdentity() => _identity;

        private string Data(params string[] path) => Path.Combine(_data ?? throw new SdkException("Not connected"), Path.Combine(path));

        public void Connect()
        {
            _data = Environment.GetEnvironmentVariable("SOS_SDK_DATA") ?? Path.Combine(Path.GetTempPath(), "SOS.SDK");
            Directory.CreateDirectory(_data);
        }

        public void Disconnect() => _data = null;

        public void SignIn(SignInRequest request)
        {
            File.WriteAllText(Data("session"), request.Login);
            _identity = request.Login;
        }

        public void SignOut(SignOutRequest request)
        {
            File.Delete(Data("session"));
            _identity = null;
        }

        public void BackupNow(BackupNowRequest request, Action<long, long> progress)
        {
            string tasks = Data(request.Identity, "tasks");
            string[] ids = request.TaskId != "" ? new[] { request.TaskId }
                : Directory.Exists(tasks) ? Directory.GetFiles(tasks).Select(Path.GetFileName).ToArray() : new string[0];
            if (!ids.All(id => File.Exists(Path.Combine(tasks, id))))
            {
                throw new SdkException("Unknown task: " + request.TaskId);
            }
            List<string[]> files = ids.SelectMany(id => Files(File.ReadLines(Path.Combine(tasks, id)).First(), Data(request.Identity, "vault", id))).ToList();
            long copied = 0;
            foreach (string[] file in files)
            {
                // The state file says paused or cancelled; it may be read while being rewritten.
                string state;
                while ((state = State()) != "cancelled" && File.Exists(Data("state")))
                {
                    Thread.Sleep(100);
                }
                if (state == "cancelled")
                {
                    File.Delete(Data("state"));
                    break;
                }
                Copy(file, true);
                progress(++copied, files.Count);
            }
            File.AppendAllText(Data("history"), string.Join(",", ids) + (request.Scheduled ? " scheduled " : " manual ") + copied + " " + files.Count + Environment.NewLine);
        }

        public void Restore(RestoreRequest request, Action<long, long> progress)
        {
            string vault = Data(request.Identity, "vault");
            string[] dirs = request.TaskId != "" ? new[] { Path.Combine(vault, request.TaskId) }
                : Directory.Exists(vault) ? Directory.GetDirectories(vault) : new string[0];
            if (dirs.Length == 0 || !dirs.All(Directory.Exists))
            {
                throw new SdkException("Nothing backed up for task: " + request.TaskId);
            }
            List<string[]> files = dirs.SelectMany(dir => Files(dir, request.RecoveryDirectory)).ToList();
            long restored = 0;
            foreach (string[] file in files)
            {
                Copy(file, request.ConflictResolution == ConflictResolutionContract.PUSH);
                progress(++restored, files.Count);
            }
        }

        public void PauseBackup(PauseBackupRequest request) => File.WriteAllText(Data("state"), "paused");
        public void ResumeBackup(ResumeBackupRequest request) => File.Delete(Data("state"));
        public void CancelBackup(CancelBackupRequest request) => File.WriteAllText(Data("state"), "cancelled");

        public void SetProxy(SetProxyRequest request) => File.WriteAllLines(Data("proxy"),
            new[] { request.Enabled.ToString(), request.Address, request.Port.ToString(), request.User, request.Password });

        private string State()
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(Data("state"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (FileNotFoundException)
            {
                return "";
            }
        }

        // Each file under `from` as { source, target under `to` }.
        private static IEnumerable<string[]> Files(string from, string to)
        {
            from = Path.GetFullPath(from).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Directory.GetFiles(from, "*", SearchOption.AllDirectories).Select(file => new[] { file, Path.Combine(to, file.Substring(from.Length)) });
        }

        private static void Copy(string[] file, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file[1]));
            if (overwrite || !File.Exists(file[1]))
            {
                File.Copy(file[0], file[1], true);
            }
        }
    }
}

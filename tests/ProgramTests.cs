/*
 * Drives the program's entry point in-process and checks what it leaves behind: SDK files and
 * history, exit codes, console text and the last shared-memory event. The constructor redirects
 * the SDK data folder and the console before seeding files, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using Xunit;

namespace OlbConnector.Tests
{
    // Each test runs Main on a fresh data folder where alice's task t1 backs up files/.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Final event of a t1 backup or restore: a.txt and sub/b.txt make two of two files.
        /// </summary>
        private const string Completed = "{\"progress\": \"Completed\", \"processed\": 2, \"total\": 2}";
        private readonly string _data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Holding a handle keeps the named mapping, and the last event in it, alive after Main
        /// releases its own.
        /// </summary>
        private readonly MemoryMappedFile _sharedMemory = MemoryMappedFile.CreateOrOpen(Constants.DataSharedMemoryName, Constants.DataSharedMemorySize);
        private readonly StringWriter _output = new StringWriter();

        public ProgramTests()
        {
            Environment.SetEnvironmentVariable("SOS_SDK_DATA", _data);
            Console.SetIn(new StringReader(""));
            Console.SetOut(_output);
            Write("a", "files", "a.txt");
            Write("b", "files", "sub", "b.txt");
            // The task file's first line names the folder to back up, here the absolute path of
            // files.
            Write(Full("files"), "alice", "tasks", "t1");
        }

        public void Dispose()
        {
            _sharedMemory.Dispose();
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// Invokes the entry point of the assembly that defines Constants, so Main shares this
        /// process's console, environment and static SDK state.
        /// </summary>
        private static int Run(params string[] args) => (int)typeof(Constants).Assembly.EntryPoint.Invoke(null, new object[] { args });

        private string Full(params string[] path) => Path.Combine(_data, Path.Combine(path));

        private string Read(params string[] path) => File.ReadAllText(Full(path));

        private void Write(string text, params string[] path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            File.WriteAllText(Full(path), text);
        }

        private string LastEvent()
        {
            using (Stream view = _sharedMemory.CreateViewStream())
            {
                // Decodes the mapping from its start as UTF-16 and keeps the text before the first
                // NUL.
                return new StreamReader(view, Encoding.Unicode).ReadToEnd().Split('\0')[0];
            }
        }

        [Fact]
        public void LoginFromStandardInputSignsIn()
        {
            Console.SetIn(new StringReader("3\nlogin\nalice\nsecret\n"));
            Assert.Equal(0, Run());
            Assert.Equal("alice", Read("session"));
        }

        [Fact]
        public void BackupCopiesOneOrEveryTaskAndReportsCompletion()
        {
            // The trailing 1 is the scheduled flag, which gives "scheduled" and 2 of 2 copied in
            // the history.
            Assert.Equal(0, Run("backup", "alice", "secret", "t1", "1"));
            Assert.Equal("a", Read("alice", "vault", "t1", "a.txt"));
            Assert.Equal("t1 scheduled 2 2" + Environment.NewLine, Read("history"));
            Assert.Equal(Completed, LastEvent());

            // t2 backs up files/sub, which holds one file; with no task id both tasks run, so 2 +
            // 1 gives manual 3 3.
            Write(Full("files", "sub"), "alice", "tasks", "t2");
            Assert.Equal(0, Run("backup", "alice", "secret"));
            Assert.Equal("b", Read("alice", "vault", "t2", "b.txt"));
            Assert.EndsWith(" manual 3 3" + Environment.NewLine, Read("history"));
        }

        [Fact]
        public void RestoreKeepsOrOverwritesExistingFilesAndSignsOut()
        {
            Write("old", "recovery", "a.txt");
            Run("backup", "alice", "secret", "t1");

            // KEEP leaves the pre-existing "old" a.txt but still restores sub/b.txt, and the
            // session file stays.
            Assert.Equal(0, Run("restore", "alice", "secret", "t1", Full("recovery"), "KEEP"));
            Assert.Equal("old", Read("recovery", "a.txt"));
            Assert.Equal("b", Read("recovery", "sub", "b.txt"));
            Assert.True(File.Exists(Full("session")));

            // OVERRIDE replaces a.txt with the backed-up copy, and LOGOUT removes the session
            // file.
            Assert.Equal(0, Run("restore", "alice", "secret", "t1", Full("recovery"), "OVERRIDE", "LOGOUT"));
            Assert.Equal("a", Read("recovery", "a.txt"));
            Assert.Equal(Completed, LastEvent());
            Assert.False(File.Exists(Full("session")));
        }

        [Theory]
        [InlineData("resume", 2)]
        [InlineData("cancel", 0)]
        public void PausedBackupWaitsUntilResumedOrCancelled(string command, int copied)
        {
            // The pause leaves a state file, so the backup thread blocks before its first copy;
            // the 500 ms join timing out shows it waits.
            Assert.Equal(0, Run("pause", "alice", "secret"));
            Thread backup = new Thread(() => Run("backup", "alice", "secret", "t1"));
            backup.Start();
            Assert.False(backup.Join(500));

            // Resume deletes the state file and both files copy. Cancel stops the loop before any
            // copy, which gives 0 of 2 and no a.txt in the vault.
            Assert.Equal(0, Run(command, "alice", "secret"));
            Assert.True(backup.Join(10000));
            Assert.Equal("t1 manual " + copied + " 2" + Environment.NewLine, Read("history"));
            Assert.Equal(copied == 2, File.Exists(Full("alice", "vault", "t1", "a.txt")));
        }

        [Fact]
        public void ProxyStoresItsFiveValues()
        {
            Assert.Equal(0, Run("proxy", "alice", "secret", "1", "proxy.local", "3128", "bob", "pw"));
            Assert.Equal(new[] { "True", "proxy.local", "3128", "bob", "pw" }, File.ReadAllLines(Full("proxy")));
        }

        /// <summary>
        /// Cases: empty login, missing password, port 65536 past ushort's 65535, restore without a
        /// recovery folder, and unknown task t9.
        /// </summary>
        [Theory]
        [InlineData("System.ArgumentNullException", "login", "", "secret")]
        [InlineData("System.ArgumentOutOfRangeException", "login", "alice")]
        [InlineData("System.OverflowException", "proxy", "alice", "secret", "1", "proxy.local", "65536", "bob", "pw")]
        [InlineData("System.ArgumentNullException", "restore", "alice", "secret", "t1")]
        [InlineData("SOS.SDK.Exceptions.SdkException", "backup", "alice", "secret", "t9")]
        public void ErrorsArePrintedAsJsonAndReturnErrException(string type, params string[] args)
        {
            // Each failure must return this fixed code and print a JSON array whose first entry
            // names the exception type.
            Assert.Equal(unchecked((int)0x80000029), Run(args));
            Assert.StartsWith("[ {\"type\": \"" + type + "\", \"message\" : ", _output.ToString());
        }
    }
}

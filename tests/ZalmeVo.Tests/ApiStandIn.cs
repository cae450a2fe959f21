using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ZalmeVo.Tests
{
    /// <summary>
    /// Runs the Belnetia API stand-in (stubs/BelnetiaApi) on the address App.config gives
    /// ApiCaller, with its seed state, for one test.
    /// </summary>
    internal sealed class ApiStandIn : IDisposable
    {
        public const string ClientId = "zalmevo-test-client";
        public const string ClientSecret = "zalmevo-test-secret";
        public const string Username = "api.user@zalmevo.test";
        public const string Password = "Api-Passw0rd!";
        public const string GsmKeyCode = "GSM0-TEST-0000-0001";
        public const string ContosoSite = "11111111-1111-4111-8111-111111111111";
        public const string NorthwindSite = "33333333-3333-4333-8333-333333333333";
        private const int Port = 8788;

        private readonly Process _process;

        public ApiStandIn(int tokenLifetimeSeconds = 300)
        {
            var script = Path.Combine(TestHost.RepoRoot, "stubs", "BelnetiaApi", "belnetia_api.py");
            // Needs python3 on the PATH. The script path is built from TestHost.RepoRoot.
            var startInfo = new ProcessStartInfo("python3", $"\"{script}\" --port {Port} --token-lifetime {tokenLifetimeSeconds}")
            {
                UseShellExecute = false
            };
            startInfo.EnvironmentVariables["BELNETIA_STUB_QUIET"] = "1";
            _process = Process.Start(startInfo);

            // Polls up to 100 times with 100 ms sleeps, so about 10 seconds plus connect time,
            // before giving up. The first connection that succeeds is closed at once and the
            // constructor returns.
            for (var attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("The API stand-in did not start.");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}

/*
 * Tests for utilities that touch the machine: a trial-expiry check stored under the current user's
 * registry, an NTP client queried against a chronyd server on loopback, and a lookup that walks up
 * from the working directory to a repository root. Each test uses unique names for its registry
 * keys or temp directories and undoes its changes in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Belsarel.Utilities;
using Belsarel.Utilities.Binary;
using Belsarel.Utilities.Misc;
using Belsarel.Utilities.WebTime;
using Microsoft.Win32;
using Xunit;

namespace Belsarel.Tests.Utilities
{
    public class TimebombTests
    {
        [Fact]
        public void ValidThenExpiredAndRefusedWhenClockIsBack()
        {
            // The GUID suffix keeps these keys apart from other runs; app2 is a second key, so
            // tampering with it cannot affect the first.
            string app = "BelsarelTest" + Guid.NewGuid().ToString("N"), app2 = app + "b";
            try
            {
                // The 800 ms lifetime passes during the 1000 ms sleep, and repeated checks must
                // keep returning the same answer.
                var bomb = new Timebomb(TimeSpan.FromMilliseconds(800), app, "1.0");
                Assert.True(bomb.check());
                Assert.True(bomb.check());
                Thread.Sleep(1000);
                Assert.False(bomb.check());
                Assert.False(bomb.check());
                // A new version string starts its own record, so it is valid although the 1.0 one
                // has expired.
                Assert.True(new Timebomb(TimeSpan.FromDays(30), app, "2.0").check());

                // A last run in the future means the clock was set back.
                var back = new Timebomb(TimeSpan.FromDays(30), app2, "2.0");
                Assert.True(back.check());
                // The key is opened writable because the serialized entry is read, edited through
                // reflection on its lastRun field, and written back.
                using (var key = Registry.CurrentUser.OpenSubKey("Software\\Alrevan\\" + app2, true))
                {
                    object entry = BinaryRegistry.getVal(key, "2.0");
                    // Moving lastRun a day into the future mimics the clock being set back, which
                    // check must refuse.
                    entry.GetType().GetField("lastRun").SetValue(entry, DateTime.UtcNow.AddDays(1));
                    BinaryRegistry.setVal(key, "2.0", entry);
                }
                Assert.False(back.check());
            }
            finally
            {
                // Passing false for throwOnMissing lets cleanup run even if a key was never
                // created.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Alrevan\\" + app, false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Alrevan\\" + app2, false);
            }
        }
    }

    public class NtpClientTests
    {
        [Fact]
        public void GetsTimeFromLoopbackNtpServer()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "chrony.conf"), pid = Path.Combine(dir, "chrony.pid");
            // chronyd serves its own clock on loopback port 11123 at stratum 8. It disables its
            // command port with cmdport 0 and writes a pid file so it can be killed afterwards.
            File.WriteAllText(conf, string.Join("\n", "port 11123", "bindaddress 127.0.0.1", "local stratum 8",
                "allow 127.0.0.1", "cmdport 0", "pidfile " + pid, "driftfile " + Path.Combine(dir, "drift")) + "\n");
            // -x stops chronyd from adjusting the system clock.
            var chronyd = Process.Start(new ProcessStartInfo("chronyd", "-x -f " + conf) { UseShellExecute = false });
            chronyd.WaitForExit(10000);
            try
            {
                DateTime t = DateTime.MinValue;
                // This retries up to 50 times while the server starts. Each try runs on its own
                // thread, joined for one second so a blocked receive cannot hang the test.
                // Swallowed exceptions leave t at MinValue, which triggers the next try.
                for (int i = 0; i < 50 && t == DateTime.MinValue; i++)
                {
                    var worker = new Thread(() => { try { t = NtpClient.GetNetworkTime(new IPEndPoint(IPAddress.Loopback, 11123)); } catch { } });
                    worker.Start();
                    if (!worker.Join(1000)) worker.Abort();
                    if (t == DateTime.MinValue) Thread.Sleep(200);
                }
                // The result is compared with local time, and t is printed on failure.
                Assert.True(Math.Abs((t - DateTime.Now).TotalMinutes) < 2, t.ToString("o"));
            }
            finally
            {
                // The server is stopped through the pid it wrote, if the pid file exists.
                if (File.Exists(pid)) Process.Start("kill", File.ReadAllText(pid).Trim()).WaitForExit();
            }
        }
    }

    public class RepositoryTests
    {
        [Fact]
        public void FindsFirstParentHoldingTheRepositoryFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Root holds the three marker folders, and the search starts from a, b, three levels
            // below it.
            foreach (string d in new[] { "Applications", "Binaries", "Custom" }) Directory.CreateDirectory(Path.Combine(root, d));
            string deep = Path.Combine(root, "Applications", "a", "b");
            Directory.CreateDirectory(deep);
            string cwd = Directory.GetCurrentDirectory();
            // Repository resolves from the current directory, so the test changes it and restores
            // it in finally.
            Directory.SetCurrentDirectory(deep);
            try
            {
                Assert.Equal(root, Repository.Root);
                Assert.Equal(Path.Combine(root, "Binaries"), Repository.Binaries);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }
}

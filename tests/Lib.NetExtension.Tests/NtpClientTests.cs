/*
 * Starts a local chronyd once as a class fixture and queries it with NtpClient to check the parsed
 * reply and the times derived from it. The fixture waits until the server answers, and on disposal
 * kills the process and deletes its folder.
 */
using System.Diagnostics;
using Lib.NetExtension.Misc.Network;

namespace Lib.NetExtension.Tests;

/// <summary>
/// Runs Debian's chronyd as an NTP server on 127.0.0.1 port 123 with a config of its own; -x keeps
/// it off this machine's clock.
/// </summary>
public sealed class ChronyServer : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("chrony").FullName;
    private readonly Process _process;

    public ChronyServer()
    {
        var config = Path.Combine(_folder, "chrony.conf");
        // The test later expects stratum 8 from the local stratum line. The pid file is kept in
        // the temp folder.
        File.WriteAllLines(config,
        [
            "local stratum 8", "allow 127.0.0.1", "bindaddress 127.0.0.1", "port 123", "cmdport 0",
            "pidfile " + Path.Combine(_folder, "chronyd.pid"),
        ]);
        _process = Process.Start(new ProcessStartInfo("/usr/sbin/chronyd", ["-x", "-d", "-f", config]) { RedirectStandardError = true });
        _process.BeginErrorReadLine();
        var client = new NtpClient { NtpServer = "localhost", Timeout = TimeSpan.FromMilliseconds(200) };
        // Polls up to 50 times, 200 ms apart, until a query succeeds or the process exits. If
        // neither happens the constructor returns anyway, and the tests fail on their own queries.
        for (var attempt = 0; attempt < 50 && !_process.HasExited; attempt++)
        {
            try
            {
                client.Query();
                return;
            }
            catch (Exception)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        Directory.Delete(_folder, true);
    }
}

public class NtpClientTests : IClassFixture<ChronyServer>
{
    [Fact]
    public void QueryGetsTheServersReplyToThisRequest()
    {
        var client = new NtpClient { NtpServer = "localhost" };
        var before = DateTime.UtcNow.AddMilliseconds(-1);
        var reply = client.Query();

        Assert.Equal(NtpClient.NtpMode.Server, reply.Mode);
        Assert.Equal(8, reply.Stratum);
        Assert.Equal(4, reply.VersionNumber);
        // The origin timestamp echoes this request's send time, so it must lie between the time
        // taken before the query and the reply's arrival, each with 1 ms of slack.
        Assert.InRange(reply.OriginTimestamp, before, reply.DestinationTimestamp.AddMilliseconds(1));
        Assert.InRange(reply.TransmitTimestamp, before.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
        // The reply has the 48-byte NTP header and nothing more.
        Assert.Equal(48, reply.Bytes.Count);

        Assert.InRange(client.GetNetworkUtcTime(), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
        Assert.InRange(client.GetCorrectionOffset().Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void QueryWithoutAServerThrows()
    {
        // With no server name, Query throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new NtpClient { NtpServer = null }.Query());
    }
}

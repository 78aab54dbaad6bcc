/*
 * Checks that NetworkTime takes its time from the Date header of the page named by
 * GAME_NETWORK_TIME_URL. A loopback listener on a background thread answers one request with a
 * fixed date. The test pumps Update until the time is received, then checks the verified event and
 * both times.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.Network;
using Xunit;

public class NetworkTimeTests
{
    [Fact]
    public void NetworkTimeIsTakenFromTheDateOfThePageSetByItsVariable()
    {
        TestGame.NewDevice();
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to build
        // the URL.
        var lPage = new TcpListener(IPAddress.Loopback, 0);
        lPage.Start();
        new Thread(() =>
        {
            using TcpClient lClient = lPage.AcceptTcpClient();
            NetworkStream lStream = lClient.GetStream();
            lStream.Read(new byte[4096], 0, 4096);
            byte[] lAnswer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nDate: Wed, 02 Jan 2030 03:04:05 GMT\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            lStream.Write(lAnswer, 0, lAnswer.Length);
        }) { IsBackground = true }.Start();
        // The earlier value is kept and restored in finally, so other tests see the variable
        // unchanged.
        string lBefore = Environment.GetEnvironmentVariable("GAME_NETWORK_TIME_URL");
        Environment.SetEnvironmentVariable("GAME_NETWORK_TIME_URL", "http://127.0.0.1:" + ((IPEndPoint)lPage.LocalEndpoint).Port + "/");
        try
        {
            var lTime = new NetworkTime();
            bool lVerified = false;
            lTime.timeVerified += () => lVerified = true;
            // Polls at most 100 times, 50 ms apart, which is about five seconds, before giving up.
            for (int i = 0; i < 100 && !lTime.timeRecived; i++)
            {
                lTime.Update();
                Thread.Sleep(50);
            }
            lTime.Update();
            Assert.True(lVerified);
            Assert.Equal(new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero), lTime.networkUTC);
            Assert.InRange(lTime.verifiedNetworkTime - lTime.networkUTC, TimeSpan.Zero, TimeSpan.FromSeconds(10));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_NETWORK_TIME_URL", lBefore);
            lPage.Stop();
        }
    }
}

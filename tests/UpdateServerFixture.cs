/*
 * An xUnit collection fixture that runs Python's http.server over the update-server folder, bound
 * to the host and port of the configured server URL, so the update tests talk to a real HTTP
 * server. The constructor polls with TCP connects until the port accepts, and Dispose kills the
 * process.
 */
using SoltaRa.Config;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SoltaRa.Tests;

/// <summary>
/// Serves stubs/update-server (copied beside the tests) at the port of the settings' server URL.
/// </summary>
public sealed class UpdateServerFixture : IDisposable
{
    private readonly Process mServer;

    public UpdateServerFixture()
    {
        var url = new Uri(ConfigManager.Instance.GetServerUrl());
        mServer = Process.Start("python3", new[] { "-m", "http.server", url.Port.ToString(), "--bind", url.Host, "--directory", Path.Combine(AppContext.BaseDirectory, "update-server") });
        // Up to 100 tries 100 ms apart, about 10 seconds, before giving up.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient(url.Host, url.Port);
                // A successful connect means the server is listening; the client is closed at
                // once.
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("The stand-in update server did not start.");
    }

    public void Dispose()
    {
        mServer.Kill();
    }
}

/// <summary>
/// Test classes marked [Collection("UpdateServer")] share one server, started once for the whole
/// collection.
/// </summary>
[CollectionDefinition("UpdateServer")]
public class UpdateServerCollection : ICollectionFixture<UpdateServerFixture>
{
}

using System.IO.Pipes;
using System.Net.Sockets;
using System.Text.Json;

namespace PelraNex.Services.Helper;

/// <summary>The app's side of the helper channel: hello first, then one request line and its answer.</summary>
public static class HelperClient
{
    /// <summary>
    /// The helper's answer, or null when no helper answered in time. A helper of another protocol
    /// is refused here with a readable error, before the request is sent.
    /// </summary>
    public static async Task<HelperResponse?> RequestAsync(HelperRequest request, TimeSpan timeout)
    {
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            await using var stream = await ConnectAsync(cts.Token);
            using var reader = new StreamReader(stream);
            await using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            async Task<HelperResponse?> Send(HelperRequest r)
            {
                await writer.WriteLineAsync(JsonSerializer.Serialize(r).AsMemory(), cts.Token);
                var line = await reader.ReadLineAsync(cts.Token);
                return line == null ? null : JsonSerializer.Deserialize<HelperResponse>(line);
            }
            var hello = await Send(new HelperRequest { Cmd = "hello" });
            if (hello == null) return null;
            if (hello.Protocol != HelperPaths.ProtocolVersion)
                return new HelperResponse { Ok = false, Error = $"the TUN helper speaks protocol {hello.Protocol}, this app {HelperPaths.ProtocolVersion}; reinstall the helper" };
            return await Send(request);
        }
        catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or JsonException or TimeoutException)
        {
            return null;
        }
    }

    private static async Task<Stream> ConnectAsync(CancellationToken ct)
    {
        if (OperatingSystem.IsWindows())
        {
            var pipe = new NamedPipeClientStream(".", HelperPaths.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(ct);
            return pipe;
        }
        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try { await socket.ConnectAsync(new UnixDomainSocketEndPoint(HelperPaths.SocketPath), ct); }
        catch { socket.Dispose(); throw; }
        return new NetworkStream(socket, ownsSocket: true);
    }
}

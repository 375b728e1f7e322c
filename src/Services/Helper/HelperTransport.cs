using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;

namespace PelraNex.Services.Helper;

/// <summary>
/// The helper's side of its channel: one JSON request line in, one response line out, on a Unix
/// socket (a named pipe on Windows).
/// </summary>
public static class HelperTransport
{
    public static async Task ServeAsync(Func<HelperRequest, int?, Task<HelperResponse>> handler, CancellationToken ct)
    {
        if (OperatingSystem.IsWindows()) { await ServePipeAsync(handler, ct); return; }
        var path = HelperPaths.SocketPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // A socket file left by an earlier run would make the bind fail.
        if (File.Exists(path)) File.Delete(path);
        using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(path));
        // The helper runs privileged and the app does not, so the socket is open to every user;
        // what a client may ask is bounded by HelperValidation, not by who connects.
        File.SetUnixFileMode(path, (UnixFileMode)0b110_110_110);
        listener.Listen(8);
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var client = await listener.AcceptAsync(ct);
                _ = ServeClientAsync(new NetworkStream(client, ownsSocket: true), PeerPid(client), handler, ct);
            }
        }
        catch (OperationCanceledException) { }
        finally { try { File.Delete(path); } catch { } }
    }

    [SupportedOSPlatform("windows")]
    private static async Task ServePipeAsync(Func<HelperRequest, int?, Task<HelperResponse>> handler, CancellationToken ct)
    {
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
            PipeAccessRights.ReadWrite, AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            PipeAccessRights.FullControl, AccessControlType.Allow));
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var pipe = NamedPipeServerStreamAcl.Create(HelperPaths.PipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous,
                    0, 0, security);
                await pipe.WaitForConnectionAsync(ct);
                _ = ServeClientAsync(pipe, null, handler, ct);
            }
        }
        catch (OperationCanceledException) { }
    }

    private static async Task ServeClientAsync(Stream stream, int? peerPid,
        Func<HelperRequest, int?, Task<HelperResponse>> handler, CancellationToken ct)
    {
        await using var _ = stream;
        using var reader = new StreamReader(stream);
        await using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
        try
        {
            while (await reader.ReadLineAsync(ct) is { } line)
            {
                HelperResponse response;
                try
                {
                    var request = JsonSerializer.Deserialize<HelperRequest>(line) ?? throw new JsonException("empty request");
                    response = await handler(request, peerPid);
                }
                catch (JsonException e) { response = new HelperResponse { Ok = false, Error = "bad request: " + e.Message }; }
                await writer.WriteLineAsync(JsonSerializer.Serialize(response));
            }
        }
        catch (Exception e) when (e is IOException or OperationCanceledException) { }
    }

    /// <summary>The connecting process's pid from SO_PEERCRED (Linux) or LOCAL_PEERPID (macOS).</summary>
    private static int? PeerPid(Socket s)
    {
        try
        {
            if (OperatingSystem.IsLinux())
            {
                var cred = new byte[12];
                return s.GetRawSocketOption(1, 17, cred) >= 4 ? BitConverter.ToInt32(cred, 0) : null;
            }
            if (OperatingSystem.IsMacOS())
            {
                var pid = new byte[4];
                return s.GetRawSocketOption(0, 2, pid) == 4 ? BitConverter.ToInt32(pid, 0) : null;
            }
        }
        catch (SocketException) { }
        return null;
    }
}

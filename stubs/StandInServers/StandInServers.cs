// Stand-in for the servers the viewer talks to, not their code, on localhost only:
// - the streaming box, gRPC service Rtspstream from src/'s .proto: serves the image files of a
//   folder in name order and round again, about ten frames a second; a frame with a side file
//   (same name, .txt) reports a car;
// - the plate-recognition service, HTTP: answers a posted frame with the plate written in the side
//   file of the frame with the same bytes, as a JSON list, and with an empty list where there is none.
// Usage: StandInServers FRAMES_FOLDER GRPC_PORT HTTP_PORT
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Rtspstream;

public sealed class StandInServers : Rtspstream.Rtspstream.RtspstreamBase, IDisposable
{
    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
    private const double FrameSeconds = 0.1;

    private readonly string folder;
    private readonly Server box;
    private readonly HttpListener plateService = new HttpListener();
    private readonly object paceLock = new object();
    private DateTime nextFrameAt = DateTime.MinValue;
    private int frameCount;

    public static void Main(string[] args)
    {
        using var servers = new StandInServers(args[0], int.Parse(args[1]), int.Parse(args[2]));
        Console.WriteLine($"streaming box on localhost:{args[1]}, plate service on http://localhost:{args[2]}/detect; Ctrl+C stops");
        Thread.Sleep(Timeout.Infinite);
    }

    public StandInServers(string folder, int grpcPort, int httpPort)
    {
        this.folder = folder;
        box = new Server
        {
            Services = { Rtspstream.Rtspstream.BindService(this) },
            Ports = { new ServerPort("localhost", grpcPort, ServerCredentials.Insecure) }
        };
        box.Start();
        plateService.Prefixes.Add($"http://localhost:{httpPort}/");
        plateService.Start();
        Task.Run(ServePlates);
    }

    private string[] Frames()
    {
        return Directory.GetFiles(folder)
            .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToArray();
    }

    private string[] FramesOrFail()
    {
        string[] frames = Frames();
        if (frames.Length == 0)
        {
            throw new RpcException(new Status(StatusCode.Unavailable, "no frames in " + folder));
        }
        return frames;
    }

    private static string SideFile(string frame) => Path.ChangeExtension(frame, ".txt");

    public override Task<CheckData> GetCheckStreaming(AuthToken request, ServerCallContext context)
    {
        FramesOrFail();
        return Task.FromResult(new CheckData { ReadyCheck = 1 });
    }

    public override async Task<StreamData> GetStreaming(AuthToken request, ServerCallContext context)
    {
        string[] frames = FramesOrFail();
        int number;
        TimeSpan wait;
        lock (paceLock)
        {
            DateTime now = DateTime.UtcNow;
            nextFrameAt = nextFrameAt > now ? nextFrameAt : now;
            wait = nextFrameAt - now;
            nextFrameAt = nextFrameAt.AddSeconds(FrameSeconds);
            number = frameCount++;
        }
        await Task.Delay(wait);
        string frame = frames[number % frames.Length];
        return new StreamData
        {
            Token = number.ToString(),
            Image = ByteString.CopyFrom(File.ReadAllBytes(frame)),
            CarDetected = File.Exists(SideFile(frame)) ? 1 : 0
        };
    }

    private async Task ServePlates()
    {
        while (plateService.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await plateService.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            byte[] posted = body.ToArray();
            string frame = Frames().FirstOrDefault(f => File.ReadAllBytes(f).AsSpan().SequenceEqual(posted));
            string plate = frame != null && File.Exists(SideFile(frame)) ? File.ReadAllText(SideFile(frame)).Trim() : "";
            string json = plate.Length > 0 ? JsonSerializer.Serialize(new[] { new { plate } }) : "[]";
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(json));
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        plateService.Stop();
        box.ShutdownAsync().Wait();
    }
}

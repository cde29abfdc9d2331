/*
 * Tests StuService end to end over real HTTP against a local SearchServer on a free loopback port,
 * using pictures drawn into a fresh temporary folder. Each test gets its own folder, server and
 * service from the constructor, and Dispose stops the server and deletes the folder. Call turns
 * the service's callback methods into awaitable tasks. PostTarget uploads the target picture and
 * returns the querysign from the address the upload ends on.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SkiaSharp;
using Stu.Models;
using Stu.Services;
using Xunit;

/// <summary>The app's StuService against the search server's stand-in, on pictures made here.</summary>
public class StuServiceTests : IDisposable {
    const ulong Pattern = 0x0F0F_3C3C_A5A5_F00Ful;
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly SearchServer server;
    readonly StuService service;

    public StuServiceTests() {
        // The picture to find, one 12 bits off it, and eleven far from it: a page and a bit of others.
        Save("target", Pattern);
        // Pattern ^ 0xFFF flips the lowest 12 bits, so near is 12 bits off target. That is more
        // than 5 and at most 20, which places it in the like listing.
        Save("near", Pattern ^ 0xFFF);
        // ~0UL << i keeps bits i through 63, so picture other i differs from target in 64 - i
        // bits, from 64 down to 54, all above 20. The eleven fill one page of ten and leave one
        // for the second page.
        for (var i = 0; i < 11; i++)
            Save("other" + i, Pattern ^ (~0UL << i));
        var port = FreePort();
        server = new SearchServer(folder, port);
        service = new StuService($"http://127.0.0.1:{port}/");
    }

    /// <summary>An 8x8 picture, white where the pattern has a bit: its hash is the pattern.</summary>
    void Save(string name, ulong bits) {
        using var bitmap = new SKBitmap(8, 8);
        for (var i = 0; i < 64; i++)
            bitmap.SetPixel(i % 8, i / 8, (bits >> i & 1) == 1 ? SKColors.White : SKColors.Black);
        using var file = File.Create(Path.Combine(folder, name + ".png"));
        bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
    }

    static int FreePort() {
        // Port 0 makes the system choose an unused port, which is read back from the bound
        // endpoint and released by Stop for the server to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static Task<(T Value, bool Success)> Call<T>(Action<Action<T, bool>> call) {
        var done = new TaskCompletionSource<(T, bool)>();
        // SetResult throws if a callback runs twice, so a service that called back more than once
        // would fail the test.
        call((value, success) => done.SetResult((value, success)));
        return done.Task;
    }

    async Task<string> PostTarget() {
        var picture = new MemoryStream(File.ReadAllBytes(Path.Combine(folder, "target.png")));
        // Moving to the end checks that PostImage sends the whole buffer whatever the stream's
        // position.
        picture.Seek(0, SeekOrigin.End);
        var (url, success) = await Call<string>(callback => service.PostImage(picture, callback));
        Assert.True(success);
        Assert.Contains("querysign=", url);
        return url.Split("querysign=")[1];
    }

    [Fact]
    public async Task PostedPictureIsFoundExactThenLikeThenOtherInPages() {
        var sign = await PostTarget();

        var (exact, exactSuccess) = await Call<ImageResultPage>(callback => service.GetExactData(0, sign, callback));
        Assert.True(exactSuccess);
        Assert.Equal("target", exact.keyword);
        var found = Assert.Single(exact.data);
        // The drawn pictures are 8 pixels wide, and width comes back as text, hence "8".
        Assert.Equal(("target.png", "8"), (found.objId, found.width));

        var (like, _) = await Call<ImageResultPage>(callback => service.GeLikeData(0, sign, callback));
        Assert.Equal("near.png", Assert.Single(like.data).objId);

        var (first, _) = await Call<ImageResultPage>(callback => service.GeOtherData(0, sign, callback));
        var (second, _) = await Call<ImageResultPage>(callback => service.GeOtherData(1, sign, callback));
        Assert.Equal(service.PageSize, first.data.Count);
        var last = Assert.Single(second.data);
        Assert.DoesNotContain(last.objId, first.data.Select(item => item.objId));
    }

    [Fact]
    public async Task GetImageFetchesAResultsThumbnail() {
        var sign = await PostTarget();
        var (exact, _) = await Call<ImageResultPage>(callback => service.GetExactData(0, sign, callback));

        var (stream, success) = await Call<Stream>(callback => service.GetImage(exact.data[0].thumbURL, callback));
        Assert.True(success);
        var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "target.png")), bytes.ToArray());
    }

    [Fact]
    public async Task UnreachableServerGivesFalse() {
        // A port released just now has no listener, so both the upload and the listing fail to
        // connect.
        var unreachable = new StuService($"http://127.0.0.1:{FreePort()}/");

        var (url, posted) = await Call<string>(callback => unreachable.PostImage(new MemoryStream(new byte[] { 1 }), callback));
        var (page, read) = await Call<ImageResultPage>(callback => unreachable.GetExactData(0, "0", callback));
        Assert.False(posted);
        Assert.Null(url);
        Assert.False(read);
        Assert.Null(page);
    }

    public void Dispose() {
        server.Dispose();
        Directory.Delete(folder, true);
    }
}

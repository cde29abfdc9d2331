// Stand-in for the image search server that the app uploads its crops to. It ranks the pictures of
// one folder by a small perceptual hash and answers the app's upload, listings and pictures on
// 127.0.0.1. Start: dotnet run --project stubs/SearchServer -- <pictures folder> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

using var server = new SearchServer(args[0], int.Parse(args[1]));
Console.WriteLine($"Listening on {server.Prefix}");
await Task.Delay(Timeout.Infinite);

public sealed class SearchServer : IDisposable {
    /// <summary>Bits that may differ for an exact and for a like picture; the rest are other.</summary>
    const int ExactDistance = 5, LikeDistance = 20;

    record Picture(string File, string Name, int Width, ulong Hash);

    readonly string folder;
    readonly List<Picture> pictures = new();
    readonly HttpListener listener = new();

    public string Prefix { get; }

    public SearchServer(string folder, int port) {
        this.folder = folder;
        foreach (var file in Directory.GetFiles(folder).Order()) {
            using var bitmap = SKBitmap.Decode(file);
            if (bitmap != null)
                pictures.Add(new(Path.GetFileName(file), Path.GetFileNameWithoutExtension(file), bitmap.Width, Hash(bitmap)));
        }
        Prefix = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Prefix);
        listener.Start();
        _ = Serve();
    }

    /// <summary>The picture shrunk to 8x8 grey, a bit set where a pixel is above the mean.</summary>
    static ulong Hash(SKBitmap bitmap) {
        using var small = bitmap.Resize(new SKImageInfo(8, 8), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        var grey = Enumerable.Range(0, 64).Select(i => small.GetPixel(i % 8, i / 8))
            .Select(c => 0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue).ToArray();
        var mean = grey.Average();
        return Enumerable.Range(0, 64).Where(i => grey[i] > mean).Aggregate(0UL, (hash, i) => hash | 1UL << i);
    }

    IEnumerable<(Picture Picture, int Distance)> Ranked(string querySign) {
        var sign = Convert.ToUInt64(querySign, 16);
        return pictures.Select(p => (p, BitOperations.PopCount(p.Hash ^ sign))).OrderBy(r => r.Item2);
    }

    async Task Serve() {
        while (listener.IsListening) {
            HttpListenerContext context;
            try {
                context = await listener.GetContextAsync();
            } catch (Exception) {
                return;
            }
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context) {
        var request = context.Request;
        var response = context.Response;
        try {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            var querySign = request.QueryString["querysign"];
            if (path == "upload") {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                using var bitmap = SKBitmap.Decode(body.ToArray());
                response.Redirect($"{Prefix}result?querysign={Hash(bitmap):x16}");
            } else if (path is "exact" or "like" or "other") {
                var ranked = Ranked(querySign).ToList();
                var kind = ranked.Where(r => path == "exact" ? r.Distance <= ExactDistance
                    : path == "like" ? r.Distance > ExactDistance && r.Distance <= LikeDistance : r.Distance > LikeDistance);
                var size = int.Parse(request.QueryString["size"]);
                var page = kind.Skip(int.Parse(request.QueryString["page"]) * size).Take(size).Select(r => new {
                    objId = r.Picture.File, width = r.Picture.Width.ToString(), fromPageTitleEnc = r.Picture.Name,
                    thumbURL = Url(r.Picture), largeTnImageUrl = Url(r.Picture), objURL = Url(r.Picture), fromURLEnc = Url(r.Picture)
                });
                var keyword = ranked.Where(r => r.Distance <= ExactDistance).Select(r => r.Picture.Name).FirstOrDefault() ?? "";
                Write(response, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { keyword, data = page }));
            } else if (path == "result") {
                var links = Ranked(querySign).Select(r => $"<li><a href=\"{Url(r.Picture)}\">{WebUtility.HtmlEncode(r.Picture.Name)}</a></li>");
                Write(response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes($"<html><body><ul>{string.Concat(links)}</ul></body></html>"));
            } else {
                var picture = pictures.Single(p => "pictures/" + p.File == path);
                Write(response, "image/" + Path.GetExtension(picture.File).TrimStart('.').ToLowerInvariant().Replace("jpg", "jpeg"),
                    File.ReadAllBytes(Path.Combine(folder, picture.File)));
            }
        } catch (Exception) {
            response.StatusCode = 400;
        }
        response.Close();
    }

    string Url(Picture picture) => Prefix + "pictures/" + Uri.EscapeDataString(picture.File);

    static void Write(HttpListenerResponse response, string contentType, byte[] body) {
        response.ContentType = contentType;
        response.OutputStream.Write(body);
    }

    public void Dispose() => listener.Close();
}

// Stand-in for the AI text and image service, which cannot be reached here. Not a model: a small
// HttpListener server on loopback that answers the program's two calls.
// - POST (OpenAI-style chat): a KeywordResponse, in a Markdown code fence as models often send it,
//   with each word of the user text rated by its length: 7 letters or more 3, 5 or 6 2, else 1.
// - GET /prompt/{prompt}?width=W&height=H: a W x H BMP, a vertical gradient whose two colours
//   come from a hash of the prompt.
// Start: dotnet run --project stubs/Pollinations -- PORT
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public static class PollinationsStub
{
    public static void Main(string[] args)
    {
        var listener = Start(int.Parse(args[0]));
        Console.WriteLine($"Listening on {listener.Prefixes.First()}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts answering on http://localhost:PORT/ until the listener is closed.
    /// </summary>
    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                    Answer(listener.GetContext());
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                // The listener was closed.
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        byte[] body;
        if (request.HttpMethod == "POST")
        {
            body = Chat(JsonNode.Parse(request.InputStream)!);
            context.Response.ContentType = "application/json";
        }
        else
        {
            var prompt = WebUtility.UrlDecode(request.Url!.AbsolutePath.Split('/')[^1]);
            body = Image(prompt, int.Parse(request.QueryString["width"] ?? "1024"), int.Parse(request.QueryString["height"] ?? "1024"));
            context.Response.ContentType = "image/bmp";
        }
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    private static byte[] Chat(JsonNode chat)
    {
        var text = chat["messages"]!.AsArray().Last(m => (string?)m!["role"] == "user")!["content"]!.GetValue<string>();
        var keywords = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Select(word =>
        {
            int letters = word.Count(char.IsLetterOrDigit);
            return new { word, importance = letters >= 7 ? 3 : letters >= 5 ? 2 : 1 };
        });
        var content = "```json\n" + JsonSerializer.Serialize(new { keywords }) + "\n```";
        var answer = new { choices = new[] { new { index = 0, message = new { role = "assistant", content } } } };
        return JsonSerializer.SerializeToUtf8Bytes(answer);
    }

    private static byte[] Image(string prompt, int width, int height)
    {
        uint hash = 2166136261;
        foreach (var c in Encoding.UTF8.GetBytes(prompt))
            hash = (hash ^ c) * 16777619;
        byte[] top = { (byte)hash, (byte)(hash >> 8), (byte)(hash >> 16) };
        byte[] bottom = { (byte)~top[2], (byte)~top[0], (byte)~top[1] };

        int stride = (width * 3 + 3) / 4 * 4;
        var bmp = new byte[54 + stride * height];
        var header = new BinaryWriter(new MemoryStream(bmp));
        header.Write("BM"u8);
        header.Write(bmp.Length);
        header.Write(0);
        header.Write(54);       // where the pixels start
        header.Write(40);       // BITMAPINFOHEADER
        header.Write(width);
        header.Write(height);   // bottom-up rows
        header.Write((short)1);
        header.Write((short)24);
        for (int row = 0; row < height; row++)
        {
            double t = (double)row / Math.Max(1, height - 1);
            for (int x = 0; x < width; x++)
                for (int channel = 0; channel < 3; channel++)
                    bmp[54 + row * stride + x * 3 + channel] = (byte)(bottom[channel] + (top[channel] - bottom[channel]) * t);
        }
        return bmp;
    }
}

// A plain stand-in for the simulation server, not the simulation: it serves the records of a JSON
// file, {"robots": [record, ...], "boxes": [record, ...]}, at http://127.0.0.1:10202/.
// Usage: dotnet run --project stubs/SimServer -- stubs/SimServer/records.json
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

SimServer.Start(JsonNode.Parse(File.ReadAllText(args[0])));
Console.WriteLine("Serving " + args[0] + " at " + SimServer.Address);
Thread.Sleep(Timeout.Infinite);

public static class SimServer
{
    public const string Address = "http://127.0.0.1:10202/";

    // Answers GET /robots/{id} with robots[id] and GET /boxes/{id} with boxes[id] until the
    // returned listener is stopped; an id past the end, or any other path, gets 404.
    public static HttpListener Start(JsonNode records)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(Address);
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
                Answer(listener.GetContext(), records);
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, JsonNode records)
    {
        var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
        var response = context.Response;
        if (path.Length == 2 && path[0] is "robots" or "boxes" && records[path[0]] is JsonArray list
            && int.TryParse(path[1], out var id) && id >= 0 && id < list.Count)
        {
            var body = Encoding.UTF8.GetBytes(list[id].ToJsonString());
            response.ContentType = "application/json";
            response.OutputStream.Write(body);
        }
        else
            response.StatusCode = 404;
        response.Close();
    }
}

// Stand-in for the results and accounts servers: starts the stub on --urls, ASPNETCORE_URLS or http://127.0.0.1:5080.
using Backend;

var urls = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
var i = Array.IndexOf(args, "--urls");
if (i >= 0 && i + 1 < args.Length)
{
    urls = args[i + 1];
}

BackendServer.Create(string.IsNullOrWhiteSpace(urls) ? "http://127.0.0.1:5080" : urls).Run();

// Stand-in for the outside servers that the NFS-e library calls (the municipal web
// services, SEFIN Nacional and the Emissor Nacional). It is not any of those servers:
// it keeps what it receives in memory and answers in each service's own format, one
// file per service. Run it alone with
//   dotnet run --project stubs/NFSeStandIn --urls http://127.0.0.1:5080
// or start it in-process with NFSeStandIn.StandIn.Start().
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Linq;

NFSeStandIn.StandIn.Build(args).Run();

namespace NFSeStandIn
{
    public static class StandIn
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            Ipm.Map(app);
            return app;
        }

        // Starts the stand-in on a free loopback port and gives its address.
        public static string Start()
        {
            var app = Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.Start();
            return app.Urls.First();
        }
    }
}

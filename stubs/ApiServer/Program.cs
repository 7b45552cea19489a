// Stand-in for RennoVio's REST back end: runs ApiServerHost as a program.
//   dotnet ApiServer.dll --urls http://127.0.0.1:5080 --state .rennovio/api-state.json
// The state file keeps the data between runs; when it does not exist it is made from seed.json.
namespace ApiServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string Arg(string nombre, string porDefecto)
            {
                int i = Array.IndexOf(args, nombre);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : porDefecto;
            }
            var host = ApiServerHost.Start(Arg("--urls", "http://127.0.0.1:5080"), Arg("--state", "api-state.json"), Console.Out);
            Console.WriteLine($"RennoVio back-end stand-in listening on {host.Url}, data in {host.StateFile}");
            await host.WaitForShutdownAsync();
        }
    }
}

using System;
using UtilsCommon;

namespace Example {
    /// <summary>
    /// Usage: dotnet run --project example -- URL LOG_FILE
    /// Sends a GET to URL, prints the status code and the body, and logs one line about it.
    /// </summary>
    class Program {
        static int Main(string[] args) {
            if (args.Length != 2) {
                Console.WriteLine("usage: Example URL LOG_FILE");
                return 2;
            }

            var response = new WebRequestTool().url(args[0]).get().send();
            Console.WriteLine(response.httpCode());
            Console.WriteLine(response.bodyString());

            LogManager.Init(args[1]);
            LogManager.Add("GET " + args[0] + " -> " + response.httpCode());
            LogManager.Dispose();
            return response.isSuccessful() ? 0 : 1;
        }
    }
}

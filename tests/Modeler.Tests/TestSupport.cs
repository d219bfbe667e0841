using System;
using System.IO;
using SelviTix.Modeler;
using Xunit;

// The tests share the registry and the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modeler.Tests
{
    /// <summary>
    /// Runs the start as a user does, in this process, and gives back its exit code and output.
    /// </summary>
    public static class Start
    {
        public static int Run(out string output, params string[] args)
        {
            return Run("", out output, args);
        }

        public static int Run(string input, out string output, params string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            TextReader oldIn = Console.In;
            var writer = new StringWriter();
            try
            {
                Console.SetOut(writer);
                Console.SetError(writer);
                Console.SetIn(new StringReader(input));
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Console.SetIn(oldIn);
                output = writer.ToString();
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "modeler-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

namespace orui_classic
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>The switch that the console mode did not know.</summary>
        public static string ErrorParametr;

        /// <summary>
        /// With arguments, the console mode runs and its result is the exit code: 0 done, 1 a
        /// warning, 2 the database cannot be read, 3 a usage error.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // With no arguments the wizard runs, and the exit code is always 0 however it ends.
            if (args.Length == 0)
            {
                // No activation key: the demo licence.
                Application.Run(new MainForm(new Installation(), LicenseVersion.Demo));
                return 0;
            }
            ConsoleRecoverer recoverer = new ConsoleRecovererEsr(args);
            ConsoleResult result = recoverer.CheckCmdParams(true);
            if (result == ConsoleResult.BadArgsCount)
            {
                Console.WriteLine(recoverer.Inst.Resource("App/Resources/ui/CommandLine/BadArgsCount", "Wrong number of parameters."));
                return 3;
            }
            if (result == ConsoleResult.BadParametr)
            {
                // ErrorParametr is shown here, so CheckCmdParams is expected to set it before it
                // returns BadParametr.
                Console.WriteLine(string.Format(recoverer.Inst.Resource("App/Resources/ui/CommandLine/BadParametr", "Invalid parameter: {0}"), ErrorParametr));
                return 3;
            }
            // Any other check result goes on to recovery, and its return value becomes the exit
            // code.
            return recoverer.StartRecover();
        }
    }
}

namespace orui_classic
{
    using System.Collections.Generic;
    using System.IO;

    public enum ConsoleResult
    {
        OK,
        BadArgsCount,
        BadParametr
    }

    /// <summary>
    /// Console mode: "orui_classic file... [switches]". The leading arguments are the files; the
    /// switches after them are read by CheckCmdParams, and StartRecover runs what they ask for.
    /// </summary>
    public class ConsoleRecoverer
    {
        protected const string _Auto = "/auto";
        protected const string _Lh = "/lh";
        protected const string _Lm = "/lm";
        protected const string _Fd = "/fd";
        protected const string _E = "/e";
        protected const string _Ea = "/ea";
        protected const string _Pm = "/pm";
        protected const string _S = "/s";
        protected const string _Items = "/items";
        protected const string _ItemsCount = "/itemscount";
        protected const string _R = "/r";
        protected const string _IndexMode = "/indexmode";
        protected const string _Query = "/query";
        protected const string _PstEncoding = "/pstencoding";
        protected const string _OutDir = "/outdir";
        protected const string _OutputFile = "/outputfile";

        protected string[] _Arguments;
        protected List<string> _FilePaths = new List<string>();
        public Installation Inst;
        public bool EsrRecoverer;

        public ConsoleRecoverer(string[] args)
        {
            _Arguments = args;
            Inst = new Installation();
        }

        /// <summary>The licence: the demo one, as there is no activation key.</summary>
        public LicenseVersion License
        {
            get { return LicenseVersion.Demo; }
        }

        /// <summary>
        /// Takes the leading file arguments into _FilePaths: each argument up to the first switch
        /// (a '/' that is not an existing file). At least one file is needed.
        /// </summary>
        protected ConsoleResult PrepareParams(ref string[] args, bool initConsole, ref int startParametr)
        {
            while ((startParametr < args.Length) && (!args[startParametr].StartsWith("/") || File.Exists(args[startParametr])))
            {
                _FilePaths.Add(args[startParametr]);
                startParametr++;
            }
            return _FilePaths.Count == 0 ? ConsoleResult.BadArgsCount : ConsoleResult.OK;
        }

        /// <summary>
        /// Reads the switches of a recovery without /auto. That recovery, through the product's
        /// recovery wrapper (C10), comes with the wizard (issue 10); until then no switch is known.
        /// </summary>
        protected ConsoleResult ProcessParams(ref string[] args, ref int startParametr)
        {
            if (startParametr < args.Length)
            {
                Program.ErrorParametr = args[startParametr];
            }
            return ConsoleResult.BadParametr;
        }

        public virtual ConsoleResult CheckCmdParams(bool initConsole)
        {
            string[] args = _Arguments;
            int startParametr = 0;
            ConsoleResult result = PrepareParams(ref args, initConsole, ref startParametr);
            if (result != ConsoleResult.OK)
            {
                return result;
            }
            return ProcessParams(ref args, ref startParametr);
        }

        /// <summary>Runs the recovery that ProcessParams read (C10, with the wizard) and returns the exit code.</summary>
        public virtual int StartRecover()
        {
            return 3;
        }
    }
}

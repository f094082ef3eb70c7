namespace orui_classic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ORDllWrapper;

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
            // An argument starting with '/' still counts as a file when such a file exists, so an
            // absolute path like /home/a.pst is taken as a file and not as a switch.
            while ((startParametr < args.Length) && (!args[startParametr].StartsWith("/") || File.Exists(args[startParametr])))
            {
                _FilePaths.Add(args[startParametr]);
                startParametr++;
            }
            // An empty argument list, or one that opens with a switch, gives BadArgsCount.
            return _FilePaths.Count == 0 ? ConsoleResult.BadArgsCount : ConsoleResult.OK;
        }

        /// <summary>
        /// Reads the switches of a recovery without /auto: it knows none, the files alone are
        /// recovered through the product's recovery wrapper.
        /// </summary>
        protected ConsoleResult ProcessParams(ref string[] args, ref int startParametr)
        {
            // Any argument left after the files is an unknown switch. The first one goes into
            // Program.ErrorParametr, and the rest are not looked at.
            if (startParametr < args.Length)
            {
                Program.ErrorParametr = args[startParametr];
                return ConsoleResult.BadParametr;
            }
            return ConsoleResult.OK;
        }

        /// <summary>
        /// The files are read first; without a leading file, BadArgsCount is returned before any
        /// switch is looked at.
        /// </summary>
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

        /// <summary>
        /// Recovers each file through the product's recovery wrapper into its default output folder,
        /// printing the wrapper's report texts and each file's result. Returns the result code of the
        /// first file that failed, else 0.
        /// </summary>
        public virtual int StartRecover()
        {
            // One wrapper, for the installation's current product, serves every file.
            ORWrapper wrapper = new ORWrapper(Inst, Inst.CurrentProduct, License);
            // The wrapper's report texts go straight to the console.
            wrapper.Report += Console.WriteLine;
            wrapper.Log += text => Inst.Log(Installation.LogType.info, "Wrapper: " + text);
            int result = ORRetCodeAnalyzer.Success;
            foreach (string file in _FilePaths)
            {
                string resultPath;
                string[] associatedFiles;
                ORWrapper.RecoveryResults results;
                string error;
                // Each file goes to its own default output folder, which
                // Recoverer.DefaultOutputFolder derives from the file.
                int code = wrapper.Recover(file, Recoverer.DefaultOutputFolder(file), out resultPath, out associatedFiles, out results, out error);
                string text = "";
                bool isSuccess = false;
                // The return value is ignored: an unknown code still gets a text, such as
                // "Recovery failed with code 7.", so a line is printed for every file.
                ORRetCodeAnalyzer.GetCodeInfo(code, Inst, ref text, ref isSuccess);
                // On failure, the wrapper's error text is printed in place of the result path.
                Console.WriteLine(file + ": " + text + " " + (isSuccess ? resultPath : error));
                // Only the first failure's code is kept. Later files still run but do not change
                // it, so codes 0, 3, 2 give 3.
                if (result == ORRetCodeAnalyzer.Success)
                {
                    result = code;
                }
            }
            return result;
        }
    }
}

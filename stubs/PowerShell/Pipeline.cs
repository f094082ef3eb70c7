// Stand-in for the members of Windows PowerShell's System.Management.Automation that the
// reference package PowerShellStandard.Library does not hold (RunspaceConfiguration,
// Runspace.CreatePipeline and Pipeline). Pipeline hands on to the package's PowerShell class.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    internal class RunspaceConfiguration
    {
        /// <summary>
        /// Holds nothing here, unlike Windows PowerShell, whose configuration carries the built-in
        /// snap-ins.
        /// </summary>
        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }
    }

    internal class Pipeline
    {
        readonly PowerShell shell;

        internal Pipeline(Runspace runspace)
        {
            shell = PowerShell.Create();
            shell.Runspace = runspace;
        }

        public CommandCollection Commands
        {
            get { return shell.Commands.Commands; }
        }

        public Collection<PSObject> Invoke()
        {
            return shell.Invoke();
        }
    }

    internal static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            return new Pipeline(runspace);
        }
    }
}

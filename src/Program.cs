using System;
using System.Windows;

namespace Elmerio.TD.Compiler.TDWS
{
    /// <summary>
    /// Starts the wizard. The IDE passes its window handle as the first argument.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            frmWSWizard wizard = new frmWSWizard();

            //the ide window handle, if the ide started us
            if (args.Length > 0)
            {
                wizard.IDEHandle = int.Parse(args[0]);
            }

            new Application().Run(wizard);
        }
    }
}

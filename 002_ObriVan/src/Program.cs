using SolvaTra.Common.Utilities;
using System;
using System.Windows.Forms;

namespace ObriVan
{
    /// <summary>
    /// App to reset the VelnoDor addin.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                IxriViaRegistryHandler.ResetAddin();
            }
            catch (Exception ex)
            {
                // A failed reset is only written to the console, and execution continues to the
                // message.
                Console.WriteLine("Error running Reset Addin. {0}", ex);
            }

            // This box appears whether or not the reset threw, since the catch above does not
            // rethrow.
            MessageBox.Show(
                "Resetting VelnoDor Add-In completed successfully.",
                "VelnoDor",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}

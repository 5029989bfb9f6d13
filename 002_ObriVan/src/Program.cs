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
                // A failed reset is written to the console and shown to the user.
                Console.WriteLine("Error running Reset Addin. {0}", ex);
                MessageBox.Show(
                    "Error running Reset Addin. " + ex.Message,
                    "VelnoDor",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // This box appears only when the reset did not throw.
            MessageBox.Show(
                "Resetting VelnoDor Add-In completed successfully.",
                "VelnoDor",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}

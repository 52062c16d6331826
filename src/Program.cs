/*
 * Starts the application on the buy-now form. When that form's constructor throws
 * DataStoreAppConfigException, Main catches it and returns.
 */
namespace TALDANEX.TALDANEXClient
{
    using System;
    using System.Windows.Forms;
    using TALDANEX.TALDANEXClient.ClientStorage;
    using TALDANEX.TALDANEXClient.TALDANEXForms;

    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            try
            {
                Application.Run(new BuyNowForm());
            }
            catch (DataStoreAppConfigException)
            {
                // The form has already shown its message.
            }
        }
    }
}

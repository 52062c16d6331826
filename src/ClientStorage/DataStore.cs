namespace TALDANEX.TALDANEXClient.ClientStorage
{
    using System;
    using System.Net;
    using System.Windows.Forms;
    using Client.TaldanexWebService;

    /// <summary>
    /// The payment settings and licence levels received from the web service. When the service
    /// cannot be reached, PaymentSettings stays null.
    /// </summary>
    public class DataStore
    {
        public DataStore(Form formReference)
        {
            Service service = new Service();
            try
            {
                AvailableLicenseLevels = service.GetLicenseLevels();
                PaymentSettings = service.GetPaymentSettings();
            }
            catch (WebException)
            {
            }
        }

        public PaymentSettings PaymentSettings { get; private set; }

        public LicenseLevelsPrice[] AvailableLicenseLevels { get; private set; }
    }

    public class DataStoreAppConfigException : Exception
    {
        public DataStoreAppConfigException(string message) : base(message)
        {
        }
    }
}

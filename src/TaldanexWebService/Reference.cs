/*
 * Acts as the SOAP client for the four web methods the client calls. Each method passes its name
 * and arguments to Invoke and casts the first result to the declared return type. A fault sent by
 * the service surfaces as SoapException, and a transport failure as WebException; BuyNowHelper
 * tells refusals from unreachable services by these. The address is read from app settings when a
 * proxy is constructed.
 */
namespace Client.TaldanexWebService
{
    using System.Configuration;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// The web reference's proxy: the client's web service, at the address App.config names.
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class Service : SoapHttpClientProtocol
    {
        public Service()
        {
            // The address is read for each new instance. BuyNowHelper builds a fresh Service for
            // every call, so a change to the setting reaches the next call.
            this.Url = ConfigurationManager.AppSettings["Client_TaldanexWebService_Service"];
        }

        /// <summary>
        /// Document/literal wrapped style: the request element is named after the method, and each
        /// parameter becomes a child element named after it.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetPaymentSettings", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public PaymentSettings GetPaymentSettings()
        {
            object[] results = this.Invoke("GetPaymentSettings", new object[0]);
            // The single entry in results is the method's return value.
            return ((PaymentSettings)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetLicenseLevels", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public LicenseLevelsPrice[] GetLicenseLevels()
        {
            object[] results = this.Invoke("GetLicenseLevels", new object[0]);
            return ((LicenseLevelsPrice[])(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/PurchaseLicense", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string PurchaseLicense(string licenseLevel, string price)
        {
            // The arguments are sent in parameter order, as licenseLevel then price, each as text.
            object[] results = this.Invoke("PurchaseLicense", new object[] { licenseLevel, price });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/ProcessInvoice", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ProcessInvoice(string invoice)
        {
            object[] results = this.Invoke("ProcessInvoice", new object[] { invoice });
            return ((string)(results[0]));
        }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public partial class PaymentSettings
    {
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public partial class LicenseLevelsPrice
    {
        /// <summary>
        /// XmlSerializer fills these properties from response elements of the same names.
        /// </summary>
        public string LicenseLevel { get; set; }

        public decimal LicenseLevelPrice { get; set; }

        public string Description { get; set; }

        public bool IsTrialLicensekey { get; set; }
    }
}

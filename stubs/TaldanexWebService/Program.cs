// Stand-in for the client's SOAP web service, a billing and licence server that this repository
// does not hold. It serves the four web methods the client calls, with the payment settings and
// licence levels of data.json. Orders are recorded, but none is ever paid, so every invoice and
// product key is refused.
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Text.Json;
using SoapCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSoapCore();
builder.Services.AddSingleton<Service>();
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<Service>("/Service.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run();

public class DataFile
{
    public PaymentSettings PaymentSettings { get; set; }
    public LicenseLevelsPrice[] LicenseLevels { get; set; }
}

public class PaymentSettings
{
    public string Merchant { get; set; }
    public string Currency { get; set; }
}

public class LicenseLevelsPrice
{
    public string LicenseLevel { get; set; }
    public decimal LicenseLevelPrice { get; set; }
    public string Description { get; set; }
    public bool IsTrialLicensekey { get; set; }
}

[ServiceContract(Namespace = "http://tempuri.org/")]
public class Service
{
    private readonly DataFile data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
    private readonly ConcurrentDictionary<string, string> orders = new ConcurrentDictionary<string, string>();
    private int lastInvoice = 1000;

    [OperationContract]
    public PaymentSettings GetPaymentSettings() => data.PaymentSettings;

    [OperationContract]
    public LicenseLevelsPrice[] GetLicenseLevels() => data.LicenseLevels;

    [OperationContract]
    public string PurchaseLicense(string licenseLevel, string price)
    {
        string invoice = Interlocked.Increment(ref lastInvoice).ToString();
        orders[invoice] = licenseLevel + " at " + price;
        return invoice;
    }

    [OperationContract]
    public string ProcessInvoice(string invoice) =>
        throw new FaultException(orders.ContainsKey(invoice ?? "")
            ? "Invoice " + invoice + " has not been paid."
            : "'" + invoice + "' is not a valid product key.");
}

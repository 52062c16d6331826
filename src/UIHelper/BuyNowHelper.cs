namespace TALDANEX.TALDANEXClient.UIHelper
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;
    using Client.TaldanexWebService;

    /// <summary>
    /// Sends a purchase or a product key to the web service on the form's worker threads. Each
    /// purchase or key raises one ProcessingComplete or ProcessingFailed event on the form's
    /// thread, unless Cancelprocessing is called first.
    /// </summary>
    public class BuyNowHelper
    {
        private readonly Form formReference;
        private readonly object purchaseLock = new object();
        // Counted up by Cancelprocessing: work that started before it raises no event.
        private int work;
        private bool paymentAnswered;
        private string purchaseInvoice;

        public BuyNowHelper(Form formReference)
        {
            this.formReference = formReference;
        }

        public event EventHandler<ProcessingCompletedEvent> ProcessingComplete;

        public event EventHandler<ProcessingFailedEvent> ProcessingFailed;

        public string RequestedLicenseLevel { get; set; }

        public string RequestedLicenseLevelPrice { get; set; }

        public string Invoice { get; set; }

        /// <summary>
        /// Sends the purchase and hands its invoice number to Handleprocessing.
        /// </summary>
        public void Handlepayment()
        {
            int started;
            string level, price, invoice;
            lock (purchaseLock)
            {
                started = work;
                level = RequestedLicenseLevel;
                price = RequestedLicenseLevelPrice;
            }
            if (level == null)
            {
                return;
            }
            Ask(started, service => service.PurchaseLicense(level, price), out invoice);
            lock (purchaseLock)
            {
                if (started == work)
                {
                    purchaseInvoice = invoice;
                    paymentAnswered = true;
                    Monitor.PulseAll(purchaseLock);
                }
            }
        }

        /// <summary>
        /// Waits for this purchase's invoice, then processes it. A purchase that failed has
        /// already raised its event.
        /// </summary>
        public void Handleprocessing()
        {
            int started;
            lock (purchaseLock)
            {
                started = work;
                while (started == work && RequestedLicenseLevel != null && !paymentAnswered)
                {
                    Monitor.Wait(purchaseLock);
                }
                if (started != work || !paymentAnswered)
                {
                    return;
                }
                paymentAnswered = false;
                Invoice = purchaseInvoice;
            }
            HandleProcessingInvoice();
        }

        public void HandleProcessingInvoice()
        {
            int started;
            string invoice, message;
            lock (purchaseLock)
            {
                started = work;
                invoice = Invoice;
            }
            if (invoice == null)
            {
                return;
            }
            if (Ask(started, service => service.ProcessInvoice(invoice), out message))
            {
                Raise(started, delegate { ProcessingComplete?.Invoke(this, new ProcessingCompletedEvent(formReference, message)); });
            }
        }

        /// <summary>
        /// Forgets the request, so that work not yet started does nothing, and raises no event for
        /// work under way.
        /// </summary>
        public void Cancelprocessing()
        {
            lock (purchaseLock)
            {
                work++;
                RequestedLicenseLevel = null;
                Invoice = null;
                paymentAnswered = false;
                purchaseInvoice = null;
                Monitor.PulseAll(purchaseLock);
            }
        }

        /// <summary>
        /// Calls the web service; a refusal or a service that cannot be reached raises
        /// ProcessingFailed and leaves the answer null.
        /// </summary>
        private bool Ask(int started, Func<Service, string> call, out string answer)
        {
            answer = null;
            try
            {
                answer = call(new Service());
                return true;
            }
            catch (SoapException ex)
            {
                Fail(started, ex.Message, FailureInfo.AlertType.ActivationRefused);
            }
            catch (WebException ex)
            {
                Fail(started, ex.Message, FailureInfo.AlertType.CommunicationsError);
            }
            return false;
        }

        private void Fail(int started, string message, FailureInfo.AlertType alert)
        {
            Raise(started, delegate { ProcessingFailed?.Invoke(this, new ProcessingFailedEvent(formReference, new FailureInfo(message, alert))); });
        }

        /// <summary>
        /// Raises the event on the form's thread, unless Cancelprocessing came first: both run
        /// there, so no answer arrives after a cancel.
        /// </summary>
        private void Raise(int started, MethodInvoker raise)
        {
            if (started == CurrentWork())
            {
                formReference.BeginInvoke(new MethodInvoker(delegate
                {
                    if (started == CurrentWork())
                    {
                        raise();
                    }
                }));
            }
        }

        private int CurrentWork()
        {
            lock (purchaseLock)
            {
                return work;
            }
        }
    }
}

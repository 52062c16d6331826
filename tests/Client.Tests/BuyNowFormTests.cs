/*
 * Drives BuyNowForm through clicks on its named controls, against the web service address that
 * App.config names. Controls are looked up by name among visible ones. Answers from worker threads
 * arrive by BeginInvoke, so each test waits by pumping this thread's messages. The address setting
 * is process-wide, so tests that point it at a closed port restore it.
 */
namespace TALDANEX.TALDANEXClient.Tests
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using TALDANEX.TALDANEXClient.ClientForms;
    using TALDANEX.TALDANEXClient.ClientStorage;
    using TALDANEX.TALDANEXClient.TALDANEXForms;
    using TALDANEX.TALDANEXClient.UIHelper;
    using Xunit;
    using static TestSupport;

    /// <summary>
    /// The jobs of ../shared/jobs.md, through BuyNowForm as Program creates it.
    /// </summary>
    public class BuyNowFormTests : IDisposable
    {
        private readonly BuyNowForm form;

        public BuyNowFormTests()
        {
            // An earlier test may have left the shared setting on an unreachable address.
            WebServiceUrl = StandInUrl;
            // Makes the prices the form formats from the current culture match strings such as
            // "Standard ($49.50)".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            form = new BuyNowForm();
            // Showing creates the window handle the helper's BeginInvoke needs, and makes controls
            // report Visible for Find.
            form.Show();
        }

        public void Dispose()
        {
            WebServiceUrl = StandInUrl;
            form.Dispose();
        }

        /// <summary>
        /// Asserting Enabled first matters because PerformClick on a disabled button silently does
        /// nothing.
        /// </summary>
        private void Click(string button)
        {
            Button b = Field<Button>(form, button);
            Assert.True(b.Enabled, button + " is enabled");
            b.PerformClick();
        }

        private string[] LicenceLevels()
        {
            // Only visible matches count, since pages not on screen may hold controls with the
            // same name.
            return form.Controls.Find("LicenseSelection", true).Where(c => c.Visible).Select(c => c.Text).ToArray();
        }

        private void SendKey(string key)
        {
            Find<RadioButton>(form, "enterProductKeyRadio").Checked = true;
            Click("next");
            Find<TextBox>(form, "productKey").Text = key;
            Click("next");
        }

        /// <summary>
        /// This is null while no visible failure box exists yet.
        /// </summary>
        private string FailureText()
        {
            TextBox failure = Find<TextBox>(form, "failureLabel");
            return failure == null ? null : failure.Text;
        }

        [Fact]
        public void OpensOnActivationOptions()
        {
            RadioButton purchase = Find<RadioButton>(form, "purchaseProductRadio");
            Assert.Equal("Purchase a product key", purchase.Text);
            Assert.True(purchase.Checked);
            Assert.Equal("Enter a product key", Find<RadioButton>(form, "enterProductKeyRadio").Text);
            Assert.False(Find<Button>(form, "cancel").Enabled);
        }

        [Fact]
        public void WithoutTheWebServiceTheClientShowsItsMessageAndEnds()
        {
            // Nothing listens on port 1, so the constructor's fetch fails. Main then shows exactly
            // one message dialog and returns.
            WebServiceUrl = "http://127.0.0.1:1/Service.asmx";
            Assert.Single(ClosingDialogs(Program.Main));
            DataStoreAppConfigException refused = null;
            ClosingDialogs(() => refused = Assert.Throws<DataStoreAppConfigException>(() => new BuyNowForm()));
            Assert.Equal("You Cannot use this form until a valid datastore has been received from the web service.", refused.Message);
        }

        [Fact]
        public void PurchaseListsPaidLevelsAndEndsOnTheRefusal()
        {
            Click("next");
            // The first level is preselected, and its description is shown.
            Assert.Equal(new[] { "Standard ($49.50)", "Professional ($99.00)", "Site ($499.00)" }, LicenceLevels());
            Assert.Equal("One user on one machine.", form.Controls.Find("LicenseSelectionDescription", true).First(c => c.Visible).Text);
            Assert.True(((RadioButton)form.Controls.Find("LicenseSelection", true).First(c => c.Visible)).Checked);
            Click("back");
            Assert.True(Find<RadioButton>(form, "purchaseProductRadio").Visible);
            Click("next");
            // The second Next, on the level page, sends the purchase.
            Click("next");
            Assert.Equal("Waiting for payment confirmation...", Find<Label>(form, "processingLabel").Text);
            WaitFor(() => FailureText() != null);
            // The invoice number comes from the service's counter, so only its digits are matched.
            Assert.Matches(@"^There was a problem with your product activation\. Invoice \d+ has not been paid\.$", FailureText());
            Assert.Equal("Close", Find<Button>(form, "cancel").Text);
            Assert.False(Find<Button>(form, "back").Enabled);
            Assert.False(Find<Button>(form, "next").Enabled);
        }

        [Fact]
        public void BackWhileWaitingCancelsThePurchaseAndNextBuysAgain()
        {
            Click("next");
            Click("next");
            Click("back");
            // Gives the abandoned purchase time to be answered. No failure may appear from it.
            Pump(1500);
            Assert.Null(FailureText());
            Assert.Equal(3, LicenceLevels().Length);
            Click("next");
            WaitFor(() => FailureText() != null);
            Assert.Contains("has not been paid.", FailureText());
        }

        [Fact]
        public void PurchaseWithTheWebServiceUnreachableWarnsAboutItsPort()
        {
            Click("next");
            // The levels were already fetched, so only the purchase meets the closed port.
            WebServiceUrl = "http://127.0.0.1:1/Service.asmx";
            Assert.Single(ClosingDialogs(() =>
            {
                Click("next");
                WaitFor(() => FailureText() != null);
                // Leaves time for the 200 ms timer in ClosingDialogs to find and close the form's
                // warning dialog.
                Pump(1000);
            }));
            Assert.StartsWith("There was a problem with your product activation. ", FailureText());
            Assert.Equal("Close", Find<Button>(form, "cancel").Text);
        }

        [Fact]
        public void EnteredKeyIsValidatedAndItsRefusalShownOnAFreshBox()
        {
            Find<RadioButton>(form, "enterProductKeyRadio").Checked = true;
            Click("next");
            Click("back");
            Assert.True(Find<RadioButton>(form, "enterProductKeyRadio").Visible);
            Click("next");
            ErrorProvider errors = Field<ErrorProvider>(form, "errorProvider1");
            TextBox key = Find<TextBox>(form, "productKey");
            // Next starts disabled while the key box is empty.
            Assert.False(Find<Button>(form, "next").Enabled);
            key.Text = "   ";
            Click("next");
            Assert.Equal("Please enter a valid Product Key.", errors.GetError(key));
            key.Text = "ABC-123";
            Click("next");
            Assert.Equal("Waiting for product key confirmation...", Find<Label>(form, "processingLabel").Text);
            // After the refusal, the form shows the key page again.
            WaitFor(() => Find<TextBox>(form, "productKey") != null);
            TextBox fresh = Find<TextBox>(form, "productKey");
            // The refused box is replaced, and the error is set on the new one.
            Assert.NotSame(key, fresh);
            Assert.Equal("", fresh.Text);
            Assert.Equal("There was a problem with your product activation. 'ABC-123' is not a valid product key.", errors.GetError(fresh));
            Assert.False(Find<Button>(form, "next").Enabled);
            Click("back");
            Assert.True(Find<RadioButton>(form, "purchaseProductRadio").Visible);
        }

        [Fact]
        public void NextOnActivationCompleteOpensRegistrationThenCloses()
        {
            // The stand-in never confirms a key: a web service that does not answer keeps the form
            // waiting, and the test confirms it.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port. The listener accepts the connection but
            // never answers, so the request stays open.
            silent.Start();
            WebServiceUrl = "http://" + silent.LocalEndpoint + "/Service.asmx";
            SendKey("ABC-123");
            BuyNowHelper helper = Field<BuyNowHelper>(form, "buynowhelper");
            EventHandler<ProcessingCompletedEvent> complete = Field<EventHandler<ProcessingCompletedEvent>>(helper, "ProcessingComplete");
            // Raised off the UI thread as a worker would raise it. WaitFor keeps pumping so the
            // task can finish even if the handler needs the form's thread.
            Task confirmed = Task.Run(() => complete(helper, new ProcessingCompletedEvent(form, "Product key activated.")));
            WaitFor(() => confirmed.IsCompleted);
            Assert.Equal("Activation Complete", form.Text);
            Assert.Equal("Product key activated.", Find<Label>(form, "completionLabel").Text);
            Assert.Equal("Register", Find<Button>(form, "next").Text);
            bool hidden = false;
            // The seen callback runs while RegisterForm is open, which records that the main form
            // is hidden behind it.
            Assert.Equal(new[] { typeof(RegisterForm) }, ClosingDialogs(() => Click("next"), dialog => hidden = !form.Visible));
            Assert.True(hidden);
            Assert.True(form.IsDisposed);
            silent.Stop();
        }

        [Fact]
        public void CancelClosesTheDialogAndNoLateAnswerArrives()
        {
            bool late = false;
            BuyNowHelper helper = Field<BuyNowHelper>(form, "buynowhelper");
            // This subscribes beside the form, to see whether any failure event still fires after
            // the cancel.
            helper.ProcessingFailed += delegate { late = true; };
            SendKey("ABC-123");
            // Gives the key request time to start, so the cancel meets work under way.
            Thread.Sleep(30);
            Click("cancel");
            Assert.True(form.IsDisposed);
            // Long enough for the refusal to come back. Since the cancel came first, it must raise
            // nothing.
            Pump(1500);
            Assert.False(late);
        }
    }
}

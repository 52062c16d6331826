/*
 * Checks the validation rule and BuyNowHelper's purchase path on their own, without BuyNowForm.
 */
namespace TALDANEX.TALDANEXClient.Tests
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;
    using TALDANEX.TALDANEXClient.UIHelper;
    using Xunit;
    using static TestSupport;

    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void FieldIsValidOnlyWithTextOtherThanWhiteSpace()
        {
            using (Form form = new Form())
            using (ErrorProvider errors = new ErrorProvider())
            {
                TextBox box = new TextBox();
                form.Controls.Add(box);
                FormValidator.ControlValidator hasText = new FormValidator.ControlValidator(FormValidator.Hastextvalidator);
                // Empty text and text of white space alone are refused and set the message. Text
                // with surrounding spaces passes and clears it to "".
                foreach (string refused in new[] { "", " \t " })
                {
                    box.Text = refused;
                    Assert.False(FormValidator.Fieldisvalid(errors, box, "Please enter a valid Product Key.", hasText));
                    Assert.Equal("Please enter a valid Product Key.", errors.GetError(box));
                }
                box.Text = " key ";
                Assert.True(FormValidator.Fieldisvalid(errors, box, "Please enter a valid Product Key.", hasText));
                Assert.Equal("", errors.GetError(box));
            }
        }

        /// <summary>
        /// Reachable: the purchase returns an invoice, and ProcessInvoice's fault gives
        /// ActivationRefused. Unreachable: Handlepayment's WebException gives CommunicationsError,
        /// yet it still sets paymentAnswered with a null invoice. Handleprocessing then finds
        /// Invoice null and raises nothing more.
        /// </summary>
        [Theory]
        [InlineData(false, FailureInfo.AlertType.ActivationRefused)]
        [InlineData(true, FailureInfo.AlertType.CommunicationsError)]
        public void APurchaseRaisesExactlyOneEvent(bool unreachable, FailureInfo.AlertType alert)
        {
            using (Form form = new Form())
            {
                // The helper raises through BeginInvoke, which needs the form's handle.
                form.Show();
                List<FailureInfo> failures = new List<FailureInfo>();
                BuyNowHelper helper = new BuyNowHelper(form);
                helper.ProcessingFailed += (sender, e) => failures.Add(e.FailureInformation);
                helper.ProcessingComplete += (sender, e) => Assert.Fail("No order is paid.");
                helper.RequestedLicenseLevel = "Standard";
                helper.RequestedLicenseLevelPrice = "49.50";
                WebServiceUrl = unreachable ? "http://127.0.0.1:1/Service.asmx" : StandInUrl;
                try
                {
                    // The threads may start in either order. Handleprocessing waits on the lock
                    // until Handlepayment sets paymentAnswered.
                    new Thread(helper.Handlepayment).Start();
                    new Thread(helper.Handleprocessing).Start();
                    WaitFor(() => failures.Count > 0);
                    // The extra second would catch a second event.
                    Pump(1000);
                }
                finally
                {
                    WebServiceUrl = StandInUrl;
                }
                Assert.Single(failures);
                Assert.Equal(alert, failures[0].Alert);
                // Bumps the work count and wakes any waiter, so nothing from this purchase is
                // raised later.
                helper.Cancelprocessing();
            }
        }
    }
}

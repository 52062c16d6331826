/*
 * Holds what BuyNowHelper raises on the form's thread: a success message, or a failure with its
 * alert kind. Either one carries the form it concerns.
 */
namespace TALDANEX.TALDANEXClient.UIHelper
{
    using System;
    using System.Windows.Forms;

    public delegate void MarshallThisFuncString(string message);

    public delegate void MarshallThisFuncFailureInfo(FailureInfo failureInfo);

    public class ProcessingCompletedEvent : EventArgs
    {
        public ProcessingCompletedEvent(Form formReference, string message)
        {
            FormReference = formReference;
            Message = message;
        }

        public Form FormReference { get; private set; }

        public string Message { get; private set; }
    }

    public class ProcessingFailedEvent : EventArgs
    {
        public ProcessingFailedEvent(Form formReference, FailureInfo failureInformation)
        {
            FormReference = formReference;
            // Copied once at construction. FailureInfo.Message has a public setter, so a later
            // change to it does not reach this event's Message.
            Message = failureInformation.Message;
            FailureInformation = failureInformation;
        }

        public Form FormReference { get; private set; }

        public string Message { get; private set; }

        public FailureInfo FailureInformation { get; private set; }
    }

    public class FailureInfo
    {
        /// <summary>
        /// BuyNowHelper.Ask picks ActivationRefused for a SoapException and CommunicationsError for
        /// a WebException.
        /// </summary>
        public enum AlertType { ActivationRefused, CommunicationsError }

        public FailureInfo(string message, AlertType alert)
        {
            Message = message;
            Alert = alert;
        }

        public string Message { get; set; }

        public AlertType Alert { get; private set; }
    }
}

namespace TALDANEX.TALDANEXClient.UIHelper
{
    using System.Windows.Forms;

    public static class FormValidator
    {
        public delegate bool ControlValidator(Control control);

        /// <summary>
        /// True when the control holds text other than white space.
        /// </summary>
        public static bool Hastextvalidator(Control control)
        {
            return !string.IsNullOrWhiteSpace(control.Text);
        }

        /// <summary>
        /// Sets the message on the control when the validator refuses it and clears it when it
        /// passes.
        /// </summary>
        public static bool Fieldisvalid(ErrorProvider errorProvider, Control control, string message, ControlValidator validator)
        {
            bool valid = validator(control);
            errorProvider.SetError(control, valid ? string.Empty : message);
            return valid;
        }
    }
}

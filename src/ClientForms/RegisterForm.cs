namespace TALDANEX.TALDANEXClient.ClientForms
{
    using System.Windows.Forms;

    /// <summary>
    /// The registration dialog opened once a product key is activated.
    /// </summary>
    public class RegisterForm : Form
    {
        public RegisterForm()
        {
            Button close = new Button();
            close.Text = "Close";
            close.DialogResult = DialogResult.Cancel;
            close.Location = new System.Drawing.Point(100, 110);
            Controls.Add(close);
            CancelButton = close;
            Text = "Register";
        }
    }
}

/*
 * A wizard-style dialog that lets the user either buy a product key or enter an existing one, then
 * opens a registration form. The single formstate field decides what next_Click and back_Click do.
 * Each SetForm method hides the middle panel's current controls, adds new ones, sets the
 * Back/Cancel/Next buttons and records the new state. Purchases and key checks run on threads
 * started here through BuyNowHelper, whose completion and failure events are marshalled back to
 * the UI thread with Invoke before the screen is rebuilt. Closing the form calls the helper's
 * Cancelprocessing.
 */
namespace TALDANEX.TALDANEXClient.TALDANEXForms
{
	using System;
	using System.Drawing;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Forms;
	using Client.TaldanexWebService;
	using TALDANEX.TALDANEXClient.ClientStorage;
    using TALDANEX.TALDANEXClient.UIHelper;
    using ClientForms;

	public class BuyNowForm : System.Windows.Forms.Form
	{
		#region Window Designer code

		private System.ComponentModel.IContainer components;        

		#endregion

		#region Form Components
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Panel middlePanel;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.RadioButton enterProductKeyRadio;
		private System.Windows.Forms.RadioButton purchaseProductRadio;
		private System.Windows.Forms.Button back;
		private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.ErrorProvider errorProvider1; 
        private System.Windows.Forms.Button next;
		#endregion 

        #region Private Enumerations
        /// <summary>
        /// Steps of the wizard. next_Click and back_Click switch on this value; any state without a
        /// case there does nothing on Next and closes the form on Back.
        /// </summary>
        private enum Formstate { Initial,
                                Buynowprocessing,
                                Buynowprocessingcomplete,
                                BuyNowError,
                                ActivateNow,
                                ActivateNowProcessing,
                                ActivateNowProcessingComplete,
                                ActivateNowError,
                                Registrationprocessing,
                                Registrationprocessingcomplete,
                                SelectLicensing,
                                Error
        };
        #endregion

        #region Private Variables
        private BuyNowHelper buynowhelper;
        private Formstate formstate;
        private Graphics grfx;
        private DataStore dataStore;
        /// <summary>
        /// Set from the radio choice when Next is pressed in the Initial state; next_Click in
        /// SelectLicensing starts a purchase only when this is true.
        /// </summary>
        private bool purchaseProductKey = false;
        private bool enterProductKey = false;
        #endregion
        #region Constructors and Destructors
        public BuyNowForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The DataStore supplies PaymentSettings for the check below and the license levels
            // listed by SetFormSelectLicensingLevel.
            dataStore = new DataStore(this);
            buynowhelper = new BuyNowHelper(this);
            // The helper's work runs on threads started by this form, so both handlers hop back to
            // the UI thread through Invoke before touching controls.
            buynowhelper.ProcessingComplete += new EventHandler<ProcessingCompletedEvent>(ProccessingComplete);
            buynowhelper.ProcessingFailed += new EventHandler<ProcessingFailedEvent>(ProccessingFailed);
            this.Closing += new System.ComponentModel.CancelEventHandler(BuyNowForm_Closing);
            formstate = Formstate.Initial;
            // With no payment settings the user is told, Close is called, and the exception then
            // propagates out of the constructor, so the caller never receives a form instance.
            if (dataStore.PaymentSettings == null)
            {
                string s = "You Cannot use this form until a valid datastore has been received from the web service.";
                MessageBox.Show(s);
                this.Close();
                throw new DataStoreAppConfigException(s);
            }
        }
        #endregion
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.topPanel = new System.Windows.Forms.Panel();
            this.middlePanel = new System.Windows.Forms.Panel();
            this.enterProductKeyRadio = new System.Windows.Forms.RadioButton();
            this.purchaseProductRadio = new System.Windows.Forms.RadioButton();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.back = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.next = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.middlePanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.Transparent;
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(569, 51);
            this.topPanel.TabIndex = 0;
            // 
            // middlePanel
            // 
            this.middlePanel.BackColor = System.Drawing.Color.Transparent;
            this.middlePanel.Controls.Add(this.enterProductKeyRadio);
            this.middlePanel.Controls.Add(this.purchaseProductRadio);
            this.middlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.middlePanel.Location = new System.Drawing.Point(0, 51);
            this.middlePanel.Name = "middlePanel";
            this.middlePanel.Size = new System.Drawing.Size(569, 363);
            this.middlePanel.TabIndex = 1;
            // 
            // enterProductKeyRadio
            // 
            this.enterProductKeyRadio.AutoSize = true;
            this.enterProductKeyRadio.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.enterProductKeyRadio.Location = new System.Drawing.Point(170, 150);
            this.enterProductKeyRadio.Name = "enterProductKeyRadio";
            this.enterProductKeyRadio.Size = new System.Drawing.Size(169, 22);
            this.enterProductKeyRadio.TabIndex = 6;
            this.enterProductKeyRadio.TabStop = false;
            this.enterProductKeyRadio.Text = "Enter a product key";
            // 
            // purchaseProductRadio
            // 
            this.purchaseProductRadio.AutoSize = true;
            this.purchaseProductRadio.Checked = true;
            this.purchaseProductRadio.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.purchaseProductRadio.Location = new System.Drawing.Point(170, 105);
            this.purchaseProductRadio.Name = "purchaseProductRadio";
            this.purchaseProductRadio.Size = new System.Drawing.Size(200, 22);
            this.purchaseProductRadio.TabIndex = 5;
            this.purchaseProductRadio.Text = "Purchase a product key";
            // 
            // bottomPanel
            // 
            this.bottomPanel.BackColor = System.Drawing.Color.Transparent;
            this.bottomPanel.Controls.Add(this.back);
            this.bottomPanel.Controls.Add(this.cancel);
            this.bottomPanel.Controls.Add(this.next);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 365);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(569, 49);
            this.bottomPanel.TabIndex = 2;
            // 
            // back
            // 
            this.back.Enabled = false;
            this.back.Location = new System.Drawing.Point(392, 11);
            this.back.Name = "back";
            this.back.Size = new System.Drawing.Size(75, 23);
            this.back.TabIndex = 3;
            this.back.Text = "< Back";
            this.back.Click += new System.EventHandler(this.back_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Enabled = false;
            this.cancel.Location = new System.Drawing.Point(280, 11);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "Cancel";
            this.cancel.Click += new System.EventHandler(this.cancel_Click_1);
            // 
            // next
            // 
            this.next.Location = new System.Drawing.Point(479, 11);
            this.next.Name = "next";
            this.next.Size = new System.Drawing.Size(75, 23);
            this.next.TabIndex = 1;
            this.next.Text = "Next >";
            this.next.Click += new System.EventHandler(this.next_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // BuyNowForm
            // 
            this.AcceptButton = this.next;
            this.BackColor = System.Drawing.Color.Silver;
            this.BackgroundImage = Resource.activation_options;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(569, 414);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.middlePanel);
            this.Controls.Add(this.topPanel);
            this.Name = "BuyNowForm";
            this.ShowInTaskbar = false;
            this.Text = "BuyNowForm";
            this.middlePanel.ResumeLayout(false);
            this.middlePanel.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
		

        /// <summary>
        /// Invoke blocks the raising thread until SetFormBuyNowProcessingComplete has run on the
        /// thread that owns e.FormReference. Both the purchase and the key-entry paths end here,
        /// and both land in the Buynowprocessingcomplete state.
        /// </summary>
        private void ProccessingComplete(object sender, ProcessingCompletedEvent e)
        {
            e.FormReference.Invoke(
                new MarshallThisFuncString(SetFormBuyNowProcessingComplete),
                new object[] { e.Message }
                );
        }

        /// <summary>
        /// Same marshalling as on success; SetFormBuyNowProcessingFailed chooses the purchase or
        /// key-entry error screen from the formstate at the time it runs.
        /// </summary>
        private void ProccessingFailed(object sender, ProcessingFailedEvent e)
        {
            Debug.WriteLine("Processing Failed Buy Now Form: " + e.Message);
            e.FormReference.Invoke(
                new MarshallThisFuncFailureInfo(SetFormBuyNowProcessingFailed),
                new object[] { e.FailureInformation }
                );
        }

        private void cancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on every close path, including Cancel, the default branch of back_Click and
        /// DisplayRegistrationForm, so helper processing is asked to stop whenever the form goes
        /// away.
        /// </summary>
        private void BuyNowForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            buynowhelper.Cancelprocessing();
        }

        private void next_Click(object sender, EventArgs e)
        {
            // Passed to FormValidator.Fieldisvalid so the product key box is checked for text and,
            // if empty, flagged through errorProvider1.
            FormValidator.ControlValidator textValidator = new FormValidator.ControlValidator(FormValidator.Hastextvalidator);
            switch (formstate)
            {
                case Formstate.Initial:
                    // Both radios share middlePanel, and purchaseProductRadio starts checked, so
                    // normally exactly one of these two branches runs.
                    if (purchaseProductRadio.Checked)
                    {
                        purchaseProductKey = true;
                        enterProductKey = false;
                        SetFormSelectLicensingLevel();
                    }
                    if (enterProductKeyRadio.Checked)
                    {
                        purchaseProductKey = false;
                        enterProductKey = true;
                        SetFormActivateNow();
                    }
                    break;
                // Only the purchase path leads to this state; the flag check keeps Next from
                // starting a purchase otherwise.
                case Formstate.SelectLicensing:
                    if (purchaseProductKey)
                    {
                        SetFormBuyNowProcessing();
                    }
                    break;
                case Formstate.ActivateNow:
                    // Find with searchAllChildren false looks only at middlePanel's direct
                    // children, and [0] relies on SetFormActivateNow having added a box named
                    // "productKey".
                    if (FormValidator.Fieldisvalid(this.errorProvider1,
                            this.middlePanel.Controls.Find("productKey", false)[0],
                            "Please enter a valid Product Key.",
                            textValidator))
                    {
                        SetFormActivateNowProcessing();                        
                    }
                    break;
                // After a failed check SetFormActivateNow has rebuilt the key box, so the same
                // validation runs before retrying.
                case Formstate.ActivateNowError:
                    if (FormValidator.Fieldisvalid(this.errorProvider1,
                            this.middlePanel.Controls.Find("productKey", false)[0],
                            "Please enter a valid Product Key.",
                            textValidator))
                    {
                        SetFormActivateNowProcessing();
                    }
                    break;
                // Both success screens continue to registration; the in-panel "Register" button
                // added by SetFormBuyNowProcessingComplete also routes here through next_Click.
                case Formstate.ActivateNowProcessingComplete:
                    DisplayRegistrationForm();
                    break;
                case Formstate.Buynowprocessingcomplete:
                    DisplayRegistrationForm();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Back walks one step toward the start; from the purchase screen it first rebuilds license
        /// selection and then cancels the helper's work.
        /// </summary>
        private void back_Click(object sender, EventArgs e)
        {
            switch (formstate)
            {
                case Formstate.SelectLicensing:
                    SetFormInitial();
                    break;
                case Formstate.Buynowprocessing:
                    SetFormSelectLicensingLevel();
                    buynowhelper.Cancelprocessing();
                    break;
                case Formstate.ActivateNow:
                    SetFormInitial();
                    break;
                case Formstate.ActivateNowError:
                    SetFormInitial();
                    break;
                // Covers every other state, including the completion and purchase-error screens,
                // where Back simply closes the form.
                default:
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Keeps Next disabled while the key box is empty; next_Click still validates the field
        /// before submitting.
        /// </summary>
        private void productKey_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Text.Length > 0)
            {
                next.Enabled = true;
            }
            else
            {
                next.Enabled = false;
            }
        }

        /// <summary>
        /// Close raises the Closing event, so BuyNowForm_Closing cancels any helper processing.
        /// </summary>
        private void cancel_Click_1(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The two original radios were only hidden by earlier steps, so making them visible again
        /// restores the first screen; controls added later stay in the panel, hidden.
        /// </summary>
        private void SetFormInitial()
        {
            HideMiddlePanelControls();
            this.purchaseProductRadio.Visible = true;
            this.enterProductKeyRadio.Visible = true;
            back.Enabled = false;
            cancel.Enabled = false;
            next.Enabled = true;
            this.BackgroundImage = Resource.activation_options;
            formstate = Formstate.Initial;
            Text = "Activation Options";
        }

        /// <summary>
        /// Adds a radio and a read-only description box for each non-trial level, stacked 70 px
        /// apart. For example, the third such level gets offset 140, putting its radio at y=245 and
        /// its description at y=270. Controls from a previous visit to this step are hidden, not
        /// removed, so each visit adds a fresh set.
        /// </summary>
        private void SetFormSelectLicensingLevel()
        {
            int offset = 0;            
            bool first = true;
            HideMiddlePanelControls();
            Text = "Select a License Level";
            this.BackgroundImage = Resource.select_license;
            foreach (LicenseLevelsPrice llp in dataStore.AvailableLicenseLevels)
            {
                if (!llp.IsTrialLicensekey)
                {
                    RadioButton rb = new RadioButton();
                    TextBox tb = new TextBox();
                    // {0:c} formats the price as currency in the current culture, appended in
                    // parentheses after the level name.
                    rb.Text = llp.LicenseLevel + " (" + String.Format("{0:c}", llp.LicenseLevelPrice) + ")";
                    rb.Name = "LicenseSelection";
                    // The tag carries the level and price object so SetFormBuyNowProcessing can
                    // read the selection back without parsing the radio's text.
                    rb.Tag = llp;
                    rb.AutoSize = true;
                    tb.AutoSize = true;
                    tb.Name = "LicenseSelectionDescription";
                    tb.Text = llp.Description;
                    tb.Multiline = true;
                    tb.ReadOnly = true;
                    tb.BorderStyle = BorderStyle.None;
                    tb.BackColor = Color.White;
                    // The first listed level is preselected, so Next always has a choice to
                    // submit.
                    if (first)
                    {
                        rb.Checked = true;
                    }
                    rb.Size = new Size(200, 22);
                    rb.Font = new Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    rb.Location = new Point(170, 105 + offset);
                    middlePanel.Controls.Add(rb);
                    tb.Size = new Size(350, 45);
                    tb.Font = new Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    tb.Location = new Point(170, 130 + offset);
                    middlePanel.Controls.Add(tb);
                    offset += 70;
                    first = false;
                }
            }
            back.Enabled = true;
            next.Enabled = true;
            formstate = Formstate.SelectLicensing;
        }

        private void SetFormBuyNowProcessing()
        {
            // Scans all panel controls named "LicenseSelection" and copies the level and price of
            // each checked one into the helper before any worker thread starts.
            foreach (Control c in middlePanel.Controls)
            {
                if (c.Name == "LicenseSelection")
                {
                    RadioButton r = (RadioButton)c;
                    if (r.Checked)
                    {
                        LicenseLevelsPrice llp = (LicenseLevelsPrice)r.Tag;
                        buynowhelper.RequestedLicenseLevel = llp.LicenseLevel;
                        buynowhelper.RequestedLicenseLevelPrice = llp.LicenseLevelPrice.ToString();
                    }
                }
            }
            // Payment and processing run on two separate threads concurrently with the UI rebuild
            // below; their outcome comes back only through the helper's ProcessingComplete and
            // ProcessingFailed events.
            Thread t = new Thread(new ThreadStart(buynowhelper.Handlepayment));
            t.Start();
            Thread t2 = new Thread(new ThreadStart(buynowhelper.Handleprocessing));
            t2.Start();
            HideMiddlePanelControls();
            this.Text = "Purchase a Product Key";
            this.BackgroundImage = Resource.purchase_key;
            PictureBox pb = new PictureBox();
            pb.Anchor = AnchorStyles.None;
            pb.Image = Resource.globeGIFanime;
            pb.Location = new Point(170, 60);
            pb.Name = "webAnimationIcon";
            pb.Size = new System.Drawing.Size(324, 72);
            pb.TabIndex = 3;
            pb.TabStop = false;
            middlePanel.Controls.Add(pb);
            Label processingLabel = new Label();
            processingLabel.Anchor = AnchorStyles.None;
            processingLabel.Location = new Point(170, 150);
            processingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            processingLabel.Name = "processingLabel";
            processingLabel.AutoSize = true;
            processingLabel.Text = "Waiting for payment confirmation...";
            processingLabel.Size = new Size(150, 75);
            processingLabel.Visible = true;
            middlePanel.Controls.Add(processingLabel);
            // Centering must come after the label is added to the panel, because CenterLabel uses
            // label.Parent.Width.
            CenterLabel(processingLabel);
            // Back stays enabled so the user can abandon the purchase, which back_Click turns into
            // Cancelprocessing.
            back.Enabled = true;
            cancel.Enabled = true;
            next.Enabled = false;
            formstate = Formstate.Buynowprocessing;
        }

        private void SetFormActivateNowProcessing()
        {
            string invoice = null;                        
            HideMiddlePanelControls();
            Text = "Enter a Product Key";
            this.BackgroundImage = Resource.enter_key;
            // The key box was just hidden, not removed, so it is still found here and its Text is
            // unchanged.
            foreach (Control c in middlePanel.Controls)
            {
                if (c.Name == "productKey")
                {
                    invoice = c.Text;
                }
            }
            PictureBox pb = new PictureBox();
            pb.Anchor = AnchorStyles.None;
            pb.Image = Resource.globeGIFanime;
            pb.Location = new Point(170, 60);
            pb.Name = "webAnimationIcon";
            pb.Size = new System.Drawing.Size(324, 72);
            pb.TabIndex = 3;
            pb.TabStop = false;
            middlePanel.Controls.Add(pb);
            Label processingLabel = new Label();
            processingLabel.Anchor = AnchorStyles.None;
            processingLabel.Location = new Point(170, 150);
            processingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            processingLabel.Name = "processingLabel";
            processingLabel.AutoSize = true;
            processingLabel.Text = "Waiting for product key confirmation...";
            processingLabel.Size = new Size(150, 75);
            processingLabel.Visible = true;
            middlePanel.Controls.Add(processingLabel);
            CenterLabel(processingLabel);
            // The key is handed to the helper before its thread starts.
            buynowhelper.Invoice = invoice;
            Thread t = new Thread(new ThreadStart(buynowhelper.HandleProcessingInvoice));
            t.Start();
            // During the key check only Cancel is usable; Back returns when the failure handler
            // rebuilds the entry screen.
            next.Enabled = false;
            back.Enabled = false;
            cancel.Enabled = true;
            formstate = Formstate.ActivateNowProcessing;
        }

        /// <summary>
        /// Used both from the first screen and after a failed check. Any old key box is removed
        /// first so that Find("productKey")[0] in next_Click and in the failure handler reach this
        /// new, empty box.
        /// </summary>
        private void SetFormActivateNow()
        {
            HideMiddlePanelControls();
            Text = "Enter a Product Key";
            this.BackgroundImage = Resource.enter_key;
            Label processingLabel = new Label();
            processingLabel.Anchor = AnchorStyles.None;
            processingLabel.Location = new Point(170, 105);
            processingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            processingLabel.Name = "processingLabel";
            processingLabel.AutoSize = true;
            processingLabel.Text = "Please enter your product key below:";
            processingLabel.Size = new Size(150, 20);
            processingLabel.Visible = true;
            middlePanel.Controls.Add(processingLabel);
            if (middlePanel.Controls.IndexOfKey("productKey") >= 0)
            {
                middlePanel.Controls.RemoveByKey("productKey");
            }
            TextBox productKeyTextBox = new TextBox();
            productKeyTextBox.Anchor = AnchorStyles.None;
            productKeyTextBox.Location = new Point(170, 130);
            productKeyTextBox.Name = "productKey";
            productKeyTextBox.Size = new Size(240, 45);
            productKeyTextBox.Visible = true;
            productKeyTextBox.MaxLength = 50;
            middlePanel.Controls.Add(productKeyTextBox);
            // The new box starts empty and Next is disabled below, so typing is what enables Next
            // again.
            productKeyTextBox.TextChanged += new EventHandler(productKey_TextChanged);
            back.Enabled = true;
            cancel.Enabled = true;
            next.Enabled = false;
            formstate = Formstate.ActivateNow;
        }

        /// <summary>
        /// Hides this form, shows RegisterForm modally with this form's owner as its owner, and
        /// closes this form once the registration dialog returns.
        /// </summary>
        private void DisplayRegistrationForm()
        {
            RegisterForm registerForm = new RegisterForm();
            this.Visible = false;
            registerForm.ShowDialog(this.Owner);
            this.Close();
        }

        /// <summary>
        /// Branches on the state current when the failure arrives. The purchase branch switches to
        /// BuyNowError, so the key-entry branch cannot also run; in any other state only the shared
        /// tail below applies.
        /// </summary>
        private void SetFormBuyNowProcessingFailed(FailureInfo failureInfo)
        {
            HideMiddlePanelControls();
            if (formstate == Formstate.Buynowprocessing)
            {
                TextBox tb = new TextBox();
                tb.Anchor = AnchorStyles.None;
                tb.Location = new Point(170, 105);
                tb.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                tb.Name = "failureLabel";
                tb.ReadOnly = true;
                tb.Multiline = true;
                tb.BackColor = Color.White;
                tb.BorderStyle = BorderStyle.None;
                tb.AutoSize = true;
                tb.TabStop = false;
                tb.Text = "There was a problem with your product activation. " + failureInfo.Message;
                // Measures the message wrapped at 300 px to size the box height; for a measured
                // height of 39.2 the box becomes 300 by 89.
                grfx = this.CreateGraphics();
                SizeF textSize = grfx.MeasureString(tb.Text, tb.Font, 300);
                grfx.Dispose();
                tb.Size = new Size(300, (int)textSize.Height + 50);
                tb.Visible = true;
                middlePanel.Controls.Add(tb);
                cancel.Text = "Close";
                back.Enabled = false;
                cancel.Focus();
                formstate = Formstate.BuyNowError;
                // A communications failure also pops a message box about the web service's port
                // configuration.
                if (failureInfo.Alert == FailureInfo.AlertType.CommunicationsError)
                {
                    MessageBox.Show("If the web service cannot be reached please verify that the ASP .NET development port matches the port configured " +
                        "in the application web reference and update as necessary.  The application will need to be restarted after the configuration change.");
                }
            }
            if (formstate == Formstate.ActivateNowProcessing)
            {
                SetFormActivateNow();
                // The prefix is written back into the FailureInfo object, and the full text is
                // shown as the error icon tooltip on the rebuilt key box.
                failureInfo.Message = "There was a problem with your product activation. " + failureInfo.Message;
                errorProvider1.SetError(this.middlePanel.Controls.Find("productKey", false)[0], failureInfo.Message);
                back.Enabled = true;
                formstate = Formstate.ActivateNowError;
            }
            // Shared tail for every state: the unsuccessful-activation background and title, Next
            // disabled and Cancel enabled.
            BackgroundImage = Resource.activation_unsuccessful;
            Text = "Activation Unsuccesful";
            next.Enabled = false;
            cancel.Enabled = true;
        }

        /// <summary>
        /// Success screen for both flows. The added "Register" button lives in middlePanel, not in
        /// the form's next field, and calls next_Click, which moves on to registration in the
        /// Buynowprocessingcomplete state.
        /// </summary>
        private void SetFormBuyNowProcessingComplete(string message)
        {
            HideMiddlePanelControls();
            Text = "Activation Complete";
            this.BackgroundImage = Resource.activation_complete;
            Label l = new Label();
            l.Anchor = AnchorStyles.None;
            l.Location = new Point(170, 105);
            l.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            l.Name = "completionLabel";
            l.AutoSize = true;
            l.Text = message;
            l.Size = new System.Drawing.Size(150, 100);
            l.Visible = true;
            middlePanel.Controls.Add(l);
            CenterLabel(l);          
            Button nextButton = new Button();            
            nextButton.Location = new System.Drawing.Point(170, 140);
            nextButton.Name = "next";
            nextButton.Size = new System.Drawing.Size(120, 23);
            nextButton.TabIndex = 1;
            nextButton.Text = "Register";
            nextButton.Click += new EventHandler(next_Click);
            middlePanel.Controls.Add(nextButton);
            cancel.Enabled = true;
            cancel.Text = "Close";
            back.Enabled = false;
            next.Enabled = true;
            formstate = Formstate.Buynowprocessingcomplete;
        }

        /// <summary>
        /// Centers the label horizontally in its parent using the measured text width and keeps its
        /// Y. For example, a parent 569 px wide and text 229 px wide give X=(569-229)/2=170. The
        /// label must already have a parent.
        /// </summary>
        private void CenterLabel(Label label)
        {
            Graphics graphics = CreateGraphics();
            SizeF textSize = graphics.MeasureString(label.Text, label.Font);
            graphics.Dispose();
            label.Location = new System.Drawing.Point((label.Parent.Width - Convert.ToInt32(textSize.Width))/2, label.Location.Y);
        }

        /// <summary>
        /// Hides rather than removes or disposes, so controls build up across steps and name
        /// lookups like Find or the scans for "productKey" and "LicenseSelection" still see the
        /// hidden ones.
        /// </summary>
        private void HideMiddlePanelControls()
        {
            foreach (Control c in middlePanel.Controls)
            {
                c.Visible = false;
            }
        }
    }
}

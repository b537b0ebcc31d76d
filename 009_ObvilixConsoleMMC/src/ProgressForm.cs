/*
 * Runs a caller-supplied delegate on a BackgroundWorker behind a small dialog that shows a label,
 * a progress bar and OK/Cancel buttons. The caller assigns LongThread and, if needed, Completed
 * and Timed after construction. When the form loads, Start snapshots them under localLock,
 * attaches them to the worker and starts it along with two timers. One timer fires once when the
 * timeout expires, and the other raises OnProgressUpdate every 200 ms. Closing the form stops both
 * timers, detaches the worker handlers and clears the delegates, so late callbacks stop reaching
 * the caller.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using System.ServiceModel;
using System.Net.NetworkInformation;
using Obvilix.Console.Common;
using System.Management;
using System.ComponentModel;

namespace Obvilix.Console.MMC
{
    public class ProgressForm : CoreForm
    {
        /// <summary>
        /// Guards the three delegate properties and the worker's event subscriptions, which Start,
        /// FormClosing and the two Cancel*Processing methods read and change.
        /// </summary>
        private readonly Object localLock = new Object();
        private Tracing m_tracer = new Tracing("CoreConsole", "ConsoleUI");

        public delegate void RunLongThread(Object senderObj, DoWorkEventArgs workArg);
        public delegate void RunWhenTimeout(object sender, EventArgs e);
        public delegate void RunWhenCompleted(Object sender, RunWorkerCompletedEventArgs e);


        DoWorkEventHandler doWorkHandler = null;
        RunWorkerCompletedEventHandler completedWorkHandler = null;
        BackgroundWorker worker = null;
        /// <summary>
        /// When false, the Cancel button is never shown, whatever SetButtons is asked to do, and
        /// InitWorker makes the worker refuse cancellation.
        /// </summary>
        readonly bool cancelBtnAllowed;
        object m_ThreadParam = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelProgressBar;
        private System.Windows.Forms.Timer timerForWorker;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox textBoxMessage;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Timer timerUpdate;


        private ProgressForm()
        {
        }

        /// <summary>
        /// A non-null threadParam reaches the work delegate as DoWorkEventArgs.Argument; with null,
        /// RunWorkerAsync is called with no argument.
        /// </summary>
        public ProgressForm(string title, string threadDescr, int timeoutSeconds, bool canBeCancelled, object threadParam) : 
            this(title, threadDescr, timeoutSeconds, canBeCancelled)
        {
            m_ThreadParam = threadParam;

        }

        public ProgressForm(string title, string threadDescr, int timeoutSeconds, bool canBeCancelled)
        {
            InitializeComponent();
            this.Text = title;
            this.labelProgressBar.Text = threadDescr;
            // Seconds become timer milliseconds, for example 30 gives 30000; the WinForms Timer
            // rejects an interval below 1, so timeoutSeconds must be at least 1.
            this.timerForWorker.Interval = timeoutSeconds * 1000;
            this.textBoxMessage.Visible = false;
            cancelBtnAllowed = canBeCancelled;

            // The caller assigns these after construction and before the form is shown, because
            // Start reads them only once, from the Load handler.
            Timed = null;
            Completed = null;
            LongThread = null;

            InitWorker(canBeCancelled);
        }

        public RunWhenTimeout Timed { get; set; }

        public RunWhenCompleted Completed { private get; set; }

        public RunLongThread LongThread { private get; set; }


        /// <summary>
        /// Returns true when there is no worker, so a work delegate polling this flag stops rather
        /// than running unsupervised.
        /// </summary>
        public bool CancelRequested
        {
            get
            {
                if (worker == null) return true;
                else return worker.CancellationPending;
            }
        }

        /// <summary>
        /// Does nothing visible unless LongThread is set; without it the worker and both timers
        /// never start, and Load leaves only OK showing.
        /// </summary>
        private void Start()
        {
            RunWhenCompleted tmpC = null;
            lock (localLock)
            {
                tmpC = Completed;
            }
            if (tmpC != null)
            {
                // The wrapper runs before the caller's callback, so the dialog already shows a
                // full bar and only the OK button when Completed is invoked.
                completedWorkHandler = (sender, e) =>
                {
                    timerForWorker.Stop();
                    FinishProgressBar();
                    SetButtons(true, false);
                    tmpC(sender, e);
                };
                lock (localLock)
                {
                    worker.RunWorkerCompleted += completedWorkHandler;
                }
            }

            RunLongThread rlt = null;
            lock (localLock)
            {
                rlt = LongThread;
            }
            if (rlt != null)
            {
                doWorkHandler = new DoWorkEventHandler(rlt);
                lock (localLock)
                {
                    worker.DoWork += doWorkHandler;
                }

                // While work runs, OK is hidden and Cancel is shown (if allowed); the completion
                // wrapper reverses this.
                SetButtons(false, true);
                timerForWorker.Start();
                timerUpdate.Start();

                if (m_ThreadParam != null)
                {
                    worker.RunWorkerAsync(m_ThreadParam);
                }
                else
                {
                    // Thread parameter is not given.
                    worker.RunWorkerAsync();
                }
            }
        }

        public bool IsWorking
        {
            get
            {
                if (worker == null) return false;
                else return worker.IsBusy;
            }
        }

        private void InitWorker(bool canCancell)
        {
            this.worker = new BackgroundWorker();
            this.worker.WorkerSupportsCancellation = canCancell;
        }


        private delegate void SetButtonsDelegate(bool visibleOK, bool visibleCancel);
        /// <summary>
        /// Marshals to the UI thread with a blocking Invoke, so a worker calling this waits until
        /// the buttons have changed.
        /// </summary>
        public void SetButtons(bool visibleOK, bool visibleCancel)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new SetButtonsDelegate(SetButtons), new object[] { visibleOK, visibleCancel });
                    return;
                }
                this.btnOK.Visible = visibleOK;
                this.btnCancel.Visible = cancelBtnAllowed ? visibleCancel : false;
            }
            catch (Exception exc)
            {
                m_tracer.Error("Got Exception in ProgressForm.SetButtons()", exc);
                throw exc;
            }
        }

        private delegate void SetProgressLabelDelegate(string message);
        /// <summary>
        /// Uses BeginInvoke, so a worker thread queues the label change and continues without
        /// waiting.
        /// </summary>
        public void SetProgressLabel(string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetProgressLabelDelegate(SetProgressLabel), new object[] { message });
                return;
            }
            this.labelProgressBar.Text = message;
        }

        //// Show message text box.
        private delegate void ShowMessageDelegate(string message);
        /// <summary>
        /// Reveals the read-only text box and grows the form to 200 pixels high; the first control
        /// in the flow panel is btnOK, which was added first, so OK takes focus.
        /// </summary>
        public void ShowMessage(string message)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new ShowMessageDelegate(ShowMessage), new object[] { message });
                    return;
                }
                this.textBoxMessage.Visible = true;
                this.textBoxMessage.Text = message;

                //// Size form accordingly.
                SetFormSize();

                //// Select OK button.
                if (this.flowLayoutPanel.Controls.Count > 0) ((Button)this.flowLayoutPanel.Controls[0]).Focus();
            }
            catch (Exception exc)
            {
                m_tracer.Error("Got Exception in ProgressForm.SetButtons().", exc);
                throw exc;
            }
        }


        /// <summary>
        /// Sets the progress bar based on a percent complete.
        /// </summary>
        /// <param name="percentComplete">Value from 0 to 1.</param>
        private delegate void SetProgressBarDelegate(Double percentComplete);
        /// <summary>
        /// Scales 0..1 onto 0..10000 and leaves marquee mode; for example 0.4567 gives 4567, and
        /// 1.3 gives 13000, which is capped at 10000.
        /// </summary>
        public void SetProgressBar(Double percentComplete)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new SetProgressBarDelegate(this.SetProgressBar), new object[] { percentComplete });
                return;
            }
            int progressBarValue = (int)(percentComplete * 10000);

            if (progressBarValue > 10000)
            {
                progressBarValue = 10000;
            }

            this.progressBar.Style = ProgressBarStyle.Continuous;
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 10000;
            this.progressBar.Value = progressBarValue;
        }


        private delegate void FinishProgressBarDelegate();
        /// <summary>
        /// A range of 1..2 with Value 2 draws a completely filled continuous bar, whatever state
        /// the bar was in before.
        /// </summary>
        private void FinishProgressBar()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    Invoke(new FinishProgressBarDelegate(FinishProgressBar));
                    return;
                }
                this.progressBar.Style = ProgressBarStyle.Continuous;
                this.progressBar.Minimum = 1;
                this.progressBar.Maximum = 2;
                this.progressBar.Step = 1;
                this.progressBar.Value = 2;
                this.progressBar.Invalidate();
            }
            catch (Exception exc)
            {
                m_tracer.Error("Got Exception in ProgressForm.SetButtons().", exc);
                throw exc;
            }
        }

        /// <summary>
        /// Fires after the timeout: fills the bar, calls Timed, then stops the timer so it acts
        /// only once; the worker itself keeps running.
        /// </summary>
        private void timerForWorker_Tick(object sender, EventArgs e)
        {
            FinishProgressBar();

            RunWhenTimeout rwt = null;
            lock (localLock)
            {
                rwt = Timed;
            }
            if (rwt != null) rwt(sender, e);
            timerForWorker.Stop();
        }

        /// <summary>
        /// Start runs only after the form has been sized and the buttons set, so its
        /// SetButtons(false, true) overrides the OK-only state set here.
        /// </summary>
        private void ProgressForm_Load(object sender, EventArgs e)
        {
            this.textBoxMessage.Visible = false;
            this.textBoxMessage.Text = String.Empty;
            SetFormSize();

            SetButtons(true, false);

            Start();
        }

        /// <summary>
        /// Height is 130 without the message box and 200 with it; the width stays at 330.
        /// </summary>
        private void SetFormSize()
        {
            //// Make form small when no message box is displayed.
            if (textBoxMessage.Visible) this.Size = new System.Drawing.Size(330, 200);
            else this.Size = new System.Drawing.Size(330, 130);
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending, so the work delegate must check
        /// CancelRequested and stop by itself. The Cancel button that leads here is visible only
        /// when the worker supports cancellation.
        /// </summary>
        private void RequestCancel(string message)
        {
            timerForWorker.Stop();
            worker.CancelAsync();
        }

        /// <summary>
        /// Setting DialogResult returns OK to a ShowDialog caller; Close then triggers FormClosing
        /// cleanup.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.textBoxMessage.Visible = false;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        public event CancelThreadDelegate OnCancel;
        public delegate void CancelThreadDelegate(object sender, EventArgs e);
        /// <summary>
        /// The form stays open after Cancel; it closes only through OK, for example once the
        /// completion wrapper shows that button.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            RequestCancel(null);

            if (OnCancel != null)
            {
                OnCancel(this, e);
            }
        }

        /// <summary>
        /// Does not cancel the worker, so running work may continue, but after this neither
        /// Completed nor Timed will be called.
        /// </summary>
        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.timerForWorker.Stop();
            this.timerUpdate.Stop();
            lock (localLock)
            {
                if (doWorkHandler != null)
                {
                    this.worker.DoWork -= doWorkHandler;
                    doWorkHandler = null;
                }

                if (completedWorkHandler != null)
                {
                    this.worker.RunWorkerCompleted -= completedWorkHandler;
                    completedWorkHandler = null;
                }

                Timed = null;
                Completed = null;
                LongThread = null;

            }

        }

        /// <summary>
        /// Marks Alt+F4 as handled, alongside ControlBox = false, so OK stays the expected way to
        /// close the dialog.
        /// </summary>
        private void ProgressForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt && e.KeyCode == Keys.F4)
            {
                e.Handled = true;
            }
        }

        public event UpdateProgressDelegate OnProgressUpdate;
        public delegate void UpdateProgressDelegate(object sender, EventArgs e);


        /// <summary>
        /// Detaches the completion wrapper, so finishing work no longer updates the buttons or
        /// calls Completed.
        /// </summary>
        public void CancelCompletedProcessing()
        {
            lock (localLock)
            {
                worker.RunWorkerCompleted -= completedWorkHandler;
                completedWorkHandler = null;
            }
        }

        /// <summary>
        /// Stops the timeout timer and drops Timed, so a running worker can outlast the original
        /// timeout with no callback.
        /// </summary>
        public void CancelTimeOutProcessing()
        {
            lock (localLock)
            {
                timerForWorker.Stop();
                Timed = null;
            }
        }

        /// <summary>
        /// Ticks every 200 ms from Start until the form closes, letting subscribers poll and report
        /// progress.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            if (OnProgressUpdate != null)
            {
                OnProgressUpdate(this, e);
            }
        }

        /// <summary>
        /// components owns both timers, so disposing it stops and releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelProgressBar = new System.Windows.Forms.Label();
            this.timerForWorker = new System.Windows.Forms.Timer(this.components);
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.textBoxMessage = new System.Windows.Forms.TextBox();
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 30);
            this.progressBar.MarqueeAnimationSpeed = 50;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(290, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 0;
            // 
            // labelProgressBar
            // 
            this.labelProgressBar.AutoSize = true;
            this.labelProgressBar.Location = new System.Drawing.Point(9, 9);
            this.labelProgressBar.Name = "labelProgressBar";
            this.labelProgressBar.Size = new System.Drawing.Size(62, 13);
            this.labelProgressBar.TabIndex = 1;
            this.labelProgressBar.Text = "Dummy text";
            // 
            // timerForWorker
            // 
            this.timerForWorker.Tick += new System.EventHandler(this.timerForWorker_Tick);
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.btnOK);
            this.flowLayoutPanel.Controls.Add(this.btnCancel);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 130);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(324, 34);
            this.flowLayoutPanel.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(246, 3);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(165, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Location = new System.Drawing.Point(12, 59);
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.ReadOnly = true;
            this.textBoxMessage.Size = new System.Drawing.Size(290, 64);
            this.textBoxMessage.TabIndex = 3;
            this.textBoxMessage.TabStop = false;
            // 
            // timerUpdate
            // 
            this.timerUpdate.Interval = 200;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(324, 164);
            this.ControlBox = false;
            this.Controls.Add(this.textBoxMessage);
            this.Controls.Add(this.flowLayoutPanel);
            this.Controls.Add(this.labelProgressBar);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProgressForm";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressForm_FormClosing);
            this.Load += new System.EventHandler(this.ProgressForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ProgressForm_KeyDown);
            this.flowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

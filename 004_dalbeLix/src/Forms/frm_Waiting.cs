/*
 * Runs a caller-supplied Action on a background task as soon as the form loads, and closes the
 * form once that task ends.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using MetroFramework.Forms;

namespace dalbeLix.Forms
{
    public partial class frm_Waiting : MetroForm
    {
        public Action Worker { get; set; }
        public frm_Waiting(Action worker)
        {
            InitializeComponent();

            // worker must not be null; the check runs after InitializeComponent, so the controls
            // already exist when the exception is thrown.
            if (worker == null)
                throw new ArgumentNullException();

            Worker = worker;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // StartNew runs Worker off the UI thread so the spinner keeps turning. The
            // continuation is scheduled on the form's synchronization context, so DialogResult and
            // Close run on the UI thread.
            Task.Factory.StartNew(Worker)
                    .ContinueWith(delegate(Task t)
                    {
                        // A worker that threw closes the form with Abort, not as a finished job.
                        if (t.IsFaulted)
                            this.DialogResult = DialogResult.Abort;
                        this.Close();
                    }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Worker();
            backgroundWorker1.ReportProgress(100);
        }

        private void backgroundWorker1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (!backgroundWorker1.CancellationPending)
            {
                // Shows the reported percentage, so 100 becomes "100%", unless cancellation was
                // requested.
                this.lblProcess.Text = e.ProgressPercentage.ToString() + "%";
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            Close();
        }
    }
}

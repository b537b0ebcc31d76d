/*
 * Drives a modal setup wizard inside the MMC snap-in. btnNext_Click acts as a state machine over
 * an integer step counter: it creates each page control on first use, swaps it into mainPane, and
 * sets the buttons and the orientation list. Going back, skipping pages and recovering from a
 * failed save all work the same way: they adjust m_currStep and re-enter btnNext_Click, which adds
 * one before it dispatches. Each settings page is saved with ApplyChanges when the user leaves it,
 * and its field is then set to null, which is how later steps and ApplyLastChange tell saved pages
 * from pending ones. The loadin installation page keeps every button disabled until the
 * LoadinInstallationCompleted event arrives.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.CoreServices.Account;
using System.Collections.Generic;
using System.Drawing;
using Obvilix.Console.Common;
using Obvilix.Console.MMC.LoadinCs;
using Obvilix.Console.MMC.Properties;
using Obvilix.Console.Base.Common;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.CoreServices.Common;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Steps are identified by the integer value of wizSteps, and list view item n - 1 represents
	/// step n.
	/// </summary>
	public class SetupWizardDlg : CoreForm
	{
		#region Public properties

		/// <summary>
		/// Supplies the core service used by the page controls and by the membership check.
		/// </summary>
		private CoreServerNode CoreNode { get; set; }

		/// <summary>
		/// Set only after SecurityDatabasePropertiesControl.ApplyChanges succeeds, either on Next
		/// from that page or in ApplyLastChange; otherwise both stay null.
		/// </summary>
		public string UserName { get; private set; }
		public string Password { get; private set; }

		#endregion

		#region Private member variables

		private ConsoleSnapin m_ownerSnapin;
		/// <summary>
		/// Integer value of the current wizSteps member; it is 0 until the constructor's first
		/// btnNext_Click call raises it to 1.
		/// </summary>
		private int m_currStep;
		private Tracing m_tracer = new Tracing("CoreConsole", "MMC3Snapin");
		/// <summary>
		/// The constructor replaces this with the caller's list object, so steps added at runtime
		/// also appear in the caller's list.
		/// </summary>
		private List<wizSteps> m_SkipStepList = new List<wizSteps>();

		private Font m_fontBold;
		private Font m_fontBoldUnderlined;
		/// <summary>
		/// Same object as the list view's font, not a new font.
		/// </summary>
		private Font m_fontOrig;
		private Font m_fontOrigUnderlined;

		private StartUserCtrl m_StartUserCtrl;
		private CertificateSourcePropertiesControl m_CertSourcePropertiesControl;
		private CreateNewCertPropertiesControl m_CreateNewCertPropertiesControl;
		private ImportCertificatePropertiesControl m_ImportCertificate;
		private DatabasePropertiesControl m_databasePropertiesControl;
		private SecurityDatabasePropertiesControl m_SecurityDBPropertiesControl;
		private LoadinInstallerPropertiesControl m_LoadinInstallerPropertiesControl;
		private FinishUserCtrl m_finishUserCtrl;
		/// <summary>
		/// Set by btnPrevious_Click so that a skipped step reached while moving back keeps moving
		/// back instead of forward.
		/// </summary>
		private bool m_GoingBackward;
		private Color m_higlightColour;

		/// <summary>
		/// Lower bound checked by btnPrevious_Click; at default(wizSteps) its integer value is 0.
		/// </summary>
		private wizSteps m_customStart;

		#endregion

		#region Form creation and Destruction

		internal SetupWizardDlg(ConsoleSnapin ownerSnapin, CoreServerNode coreSrvNode, List<wizSteps> skipStepList)
		{
			InitializeComponent();

			CoreNode = coreSrvNode;
			m_ownerSnapin = ownerSnapin;

			m_fontBold = new Font(lvWizardSteps.Font, FontStyle.Bold);
			m_fontBoldUnderlined = new Font(lvWizardSteps.Font, FontStyle.Bold | FontStyle.Underline);
			m_fontOrig = lvWizardSteps.Font;
			m_fontOrigUnderlined = new Font(lvWizardSteps.Font, FontStyle.Underline);

			m_currStep = 0;

			m_SkipStepList = skipStepList;

			// Shows the first page: m_currStep goes from 0 to 1 and step 1 is dispatched, or
			// passed over if it is in the skip list.
			btnNext_Click(null, null);
			m_higlightColour = Color.FromArgb(214, 0, 6);

			//Get orientation panel's backcolor and add 3% to it's RGB in lighter shade to give shading effect
			var colour = groupBox_orient.BackColor;

			// make it lighter by 3%
			var r = (int)(colour.R * 1.03);
			// Example: a channel of 200 becomes (int)206.0 = 206, while 250 becomes (int)257.5 =
			// 257 and is clamped to 255, because Color.FromArgb rejects values above 255.
			r = (r < 255) ? r : 255;
			var g = (int)(colour.G * 1.03);
			g = (g < 255) ? g : 255;
			var b = (int)(colour.B * 1.03);
			b = (b < 255) ? b : 255;

			var lightColour = Color.FromArgb(colour.A, r, g, b);

			// set the backcolour for all of UI elements in orien tation pane
			groupBox_orient.BackColor = lightColour;
			lvWizardSteps.BackColor = lightColour;

			// Items carry their own back colour, so each one needs the lighter shade as well as
			// the list view.
			foreach (ListViewItem lvi in lvWizardSteps.Items)
			{
				lvi.BackColor = lightColour;
			}

			label_HelperText.BackColor = lightColour;
		}

		#endregion

		#region navigation buttons

		/// <summary>
		/// Enables or disables each of the four navigation buttons without changing whether they
		/// are shown.
		/// </summary>
		public void SetNavigationButtons(bool btnPrevious, bool btnNext, bool btnFinish, bool btnCancel)
		{
			this.btnPrevious.Enabled = btnPrevious;
			this.btnNext.Enabled = btnNext;
			this.btnFinish.Enabled = btnFinish;
			this.btnCancel.Enabled = btnCancel;
		}

		/// <summary>
		/// Gives keyboard focus to an enabled button; a null or disabled button is ignored.
		/// </summary>
		private void SetButton(Button btn)
		{
			if ((btn != null) && (btn.Enabled))
			{
				if ((btn.Visible = true))
				{
					btn.Select();
					btn.Focus();
				}
			}
		}

		#endregion


		#region Orientation pane


		/// <summary>
		/// stepNo must be at least 1 and no higher than the value of wizSteps.Finish, because item
		/// stepNo - 1 is highlighted: step 1 maps to item 0 and step 5 to item 4.
		/// </summary>
		public void UpdateOrientationPane(int stepNo)
		{
			// precaution
			m_tracer.Assert(stepNo <= (int) wizSteps.Finish, "UpdateOrientationPane");

			// set formatting for each list view item
			foreach (ListViewItem lvi in lvWizardSteps.Items)
			{
				// Item 0 is left out of this reset and keeps its last formatting; every other item
				// returns to the plain font and colour.
				if (lvi.Index != 0)
				{
					lvi.ForeColor = SystemColors.ControlText;
					lvi.Font = m_fontOrig;
				}
			}

			// highlight current step
			int index = stepNo - 1;
            lvWizardSteps.Items[index].ForeColor = m_higlightColour;
            // Item 0 is shown bold and underlined when current; other items are shown only bold.
            lvWizardSteps.Items[index].Font = (index == 0) ? m_fontBoldUnderlined : m_fontBold;
			lvWizardSteps.Refresh();

			// switch and show helper text
			switch (stepNo)
			{
				// Helper text appears only on step 5 and is hidden on every other step.
				case 5:
					label_HelperText.Visible = true;
					label_HelperText.Text = ConsoleResourceMgr.GetString("tag_swd_DBConnectionHelperText");
					break;

				default:
					label_HelperText.Visible = false;
					break;
			}
		}

		#endregion

		#region wizard traversal

		/// <summary>
		/// Adds one to m_currStep, then dispatches on the new value. Other methods reach step n by
		/// setting m_currStep to n - 1 and calling this method. Pages that do not apply call it
		/// again recursively to move on.
		/// </summary>
		private void btnNext_Click(object sender, EventArgs e)
		{
			// The backward flag is captured and then cleared, so only the skip check of this call
			// sees it.
			bool previousBackwardState = m_GoingBackward;
			m_GoingBackward = false;
			m_currStep++;
            
			m_tracer.Trace("m_currStep before switch: " + m_currStep);
			//Check if this step needs to be Skipped (Done mostly for AD Sync wizard)
			if (m_SkipStepList.Contains((wizSteps)m_currStep))
			{
				// A skipped step is still highlighted briefly, then the walk continues in the
				// direction the user was moving.
				SetNavigationButtons(false, true, false, true);
				UpdateOrientationPane(m_currStep);

				if (previousBackwardState)
				{
					btnPrevious_Click(sender, e);
				}
				else
				{
					btnNext_Click(sender, e);
				}
				return;
			}

			switch (m_currStep)
			{
				case (int) wizSteps.Start:
					// Each page control is created on its first visit and kept in its field, so
					// returning to the page shows the same control with its entered values.
					if (m_StartUserCtrl == null)
					{
						m_StartUserCtrl = new StartUserCtrl();
					}
					ShowNextStep(m_StartUserCtrl);
					SetNavigationButtons(false, true, false, true);
					UpdateOrientationPane(m_currStep);
					SetButton(btnNext);
					break;

				case (int) wizSteps.CertificateSource:
					if (m_CertSourcePropertiesControl == null)
					{
						m_CertSourcePropertiesControl = new CertificateSourcePropertiesControl(CoreNode.CoreService);
					}
					ShowNextStep(m_CertSourcePropertiesControl);
					SetNavigationButtons(true, true, false, true);
					UpdateOrientationPane(m_currStep);
					break;

				case (int) wizSteps.CreateNewCert:
					// Only one of the two certificate pages applies. The choice on the
					// certificate-source page decides which, and the other page is passed by
					// moving on at once.
					if (m_CertSourcePropertiesControl.Source == CertificateSource.CreateNew)
					{
						if (m_CreateNewCertPropertiesControl == null)
						{
							m_CreateNewCertPropertiesControl = new CreateNewCertPropertiesControl(CoreNode.CoreService);
						}
						ShowNextStep(m_CreateNewCertPropertiesControl);
						SetNavigationButtons(true, true, false, true);
						UpdateOrientationPane(m_currStep);
					}
					else
					{
						btnNext_Click(sender, e);
					}
					break;

				case (int) wizSteps.ImportCert:
					if (m_CertSourcePropertiesControl.Source == CertificateSource.Import)
					{
						if (m_ImportCertificate == null)
						{
							m_ImportCertificate = new ImportCertificatePropertiesControl(CoreNode.CoreService);
						}
						ShowNextStep(m_ImportCertificate);
						SetNavigationButtons(true, true, false, true);
						UpdateOrientationPane(m_currStep);
					}
					else
					{
						btnNext_Click(sender, e);
					}
					break;

				case (int) wizSteps.CreateDatabase:
					//check for different CertificateSource Selected and ApplyChanges
					if (m_CertSourcePropertiesControl != null)
					{
						// On a failed certificate save, ApplyCreateNewOrImportCertificate sets
						// m_currStep to 3 or 4. The decrement here and the increment in the
						// recursive call bring it back to that number, so the failing page is
						// dispatched again.
						if (!ApplyCreateNewOrImportCertificate())
						{
							SetNavigationButtons(false, true, false, true);
							UpdateOrientationPane(m_currStep);
							m_currStep--;
							btnNext_Click(sender, e);
							return;
						}

						m_CertSourcePropertiesControl = null;
					}

					if (m_databasePropertiesControl == null)
					{
						m_databasePropertiesControl = new DatabasePropertiesControl(m_ownerSnapin, CoreNode);
					}

					ShowNextStep(m_databasePropertiesControl);
					SetNavigationButtons(false, true, false, true);
					UpdateOrientationPane(m_currStep);
					m_databasePropertiesControl.RefreshData(m_databasePropertiesControl.IsRefreshRequired);
					SetButton(btnNext);					
					break;

				case (int) wizSteps.ConfigureAdminAccount:
					if (!m_SkipStepList.Contains(wizSteps.ConfigureAdminAccount))
					{
						m_tracer.Trace("m_currStep at start of ConfigureAdminAccount: " + m_currStep);
                        //check for different CertificateSource Selected and ApplyChanges
						if (m_CertSourcePropertiesControl != null)
						{
							if (!ApplyCreateNewOrImportCertificate())
							{
								SetNavigationButtons(false, true, false, true);
								UpdateOrientationPane(m_currStep);
								m_currStep--;
								btnNext_Click(sender, e);
								return;
							}

							m_CertSourcePropertiesControl = null;
						}

						if (m_databasePropertiesControl != null)
						{
							// validate and save before showing subsequent step
							if (!m_databasePropertiesControl.ApplyChanges())
							{
								// On a failed database save, m_currStep is set to ImportCert so
								// that the recursive increment lands on the step after it, while
								// the pane shows CreateDatabase. The control is still non-null, so
								// it is reused.
								m_currStep = (int) wizSteps.ImportCert;
								ShowNextStep(m_databasePropertiesControl);
								SetNavigationButtons(false, true, false, true);
								UpdateOrientationPane((int) wizSteps.CreateDatabase);
								btnNext_Click(sender, e);
								return;
							}

							m_tracer.Trace("Waiting to finish OnDatabaseConfigurationChanged(), wizard step: " + m_currStep);

							// Blocks this thread until DatabaseManager.cfgChangedAutoEvent is
							// signalled, which the trace text ties to
							// OnDatabaseConfigurationChanged finishing; the membership check below
							// runs only after that.
							DatabaseManager.cfgChangedAutoEvent.WaitOne();

							m_tracer.Trace("OnDatabaseConfigurationChanged() finished.");
							// invalidate ctrl to avoid subsequent reconfiguration (by Back-Next scenario)
							m_databasePropertiesControl = null;
						}

						if (IsMembershipDBConfigured())
						{
							// An existing membership database makes this page unnecessary. The
							// step joins the skip list, so later visits in either direction pass
							// over it, and the wizard moves on.
							m_SkipStepList.Add(wizSteps.ConfigureAdminAccount);
							m_SecurityDBPropertiesControl = null;
							btnNext_Click(sender, e);
							m_tracer.Trace("Membership database is configured already, skip this step.");
							return;
						}

						if (m_SecurityDBPropertiesControl == null)
						{
							m_tracer.Trace("Configure a Membership database.");
							m_SecurityDBPropertiesControl = new SecurityDatabasePropertiesControl(CoreNode.CoreService);
						}
					if (m_customStart == default(wizSteps))
					{
						SetNavigationButtons(false, true, false, true);
					}
					else
					{
						SetNavigationButtons(false, true, false, true);
					}

						ShowNextStep(m_SecurityDBPropertiesControl);						
						SetNavigationButtons(false, true, false, true);
					
						UpdateOrientationPane(m_currStep);
						m_tracer.Trace("Finishing the step ConfigureAdminAccount.");
					}
					else
					{
						m_tracer.Trace("Finishing the step ConfigureAdminAccount; clicking next button.");
						btnNext_Click(sender, e);
					}
					break;

				case (int) wizSteps.ConfigureLoadins:
					// validate and save before showing subsequent step
					if (m_SecurityDBPropertiesControl != null)
					{
						if (!m_SecurityDBPropertiesControl.ApplyChanges())
						{
							ShowNextStep(m_SecurityDBPropertiesControl);
							SetNavigationButtons(false, true, false, true);
							UpdateOrientationPane(6);
							// On a failed save the same page stays shown. m_currStep becomes 5,
							// and the recursive call raises it to 6 before dispatching, while the
							// pane already highlights 6.
							m_currStep = 5; // !! important
							btnNext_Click(null, EventArgs.Empty);
							return;
						}

						// Credentials are copied out before the field is cleared, since the
						// control holds the only copy.
						UserName = m_SecurityDBPropertiesControl.UserName;
						Password = m_SecurityDBPropertiesControl.Password;

						// invalidate ctrl to avoid subsequent reconfiguration (by Back-Next scenario)
						m_SecurityDBPropertiesControl = null;
					}
					if (m_LoadinInstallerPropertiesControl == null)
					{
						m_LoadinInstallerPropertiesControl = new LoadinInstallerPropertiesControl(m_ownerSnapin,
							CoreNode.CoreService);
					}
					// This event is what re-enables Next; until it arrives, all four buttons stay
					// disabled.
					m_LoadinInstallerPropertiesControl.LoadinInstallationCompleted += OnInstallationCompleted;
					ShowNextStep(m_LoadinInstallerPropertiesControl);
					SetNavigationButtons(false, false, false, false);
					UpdateOrientationPane(m_currStep);
					StartInstallingLoadins();
					break;

				// Finish first saves whichever page is still pending. If that fails,
				// ApplyLastChange has already navigated back to the page, so this case just
				// returns.
				case (int) wizSteps.Finish: // last step

					// validate and save before showing subsequent step
					if (!ApplyLastChange())
						return;

					if (m_finishUserCtrl == null)
					{
						m_finishUserCtrl = new FinishUserCtrl(this.BackColor);
					}
					ShowNextStep(m_finishUserCtrl);
					SetNavigationButtons(false, false, true, false);
					UpdateOrientationPane(m_currStep);
					SetButton(btnFinish);

					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A failure to start the installation is shown in a message box and leaves Next as the
		/// only enabled button.
		/// </summary>
		private void StartInstallingLoadins()
		{
			try
			{
				if (m_LoadinInstallerPropertiesControl != null)
				{
					m_LoadinInstallerPropertiesControl.Start();
				}
			}
			catch (Exception ex)
			{
				string errorMessage = "Error occured while installing obvilix loadins : " + ex.Message;
				m_ownerSnapin.ShowMessageBox(errorMessage, ConsoleResourceMgr.GetString("tag_ali_FarLoadinInstaller"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);

				SetNavigationButtons(false, true, false, false);

				SetButton(btnNext);
			}
		}

		private delegate void OnInstallationCompletedDelegate();

		/// <summary>
		/// May be raised off the UI thread, so Invoke re-runs this method on the form's thread
		/// before any control is touched; afterwards Next is the only enabled button.
		/// </summary>
		private void OnInstallationCompleted()
		{
			if (InvokeRequired)
			{
				Invoke(new OnInstallationCompletedDelegate(OnInstallationCompleted), null);
				return;
			}

			SetNavigationButtons(false, true, false, false);
			UpdateOrientationPane(m_currStep);
			SetButton(btnNext);
		}

		/// <summary>
		/// Reads the server status from the core service on each call; any status other than
		/// Configured counts as not configured.
		/// </summary>
		private bool IsMembershipDBConfigured()
		{
			//Membership Database.
			CoreStatus serverStatus = CoreNode.CoreService.ServerStatus;
			bool membershipDBIsConfigured = (serverStatus.MembershipDatabaseStatus == EDatabaseStatus.Configured);
			return membershipDBIsConfigured;
		}

		/// <summary>
		/// Saves the certificate page that the source choice selected. Returns true at once if
		/// m_CertSourcePropertiesControl has been cleared. On failure it shows the failing page and
		/// sets m_currStep to that page's number, which callers decrement before re-entering
		/// btnNext_Click.
		/// </summary>
		private bool ApplyCreateNewOrImportCertificate()
		{
			if (m_CertSourcePropertiesControl != null)
			{
				if (m_CertSourcePropertiesControl.Source == CertificateSource.CreateNew)
				{
					////validate and save before showing subsequent step
					if (!m_CreateNewCertPropertiesControl.ApplyChanges())
					{
						ShowNextStep(m_CreateNewCertPropertiesControl);
						m_currStep = 3; //!!important
						return false;
					}
				}
				else
				{
					////validate and save before showing subsequent step
					if (!m_ImportCertificate.ApplyChanges())
					{
						ShowNextStep(m_ImportCertificate);
						m_currStep = 4; //!!important
						return false;
					}
				}
				// invalidate ctrl to avoid subsequent reconfiguration (by Back-Next scenario)
				m_CertSourcePropertiesControl = null;
			}
			return true;
		}

		/// <summary>
		/// Used by the Finish step to save any page still pending. The order of checks picks the
		/// latest page whose control field is non-null, since saved pages have had their fields
		/// cleared. Returns false after navigating back to a page that failed.
		/// </summary>
		private bool ApplyLastChange()
		{
			bool retVal = true;

			bool result = retVal;

			wizSteps step = wizSteps.Start;
            
            // set the step to be checked/saved based on the 'page' the user was last touching
			if (m_SecurityDBPropertiesControl != null)
				step = wizSteps.ConfigureAdminAccount;
			else if (m_databasePropertiesControl != null)
				step = wizSteps.CreateDatabase;

			else if (m_ImportCertificate != null)
				step = wizSteps.ImportCert;
			else if (m_CreateNewCertPropertiesControl != null)
				step = wizSteps.CreateNewCert;
			//move to relevant page on error
			switch (step)
			{
				case wizSteps.CreateNewCert:
				case wizSteps.ImportCert:

					result = ApplyCreateNewOrImportCertificate();
					if (!result)
					{
						SetNavigationButtons(false, true, false, true);
						UpdateOrientationPane(m_currStep);
						// Same recovery as in btnNext_Click: m_currStep was set to 3 or 4, and the
						// decrement plus the recursive increment land back on it.
						m_currStep--;
						btnNext_Click(null, EventArgs.Empty);
					}
					break;
				case wizSteps.CreateDatabase:

					if (m_databasePropertiesControl != null)
					{
						// validate and save before showing subsequent step
						result = m_databasePropertiesControl.ApplyChanges();
						if (!result)
						{
							ShowNextStep(m_databasePropertiesControl);
							SetNavigationButtons(false, true, false, true);
							UpdateOrientationPane((int)wizSteps.CreateDatabase);
							m_currStep = (int) wizSteps.ImportCert; //!!important
							btnNext_Click(null, EventArgs.Empty);
						}
						else
						{
							// Waits for the configuration change to be handled before clearing the
							// field, as in the ConfigureAdminAccount step.
							DatabaseManager.cfgChangedAutoEvent.WaitOne();
							m_databasePropertiesControl = null;
						}
					}
					break;
				case wizSteps.ConfigureAdminAccount:
					if (m_SecurityDBPropertiesControl != null)
					{
						// validate and save before showing subsequent step
						result = m_SecurityDBPropertiesControl.ApplyChanges();
						if (!result)
						{
							ShowNextStep(m_SecurityDBPropertiesControl);
							SetNavigationButtons(false, true, false, true);
							UpdateOrientationPane((int)wizSteps.ConfigureAdminAccount);
							// The recursive call adds one, so dispatch lands on the step after
							// CreateDatabase while the pane highlights ConfigureAdminAccount.
							m_currStep = (int) wizSteps.CreateDatabase; // !important
							btnNext_Click(null, EventArgs.Empty);
						}
						else
						{
							UserName = m_SecurityDBPropertiesControl.UserName;
							Password = m_SecurityDBPropertiesControl.Password;

							// invalidate ctrl to avoid subsequent reconfiguration (by Back-Next scenario)
							m_SecurityDBPropertiesControl = null;
						}
					}
					break;
				//Nothing to do if the start button is clicked directly.
				case wizSteps.Start:
					break;
			}
			return result;
		}

		/// <summary>
		/// Only one page control sits in mainPane at a time. Clear removes the old one from the
		/// panel without disposing it, and its field keeps it for reuse.
		/// </summary>
		private void ShowNextStep(UserControl ctrl)
		{
			mainPane.Controls.Clear();
			mainPane.Controls.Add(ctrl);
		}

		/// <summary>
		/// Clicks on the step list do not navigate: the clicked item is deselected and focus
		/// returns to the page.
		/// </summary>
		private void lvWizardSteps_MouseClick(object sender, MouseEventArgs e)
		{
			var lv = (ListView) sender;
			lv.FocusedItem.Selected = false;
			mainPane.Focus();
		}

		#endregion

		#region button onclick's handlers

		/// <summary>
		/// Cancelling before the Finish step asks for confirmation: Yes closes the dialog with
		/// DialogResult.Abort, and No keeps the wizard open. At Finish or later, the dialog closes
		/// with OK.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult dlgResult;

			// jump-start rediness? hence cnfiguration is incomplete.
			if (m_currStep < (int) wizSteps.Finish)
			{
				dlgResult = m_ownerSnapin.ShowMessageBox(
					ConsoleResourceMgr.GetString("tag_swd_InitCancelledTooSoonMessage"),
					ConsoleResourceMgr.GetString("tag_swd_InitCancelledTooSoonTitle"), MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning);
				if (dlgResult == DialogResult.Yes)
				{
					dlgResult = DialogResult.Abort;
				}
				else
				{
					return;
				}
			}
			else
			{
				dlgResult = DialogResult.OK;
			}

			this.DialogResult = dlgResult;
			this.Close();
		}

		private void btnFinish_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void FCCWizardForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (m_fontBold != null)
				m_fontBold.Dispose();
		}

		/// <summary>
		/// Sets m_currStep two below the current step, and btnNext_Click adds one back. From step
		/// 7, for example, the counter becomes 5 and step 6 is dispatched. From ImportCert or a
		/// skipped step, one more is subtracted, so the dispatch lands two steps back.
		/// </summary>
		private void btnPrevious_Click(object sender, EventArgs e)
		{
			m_tracer.Assert(m_currStep >= (int)wizSteps.CertificateSource, "btnPrevious_Click");
			// With m_customStart at integer 0, this returns only when m_currStep is 0.
			if (m_currStep - 1 < (int)m_customStart)
			{
				return;
			}
            if (m_currStep == (int)wizSteps.ImportCert || m_SkipStepList.Contains((wizSteps)m_currStep))
            {
				m_currStep--;
            }
            m_currStep = m_currStep - 2;

			// Set just before the call, because btnNext_Click reads and clears it first thing.
			m_GoingBackward = true;
			btnNext_Click(null, null);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private IContainer components;
		private Panel panel1;
		private FlowLayoutPanel flowLayoutPanel1;
		private Button btnCancel;
		private Button btnFinish;
		private Button btnNext;
		private Button btnPrevious;
		private Panel mainPane;
		private GroupBox groupBox_buttons;
		private Panel panelBannerImage;
		private PictureBox pictureBox3;
		private PictureBox pictureBox2;
		private PictureBox pictureBox1;
		private Panel orientPane;
		private GroupBox groupBox_orient;
		private ListView lvWizardSteps;
		private ColumnHeader columnHeader1;
		private Label label_HelperText;

		/// <summary>
		/// Layout, texts and images come from the form's resources. The eight list view items
		/// loaded here are the orientation entries, with item n - 1 standing for step n.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SetupWizardDlg));
			this.panel1 = new Panel();
			this.groupBox_buttons = new GroupBox();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.btnCancel = new Button();
			this.btnFinish = new Button();
			this.btnNext = new Button();
			this.btnPrevious = new Button();
			this.mainPane = new Panel();
			this.panelBannerImage = new Panel();
			this.pictureBox3 = new PictureBox();
			this.pictureBox2 = new PictureBox();
			this.pictureBox1 = new PictureBox();
			this.orientPane = new Panel();
			this.groupBox_orient = new GroupBox();
			this.lvWizardSteps = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.label_HelperText = new Label();
			this.panel1.SuspendLayout();
			this.groupBox_buttons.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.panelBannerImage.SuspendLayout();
			((ISupportInitialize)(this.pictureBox3)).BeginInit();
			((ISupportInitialize)(this.pictureBox2)).BeginInit();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.orientPane.SuspendLayout();
			this.groupBox_orient.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = null;
			this.panel1.AccessibleName = null;
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = SystemColors.Control;
			this.panel1.BackgroundImage = null;
			this.panel1.Controls.Add(this.groupBox_buttons);
			this.panel1.Font = null;
			this.panel1.Name = "panel1";
			// 
			// groupBox_buttons
			// 
			this.groupBox_buttons.AccessibleDescription = null;
			this.groupBox_buttons.AccessibleName = null;
			resources.ApplyResources(this.groupBox_buttons, "groupBox_buttons");
			this.groupBox_buttons.BackgroundImage = null;
			this.groupBox_buttons.Controls.Add(this.flowLayoutPanel1);
			this.groupBox_buttons.Font = null;
			this.groupBox_buttons.Name = "groupBox_buttons";
			this.groupBox_buttons.TabStop = false;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AccessibleDescription = null;
			this.flowLayoutPanel1.AccessibleName = null;
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.BackColor = SystemColors.Control;
			this.flowLayoutPanel1.BackgroundImage = null;
			this.flowLayoutPanel1.Controls.Add(this.btnCancel);
			this.flowLayoutPanel1.Controls.Add(this.btnFinish);
			this.flowLayoutPanel1.Controls.Add(this.btnNext);
			this.flowLayoutPanel1.Controls.Add(this.btnPrevious);
			this.flowLayoutPanel1.Font = null;
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// btnCancel
			// 
			this.btnCancel.AccessibleDescription = null;
			this.btnCancel.AccessibleName = null;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.BackgroundImage = null;
			this.btnCancel.Font = null;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// btnFinish
			// 
			this.btnFinish.AccessibleDescription = null;
			this.btnFinish.AccessibleName = null;
			resources.ApplyResources(this.btnFinish, "btnFinish");
			this.btnFinish.BackgroundImage = null;
			this.btnFinish.Font = null;
			this.btnFinish.Name = "btnFinish";
			this.btnFinish.UseVisualStyleBackColor = true;
			this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
			// 
			// btnNext
			// 
			this.btnNext.AccessibleDescription = null;
			this.btnNext.AccessibleName = null;
			resources.ApplyResources(this.btnNext, "btnNext");
			this.btnNext.BackgroundImage = null;
			this.btnNext.Font = null;
			this.btnNext.Name = "btnNext";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new EventHandler(this.btnNext_Click);
			// 
			// btnPrevious
			// 
			this.btnPrevious.AccessibleDescription = null;
			this.btnPrevious.AccessibleName = null;
			resources.ApplyResources(this.btnPrevious, "btnPrevious");
			this.btnPrevious.BackgroundImage = null;
			this.btnPrevious.Font = null;
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.UseVisualStyleBackColor = true;
			this.btnPrevious.Click += new EventHandler(this.btnPrevious_Click);
			// 
			// mainPane
			// 
			this.mainPane.AccessibleDescription = null;
			this.mainPane.AccessibleName = null;
			resources.ApplyResources(this.mainPane, "mainPane");
			this.mainPane.BackgroundImage = null;
			this.mainPane.Font = null;
			this.mainPane.Name = "mainPane";
			// 
			// panelBannerImage
			// 
			this.panelBannerImage.AccessibleDescription = null;
			this.panelBannerImage.AccessibleName = null;
			resources.ApplyResources(this.panelBannerImage, "panelBannerImage");
			this.panelBannerImage.BackgroundImage = null;
			this.panelBannerImage.Controls.Add(this.pictureBox3);
			this.panelBannerImage.Controls.Add(this.pictureBox2);
			this.panelBannerImage.Controls.Add(this.pictureBox1);
			this.panelBannerImage.Font = null;
			this.panelBannerImage.Name = "panelBannerImage";
			// 
			// pictureBox3
			// 
			this.pictureBox3.AccessibleDescription = null;
			this.pictureBox3.AccessibleName = null;
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.BackgroundImage = null;
			this.pictureBox3.Font = null;
			this.pictureBox3.ImageLocation = null;
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.AccessibleDescription = null;
			this.pictureBox2.AccessibleName = null;
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.BackgroundImage = null;
			this.pictureBox2.Font = null;
			this.pictureBox2.ImageLocation = null;
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.AccessibleDescription = null;
			this.pictureBox1.AccessibleName = null;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.BackgroundImage = null;
			this.pictureBox1.ErrorImage = null;
			this.pictureBox1.Font = null;
			this.pictureBox1.Image = Resources.FCC_Wizard_Banner_Left;
			this.pictureBox1.ImageLocation = null;
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// orientPane
			// 
			this.orientPane.AccessibleDescription = null;
			this.orientPane.AccessibleName = null;
			resources.ApplyResources(this.orientPane, "orientPane");
			this.orientPane.BackColor = SystemColors.Control;
			this.orientPane.BackgroundImage = null;
			this.orientPane.Controls.Add(this.groupBox_orient);
			this.orientPane.Font = null;
			this.orientPane.Name = "orientPane";
			// 
			// groupBox_orient
			// 
			this.groupBox_orient.AccessibleDescription = null;
			this.groupBox_orient.AccessibleName = null;
			resources.ApplyResources(this.groupBox_orient, "groupBox_orient");
			this.groupBox_orient.BackgroundImage = null;
			this.groupBox_orient.Controls.Add(this.lvWizardSteps);
			this.groupBox_orient.Controls.Add(this.label_HelperText);
			this.groupBox_orient.Font = null;
			this.groupBox_orient.Name = "groupBox_orient";
			this.groupBox_orient.TabStop = false;
			// 
			// lvWizardSteps
			// 
			this.lvWizardSteps.AccessibleDescription = null;
			this.lvWizardSteps.AccessibleName = null;
			resources.ApplyResources(this.lvWizardSteps, "lvWizardSteps");
			this.lvWizardSteps.BackColor = SystemColors.Control;
			this.lvWizardSteps.BackgroundImage = null;
			this.lvWizardSteps.BorderStyle = BorderStyle.None;
			this.lvWizardSteps.Columns.AddRange(new ColumnHeader[] {
			this.columnHeader1});
			this.lvWizardSteps.Font = null;
			this.lvWizardSteps.FullRowSelect = true;
			this.lvWizardSteps.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lvWizardSteps.HideSelection = false;
			this.lvWizardSteps.Items.AddRange(new ListViewItem[] {
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items1"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items2"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items3"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items4"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items5"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items6"))),
			((ListViewItem)(resources.GetObject("lvWizardSteps.Items7")))});
			this.lvWizardSteps.MultiSelect = false;
			this.lvWizardSteps.Name = "lvWizardSteps";
			this.lvWizardSteps.ShowItemToolTips = true;
			this.lvWizardSteps.TabStop = false;
			this.lvWizardSteps.UseCompatibleStateImageBehavior = false;
			this.lvWizardSteps.View = View.List;
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// label_HelperText
			// 
			this.label_HelperText.AccessibleDescription = null;
			this.label_HelperText.AccessibleName = null;
			resources.ApplyResources(this.label_HelperText, "label_HelperText");
			this.label_HelperText.BorderStyle = BorderStyle.Fixed3D;
			this.label_HelperText.Font = null;
			this.label_HelperText.Name = "label_HelperText";
			// 
			// SetupWizardDlg
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.ControlBox = false;
			this.Controls.Add(this.orientPane);
			this.Controls.Add(this.panelBannerImage);
			this.Controls.Add(this.mainPane);
			this.Controls.Add(this.panel1);
			this.Font = null;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetupWizardDlg";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.TopMost = true;
			this.panel1.ResumeLayout(false);
			this.groupBox_buttons.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.panelBannerImage.ResumeLayout(false);
			((ISupportInitialize)(this.pictureBox3)).EndInit();
			((ISupportInitialize)(this.pictureBox2)).EndInit();
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.orientPane.ResumeLayout(false);
			this.groupBox_orient.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}

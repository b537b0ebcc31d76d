/*
 * A WinForms panel shows the data store host, instance and security database name, and collects an
 * administrator name, password and e-mail used to initialize the membership database through
 * CoreServiceClient. The Load handler reads the configuration and database status into m_dbStatus,
 * which decides which inputs are enabled and also gates ApplyChanges. Each Validating handler sets
 * or clears one bit of m_validationMask, and ApplyChanges continues only when ValidateChildren
 * leaves all four bits set. Initialization runs inside a modal ProgressForm whose worker, timeout
 * and completion delegates share the thread and result locals of CreateMembershipDbOnThread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class SecurityDatabasePropertiesControl : UserControl
    {
        #region Constructor
        /// <summary>
        /// The client is only stored here; Load and every later call go through it, so a null
        /// client fails at Load.
        /// </summary>
        public SecurityDatabasePropertiesControl( CoreServiceClient coreClient )
        {
            InitializeComponent();
            this.CoreClient = coreClient;
        }
        #endregion


        #region Public Members
        /// <summary>
        /// Set only in ApplyChanges after validation passes and before the database is created, so
        /// these keep the entered values even when creation fails, and are null before that.
        /// </summary>
        public string UserName
        {
            get; private set;
        }
        public string Password
        {
            get; private set;
        }
        #endregion

        #region Private Members
        private CoreServiceClient CoreClient
        {
            get;
            set;
        }

        #region Event Handlers
        /// <summary>
        /// Fills the read-only fields, records the database status and enables or disables the
        /// inputs to match.
        /// </summary>
        private void SetUpSecurityDbControl_Load(object sender, EventArgs e)
        {
            m_tracer.Trace( "About to retrieve DB configuration for a membership database." );
            var config = CoreClient.Configuration.DataStoreConfig;
            // Returning here leaves m_dbStatus at Unknown, so the fields stay empty and a later
            // ApplyChanges returns false.
            if ( config == null )
            {
                m_tracer.Error( "Cannot retrieve database configuration information;" );
                return;
            }
            m_tracer.Trace( "Retrieved DB configuration for a membership database: " + config.HostName + "," + config.InstanceName + "," + CoreClient.DatabaseManager.SecurityDatabaseName );

            textBoxHostName.Text = config.HostName;
            textBoxInstanceName.Text = config.InstanceName;
            textBoxSecurityDBName.Text = CoreClient.DatabaseManager.SecurityDatabaseName;

            m_dbStatus = CoreClient.ServerStatus.MembershipDatabaseStatus;
            // The red status label is shown only when the membership database does not exist.
            labelDBCreated.Visible = m_dbStatus == Obvilix.Common.Services.EDatabaseStatus.DoesNotExist;

            TogleControlsState();

            lblStrongPasswordRules.Text = ConsoleResourceMgr.GetString( "tag_um_StrongPasswordRequired" );
        }

        /// <summary>
        /// Mismatched-version and empty databases can be set up, so their credential inputs are
        /// enabled; a missing database disables them. Any other status leaves the controls
        /// untouched. The question and answer boxes are hidden in both handled cases.
        /// </summary>
        private void TogleControlsState()
        {
            switch ( m_dbStatus )
            {
                case Obvilix.Common.Services.EDatabaseStatus.MismatchedVersion:
                case Obvilix.Common.Services.EDatabaseStatus.Empty:
                    {
                        textBoxEMail.Enabled = true;
                        textBoxPassword.Enabled = true;
                        textBoxConfirmPassword.Enabled = true;
                        textBoxQuestion.Visible = false;
                        textBoxAnswer.Visible = false;
                        Refresh();
                        break;
                    }
                case Obvilix.Common.Services.EDatabaseStatus.DoesNotExist:
                    {
                        textBoxEMail.Enabled = false;
                        textBoxPassword.Enabled = false;
                        textBoxConfirmPassword.Enabled = false;
                        textBoxQuestion.Visible = false;
                        textBoxAnswer.Visible = false;
                        Refresh();
                        break;
                    }
            }
        }

        /// <summary>
        /// Asks the database manager whether a database with the name in the text box is installed.
        /// </summary>
        private bool IsSecurityDBCreated()
        {
            return CoreClient.DatabaseManager.IsDatabaseInstalled( textBoxSecurityDBName.Text );

        }

        /// <summary>
        /// Returns true when there is nothing to create or creation succeeded, and false for an
        /// unknown status, failed validation or failed creation.
        /// </summary>
        internal bool ApplyChanges()
        {
            // A missing database counts as success without creating anything, which matches its
            // disabled inputs.
            if ( m_dbStatus == Obvilix.Common.Services.EDatabaseStatus.DoesNotExist )
                return true;

            if ( m_dbStatus == Obvilix.Common.Services.EDatabaseStatus.Unknown )
            {
                m_tracer.Error( "The SQL Server service is unknown." );
                return false;
            }

            // ValidateChildren raises Validating on the child boxes and so refreshes the mask.
            // Only the value 15 passes: a mask of 13, with the confirmation bit missing, returns
            // false with nothing created.
            ValidateChildren();
            if ( (m_validationMask & ValidationFlag.all) == ValidationFlag.all )
            {
                UserName = textBoxAdminName.Text;
                Password = textBoxPassword.Text;

                List<string> privIDs = new List<string>();
                // The identifiers of the core's default privilege groups become the role list
                // passed to database initialization.
                var defPrivGrps = CoreClient.LoadinManager.CoreLoadin.DefaultPrivilegeGroups;
                foreach( var pg in defPrivGrps )
                    privIDs.Add( pg.Identifier );

                ThreadParam param = new ThreadParam( privIDs, "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", textBoxAdminName.Text, textBoxPassword.Text, textBoxEMail.Text );

                bool createDB = CreateMembershipDbOnThread( param );
                m_tracer.Trace("CreateMembershipDbOnThread finished: " + createDB.ToString());
                if ( !createDB )
                {
                    // labelFailed only supplies the failure text, which replaces the status
                    // label's message and makes it visible.
                    labelDBCreated.Text = labelFailed.Text;
                    labelDBCreated.Visible = true;
                    return false;
                }
                return true;
            }
            return false;
        }

        private void textBoxEMail_Validating(object sender, CancelEventArgs e)
        {
            // Accepts a local part that starts and ends with a letter or digit, an @, one or more
            // domain labels each followed by a dot, and a final part of 2 to 9 letters.
            System.Text.RegularExpressions.Regex regEmail = new System.Text.RegularExpressions.Regex(@"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
            if ( regEmail.IsMatch( textBoxEMail.Text ) )
            {
                lblWrongEmailFormat.Visible = false;
                m_validationMask |= ValidationFlag.email;
            }
            else
            {
                lblWrongEmailFormat.Visible = true;
                m_validationMask &= (~ValidationFlag.email);
            }
        }

        private void textBoxPassword_Validating(object sender, CancelEventArgs e)
        {
            // Needs at least one digit or non-word character, at least one ASCII letter, and 8 to
            // 15 non-whitespace characters in total. For example "abcdefg1" passes and "abcdefgh"
            // fails.
            System.Text.RegularExpressions.Regex regPsw = new System.Text.RegularExpressions.Regex( @"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$" );
            if ( regPsw.IsMatch( textBoxPassword.Text ) )
            {
                lblWrongPswFrm.Visible = false;
                lblStrongPasswordRules.Visible = false;
                m_validationMask |= ValidationFlag.psw;
            }
            else
            {
                lblWrongPswFrm.Visible = true;
                lblStrongPasswordRules.Visible = true;
                m_validationMask &= (~ValidationFlag.psw);
            }
        }

        private void textBoxConfirmPassword_Validating(object sender, CancelEventArgs e)
        {
            // The confirmation bit can only be set while the password bit is already set, so a
            // rejected password also clears the confirmation bit.
            if ( (m_validationMask & ValidationFlag.psw) == ValidationFlag.psw )
            {
                if ( textBoxConfirmPassword.Text.Equals( textBoxPassword.Text, StringComparison.CurrentCulture ) )
                {
                    lblWrongConfirmPsw.Visible = false;
                    m_validationMask |= ValidationFlag.confirmPsw;
                }
                else
                {
                    lblWrongConfirmPsw.Visible = true;
                    m_validationMask &= (~ValidationFlag.confirmPsw);
                }
            }
            else
            {
                m_validationMask &= (~ValidationFlag.confirmPsw);
            }
        }

        private void textBoxAdminName_Validating(object sender, CancelEventArgs e)
        {
            // One or more word characters with no spaces; an empty name fails.
            System.Text.RegularExpressions.Regex regAdminName = new System.Text.RegularExpressions.Regex(@"^\w+$");
            if(regAdminName.IsMatch( textBoxAdminName.Text ) )
            {
                lblInvalidAdminName.Visible = false;
                m_validationMask |= ValidationFlag.adminName;
            }
            else
            {
                lblInvalidAdminName.Visible = true;
                m_validationMask &= (~ValidationFlag.adminName);
            }
        }

        /// <summary>
        /// Selecting the existing text on focus lets typing replace it; empty boxes are skipped.
        /// </summary>
        private void textBoxPassword_Enter(object sender, EventArgs e)
        {
            if ( !String.IsNullOrEmpty( textBoxPassword.Text ) )
                textBoxPassword.SelectAll();
        }

        private void textBoxConfirmPassword_Enter(object sender, EventArgs e)
        {
            if ( !String.IsNullOrEmpty( textBoxConfirmPassword.Text ) )
                textBoxConfirmPassword.SelectAll();
        }

        private void textBoxAdminName_Enter(object sender, EventArgs e)
        {
            if ( !String.IsNullOrEmpty( textBoxAdminName.Text ) )
                textBoxAdminName.SelectAll();
        }

        private void textBoxHostName_Enter(object sender, EventArgs e)
        {
            if ( !String.IsNullOrEmpty( textBoxHostName.Text ) )
                textBoxHostName.SelectAll();
        }

        private void textBoxInstanceName_Enter(object sender, EventArgs e)
        {
            if ( !String.IsNullOrEmpty( textBoxInstanceName.Text ) )
                textBoxInstanceName.SelectAll();
        }

        private void textBoxSecurityDBName_Enter(object sender, EventArgs e)
        {
            if ( !String.IsNullOrEmpty( textBoxSecurityDBName.Text ) )
                textBoxSecurityDBName.SelectAll();
        }
        #endregion
        #endregion

        #region Private Members
        #region Enum
        /// <summary>
        /// Each input box owns one bit; all equals 15 and is the only mask ApplyChanges accepts.
        /// </summary>
        [Flags()]
        private enum ValidationFlag
        {
            psw = 1,
            confirmPsw = 2,
            email = 4,
            adminName = 8,
            all = 1 + 2 + 4 + 8,
        }
        #endregion
        #region Member Fields and Methods
        /// <summary>
        /// Starts with no bits set, so nothing passes until every validator has succeeded at least
        /// once.
        /// </summary>
        private ValidationFlag m_validationMask;
        private Tracing m_tracer = new Tracing("MMC3Snapin", "SecurityDatabasePropertiesControl");
        /// <summary>
        /// Stays Unknown until Load succeeds, which makes ApplyChanges fail.
        /// </summary>
        private Obvilix.Common.Services.EDatabaseStatus m_dbStatus = Obvilix.Common.Services.EDatabaseStatus.Unknown;

        /// <summary>
        /// Shows a modal progress dialog whose worker initializes the security database. ShowDialog
        /// blocks until the Completed delegate closes the form, and then the result it captured is
        /// returned.
        /// </summary>
        private bool CreateMembershipDbOnThread( ThreadParam threadParam )
        {

            Thread dbCreationThread = null;

            ProgressForm progress = new ProgressForm( ConsoleResourceMgr.GetString( "tag_cs_CreateMembershipDatabaseCaption" ),
                                                      ConsoleResourceMgr.GetString( "tag_cs_CreateMembershipDatabaseMessage" ),
                                                      180, false, threadParam );
            progress.SetButtons( false, false );

            // The worker records its own thread so the Timed delegate can abort it.
            progress.LongThread = delegate( object sender, DoWorkEventArgs args )
            {
                dbCreationThread = Thread.CurrentThread;

                ThreadParam currParam = args.Argument as ThreadParam;
                // Any argument that is not a ThreadParam makes the run report false.
                if ( currParam == null )
                {
                    args.Result = false;
                    return;
                }
                // The worker uses its own copy, including a fresh role list, instead of the
                // instance built by the caller.
                ThreadParam param = new ThreadParam( currParam );

                IAsyncResult asyncResult = CoreClient.DatabaseManager.BeginInitializeSecurityDatabase( param.CoreRoles, param.TopLevelAdminGroupName, param.AdminName, param.Password, param.Email, null );
                // EndInitializeSecurityDatabase blocks this worker until the service call
                // finishes, and its value becomes the completion result.
                args.Result = CoreClient.DatabaseManager.EndInitializeSecurityDatabase( asyncResult );
            };

            progress.Timed = delegate( object sender, EventArgs args )
            {
                if ( dbCreationThread != null )
                    dbCreationThread.Abort();
                m_tracer.Warning( "Create membership database thread timed out." );
            };

            // Shared with the Completed delegate and read after ShowDialog returns.
            bool result = true;

            progress.Completed = delegate( object sender, RunWorkerCompletedEventArgs args )
            {
                // An error or a cancellation yields false. Otherwise a non-null result is unboxed
                // as the outcome, and every branch closes the dialog.
                if ( args.Error != null || args.Cancelled || args.Result != null )
                {
                    if ( args.Error != null )
                    {
                        m_tracer.Trace( "Error membership db Creation:" + args.Error.Message );
                        result = false;
                        progress.Close();
                        return;
                    }

                    if ( args.Cancelled )
                    {
                        result = false;
                        progress.Close();
                        return;
                    }
                    result = (bool)args.Result;
                    progress.Close();
                }
                else
                {
                    progress.Close();
                }
            };

            m_tracer.Trace("About to start 'progress.LongThread' - membership Db creation.");
            progress.ShowDialog();

            return result;
        }

        private void ShowError( ProgressForm frm, string errMsg )
        {
            frm.SetProgressBar( 100 );
            frm.SetButtons( true, false );
            frm.ShowMessage( errMsg );
        }
        #endregion
        #region ThreadParam
        /// <summary>
        /// Holds the initialization arguments so they can be passed to the worker and copied there.
        /// </summary>
        private class ThreadParam
        {
            public ThreadParam( ThreadParam sourceParam )
                :
                this( sourceParam.CoreRoles, sourceParam.TopLevelAdminGroupName, sourceParam.AdminName, sourceParam.Password, sourceParam.Email )
            {
            }

            public ThreadParam( List<string> coreRoles, string topLevelAdminGroupName, string adminName, string password, string email )
            {
                // A null role list makes AddRange throw ArgumentNullException.
                CoreRoles = new List<string>();
                CoreRoles.AddRange( coreRoles );
                TopLevelAdminGroupName = topLevelAdminGroupName;
                AdminName = adminName;
                Password = password;
                Email = email;
            }

            public List<string> CoreRoles
            {
                get;
                private set;
            }
            public string TopLevelAdminGroupName
            {
                get;
                private set;
            }
            public string AdminName
            {
                get;
                private set;
            }
            public string Password
            {
                get;
                private set;
            }

            public string Email
            {
                get;
                private set;
            }
        }
        #endregion
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox textBoxSecurityDBName;
        private Label label2;
        private TextBox textBoxHostName;
        private Label label3;
        private TextBox textBoxInstanceName;
        private Label label4;
        private TextBox textBoxAdminName;
        private Label label5;
        private TextBox textBoxPassword;
        private Label label6;
        private TextBox textBoxConfirmPassword;
        private Label label7;
        private TextBox textBoxEMail;
        private TextBox textBoxQuestion;
        private Label label8;
        private Label label9;
        private TextBox textBoxAnswer;
        private Label labelDBCreated;
        private Label labelFailed;
        private Label lblWrongConfirmPsw;
        private Label lblWrongPswFrm;
        private Label lblWrongEmailFormat;
        private Label lblInvalidAdminName;
        private Label lblStrongPasswordRules;

        /// <summary>
        /// Only the admin name, password, confirmation and e-mail boxes get Validating handlers,
        /// one per mask bit. The Load handler is attached at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SecurityDatabasePropertiesControl));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxSecurityDBName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxHostName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxInstanceName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxAdminName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxConfirmPassword = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxEMail = new System.Windows.Forms.TextBox();
            this.textBoxQuestion = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxAnswer = new System.Windows.Forms.TextBox();
            this.labelDBCreated = new System.Windows.Forms.Label();
            this.labelFailed = new System.Windows.Forms.Label();
            this.lblWrongConfirmPsw = new System.Windows.Forms.Label();
            this.lblWrongPswFrm = new System.Windows.Forms.Label();
            this.lblWrongEmailFormat = new System.Windows.Forms.Label();
            this.lblInvalidAdminName = new System.Windows.Forms.Label();
            this.lblStrongPasswordRules = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // textBoxSecurityDBName
            // 
            this.textBoxSecurityDBName.AccessibleDescription = null;
            this.textBoxSecurityDBName.AccessibleName = null;
            resources.ApplyResources(this.textBoxSecurityDBName, "textBoxSecurityDBName");
            this.textBoxSecurityDBName.BackgroundImage = null;
            this.textBoxSecurityDBName.Font = null;
            this.textBoxSecurityDBName.Name = "textBoxSecurityDBName";
            this.textBoxSecurityDBName.Enter += new System.EventHandler(this.textBoxSecurityDBName_Enter);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // textBoxHostName
            // 
            this.textBoxHostName.AccessibleDescription = null;
            this.textBoxHostName.AccessibleName = null;
            resources.ApplyResources(this.textBoxHostName, "textBoxHostName");
            this.textBoxHostName.BackgroundImage = null;
            this.textBoxHostName.Font = null;
            this.textBoxHostName.Name = "textBoxHostName";
            this.textBoxHostName.Enter += new System.EventHandler(this.textBoxHostName_Enter);
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // textBoxInstanceName
            // 
            this.textBoxInstanceName.AccessibleDescription = null;
            this.textBoxInstanceName.AccessibleName = null;
            resources.ApplyResources(this.textBoxInstanceName, "textBoxInstanceName");
            this.textBoxInstanceName.BackgroundImage = null;
            this.textBoxInstanceName.Font = null;
            this.textBoxInstanceName.Name = "textBoxInstanceName";
            this.textBoxInstanceName.Enter += new System.EventHandler(this.textBoxInstanceName_Enter);
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // textBoxAdminName
            // 
            this.textBoxAdminName.AccessibleDescription = null;
            this.textBoxAdminName.AccessibleName = null;
            resources.ApplyResources(this.textBoxAdminName, "textBoxAdminName");
            this.textBoxAdminName.BackgroundImage = null;
            this.textBoxAdminName.Font = null;
            this.textBoxAdminName.Name = "textBoxAdminName";
            this.textBoxAdminName.Enter += new System.EventHandler(this.textBoxAdminName_Enter);
            this.textBoxAdminName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxAdminName_Validating);
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.AccessibleDescription = null;
            this.textBoxPassword.AccessibleName = null;
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.BackgroundImage = null;
            this.textBoxPassword.Font = null;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.Enter += new System.EventHandler(this.textBoxPassword_Enter);
            this.textBoxPassword.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxPassword_Validating);
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Font = null;
            this.label6.Name = "label6";
            // 
            // textBoxConfirmPassword
            // 
            this.textBoxConfirmPassword.AccessibleDescription = null;
            this.textBoxConfirmPassword.AccessibleName = null;
            resources.ApplyResources(this.textBoxConfirmPassword, "textBoxConfirmPassword");
            this.textBoxConfirmPassword.BackgroundImage = null;
            this.textBoxConfirmPassword.Font = null;
            this.textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            this.textBoxConfirmPassword.UseSystemPasswordChar = true;
            this.textBoxConfirmPassword.Enter += new System.EventHandler(this.textBoxConfirmPassword_Enter);
            this.textBoxConfirmPassword.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxConfirmPassword_Validating);
            // 
            // label7
            // 
            this.label7.AccessibleDescription = null;
            this.label7.AccessibleName = null;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Font = null;
            this.label7.Name = "label7";
            // 
            // textBoxEMail
            // 
            this.textBoxEMail.AccessibleDescription = null;
            this.textBoxEMail.AccessibleName = null;
            resources.ApplyResources(this.textBoxEMail, "textBoxEMail");
            this.textBoxEMail.BackgroundImage = null;
            this.textBoxEMail.Font = null;
            this.textBoxEMail.Name = "textBoxEMail";
            this.textBoxEMail.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxEMail_Validating);
            // 
            // textBoxQuestion
            // 
            this.textBoxQuestion.AccessibleDescription = null;
            this.textBoxQuestion.AccessibleName = null;
            resources.ApplyResources(this.textBoxQuestion, "textBoxQuestion");
            this.textBoxQuestion.BackgroundImage = null;
            this.textBoxQuestion.Font = null;
            this.textBoxQuestion.Name = "textBoxQuestion";
            // 
            // label8
            // 
            this.label8.AccessibleDescription = null;
            this.label8.AccessibleName = null;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Font = null;
            this.label8.Name = "label8";
            // 
            // label9
            // 
            this.label9.AccessibleDescription = null;
            this.label9.AccessibleName = null;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Font = null;
            this.label9.Name = "label9";
            // 
            // textBoxAnswer
            // 
            this.textBoxAnswer.AccessibleDescription = null;
            this.textBoxAnswer.AccessibleName = null;
            resources.ApplyResources(this.textBoxAnswer, "textBoxAnswer");
            this.textBoxAnswer.BackgroundImage = null;
            this.textBoxAnswer.Font = null;
            this.textBoxAnswer.Name = "textBoxAnswer";
            // 
            // labelDBCreated
            // 
            this.labelDBCreated.AccessibleDescription = null;
            this.labelDBCreated.AccessibleName = null;
            resources.ApplyResources(this.labelDBCreated, "labelDBCreated");
            this.labelDBCreated.Font = null;
            this.labelDBCreated.ForeColor = System.Drawing.Color.Red;
            this.labelDBCreated.Name = "labelDBCreated";
            // 
            // labelFailed
            // 
            this.labelFailed.AccessibleDescription = null;
            this.labelFailed.AccessibleName = null;
            resources.ApplyResources(this.labelFailed, "labelFailed");
            this.labelFailed.Font = null;
            this.labelFailed.ForeColor = System.Drawing.Color.Red;
            this.labelFailed.Name = "labelFailed";
            // 
            // lblWrongConfirmPsw
            // 
            this.lblWrongConfirmPsw.AccessibleDescription = null;
            this.lblWrongConfirmPsw.AccessibleName = null;
            resources.ApplyResources(this.lblWrongConfirmPsw, "lblWrongConfirmPsw");
            this.lblWrongConfirmPsw.Font = null;
            this.lblWrongConfirmPsw.ForeColor = System.Drawing.Color.Red;
            this.lblWrongConfirmPsw.Name = "lblWrongConfirmPsw";
            // 
            // lblWrongPswFrm
            // 
            this.lblWrongPswFrm.AccessibleDescription = null;
            this.lblWrongPswFrm.AccessibleName = null;
            resources.ApplyResources(this.lblWrongPswFrm, "lblWrongPswFrm");
            this.lblWrongPswFrm.Font = null;
            this.lblWrongPswFrm.ForeColor = System.Drawing.Color.Red;
            this.lblWrongPswFrm.Name = "lblWrongPswFrm";
            // 
            // lblWrongEmailFormat
            // 
            this.lblWrongEmailFormat.AccessibleDescription = null;
            this.lblWrongEmailFormat.AccessibleName = null;
            resources.ApplyResources(this.lblWrongEmailFormat, "lblWrongEmailFormat");
            this.lblWrongEmailFormat.Font = null;
            this.lblWrongEmailFormat.ForeColor = System.Drawing.Color.Red;
            this.lblWrongEmailFormat.Name = "lblWrongEmailFormat";
            // 
            // lblInvalidAdminName
            // 
            this.lblInvalidAdminName.AccessibleDescription = null;
            this.lblInvalidAdminName.AccessibleName = null;
            resources.ApplyResources(this.lblInvalidAdminName, "lblInvalidAdminName");
            this.lblInvalidAdminName.Font = null;
            this.lblInvalidAdminName.ForeColor = System.Drawing.Color.Red;
            this.lblInvalidAdminName.Name = "lblInvalidAdminName";
            // 
            // lblStrongPasswordRules
            // 
            this.lblStrongPasswordRules.AccessibleDescription = null;
            this.lblStrongPasswordRules.AccessibleName = null;
            resources.ApplyResources(this.lblStrongPasswordRules, "lblStrongPasswordRules");
            this.lblStrongPasswordRules.Font = null;
            this.lblStrongPasswordRules.ForeColor = System.Drawing.Color.Red;
            this.lblStrongPasswordRules.Name = "lblStrongPasswordRules";
            // 
            // SecurityDatabasePropertiesControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.textBoxQuestion);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblStrongPasswordRules);
            this.Controls.Add(this.lblWrongEmailFormat);
            this.Controls.Add(this.lblInvalidAdminName);
            this.Controls.Add(this.lblWrongPswFrm);
            this.Controls.Add(this.lblWrongConfirmPsw);
            this.Controls.Add(this.labelFailed);
            this.Controls.Add(this.labelDBCreated);
            this.Controls.Add(this.textBoxAnswer);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBoxEMail);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textBoxConfirmPassword);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxAdminName);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxInstanceName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxHostName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxSecurityDBName);
            this.Font = null;
            this.Name = "SecurityDatabasePropertiesControl";
            this.Load += new System.EventHandler(this.SetUpSecurityDbControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// How a mail is sent: straight to the SMTP server, or after the user has filled in (or
    /// checked) its addresses and subject.
    /// </summary>
    public enum SendMethod
    {
        SMTP,
        PromptUser
    }

    /// <summary>An address a mail goes to.</summary>
    public class EmailRecipient
    {
        public string RecipientAddress { get; set; }
    }

    /// <summary>A file sent with a mail.</summary>
    public class EmailAttachment
    {
        public string FilePath { get; set; }
    }

    /// <summary>A mail to send.</summary>
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailRecipient[] Recipients { get; set; }

        public EmailAttachment[] Attachments { get; set; }
    }

    /// <summary>
    /// Sends the console's mails.
    /// </summary>
    public interface IEmailManager
    {
        /// <summary>The SMTP server, port, SSL and account the mails go out through.</summary>
        void ConfigureSmtpServerInfo(SmtpClient client);

        EmailMessage CreateEmailMessage();

        EmailRecipient CreateEmailRecipient();

        EmailAttachment CreateEmailAttachment();

        void SendEmailMessage(EmailMessage message, SendMethod method);
    }

    /// <summary>
    /// Sends mails through the configured SMTP server (System.Net.Mail), from the address of the
    /// server's account. PromptUser first lets the user fill in the recipients and subject, and
    /// tells the user, rather than throwing, when the mail cannot be sent.
    /// </summary>
    public class EmailManager : IEmailManager
    {
        #region Fields

        private static readonly Tracing g_tracer = new Tracing("CoreConsole", "EmailManager");
        private static readonly char[] g_addressSeparators = new char[] { ',', ';', ' ' };

        private readonly object m_lock = new object();
        private SmtpClient m_client;

        #endregion

        #region IEmailManager

        public void ConfigureSmtpServerInfo(SmtpClient client)
        {
            lock (m_lock)
            {
                m_client = client;
            }
        }

        public EmailMessage CreateEmailMessage()
        {
            return new EmailMessage { Recipients = new EmailRecipient[0], Attachments = new EmailAttachment[0] };
        }

        public EmailRecipient CreateEmailRecipient()
        {
            return new EmailRecipient();
        }

        public EmailAttachment CreateEmailAttachment()
        {
            return new EmailAttachment();
        }

        /// <exception cref="InvalidOperationException">SMTP: no SMTP server is configured, or the mail has no recipient.</exception>
        /// <exception cref="SmtpException">SMTP: the server did not take the mail.</exception>
        public void SendEmailMessage(EmailMessage message, SendMethod method)
        {
            if (method == SendMethod.SMTP)
            {
                Send(message);
                return;
            }

            if (!PromptUser(message))
            {
                return;
            }
            try
            {
                Send(message);
            }
            catch (Exception e)
            {
                g_tracer.Error("Cannot send the mail.", e);
                MessageBox.Show(e.Message, "E-mail", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Private methods

        private void Send(EmailMessage message)
        {
            lock (m_lock)
            {
                if (null == m_client || string.IsNullOrEmpty(m_client.Host))
                {
                    throw new InvalidOperationException("No e-mail (SMTP) server is configured.");
                }
                if (null == message.Recipients || 0 == message.Recipients.Length)
                {
                    throw new InvalidOperationException("The e-mail has no recipient.");
                }
                NetworkCredential account = m_client.Credentials as NetworkCredential;
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(null != account ? account.UserName : string.Empty);
                    foreach (EmailRecipient recipient in message.Recipients)
                    {
                        mail.To.Add(recipient.RecipientAddress);
                    }
                    mail.Subject = message.Subject ?? string.Empty;
                    mail.Body = message.Body ?? string.Empty;
                    if (null != message.Attachments)
                    {
                        foreach (EmailAttachment attachment in message.Attachments)
                        {
                            mail.Attachments.Add(new Attachment(attachment.FilePath));
                        }
                    }
                    m_client.Send(mail);
                }
            }
        }

        /// <summary>
        /// Lets the user fill in the recipients and subject; false when the user cancels.
        /// </summary>
        private static bool PromptUser(EmailMessage message)
        {
            using (Form form = new Form())
            {
                TextBox to = new TextBox { Width = 300, Text = string.Join("; ", (message.Recipients ?? new EmailRecipient[0]).Select(r => r.RecipientAddress).ToArray()) };
                TextBox subject = new TextBox { Width = 300, Text = message.Subject ?? string.Empty };
                Button send = new Button { Text = "Send", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

                TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
                layout.Controls.Add(new Label { Text = "To:", AutoSize = true, Anchor = AnchorStyles.Left });
                layout.Controls.Add(to);
                layout.Controls.Add(new Label { Text = "Subject:", AutoSize = true, Anchor = AnchorStyles.Left });
                layout.Controls.Add(subject);
                FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(send);
                layout.Controls.Add(buttons);
                layout.SetColumnSpan(buttons, 2);

                form.Text = "Send E-mail";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.AcceptButton = send;
                form.CancelButton = cancel;
                form.Controls.Add(layout);

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                message.Recipients = to.Text.Split(g_addressSeparators, StringSplitOptions.RemoveEmptyEntries)
                    .Select(address => new EmailRecipient { RecipientAddress = address }).ToArray();
                message.Subject = subject.Text;
                return true;
            }
        }

        #endregion
    }
}

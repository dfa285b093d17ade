/*
 * Collects a customer's contact details and chosen purchase mode, adds the machine name and text
 * from FingerPrint.Value, and emails the request through Gmail's SMTP server, with one key file
 * attached per entry of MainWindow.Schemes. btSend_Click builds the message and email_send sends
 * it; the window closes whether sending succeeds or fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Cryptography;

namespace WpfHairStudio
{
    /// <summary>
    /// Interaction logic for License.xaml
    /// </summary>
    public partial class License : Window
    {
        public License()
        {
            InitializeComponent();
        }

        public void email_send(string message)
        {
            try
            {
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                System.Net.Mail.SmtpClient SmtpServer = new System.Net.Mail.SmtpClient("smtp.gmail.com");

                mail.From = new System.Net.Mail.MailAddress("requests@keyrequests.example");
                mail.To.Add("support@keyrequests.example");
                mail.Subject = "Serial key for PC " + Environment.MachineName;
                mail.Body = message;

                // Each attachment holds the first string FingerPrint.Value returns for one scheme,
                // UTF-8 encoded and named Serial-<scheme>.Key.
                for (int i = 0; i < MainWindow.Schemes.Length; i++)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(FingerPrint.Value(MainWindow.Schemes[i])[0]);

                    MemoryStream ms = new MemoryStream(buffer);

                    var attach = new System.Net.Mail.Attachment(ms, "Serial-" + MainWindow.Schemes[i] + ".Key");

                    mail.Attachments.Add(attach);
                }
                // Port 587 with EnableSsl makes SmtpClient upgrade the connection with STARTTLS
                // before it authenticates.
                SmtpServer.Port = 587;
                SmtpServer.Credentials = new System.Net.NetworkCredential("requests@keyrequests.example", "SMTP_PASSWORD_PLACEHOLDER");
                SmtpServer.EnableSsl = true;
                SmtpServer.Send(mail);
            }
            catch (Exception e1)
            {
                MessageBox.Show("Error contacting support. " + e1.Message);
                // The window closes on failure too; the return skips the success message.
                this.Close();

                return;
            }
            // The window is closed before the confirmation, so the message box appears without the
            // form behind it.
            this.Close();

            MessageBox.Show("Thank you for sending the request for purchasing the Serial Key for SELLATRO Hair Studio. " +
                            "You will receive the Serial Key file within 24 hours.", "Request Sent Successfully",
                            MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btSend_Click(object sender, RoutedEventArgs e)
        {
            string message = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + "\n";
            message += "Region :" + System.Globalization.CultureInfo.CurrentCulture.EnglishName + " \n\n\n\n";

            message += "Name: " + tbName.Text + "\n";
            message += "Phone: " + tbPhoneNo.Text + "\n";
            message += "Email: " + tbEmail.Text + "\n";
            message += "City: " + tbCity.Text + "\n";
            message += "Country: " + tbCountry.Text + "\n";

            message += "Purchase Mode: ";

            // The first checked option wins, in the order Trial, Monthly, Yearly, Full; with none
            // checked the mode is left blank.
            if (cTrialSelected.IsChecked.Value == true)
            {

                message += "Trial\n";
            }
            else if (cMonthly.IsChecked.Value == true)
                message += "Monthly\n";
            else if (cYearly.IsChecked.Value == true)
                message += "Yearly\n";
            else if (cFull.IsChecked.Value == true)
                message += "Full\n";
            else
                message += "\n";



            message += "Serial No: \n";

            // FingerPrint.Value is called here with an empty scheme, and its first string goes
            // into the body.
            message += "\n\n" + FingerPrint.Value("")[0] + "\n";
            message += "Registered for machine: " + Environment.MachineName;

            message += "\n\n\nPlease save the key (sent as an attachment) onto your pc. This key is only valid for the PC from which the above request was made.\n";


            email_send(message);

        }

    }
}

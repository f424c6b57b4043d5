/*
 * Dialog that collects a name, an e-mail address, a subject and a message. Callers read these from
 * its properties after the dialog closes. The text fields are copied on every close, including a
 * cancel. Sent tells the caller whether the user left through the send button with an address
 * entered.
 */
using System.Windows;

namespace UnpackMonitor.Windows {
	/// <summary>
	/// Interaction logic for Contact.xaml
	/// </summary>
	public partial class Contact : Window {
		public bool Sent { get; set; }

		public Contact() {
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// WindowTitle must be set before the window loads for it to take effect.
			this.Title = WindowTitle;
			this.Sent = false;
			this.Closing += Contact_Closing;
		}

		private void Contact_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			ContactName = this.Name.Text;
			From = this.EmailAdress.Text;
			MailMessage = this.Message.Text;
			Subject = this.SubjectField.Text;
		}

		public string WindowTitle { get; set; }
		public string ContactName { get; set; }
		public string From { get; set; }
		public string Subject { get; set; }
		public string MailMessage { get; set; }

		private void SendMail_Click(object sender, RoutedEventArgs e) {
			// Only the e-mail field is required, and the other fields may be left empty.
			if(!string.IsNullOrEmpty(EmailAdress.Text)) {
				this.Sent = true;
				Close();

				return;
			}

			MessageBox.Show("Please enter an e-mail address, so I've be able to contact you.");
		}
	}
}

/*
 * A small Windows Forms window that feeds the static Debug logger. The Add button is also the
 * form's accept button, so Enter triggers it; it passes the text box line to Debug.AddText and
 * clears the box. The Error button builds a two-level exception and hands it to the error dialog,
 * and closing the form disposes the logger.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dalmemex;

namespace DalmemexExample
{
	/// <summary>
	/// Example caller of Dalmemex: typed lines go to the list, the _debug.log beside the exe and,
	/// with the arguments &lt;ircServer&gt; &lt;port&gt; &lt;channel&gt; &lt;botName&gt;, an IRC channel.
	/// </summary>
	class MainForm : Form
	{
		private ListBox lstLog = new ListBox();
		private TextBox txtLine = new TextBox();
		private Button butAdd = new Button();
		private Button butError = new Button();

		MainForm()
		{
			this.Text = "Dalmemex Example";
			this.ClientSize = new Size(400, 300);
			this.txtLine.SetBounds(8, 8, 224, 20);
			this.butAdd.SetBounds(240, 6, 72, 24);
			this.butAdd.Text = "Add";
			this.butAdd.Click += new EventHandler(this.butAdd_Click);
			this.butError.SetBounds(320, 6, 72, 24);
			this.butError.Text = "Error";
			this.butError.Click += new EventHandler(this.butError_Click);
			this.lstLog.SetBounds(8, 40, 384, 252);
			this.Controls.AddRange(new Control[] { this.txtLine, this.butAdd, this.butError, this.lstLog });
			this.AcceptButton = this.butAdd;
			// The list box becomes the display target only after it has been created and placed.
			Debug.SetUp(this.lstLog, true);
		}

		private void butAdd_Click(object sender, EventArgs e)
		{
			Debug.AddText(this.txtLine.Text);
			this.txtLine.Clear();
		}

		private void butError_Click(object sender, EventArgs e)
		{
			try
			{
				try
				{
					int.Parse("not a number");
				}
				catch (Exception inner)
				{
					// Wrapping the FormatException as InnerException gives the dialog a chain of
					// two exceptions to show.
					throw new InvalidOperationException("Example error", inner);
				}
			}
			catch (Exception ex)
			{
				Debug.ShowErrorDialog(ex);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			Debug.Dispose();
			base.OnClosed(e);
		}

		[STAThread]
		static void Main(string[] args)
		{
			// Exactly four arguments configure IRC before the window exists. Any other count skips
			// IRC, and a non-numeric port makes int.Parse throw here.
			if (args.Length == 4)
			{
				Debug.SetUpIrc(args[0], int.Parse(args[1]), args[2], args[3]);
			}
			Application.Run(new MainForm());
		}
	}
}

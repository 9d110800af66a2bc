/*
 * Shows a dialog that describes one exception and lets the user send a report or close it. The
 * exception given to the constructor is kept in m_TargetEx and first read when the form loads. The
 * Load handler fills the type box and the general tab. Each later tab change runs DisplayTabInfo,
 * which fills the selected tab. The general, inner-exception and other-information tabs are filled
 * at most once each, guarded by flags, while the stack-trace tab is rebuilt on every visit.
 * KeyPreview routes typed keys to frmErrorForm_KeyPress, so digits switch tabs and Enter or '/'
 * act as the buttons.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalmemex
{
	/// <summary>
	/// Summary description for frmErrorForm.
	/// </summary>
	internal class frmErrorForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblError;
		private System.Windows.Forms.TabControl tabInfo;
		private System.Windows.Forms.TabPage tabGeneral;
		private System.Windows.Forms.TabPage tabInner;
		private System.Windows.Forms.TabPage tabStack;
		private System.Windows.Forms.Label lblExceptionTargetMethod;
		private System.Windows.Forms.Label lblExceptionSource;
		private System.Windows.Forms.Label lblExceptionMessage;
		private System.Windows.Forms.TabPage tabSpecific;
		private System.Windows.Forms.TreeView trvInnerExceptions;
		private System.Windows.Forms.ListView lstOtherInfo;
		private System.Windows.Forms.ColumnHeader chdName;
		private System.Windows.Forms.ColumnHeader chdDescription;
		/// <summary>
		/// Exception being shown; null when the parameterless constructor is used, which disables
		/// the tab control on load.
		/// </summary>
		private System.Exception m_TargetEx;
		private System.Windows.Forms.TextBox txtExceptionMessageValue;
		private System.Windows.Forms.TextBox txtExceptionSourceValue;
		private System.Windows.Forms.TextBox txtExceptionTargetMethodValue;
		private System.Windows.Forms.TextBox txtExceptionTypeValue;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button butDontSend;
		private System.Windows.Forms.Button butSend;
		private System.Windows.Forms.TextBox txtStacktrace;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set once a tab has been filled so revisiting it does nothing; a failure before the set
		/// leaves the flag false, so the tab is tried again next time.
		/// </summary>
		bool m_hasGeneralBeenCalled = false;
		bool m_hasInnerExceptionBeenCalled = false;
		bool m_hasOtherInformationBeenCalled = false;

		public frmErrorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the parameterless constructor so the controls exist before the exception is
		/// stored; nothing reads it until Load.
		/// </summary>
		internal frmErrorForm(Exception TargetException):this()
		{
			m_TargetEx = TargetException;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.lblError = new System.Windows.Forms.Label();
			this.tabInfo = new System.Windows.Forms.TabControl();
			this.tabGeneral = new System.Windows.Forms.TabPage();
			this.txtExceptionSourceValue = new System.Windows.Forms.TextBox();
			this.txtExceptionTargetMethodValue = new System.Windows.Forms.TextBox();
			this.txtExceptionMessageValue = new System.Windows.Forms.TextBox();
			this.lblExceptionTargetMethod = new System.Windows.Forms.Label();
			this.lblExceptionSource = new System.Windows.Forms.Label();
			this.lblExceptionMessage = new System.Windows.Forms.Label();
			this.tabStack = new System.Windows.Forms.TabPage();
			this.txtStacktrace = new System.Windows.Forms.TextBox();
			this.tabInner = new System.Windows.Forms.TabPage();
			this.trvInnerExceptions = new System.Windows.Forms.TreeView();
			this.tabSpecific = new System.Windows.Forms.TabPage();
			this.lstOtherInfo = new System.Windows.Forms.ListView();
			this.chdName = new System.Windows.Forms.ColumnHeader();
			this.chdDescription = new System.Windows.Forms.ColumnHeader();
			this.txtExceptionTypeValue = new System.Windows.Forms.TextBox();
			this.butSend = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.butDontSend = new System.Windows.Forms.Button();
			this.tabInfo.SuspendLayout();
			this.tabGeneral.SuspendLayout();
			this.tabStack.SuspendLayout();
			this.tabInner.SuspendLayout();
			this.tabSpecific.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblError
			// 
			this.lblError.Location = new System.Drawing.Point(8, 8);
			this.lblError.Name = "lblError";
			this.lblError.Size = new System.Drawing.Size(45, 16);
			this.lblError.TabIndex = 1;
			this.lblError.Text = "Fehler:";
			// 
			// tabInfo
			// 
			this.tabInfo.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.tabInfo.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.tabGeneral,
																				  this.tabStack,
																				  this.tabInner,
																				  this.tabSpecific});
			this.tabInfo.Location = new System.Drawing.Point(8, 32);
			this.tabInfo.Name = "tabInfo";
			this.tabInfo.SelectedIndex = 0;
			this.tabInfo.Size = new System.Drawing.Size(499, 269);
			this.tabInfo.TabIndex = 12;
			this.tabInfo.SelectedIndexChanged += new System.EventHandler(this.tabInfo_SelectedIndexChanged);
			// 
			// tabGeneral
			// 
			this.tabGeneral.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.txtExceptionSourceValue,
																					 this.txtExceptionTargetMethodValue,
																					 this.txtExceptionMessageValue,
																					 this.lblExceptionTargetMethod,
																					 this.lblExceptionSource,
																					 this.lblExceptionMessage});
			this.tabGeneral.Location = new System.Drawing.Point(4, 22);
			this.tabGeneral.Name = "tabGeneral";
			this.tabGeneral.Size = new System.Drawing.Size(491, 243);
			this.tabGeneral.TabIndex = 0;
			this.tabGeneral.Text = "Allgemein";
			// 
			// txtExceptionSourceValue
			// 
			this.txtExceptionSourceValue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.txtExceptionSourceValue.Location = new System.Drawing.Point(72, 157);
			this.txtExceptionSourceValue.Name = "txtExceptionSourceValue";
			this.txtExceptionSourceValue.ReadOnly = true;
			this.txtExceptionSourceValue.Size = new System.Drawing.Size(416, 20);
			this.txtExceptionSourceValue.TabIndex = 21;
			this.txtExceptionSourceValue.TabStop = false;
			this.txtExceptionSourceValue.Text = "";
			this.txtExceptionSourceValue.TextChanged += new System.EventHandler(this.txtExceptionSourceValue_TextChanged);
			// 
			// txtExceptionTargetMethodValue
			// 
			this.txtExceptionTargetMethodValue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.txtExceptionTargetMethodValue.Location = new System.Drawing.Point(72, 185);
			this.txtExceptionTargetMethodValue.Name = "txtExceptionTargetMethodValue";
			this.txtExceptionTargetMethodValue.ReadOnly = true;
			this.txtExceptionTargetMethodValue.Size = new System.Drawing.Size(416, 20);
			this.txtExceptionTargetMethodValue.TabIndex = 19;
			this.txtExceptionTargetMethodValue.TabStop = false;
			this.txtExceptionTargetMethodValue.Text = "";
			// 
			// txtExceptionMessageValue
			// 
			this.txtExceptionMessageValue.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtExceptionMessageValue.Location = new System.Drawing.Point(72, 8);
			this.txtExceptionMessageValue.Multiline = true;
			this.txtExceptionMessageValue.Name = "txtExceptionMessageValue";
			this.txtExceptionMessageValue.ReadOnly = true;
			this.txtExceptionMessageValue.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtExceptionMessageValue.Size = new System.Drawing.Size(416, 142);
			this.txtExceptionMessageValue.TabIndex = 18;
			this.txtExceptionMessageValue.TabStop = false;
			this.txtExceptionMessageValue.Text = "";
			// 
			// lblExceptionTargetMethod
			// 
			this.lblExceptionTargetMethod.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lblExceptionTargetMethod.Location = new System.Drawing.Point(-8, 185);
			this.lblExceptionTargetMethod.Name = "lblExceptionTargetMethod";
			this.lblExceptionTargetMethod.Size = new System.Drawing.Size(72, 16);
			this.lblExceptionTargetMethod.TabIndex = 16;
			this.lblExceptionTargetMethod.Text = "Methode:";
			this.lblExceptionTargetMethod.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblExceptionSource
			// 
			this.lblExceptionSource.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lblExceptionSource.Location = new System.Drawing.Point(16, 157);
			this.lblExceptionSource.Name = "lblExceptionSource";
			this.lblExceptionSource.Size = new System.Drawing.Size(48, 16);
			this.lblExceptionSource.TabIndex = 14;
			this.lblExceptionSource.Text = "Quelle:";
			this.lblExceptionSource.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblExceptionMessage
			// 
			this.lblExceptionMessage.Location = new System.Drawing.Point(0, 8);
			this.lblExceptionMessage.Name = "lblExceptionMessage";
			this.lblExceptionMessage.Size = new System.Drawing.Size(64, 16);
			this.lblExceptionMessage.TabIndex = 12;
			this.lblExceptionMessage.Text = "Nachricht:";
			this.lblExceptionMessage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tabStack
			// 
			this.tabStack.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.txtStacktrace});
			this.tabStack.Location = new System.Drawing.Point(4, 22);
			this.tabStack.Name = "tabStack";
			this.tabStack.Size = new System.Drawing.Size(491, 243);
			this.tabStack.TabIndex = 2;
			this.tabStack.Text = "Stack Trace";
			// 
			// txtStacktrace
			// 
			this.txtStacktrace.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtStacktrace.Location = new System.Drawing.Point(8, 8);
			this.txtStacktrace.Multiline = true;
			this.txtStacktrace.Name = "txtStacktrace";
			this.txtStacktrace.Size = new System.Drawing.Size(472, 224);
			this.txtStacktrace.TabIndex = 0;
			this.txtStacktrace.Text = "textBox1";
			// 
			// tabInner
			// 
			this.tabInner.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.trvInnerExceptions});
			this.tabInner.Location = new System.Drawing.Point(4, 22);
			this.tabInner.Name = "tabInner";
			this.tabInner.Size = new System.Drawing.Size(491, 243);
			this.tabInner.TabIndex = 1;
			this.tabInner.Text = "Inner Exception Trace";
			// 
			// trvInnerExceptions
			// 
			this.trvInnerExceptions.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.trvInnerExceptions.ImageIndex = -1;
			this.trvInnerExceptions.Location = new System.Drawing.Point(8, 8);
			this.trvInnerExceptions.Name = "trvInnerExceptions";
			this.trvInnerExceptions.SelectedImageIndex = -1;
			this.trvInnerExceptions.Size = new System.Drawing.Size(474, 229);
			this.trvInnerExceptions.TabIndex = 0;
			// 
			// tabSpecific
			// 
			this.tabSpecific.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.lstOtherInfo});
			this.tabSpecific.Location = new System.Drawing.Point(4, 22);
			this.tabSpecific.Name = "tabSpecific";
			this.tabSpecific.Size = new System.Drawing.Size(491, 243);
			this.tabSpecific.TabIndex = 3;
			this.tabSpecific.Text = "Andere Information";
			// 
			// lstOtherInfo
			// 
			this.lstOtherInfo.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lstOtherInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.chdName,
																							this.chdDescription});
			this.lstOtherInfo.Location = new System.Drawing.Point(8, 8);
			this.lstOtherInfo.Name = "lstOtherInfo";
			this.lstOtherInfo.Size = new System.Drawing.Size(474, 229);
			this.lstOtherInfo.TabIndex = 0;
			this.lstOtherInfo.View = System.Windows.Forms.View.Details;
			// 
			// chdName
			// 
			this.chdName.Text = "Name";
			this.chdName.Width = 120;
			// 
			// chdDescription
			// 
			this.chdDescription.Text = "Description";
			this.chdDescription.Width = 220;
			// 
			// txtExceptionTypeValue
			// 
			this.txtExceptionTypeValue.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtExceptionTypeValue.Location = new System.Drawing.Point(53, 6);
			this.txtExceptionTypeValue.Name = "txtExceptionTypeValue";
			this.txtExceptionTypeValue.ReadOnly = true;
			this.txtExceptionTypeValue.Size = new System.Drawing.Size(440, 20);
			this.txtExceptionTypeValue.TabIndex = 20;
			this.txtExceptionTypeValue.TabStop = false;
			this.txtExceptionTypeValue.Text = "";
			// 
			// butSend
			// 
			this.butSend.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.butSend.Location = new System.Drawing.Point(7, 304);
			this.butSend.Name = "butSend";
			this.butSend.Size = new System.Drawing.Size(97, 32);
			this.butSend.TabIndex = 21;
			this.butSend.Text = "Senden";
			this.butSend.Click += new System.EventHandler(this.butSend_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label1.Location = new System.Drawing.Point(216, 304);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 39);
			this.label1.TabIndex = 22;
			this.label1.Text = "Bitte senden Sie uns den Fehler damit wir unser Produkt noch besser machen können" +
				".  Sie benötigen eine Internet Verbindung.";
			// 
			// butDontSend
			// 
			this.butDontSend.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.butDontSend.Location = new System.Drawing.Point(112, 304);
			this.butDontSend.Name = "butDontSend";
			this.butDontSend.Size = new System.Drawing.Size(96, 32);
			this.butDontSend.TabIndex = 23;
			this.butDontSend.Text = "nicht Senden";
			this.butDontSend.Click += new System.EventHandler(this.butDontSend_Click);
			// 
			// frmErrorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 342);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butDontSend,
																		  this.label1,
																		  this.butSend,
																		  this.txtExceptionTypeValue,
																		  this.tabInfo,
																		  this.lblError});
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.Name = "frmErrorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fehler";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.frmErrorForm_KeyPress);
			this.Load += new System.EventHandler(this.frmError_Load);
			this.tabInfo.ResumeLayout(false);
			this.tabGeneral.ResumeLayout(false);
			this.tabStack.ResumeLayout(false);
			this.tabInner.ResumeLayout(false);
			this.tabSpecific.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fills the header and the first tab at load, because SelectedIndexChanged does not fire
		/// for the tab that is already selected.
		/// </summary>
		private void frmError_Load(object sender, System.EventArgs e)
		{
			if(m_TargetEx != null)
			{
				this.txtExceptionTypeValue.Text = m_TargetEx.GetType().FullName;
				DisplayGeneralInformation();
			}
			else
			{
				tabInfo.Enabled = false;
				this.txtExceptionTypeValue.Text = "Unknown";
			}

            if (Debug.EnableProworkxKeys)
            {
                this.butSend.Text += "(Ent)";
                this.butDontSend.Text += "(/)";
            }

            // Starts with the send button focused.
            this.butSend.Focus();

		}

		private void DisplayGeneralInformation()
		{
			if(!m_hasGeneralBeenCalled)
			{
				try
				{
					this.txtExceptionMessageValue.Text = m_TargetEx.Message;
					this.txtExceptionSourceValue.Text = m_TargetEx.Source;
					this.txtExceptionTargetMethodValue.Text = GetTargetMethodFormat(m_TargetEx);
					// The flag is set only after all three fields are filled.
					m_hasGeneralBeenCalled=true;
				}
				catch{}
			}
		}

		/// <summary>
		/// Builds "[Assembly]Type::Method()" from the method the exception was thrown in, e.g. a
		/// throw in method Baz of type Foo.Bar in assembly Lib gives "[Lib]Foo.Bar::Baz()".
		/// </summary>
		private string GetTargetMethodFormat(System.Exception Ex)
		{
			// An exception that was never thrown has no target method.
			if (Ex.TargetSite == null)
			{
				return string.Empty;
			}
			return "[" + Ex.TargetSite.DeclaringType.Assembly.GetName().Name + "]" + Ex.TargetSite.DeclaringType + "::" + Ex.TargetSite.Name + "()";
		}

		/// <summary>
		/// Collects the public properties of the exception's runtime type whose names do not exist
		/// on System.Exception. For example, an ArgumentException yields ParamName, while Message
		/// and StackTrace are dropped. An exception from any getter ends the loop and returns the
		/// entries gathered so far.
		/// </summary>
		private Hashtable GetCustomExceptionInfo(System.Exception Ex)
		{
			Hashtable CustomExceptionInfo = new Hashtable();

			try
			{			
				System.Reflection.PropertyInfo[] PropInfos = Ex.GetType().GetProperties();
				Type TargetProperty;

				foreach(System.Reflection.PropertyInfo PropInfo in PropInfos)
				{
					TargetProperty = typeof(System.Exception);
				
					if(TargetProperty.GetProperty(PropInfo.Name) == null)
					{
						CustomExceptionInfo.Add(PropInfo.Name, PropInfo.GetValue(Ex,null));
					}
				}
			}
			catch{}
			return CustomExceptionInfo;
		}

		/// <summary>
		/// Nests the exception chain: each exception becomes a node with its message and target
		/// method as children, and its inner exception is added as a further child. If A wraps B,
		/// A's node holds A's message, A's method and B's node.
		/// </summary>
		private void DisplayInnerExceptionTrace()
		{
			try
			{
				if(!m_hasInnerExceptionBeenCalled)
				{
					System.Exception TargetEx = m_TargetEx;
				
					TreeNode PrevTreeNode = null;
					TreeNode tndExceptionMessage = null;
					TreeNode tndExceptionType = null;
					TreeNode tndExceptionTargetSite = null;

					this.trvInnerExceptions.BeginUpdate();
					while(TargetEx != null)
					{
						tndExceptionType = new TreeNode(TargetEx.GetType().FullName);
						tndExceptionMessage = new TreeNode(TargetEx.Message);	
						tndExceptionTargetSite = new TreeNode(GetTargetMethodFormat(TargetEx));
						tndExceptionType.Nodes.Add(tndExceptionMessage);
						tndExceptionType.Nodes.Add(tndExceptionTargetSite);

						if(PrevTreeNode == null)
						{
							trvInnerExceptions.Nodes.Add(tndExceptionType);
						}
						else
						{
							PrevTreeNode.Nodes.Add(tndExceptionType);
						}
			
						PrevTreeNode = tndExceptionType;
					
						TargetEx = TargetEx.InnerException;
					}
					this.trvInnerExceptions.EndUpdate();
					m_hasInnerExceptionBeenCalled = true;
				}
			}
			catch{}
		}

		private void DisplayStackTrace()
		{
            Debug.EnableProworkxKeys = true;

			// Cleared first because this tab has no guard flag and is rebuilt on each visit.
			this.txtStacktrace.Text = string.Empty;
			try
			{
				// With no outer trace, inner traces are skipped as well; otherwise each inner
				// trace is appended after a blank line, from outermost to innermost.
				if(m_TargetEx.StackTrace!=null)
				{
                
					this.txtStacktrace.Text = m_TargetEx.StackTrace;
					Exception objexception;
					objexception = m_TargetEx;
					while(objexception.InnerException!=null)
					{
						objexception = objexception.InnerException;
						this.txtStacktrace.Text += "\r\n\r\n"+objexception.StackTrace;
					}
				}
			}
			catch{}
		}

		private void DisplayOtherInformation()
		{

			try
			{
				if(!m_hasOtherInformationBeenCalled)
				{
					Hashtable CustomException = GetCustomExceptionInfo(m_TargetEx);
					IDictionaryEnumerator LoopEnum = CustomException.GetEnumerator();

					ListViewItem lvwRow;

					// Items come from a Hashtable, so their order is not fixed.
					this.lstOtherInfo.Items.Clear();
					this.lstOtherInfo.BeginUpdate();
					while(LoopEnum.MoveNext())
					{
						lvwRow= new ListViewItem(LoopEnum.Key.ToString());
						// Properties whose value is null get a name cell only, with no
						// description.
						if(LoopEnum.Value!=null)
							lvwRow.SubItems.Add(LoopEnum.Value.ToString());
						this.lstOtherInfo.Items.Add(lvwRow);
					}
					this.lstOtherInfo.EndUpdate();
					m_hasOtherInformationBeenCalled = true;
				}
			}
			catch{}
		}

		private void DisplayTabInfo()
		{
			try
			{
				switch(tabInfo.SelectedIndex)
				{
					case 0:		// General
						DisplayGeneralInformation();
						break;
					case 1:		// Stack Trace
						DisplayStackTrace();
						break;
					case 2:		// Inner Exception
						DisplayInnerExceptionTrace();
						break;
					case 3:		// Other Info
						DisplayOtherInformation();
						break;
				}
			}
			catch{}
		}

		private void tabInfo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DisplayTabInfo();
		}

		private void butSend_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Disabled so the report cannot be started twice while the call is running; the
				// catch block enables it again.
				butSend.Enabled = false;
				zalroVik.localhost.Debug FError = new zalroVik.localhost.Debug();
				FError.Url ="http://debug.example/debug.asmx";					

				// Machine, user, executable path, OS and runtime version, which are sent as one
				// text block.
				string infos = Environment.MachineName +", "+ "User: " + Environment.UserName +
					"\r\n"+"Path: " + Application.ExecutablePath +
					"\r\n"+"OS " + Environment.OSVersion + ", NET: " + Environment.Version;

				Exception ex;
				System.Text.StringBuilder stackTraces = new System.Text.StringBuilder();
				ex =m_TargetEx;
				// Appends message and stack trace for each exception in the chain, outermost
				// first.
				do 
				{
					stackTraces.Append(ex.Message+"\r\n"+ex.StackTrace+"\r\n");
					ex = ex.InnerException;
				} while(ex!=null);
   
				FError.DebugInfo(Application.ProductName,Application.ProductVersion,  Debug.Lizenz, 
					infos,stackTraces.ToString(), string.Empty); 

				MessageBox.Show("Vielen Dank!");
				// The dialog closes only after a successful send. On failure it stays open with
				// the error shown and the button enabled again.
				Close();
			}
			catch(Exception ex)
			{
				MessageBox.Show("Fehler beim Senden: "+ex.Message);
				butSend.Enabled = true;
			}
		}


		private void butDontSend_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void frmErrorForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			switch(e.KeyChar)
			{
				case '/':
					butDontSend_Click(null,null);
					break;
				// Enter arrives as the carriage-return character, which has the same value as
				// Keys.Enter, so pressing it sends the report.
				case (char)Keys.Enter:
					butSend_Click(null,null);
					break;
				case '1':
                    tabInfo.SelectedTab = tabGeneral;
					break;
				case '2':
					tabInfo.SelectedTab = tabStack;
					break;
				case '3':
					tabInfo.SelectedTab = tabInner;
					break;
				case '4':
                    tabInfo.SelectedTab = tabSpecific;
					break;
				default:
					break;
			}

		}

		private void txtExceptionSourceValue_TextChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}

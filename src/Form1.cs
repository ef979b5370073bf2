using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.VisualBasic;

namespace Comm_CF
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdRead;
		private System.Windows.Forms.Button cmdCtr;
		private System.Windows.Forms.TextBox txtStatus;
		private System.Windows.Forms.TextBox txtMsg;
		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Label Label3;
		private System.Windows.Forms.TextBox txtPhone;
		private System.Windows.Forms.Button cmdDis;
		private System.Windows.Forms.Button cmdSend;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
				CommPort.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmdRead = new System.Windows.Forms.Button();
			this.cmdCtr = new System.Windows.Forms.Button();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.txtMsg = new System.Windows.Forms.TextBox();
			this.Label1 = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.Label3 = new System.Windows.Forms.Label();
			this.txtPhone = new System.Windows.Forms.TextBox();
			this.cmdDis = new System.Windows.Forms.Button();
			this.cmdSend = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cmdRead
			// 
			this.cmdRead.Location = new System.Drawing.Point(16, 104);
			this.cmdRead.Name = "cmdRead";
			this.cmdRead.Size = new System.Drawing.Size(128, 48);
			this.cmdRead.TabIndex = 0;
			this.cmdRead.Text = "Read Messages";
			this.cmdRead.Click += new System.EventHandler(this.cmdRead_Click);
			// 
			// cmdCtr
			// 
			this.cmdCtr.Location = new System.Drawing.Point(24, 256);
			this.cmdCtr.Name = "cmdCtr";
			this.cmdCtr.Size = new System.Drawing.Size(128, 32);
			this.cmdCtr.TabIndex = 1;
			this.cmdCtr.Text = "Connect";
			this.cmdCtr.Click += new System.EventHandler(this.cmdCtr_Click);
			// 
			// txtStatus
			// 
			this.txtStatus.Location = new System.Drawing.Point(320, 104);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.Size = new System.Drawing.Size(288, 184);
			this.txtStatus.TabIndex = 2;
			this.txtStatus.Text = "";
			// 
			// txtMsg
			// 
			this.txtMsg.Location = new System.Drawing.Point(24, 24);
			this.txtMsg.Multiline = true;
			this.txtMsg.Name = "txtMsg";
			this.txtMsg.Size = new System.Drawing.Size(584, 72);
			this.txtMsg.TabIndex = 3;
			this.txtMsg.Text = "";
			// 
			// Label1
			// 
			this.Label1.Location = new System.Drawing.Point(544, 0);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(64, 24);
			this.Label1.TabIndex = 4;
			this.Label1.Text = "C#->Cf";
			// 
			// Label2
			// 
			this.Label2.Location = new System.Drawing.Point(424, 64);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(56, 16);
			this.Label2.TabIndex = 5;
			this.Label2.Text = "Response";
			// 
			// Label3
			// 
			this.Label3.Location = new System.Drawing.Point(40, 56);
			this.Label3.Name = "Label3";
			this.Label3.TabIndex = 6;
			this.Label3.Text = "Cf->C#";
			// 
			// txtPhone
			// 
			this.txtPhone.Location = new System.Drawing.Point(32, 224);
			this.txtPhone.Name = "txtPhone";
			this.txtPhone.TabIndex = 7;
			this.txtPhone.Text = "Phone";
			// 
			// cmdDis
			// 
			this.cmdDis.Location = new System.Drawing.Point(24, 304);
			this.cmdDis.Name = "cmdDis";
			this.cmdDis.Size = new System.Drawing.Size(128, 32);
			this.cmdDis.TabIndex = 1;
			this.cmdDis.Text = "Disconnect";
			this.cmdDis.Click += new System.EventHandler(this.cmdDis_Click);
			// 
			// cmdSend
			// 
			this.cmdSend.Location = new System.Drawing.Point(496, 264);
			this.cmdSend.Name = "cmdSend";
			this.cmdSend.TabIndex = 8;
			this.cmdSend.Text = "Send";
			this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
			this.ClientSize = new System.Drawing.Size(656, 350);
			this.Controls.Add(this.cmdSend);
			this.Controls.Add(this.txtPhone);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.Label1);
			this.Controls.Add(this.txtMsg);
			this.Controls.Add(this.txtStatus);
			this.Controls.Add(this.cmdDis);
			this.Controls.Add(this.cmdRead);
			this.Controls.Add(this.cmdCtr);
			this.Name = "Form1";
			this.Text = "Comm-CF";
			this.ResumeLayout(false);

		}
		#endregion

		#region "port functions"
		/// <summary>
		/// Fixed to COM1 at 9600 baud, 8 data bits, no parity, one stop bit; the port and speed
		/// cannot be changed at run time.
		/// </summary>
		SerialPort CommPort = new SerialPort("COM1", 9600, Parity.None, 8, StopBits.One);

		/// <summary>
		/// Busy-waits up to timeout milliseconds for a chunk and returns it with every \x01
		/// character removed, or "" if the modem stays silent that long.
		/// </summary>
		private string GetComm(int timeout)
		{
			string inStr = "";
			DateTime until = DateTime.Now.AddMilliseconds(timeout);
			while (inStr == "" && DateTime.Now < until) {
				if (CommPort.BytesToRead > 0) {
					inStr = CommPort.ReadExisting();
				}
			}
			return inStr.Replace(Convert.ToChar(1).ToString(), "");
		}

		/// <summary>
		/// Writes the command followed by CR LF, then keeps appending reads until termStr appears
		/// or a read times out empty. If "ERROR" shows up first, ":termStr:" is appended and the
		/// loop stops, so callers get the error text rather than a hang. With the port closed it
		/// writes nothing and returns "".
		/// </summary>
		private string SendGsmCommand(string cmdStr, string termStr)
		{
			string reply = null;
			if (!CommPort.IsOpen) {
				return "";
			}
			CommPort.Write(cmdStr + Convert.ToChar(13) + Convert.ToChar(10));
			reply = GetComm(300);
			Application.DoEvents();
			// An empty termStr is contained in any string, so the loop is skipped and only the
			// first chunk is returned.
			while (!reply.Contains(termStr)) {
				if (reply.Contains("ERROR")) {
					reply = reply + ":" + termStr + ":";
					break;
				}
				Application.DoEvents();
				string chunk = GetComm(300);
				if (chunk == "") {
					break;
				}
				reply += chunk;
			}
			Application.DoEvents();
			return reply;
		}

		#endregion "port functions"
		#region "GSM Functions"

		private string DecodeSMS(string txt)
		{
			return Module1.OctetsToSeptets(txt);
		}

		/// <summary>
		/// The first hex pair read from offset 2 is doubled into a character count. The user data
		/// is then taken from offset 14 onward. For example, "0A" gives 20 hex characters.
		/// </summary>
		private string DecodeMessage(string txt)
		{
			string s = txt.Substring(2, 2);
			int tslen = (int)Math.Round(Conversion.Val("&H" + s) * 2);
			return DecodeSMS(txt.Substring(14, tslen));
		}

		private string DecodeHeader(string txt)
		{
			return txt.Substring(4, 10);
		}

		public string EncodePDU(string ph, string msg)
		{
			// The header starts with the fixed "0011000B91" (a relative validity period follows).
			// Then come the nibble-swapped phone digits, "0000FF" (FF is the validity period), and
			// the message length in septets as two hex digits. The packed septets follow as they are.
			string header = "0011000B91" + Module1.FormatPhone(ph) + "0000FF" + String_Hex_Byte(msg.Length);

			return header + Module1.septetsToOctets(msg);
		}

		private string String_Hex_Byte(int num)
		{
			int r = num % 16;
			int h = (int)Math.Floor(num / 16d);
			string a = HexDigit(h);
			string b = HexDigit(r);
			return a + b;
		}

		/// <summary>
		/// Swaps each pair of characters. An odd-length input throws on the last pair.
		/// </summary>
		public string String_Bin(string str)
		{
			string a = "";
			for (int counter = 0; counter < str.Length;counter += 2) {
				string b = (str.Substring(counter, 1));
				string c = b;
				b = str.Substring(counter + 1, 1);
				a += b + c;
			}
			return a;
		}

		private string HexDigit(int digit)
		{
			string hexnum;
			switch (digit) {
				case 0:
					hexnum = "0";
					break;
				case 1:
					hexnum = "1";
					break;
				case 2:
					hexnum = "2";
					break;
				case 3:
					hexnum = "3";
					break;
				case 4:
					hexnum = "4";
					break;
				case 5:
					hexnum = "5";
					break;
				case 6:
					hexnum = "6";
					break;
				case 7:
					hexnum = "7";
					break;
				case 8:
					hexnum = "8";
					break;
				case 9:
					hexnum = "9";
					break;
				case 10:
					hexnum = "A";
					break;
				case 11:
					hexnum = "B";
					break;
				case 12:
					hexnum = "C";
					break;
				case 13:
					hexnum = "D";
					break;
				case 14:
					hexnum = "E";
					break;
				case 15:
					hexnum = "F";
					break;
				default:
					hexnum = null;
					break;
			}
			return hexnum;
		}

		private string AnaliseReceivedMessage(string inStr)
		{
			string Results = "";
			inStr = inStr.Replace(Strings.Chr(13).ToString(), "");
			inStr = inStr.Replace(Strings.Chr(10).ToString(), "");
			// Spaces become "г" so they cannot be confused with the field separators that follow.
			// Splitting on '+' gives one entry per response line, and ',' splits the fields within
			// it.
			inStr = inStr.Replace(Strings.Chr(32).ToString(), "г");
			string[] lines = inStr.Split('+');
			foreach (string line in lines) {
				Application.DoEvents();
				string[] fields = line.Split(',');
				switch (fields[0]) {
					case "":
					case "OK":
						break;
					case "CMGF: 0":
						break;
					case "CMGS: 0":
						break;
					case "CMGR":
						// A CMGR line needs at least five comma fields, or indexing throws.
						string Message = DecodeMessage(fields[4]);
						Results = Results + "Sender Number: " + DecodeHeader(fields[2]) + ", Message: " + Message + Strings.Chr(13) + Strings.Chr(10);
						break;
					default:
						Results = Results + "An error occured while geting Messages: " + fields[0] + Strings.Chr(13) + Strings.Chr(10);
						break;
				}
			}
			return Results;
		}
		#endregion "GSM Functions"

		private void ReadMessages()
		{
			// This function reads all messages int da GSM module and prints them on txtStatus
			string ReadingRes = null;
			string inMessage = "";
			string LastResult = null;
			int Slot = 0;
			txtStatus.Text = "";
			// Reads slot 1, 2, 3, ... until a slot's response decodes to nothing.
			do {
				Slot = Slot + 1;
				inMessage = SendGsmCommand("at+cmgr=" + Convert.ToString(Slot), "OK");
				LastResult = AnaliseReceivedMessage(inMessage);
				ReadingRes = ReadingRes + LastResult;
			} while (!(LastResult == ""));
			txtStatus.Text = ReadingRes;
		}

		private void cmdRead_Click(System.Object sender, System.EventArgs e)
		{
			ReadMessages();
		}

		private void cmdCtr_Click(System.Object sender, System.EventArgs e)
		{
			try {
				CommPort.Open();
			} catch (Exception) {
			}
			if (CommPort.IsOpen) {
				txtStatus.Text = "Connected";
			} else {
				txtStatus.Text = "Error - Check that the Port Number, Baud Speed, and serial cable are correct";
			}
		}

		private void cmdDis_Click(System.Object sender, System.EventArgs e)
		{
			// An empty terminator makes this return after the first chunk of reply.
			SendGsmCommand("+++", "");
			CommPort.Close();
			txtStatus.Text = "Disconnected";
		}

		private void cmdSend_Click(System.Object sender, System.EventArgs e)
		{
			string CR = Convert.ToChar(13).ToString() + Convert.ToChar(10).ToString();

			SendGsmCommand("at+cmgf=0", "OK"); //Set the GSM in PDU mode

			txtMsg.Text = txtMsg.Text.Trim().Replace(CR, " ");

			// The length is the PDU's octet count (two hex digits each) less its leading SMSC octet.
			string pdu = EncodePDU(txtPhone.Text, txtMsg.Text);
			SendGsmCommand("at+cmgs=" + Convert.ToString(pdu.Length / 2 - 1), ">");

			// The modem must already have returned the ">" prompt before the PDU and Ctrl+Z are
			// sent.
			string ok = SendGsmCommand(pdu + Convert.ToChar(26), "OK"); //Convert.ToChar(26) = Ctrl + Z, This will send the message
			txtStatus.Text = txtStatus.Text + ok;
		}
	}
}

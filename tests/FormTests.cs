/*
 * Drives Form1 through its buttons against a Python modem process that creates COM1 in the working
 * directory and answers from inbox.txt, reading txtStatus after each click. A Modem is started
 * before Connected() opens the port, and tests click cmdDis before the modem is killed. EncodePDU
 * is checked on its own with no modem.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Comm_CF.Tests
{
	/// <summary>
	/// Starts the modem stand-in (stubs/modem.py) with the inbox given, linking COM1 in the
	/// working directory, and stops it when disposed.
	/// </summary>
	public sealed class Modem : IDisposable
	{
		public readonly Process Process;

		public Modem(string inbox)
		{
			File.WriteAllText("inbox.txt", inbox);
			// Removing any old COM1 lets the loop below wait for the one the new process creates.
			File.Delete("COM1");
			// Redirecting stdout lets a test read each line the process prints for a sent message.
			var start = new ProcessStartInfo("python3", "modem.py COM1 inbox.txt") { UseShellExecute = false, RedirectStandardOutput = true };
			Process = Process.Start(start);
			// Waits at most 100 × 50 ms = 5 s, then goes on even if COM1 never appeared.
			for (int i = 0; i < 100 && !File.Exists("COM1"); i++)
				Thread.Sleep(50);
		}

		/// <summary>Sends the stand-in a signal, e.g. STOP to silence it and CONT to wake it.</summary>
		public void Signal(string name)
		{
			// WaitForExit makes sure the signal has been sent before the test moves on.
			Process.Start("kill", "-" + name + " " + Process.Id).WaitForExit();
		}

		public void Dispose()
		{
			Process.Kill();
			Process.WaitForExit();
		}
	}

	public class FormTests
	{
		/// <summary>
		/// PerformClick runs the handler on this thread, so the status text is already updated when
		/// it is read.
		/// </summary>
		static string Click(Form1 form, string button)
		{
			((Button)form.Controls[button]).PerformClick();
			return form.Controls["txtStatus"].Text;
		}

		static Form1 Connected()
		{
			var form = new Form1();
			form.Show();
			Assert.Equal("Connected", Click(form, "cmdCtr"));
			return form;
		}

		[Fact]
		public void DisconnectThenConnectAgain()
		{
			using (new Modem(""))
			using (var form = Connected())
			{
				Assert.Equal("Connected", Click(form, "cmdCtr"));
				Assert.Equal("Disconnected", Click(form, "cmdDis"));
				// A second disconnect must leave the status unchanged.
				Assert.Equal("Disconnected", Click(form, "cmdDis"));
				Assert.Equal("Connected", Click(form, "cmdCtr"));
				Click(form, "cmdDis");
			}
		}

		[Fact]
		public void ConnectWithoutAPortShowsTheError()
		{
			// With no modem and no COM1, connecting must fail.
			File.Delete("COM1");
			using (var form = new Form1())
			{
				form.Show();
				Assert.StartsWith("Error - Check", Click(form, "cmdCtr"));
			}
		}

		[Fact]
		public void SendSmsReachesTheModem()
		{
			using (var modem = new Modem(""))
			using (var form = Connected())
			{
				form.Controls["txtPhone"].Text = "31612345678F";
				form.Controls["txtMsg"].Text = "hello world";
				string status = Click(form, "cmdSend");
				// The trailing F of the phone number is not in the number the modem reports.
				Assert.Equal("sent to 31612345678: hello world", modem.Process.StandardOutput.ReadLine());
				Assert.Contains("+CMGS:", status);
				Assert.Contains("OK", status);
				Click(form, "cmdDis");
			}
		}

		[Fact]
		public void SendWithEmptyPhoneShowsTheModemsError()
		{
			using (new Modem(""))
			using (var form = Connected())
			{
				form.Controls["txtPhone"].Text = "";
				form.Controls["txtMsg"].Text = "hello world";
				Assert.Contains("+CMS ERROR: 304", Click(form, "cmdSend"));
				Click(form, "cmdDis");
			}
		}

		[Fact]
		public void EncodePduCarriesNumberAndText()
		{
			Assert.Equal("0011000B911316325476F80000FF05E8329BFD06", new Form1().EncodePDU("31612345678F", "hello"));
			// The same PDU results with or without the trailing F.
			Assert.Equal("0011000B911316325476F80000FF05E8329BFD06", new Form1().EncodePDU("31612345678", "hello"));
			// Empty text ends the PDU with a length of 00 and no user data.
			Assert.Equal("0011000B911316325476F80000FF00", new Form1().EncodePDU("31612345678F", ""));
		}

		[Fact]
		public void ReadMessagesShowsEveryMessage()
		{
			using (var modem = new Modem("0612345678\thello\n0687654321\tSecond message here\n0611111111\t\n"))
			using (var form = Connected())
			{
				Assert.Equal("Sender Number: 0612345678, Message: hello\r\nSender Number: 0687654321, Message: Second message here\r\nSender Number: 0611111111, Message: \r\n", Click(form, "cmdRead"));
				// A silent modem ends the read before it wakes five seconds later.
				modem.Signal("STOP");
				// The timer sends CONT after 5000 ms, while this read returns empty.
				using (new System.Threading.Timer(_ => modem.Signal("CONT"), null, 5000, Timeout.Infinite))
					Assert.Equal("", Click(form, "cmdRead"));
				// Sends CONT again in case the read returned before the timer fired.
				modem.Signal("CONT");
				Click(form, "cmdDis");
			}
		}
	}
}

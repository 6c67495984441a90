using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using AIOWDMNet;
using DIO;
using Xunit;

namespace PCIWDG3.Tests
{
	// One class, so that no two tests run at once: they share AIOWDM_CARDS and Form1's static timer,
	// which ticks every form made so far; only the Test job pumps messages with it running.
	public class Form1Tests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test starts with the variable unset.
		/// </summary>
		public Form1Tests()
		{
			Environment.SetEnvironmentVariable("AIOWDM_CARDS", null);	// unset: one PCI-WDG-CSM
		}

		static Form1 Shown()
		{
			Form1 form = new Form1();
			form.Show();
			return form;
		}

		static Control Find(Form1 form, string name)
		{
			return form.Controls[name];
		}

		static bool WatchdogOkay(int card = 0)	// bit 0 of the status register is clear once the watchdog timed out
		{
			return (AIOWDM.RelInPortB(card, 4) & 0x01) == 1;
		}

		static void PumpUntil(Func<bool> done)
		{
			Stopwatch waited = Stopwatch.StartNew();
			// Capped at 60 seconds so a hung wait ends and the next assert fails instead.
			while (!done() && waited.Elapsed.TotalSeconds < 60)
			{
				// The form's timer ticks only while this thread pumps messages.
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		[Theory]
		[InlineData(null, "PCI-WDG-CSM Watchdog Card", "This program demonstrates")]
		[InlineData(",", "No Card Found", "No cards were found!")]	// an empty value would unset the variable: a lone comma lists no card
		[InlineData("1234", "No Valid Card Found.", "No valid card was found!")]
		[InlineData("1234,22C0", "PCI-WDG-CSM Watchdog Card", "This program demonstrates")]
		public void StartShowsTheCardFound(string cards, string name, string status)
		{
			Environment.SetEnvironmentVariable("AIOWDM_CARDS", cards);
			Form1 form = Shown();
			Assert.Equal(name, Find(form, "labelCardName").Text);
			Assert.StartsWith(status, Find(form, "textBoxStatus").Text);
			form.Close();
		}

		[Fact]
		public void TestRunsUntilTheWatchdogTimesOutThenDisablesIt()
		{
			Environment.SetEnvironmentVariable("AIOWDM_CARDS", "1234,22C0");	// the watchdog card second: the test must run on card 1
			Form1 form = Shown();
			Button button = (Button)Find(form, "btnPerformIO");
			Control update = Find(form, "textBoxUpdate");
			button.PerformClick();
			Assert.Equal("Abort", button.Text);
			Assert.Equal(" Watchdog Okay", Find(form, "textBoxWatchdog").Text);
			PumpUntil(() => update.Text == " Watchdog Timed Out");
			Assert.Equal(" Watchdog Timed Out", update.Text);
			Assert.Equal("Test", button.Text);
			Assert.False(WatchdogOkay(1));
			// The test expects the form to disable the watchdog soon after reporting the timeout.
			PumpUntil(() => WatchdogOkay(1));
			Assert.True(WatchdogOkay(1));
			form.Close();
		}

		[Fact]
		public void AbortStopsTheTestAndDisablesTheWatchdog()
		{
			Form1 form = Shown();
			Button button = (Button)Find(form, "btnPerformIO");
			button.PerformClick();
			// The first click turned the button into Abort, so this one aborts.
			button.PerformClick();
			Assert.Equal("Test", button.Text);
			Thread.Sleep(1100);	// past the timeout: an armed watchdog would have timed out
			Assert.True(WatchdogOkay());
			form.Close();
		}

		[Fact]
		public void ExitClosesTheFormAndDisablesTheWatchdog()
		{
			Form1 form = Shown();
			((Button)Find(form, "btnPerformIO")).PerformClick();
			((Button)Find(form, "btnExit")).PerformClick();
			// Exit disposes the form, so no Close follows.
			Assert.True(form.IsDisposed);
			// Past the 1 second timeout, as in the abort test.
			Thread.Sleep(1100);
			Assert.True(WatchdogOkay());
		}
	}
}

using System;
using System.Windows.Forms;
using AIOWDMNet;

namespace DIO
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		static System.Windows.Forms.Timer myTimer = new System.Windows.Forms.Timer();
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label labelCardName;
		private System.Windows.Forms.TextBox textBoxWatchdog;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox textBoxStatus;
		private System.Windows.Forms.Button btnPerformIO;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.TextBox textBoxUpdate;
		const uint MAX_CARDS = 10;      // maximum number of cards we'll search for

		uint Status;                    // driver return status
		public int NumCards;            // number of cards found
		public int CardNum;             // index of the currently selected card
		public uint Offset;             // base address pointer
		public bool RunFlag;            // a flag, true if a valid card was found
		public int i;                        // an index variable

		public struct TCardData         // information about found cards
		{
			public bool IsValid;        // true if the card is a valid type
			public bool IsSelected;     // true if an existing card is selected for use
			public uint DeviceID;       // device ID for the card
			public uint Base;           // logical base address  for the card
		}
		public TCardData CardData;      // variable to hole the card data

		// declare variables for hardware use
		ushort IRQ;                     // the IRQ of the card

		bool Running;                   // true if reads are running
		uint State,                 // for the number run states
			 Loop;                  //  for the number of times to run each state
		bool Testing;		

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This check only warns, and the constructor still goes on to search for cards.
			if (AIOWDM.InPortB(0x61) == 0xAA55) // test for AIODriver.vxd loaded
			{
				MessageBox.Show(
					" AIOWDM.SYS not detected.\n Please copy AIOWDM.SYS into [Windows]/system32/drivers and re-run this sample.\n Ensure that a board is installed properly.",
					"Warning");
			}

			textBoxStatus.Text = "This program demonstrates how to program the 82C54 counter/timer chip on the Watchdog Timer board.  Hit the Test button to start and the Exit button to exit.";


			// find WDM devices
			FindCardsWDM();



			// The handler is attached here but the timer only starts when Test is pressed.
			myTimer.Tick += new EventHandler(TimerEventProcessor);
			myTimer.Interval = 60;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelCardName = new System.Windows.Forms.Label();
			this.textBoxWatchdog = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.textBoxStatus = new System.Windows.Forms.TextBox();
			this.btnPerformIO = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.textBoxUpdate = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(152, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Windows PCIWDG Sample";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(46, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(63, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Card Name:";
			// 
			// labelCardName
			// 
			this.labelCardName.AutoSize = true;
			this.labelCardName.Location = new System.Drawing.Point(114, 41);
			this.labelCardName.Name = "labelCardName";
			this.labelCardName.Size = new System.Drawing.Size(28, 13);
			this.labelCardName.TabIndex = 2;
			this.labelCardName.Text = "card";
			// 
			// textBoxWatchdog
			// 
			this.textBoxWatchdog.Location = new System.Drawing.Point(19, 311);
			this.textBoxWatchdog.Name = "textBoxWatchdog";
			this.textBoxWatchdog.Size = new System.Drawing.Size(355, 20);
			this.textBoxWatchdog.TabIndex = 8;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(16, 78);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(40, 13);
			this.label8.TabIndex = 11;
			this.label8.Text = "Status:";
			// 
			// textBoxStatus
			// 
			this.textBoxStatus.Location = new System.Drawing.Point(19, 104);
			this.textBoxStatus.Multiline = true;
			this.textBoxStatus.Name = "textBoxStatus";
			this.textBoxStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxStatus.Size = new System.Drawing.Size(437, 156);
			this.textBoxStatus.TabIndex = 12;
			// 
			// btnPerformIO
			// 
			this.btnPerformIO.Location = new System.Drawing.Point(381, 281);
			this.btnPerformIO.Name = "btnPerformIO";
			this.btnPerformIO.Size = new System.Drawing.Size(75, 23);
			this.btnPerformIO.TabIndex = 13;
			this.btnPerformIO.Text = "Test";
			this.btnPerformIO.UseVisualStyleBackColor = true;
			this.btnPerformIO.Click += new System.EventHandler(this.btnPerformIO_Click);
			// 
			// btnExit
			// 
			this.btnExit.Location = new System.Drawing.Point(381, 310);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(75, 23);
			this.btnExit.TabIndex = 14;
			this.btnExit.Text = "Exit Program";
			this.btnExit.UseVisualStyleBackColor = true;
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// textBoxUpdate
			// 
			this.textBoxUpdate.Location = new System.Drawing.Point(19, 281);
			this.textBoxUpdate.Name = "textBoxUpdate";
			this.textBoxUpdate.Size = new System.Drawing.Size(355, 20);
			this.textBoxUpdate.TabIndex = 9;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(474, 359);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnPerformIO);
			this.Controls.Add(this.textBoxStatus);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.textBoxUpdate);
			this.Controls.Add(this.textBoxWatchdog);
			this.Controls.Add(this.labelCardName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "Form1";
			this.Text = "PCIWDG Sample";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void Form1_Load(object sender, System.EventArgs e)
		{

		}
		/* this routine finds WDM devices, it ignores non-WDM vxd  devices */
		private void FindCardsWDM()
		{
			bool FoundCard = false;             // false if pci01 not found
			uint DeviceID, BaseAddress;
			uint MemOrPort;
			string CardName;

			MemOrPort = 0x100;
			CardData.IsValid = false;
			CardData.IsSelected = false;
			CardData.DeviceID = 0;
			CardData.Base = 0;

			// check to make sure the card exists
			NumCards = AIOWDM.GetNumCards();
			if (NumCards == 0)
			{
				labelCardName.Text = "No Card Found";          // show that there are no cards installed
				textBoxStatus.Text = "No cards were found!";
				textBoxStatus.Text += "This may mean the card is not installed. ";
				textBoxStatus.Text += "Check Device Manager for a card and its status";
				textBoxStatus.Text += "You may consider rebooting your system.";

				RunFlag = false;              // this flags the program not to run if no cards installed
			}
			else  // we found some valid WDM cards
			{
				// find a valid card in the system
				for (i = 0; (i < NumCards) && (!FoundCard); i++)
				{
					Status = AIOWDM.QueryCardInfo(i, out DeviceID, out BaseAddress, out MemOrPort, out CardName);

					switch (DeviceID)
					{
						case 0x22C0:
							labelCardName.Text = "PCI-WDG-CSM Watchdog Card";
							textBoxWatchdog.Text = " Watchdog Status";
							CardData.IsValid = true;
							CardData.DeviceID = DeviceID;
							CardData.Base = BaseAddress;
							CardNum = i;
							FoundCard = true;
							break;
					}
				}
			}
			// came from no cards found code block
			if ((NumCards != 0) && (!FoundCard))
			{
				labelCardName.Text = "No Valid Card Found.";
				textBoxStatus.Text = "No valid card was found!";
				textBoxStatus.Text += "This may mean the card is not installed. ";
				textBoxStatus.Text += "Check Device Manager for a card and its status";
				textBoxStatus.Text += "You may consider rebooting your system.";

				RunFlag = false;              // this flags the program not to run if no cards installed
			}

			if (RunFlag)  // this was set false if card configuration failed
			{
				Offset = 0;
				CardData.IsSelected = true;
			}
		}

		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			UpdateState();					// this will calculate the next state of the counter outputs
		}

		/* this routine performs a configuration sequence for the watchdog card */
		private void UpdateState()
		{
			ushort data;
			// The test steps through 0, 1, 2 and 3 once per 60 ms tick, and State returns to 0
			// only from state 3 or an abort.
			switch (State)
			{
				case 0:	    /*** prepare for a test ***/
					AIOWDM.RelInPortB(CardNum, Offset + 4);  // read watchdog I/O address
					AIOWDM.RelOutPortB(CardNum, Offset + 7, 0);  // write to counter control reg
					State++;
					break;
				case 1:	    /*** Configure counter 1 and have the card time out ***/
					/* this will configure count 1 to loop with values less
					   than the timeout 165 ms.  this should cause the card
					   to timeout.
					*/
					CtrMode(1, 2);	// set counter 1 to mode 2
					CtrLoad(1, 16);
					// Loop starts at 0 from the Test click, so counter 1 is reprogrammed for 100
					// ticks, about 6 seconds at 60 ms each.
					if (++Loop == 100)   // it will run this mode 
						// for a little while to ensure the timeout occurs
					{
						State++;
					}
					textBoxUpdate.Text = " Updating counter 1 ... loop number: " + Convert.ToString(Loop);
					break;
				case 2:	    /*** Check for timeout ***/
					data = AIOWDM.RelInPortB(CardNum, Offset + 4);
					// Bit 0 of Offset + 4 reading 0 means the watchdog fired. Nothing limits this
					// state, so it repeats each tick until that happens or Abort is pressed.
					if ((data & 0x01) == 0)   // watchdog timed out;
					{
						textBoxUpdate.Text = " Watchdog Timed Out";
						btnPerformIO.Text = "Test";
						Testing = false;
						State++;
						// Loop is cleared here so state 3 counts its own ticks from zero.
						Loop = 0;
					}
					else
					{
						textBoxUpdate.Text = " Waiting for Timeout";
					}
					break;
				case 3:
					Loop++;
					// This waits 5 ticks, about 300 ms, after the timeout before disabling the
					// watchdog and stopping the timer.
					if (Loop == 5)
					{
						AIOWDM.RelInPortB(CardNum, Offset + 6);  // disable watchdog
						myTimer.Enabled = false;
						myTimer.Stop();
						State = Loop = 0;
					}
					break;
			}

		}

		private void btnPerformIO_Click(object sender, System.EventArgs e)
		{
			// The same button starts and aborts, and while the timer runs its text is "Abort".
			if (myTimer.Enabled) // test for running
			{
				AIOWDM.RelInPortB(CardNum, Offset + 6);  // disable watchdog
				AIOWDM.RelInPortB(CardNum, Offset + 7);  // disable watchdog

				State = Loop = 0;
				Testing = false;
				myTimer.Enabled = false;
				myTimer.Stop();
				btnPerformIO.Text = "Test";
				return;
			}

			// The counters are programmed before the timer is enabled, so the first tick finds
			// them configured.
			SetCounter();					// the watchdog timer on the board uses the 
			// Counter0 to manually control the watchdog timeout
			Testing = true;
			State = Loop = 0;


			textBoxWatchdog.Text = " Watchdog Okay";
			myTimer.Enabled = true;
			btnPerformIO.Text = "Abort";

		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			// The timer is stopped before the port accesses so no tick can reprogram the card
			// while it is being disabled.
			myTimer.Stop();             // stop timer
			myTimer.Enabled = false;    // disable timer
			myTimer.Dispose();
			AIOWDM.RelInPortB(CardNum, Offset + 6);  // disable watchdog
			AIOWDM.RelInPortB(CardNum, Offset + 7);  // disable watchdog

			Close();                    // close form and end program
		}
		void CtrMode(byte cntr, byte mode)
		{
			// The control word packs the counter number into bits 7-6, 0x30 selects low byte then
			// high byte loading, the mode goes in bits 3-1 and bit 0 stays 0 for binary counting.
			// For example, CtrMode(1, 2) writes 0x40 | 0x30 | 0x04 = 0x74 to Offset + 3.
			AIOWDM.RelOutPortB(CardNum, Offset + 3, (byte)((cntr << 6) | (0x30) | (mode << 1))); // rl/2 lsb msb ; mode ; bin
		}

		/// <summary>
		/// The counter number doubles as the port offset, so it is meant to be 0, 1 or 2, with 3
		/// being the control register.
		/// </summary>
		void CtrLoad(int c, int val)
		{
			// The low byte must be written before the high byte to match the order CtrMode sets
			// with 0x30. For example, 0xFFFF goes out as 0xFF then 0xFF, and 16 as 0x10 then 0x00.
			AIOWDM.RelOutPortB(CardNum, Offset + (uint)(c), (byte)(val & 0xff));
			AIOWDM.RelOutPortB(CardNum, Offset + (uint)(c), (byte)((val >> 8) & 0xff));
		}

		void SetCounter()
		{
			/* to change the watchdog timeout first the new count must be loaded
				into the timer this is done by disabling the watchdog, 
				commanding the counter to mode 0, loading the new count,
				setting the counter to mode 3, set the counter to mode 5,
				and reenabling the watchdog.
				Count 0 will count down from 65535 at a 2.38 kHz rate.  This will produce
				a 1 second timeout.  Counter 1 and Counter 2 are essentially unused by the watchdog.
				Counter 1 could be used to produce the 2.38 kHz rate and counter 2 can be used 
				in a variety of ways to produce a 4.94 MHz clock rate.
			*/

			AIOWDM.RelInPortB(CardNum, Offset + 7);  // disable watchdog

			CtrMode(2, 0);	// set counter 2 to mode 0;  
			AIOWDM.RelOutPortB(CardNum, Offset + 7, 0);  // write to counter control reg
			AIOWDM.RelInPortB(CardNum, Offset + 7);  // disable watchdog

			// These accesses are done in sequence before counter 0 is loaded, so the card starts
			// from cleared registers.
			AIOWDM.RelOutPortB(CardNum, Offset + 6, 0);	// althought the data out doesn't matter, a write is needed to trigger the watchdog

			AIOWDM.RelOutPortB(CardNum, Offset + 12, 0);	// althought the data out doesn't matter, a write is needed to trigger the watchdog

			AIOWDM.RelInPortB(CardNum, Offset + 13);	// althought the data out doesn't matter, a read is needed to clear this register

			AIOWDM.RelInPortB(CardNum, Offset + 14);	// althought the data out doesn't matter, a read is needed to clear this register

			AIOWDM.RelInPortB(CardNum, Offset + 15);	// althought the data out doesn't matter, a read is needed to clear this register

			CtrMode(0, 3);						// counter 0 mode 3
			CtrLoad(0, 0xffff);					// this should produce a 1 second timeout;

			CtrMode(1, 2);						// counter 1 mode 2;
			CtrLoad(1, 16);						// this will pulse the WDT_TRIG line at 2.38 kHz rate

			CtrMode(2, 1);                      // counter2 mode 1

		}

	}
}

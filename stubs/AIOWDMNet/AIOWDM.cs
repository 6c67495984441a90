// Stand-in for the ACCES AIOWDM driver wrapper (AIOWDMNet) and the PCI cards behind it.
// No driver or card is here: this class plays both, with only the members the sample calls.
// The cards are the setting AIOWDM_CARDS, comma-separated hex device IDs (unset: one 22C0).
// Of a card it keeps only the watchdog: the 82C54 counters are not simulated.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AIOWDMNet
{
	public static class AIOWDM
	{
		const long TimeoutMs = 1000;    // the 1 second timeout of the watchdog
		static Dictionary<int, Stopwatch> Triggered = new Dictionary<int, Stopwatch>();  // armed watchdogs by card number, time since the last trigger

		static string[] Cards()
		{
			string setting = Environment.GetEnvironmentVariable("AIOWDM_CARDS");
			if (setting == null)
				return new string[] { "22C0" };
			return setting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		static bool IsCard(int CardNum)
		{
			return CardNum >= 0 && CardNum < Cards().Length;
		}

		/* reads an absolute port; the driver is loaded, so no port reads 0xAA55 */
		public static ushort InPortB(uint port)
		{
			return 0;
		}

		public static int GetNumCards()
		{
			return Cards().Length;
		}

		/* returns 0 for a listed card, 1 for any other card number */
		public static uint QueryCardInfo(int CardNum, out uint DeviceID, out uint Base, out uint NameSize, out string Name)
		{
			DeviceID = Base = NameSize = 0;
			Name = "";
			if (!IsCard(CardNum))
				return 1;
			Name = Cards()[CardNum].Trim();
			DeviceID = Convert.ToUInt32(Name, 16);
			NameSize = (uint)Name.Length;
			return 0;
		}

		/* register 4 reads the watchdog status, bit 0 clear once it timed out; a read of 6 or 7 disables it */
		public static ushort RelInPortB(int CardNum, uint Register)
		{
			if (!IsCard(CardNum))
				return 0xFF;
			if (Register == 6 || Register == 7)
				Triggered.Remove(CardNum);
			if (Register != 4)
				return 0;
			Stopwatch sinceTrigger;
			return (ushort)(Triggered.TryGetValue(CardNum, out sinceTrigger) && sinceTrigger.ElapsedMilliseconds >= TimeoutMs ? 0 : 1);
		}

		/* a write to register 6 triggers the watchdog: arms it and restarts its timeout */
		public static uint RelOutPortB(int CardNum, uint Register, byte Value)
		{
			if (!IsCard(CardNum))
				return 1;
			if (Register == 6)
				Triggered[CardNum] = Stopwatch.StartNew();
			return 0;
		}
	}
}

/*
 * Converts text to and from the packed 7-bit hex strings that Form1 puts into and takes out of SMS
 * PDUs, and nibble-swaps phone numbers. Both directions expand values into strings of '0' and '1'
 * characters written least significant bit first. They then regroup those bits: octets into 7-bit
 * characters when decoding, and 7-bit characters into octets when encoding.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace Comm_CF
{
	static class Module1
	{
		public static string OctetsToSeptets(string hexStr)
		{
			string bitStr = "";
			int i = 0;
			for (i = 1; i <= (hexStr.Length); i += 2) {
				// The low nibble's bits go first, so the octet reads LSB-first. "C8" gives "0001"
				// then "0011", and the first seven bits, "0001001", decode to 72, which is 'H'. A
				// lowercase digit maps to null and adds nothing.
				bitStr += hexToBits(Conversions.ToChar(Strings.Mid(hexStr, i + 1, 1)));
				bitStr += hexToBits(Conversions.ToChar(Strings.Mid(hexStr, i, 1)));
			}

			string str = null;
			// Only whole 7-bit groups become characters; the fill bits after the last are dropped.
			for (i = 1; i + 6 <= (bitStr.Length); i += 7)
				str += ConvertToChar(Strings.Mid(bitStr, i, 7));


			return str;
		}

		public static char ConvertToChar(string bitStr)
		{
			int i = 0;

			for (i = bitStr.Length + 1; i <= (7); i++)
				bitStr = "0" + bitStr;

			int total = 0;
			// Character i+1 carries weight 2^i, so the leftmost character is the least significant
			// bit.
			for (i = 0; i <= (6); i++)
				total = (int)Math.Round(total + Double.Parse(Strings.Mid(bitStr, i + 1, 1)) * Math.Pow(2, i));

			return Strings.Chr(total);

		}

		/// <summary>
		/// Each character keeps only its low byte and is laid out as 7 LSB-first bits.
		/// </summary>
		public static string septetsToOctets(string str)
		{
			byte[] tmpBytes = new byte[str.Length];

			string bitStr = "";
			int i = 0;
			for (i = 0; i <= (str.Length - 1); i++) {
				// Only the low byte of each character is kept. byteToBits pads each value to at
				// least 7 bits, so characters below 128 pack as septets.
				tmpBytes[i] = (byte)Strings.Asc(Strings.Mid(str, i + 1, 1));
				bitStr += byteToBits(tmpBytes[i]);
			}

			string h = null;
			for (i = 1; i <= (bitStr.Length); i += 8) {
				// The upper four bits of each 8-bit group are written first, which gives normal
				// hex order, so 'H' alone ("0001001") gives "48". The last group may be short, and
				// bitsToHex pads it.
				h += bitsToHex(Strings.Mid(bitStr, i + 4, 4));
				h += bitsToHex(Strings.Mid(bitStr, i, 4));
			}

			return h;
		}

		public static string byteToBits(byte num)
		{
			string bits = null;
			// Halving until zero emits the bits least significant first, so 72 gives "0001001".
			while (num / 2d != 0d) {
				bits += num % 2;
				num = (byte)(num / 2);
			}

			if (num == 1)
				bits = "1" + bits;

			while (bits.Length + 1 <= 7)
				bits += "0";

			return bits;
		}

		public static char bitsToHex(string str)
		{
			char hexChar = '\0';

			// Missing bits are added on the right, which in this LSB-first order are the high
			// bits, so "001" reads as 4.
			while (str.Length + 1 <= 4)
				str += "0";
			int i = (int)Math.Round(Double.Parse(Strings.Mid(str, 1, 1)) * 1d);
			i = (int)Math.Round(i + Double.Parse(Strings.Mid(str, 2, 1)) * 2d);
			i = (int)Math.Round(i + Double.Parse(Strings.Mid(str, 3, 1)) * 4d);
			i = (int)Math.Round(i + Double.Parse(Strings.Mid(str, 4, 1)) * 8d);

			switch (i) {
				case 0:
					hexChar = '0';
					break;
				case 1:
					hexChar = '1';
					break;
				case 2:
					hexChar = '2';
					break;
				case 3:
					hexChar = '3';
					break;
				case 4:
					hexChar = '4';
					break;
				case 5:
					hexChar = '5';
					break;
				case 6:
					hexChar = '6';
					break;
				case 7:
					hexChar = '7';
					break;
				case 8:
					hexChar = '8';
					break;
				case 9:
					hexChar = '9';
					break;
				case 10:
					hexChar = 'A';
					break;
				case 11:
					hexChar = 'B';
					break;
				case 12:
					hexChar = 'C';
					break;
				case 13:
					hexChar = 'D';
					break;
				case 14:
					hexChar = 'E';
					break;
				case 15:
					hexChar = 'F';
					break;
			}

			return hexChar;

		}

		/// <summary>
		/// Returns the digit's four bits least significant first, so '1' becomes "1000". Any
		/// character other than 0-9 and uppercase A-F gives null.
		/// </summary>
		public static string hexToBits(char hexChar)
		{
			string bits = null;

			switch (hexChar) {
				case '0':
					bits = "0000";
					break;
				case '1':
					bits = "1000";
					break;
				case '2':
					bits = "0100";
					break;
				case '3':
					bits = "1100";
					break;
				case '4':
					bits = "0010";
					break;
				case '5':
					bits = "1010";
					break;
				case '6':
					bits = "0110";
					break;
				case '7':
					bits = "1110";
					break;
				case '8':
					bits = "0001";
					break;
				case '9':
					bits = "1001";
					break;
				case 'A':
					bits = "0101";
					break;
				case 'B':
					bits = "1101";
					break;
				case 'C':
					bits = "0011";
					break;
				case 'D':
					bits = "1011";
					break;
				case 'E':
					bits = "0111";
					break;
				case 'F':
					bits = "1111";
					break;
			}

			return bits;
		}

		/// <summary>
		/// Swaps each pair of ASCII digits, so "1234" becomes "2143". An odd-length number gets an
		/// "F" pad first.
		/// </summary>
		public static string FormatPhone(string num)
		{
			if (num.Length % 2 == 1)
				num = num + "F";
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(num);

			int i = 0;
			for (i = 0; i <= (num.Length - 1); i += 2) {
				byte x = bytes[i];
				bytes[i] = bytes[i + 1];
				bytes[i + 1] = x;
			}


			return ByteArrayToString(bytes);
		}

		public static string ByteArrayToString(byte[] BA)
		{
			ASCIIEncoding AE = new ASCIIEncoding();
			// Decodes the bytes as ASCII, one character per byte.
			return AE.GetString(BA, 0, BA.Length);
		}
	}
}

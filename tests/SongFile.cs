using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace QuadPlayer.Tests
{
	/// <summary>
	/// Writes calculator program files holding a song: the calculator header, the player signature,
	/// the names, the section table and the note records.
	/// </summary>
	static class SongFile
	{
		public static readonly byte[] Ti83 = Encoding.ASCII.GetBytes("**TI83**");
		public static readonly byte[] Ti83Plus = Encoding.ASCII.GetBytes("**TI83F*");
		public static readonly byte[] QuadPlayerSignature = { 0x51, 0x55, 0x41, 0x44, 0x31, 0x00 };
		public static readonly byte[] MobileTunesSignature = { 0xBB, 0x6D, 0xC9, 0x31, 0x80, 0x00, 0x01, 0x04 };
		public static readonly byte[] SectionEnd = new byte[6];

		public static byte[] Note(byte Register0, byte Register1, byte Register2, byte Register3, int Length)
		{
			return new byte[] { Register0, Register1, Register2, Register3, (byte)Length, (byte)(Length >> 8) };
		}

		public static byte[] Section(params byte[][] Notes)
		{
			return Notes.SelectMany(Note => Note).ToArray();
		}

		/// <summary>
		/// Names holds the song, artist and album, each ended by a zero byte. Repeats above 0 adds the
		/// repeat marker after the table's zero entry, jumping back to its first section.
		/// </summary>
		public static string Write(byte[] Calculator, byte[] Player, string Names, int Repeats, params byte[][] Sections)
		{
			List<byte> Data = new List<byte>(Player);
			Data.AddRange(Encoding.ASCII.GetBytes(Names));

			int Table = Data.Count;
			// MobileTunes note pointers count from the section table, QuadPlayer ones from the song data.
			int Base = Player == MobileTunesSignature ? Table : 0;
			int Notes = Table + (Sections.Length + 1) * 2 + (Repeats > 0 ? 5 : 0);

			foreach (byte[] Section in Sections)
			{
				Data.Add((byte)(Notes - Base));
				Data.Add((byte)((Notes - Base) >> 8));
				Notes += Section.Length;
			}

			Data.AddRange(new byte[2]);

			if (Repeats > 0)
			{
				Data.AddRange(new byte[] { 0xFE, 0x00, (byte)Repeats, (byte)Table, (byte)(Table >> 8) });
			}

			foreach (byte[] Section in Sections)
			{
				Data.AddRange(Section);
			}

			byte[] Header = new byte[Calculator == Ti83 ? 72 : 74];
			Calculator.CopyTo(Header, 0);
			Encoding.ASCII.GetBytes("SONG").CopyTo(Header, 60);

			string Filename = Path.GetTempFileName();
			File.WriteAllBytes(Filename, Header.Concat(Data).ToArray());
			return Filename;
		}
	}
}

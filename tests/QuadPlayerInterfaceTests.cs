/*
 * End-to-end tests of the player window and Main, judged by the audio they stream through FMOD
 * into a WAV file. Record sets FMOD_WAVWRITER to a new temp file, runs an action, then reads that
 * file back. RecordWindow wraps the action in FMOD's create, init and close steps, so close ends
 * the channel threads and disposes the writer before Record reads the file. The Main test instead
 * runs the program's entry point on its own STA thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FMOD;
using NAudio.Wave;
using Xunit;
using static QuadPlayer.Tests.SongFile;

namespace QuadPlayer.Tests
{
	public class QuadPlayerInterfaceTests
	{
		/// <summary>
		/// One section holding one note: channel 0's register is 10, the other registers are 0, and
		/// the length is 255. The album name is empty.
		/// </summary>
		private static readonly string Song = Write(Ti83Plus, QuadPlayerSignature, "Song\0Artist\0\0", 0, Section(Note(10, 0, 0, 0, 255), SectionEnd));

		/// <summary>
		/// Points FMOD's output at a new WAV file, whose samples are read once Played has returned.
		/// </summary>
		private static short[] Record(Action Played)
		{
			string Wav = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("FMOD_WAVWRITER", Wav);
			// CurrentSong is static, so a song left by an earlier test would otherwise sound in
			// this stream.
			QuadPlayerInterface.CurrentSong = null;

			Played();

			using (WaveFileReader Reader = new WaveFileReader(Wav))
			{
				// The writer takes its format from the stream's info, so this also checks the
				// requested rate and channel count.
				Assert.Equal(new[] { 40333, 2, 16 }, new[] { Reader.WaveFormat.SampleRate, Reader.WaveFormat.Channels, Reader.WaveFormat.BitsPerSample });
				byte[] Bytes = new byte[Reader.Length];
				Reader.Read(Bytes, 0, Bytes.Length);
				// The bytes become interleaved left and right shorts: even indexes are left, odd
				// indexes are right.
				short[] Samples = new short[Bytes.Length / 2];
				Buffer.BlockCopy(Bytes, 0, Samples, 0, Bytes.Length);
				return Samples;
			}
		}

		/// <summary>
		/// Creates and initialises FMOD as Main does around Played, then closes it.
		/// </summary>
		private static short[] RecordWindow(Action Played)
		{
			return Record(() =>
			{
				Factory.System_Create(ref Program.FmodSystem);
				// init reads FMOD_WAVWRITER, so it must run after Record has set it.
				Program.FmodSystem.init(32, INITFLAG.NORMAL, IntPtr.Zero);

				try
				{
					Played();
				}
				finally
				{
					Program.FmodSystem.close();
					Program.FmodSystem.release();
				}
			});
		}

		private static ToolStripMenuItem MenuItem(Form Window, string Menu, string Item)
		{
			// Lookups use the designer names, made from the menu or item name plus
			// "ToolStripMenuItem".
			ToolStripMenuItem TopItem = (ToolStripMenuItem)Window.MainMenuStrip.Items[Menu + "ToolStripMenuItem"];
			return (ToolStripMenuItem)TopItem.DropDownItems[Item + "ToolStripMenuItem"];
		}

		/// <summary>
		/// Opens a song as File > Open... does once its dialog returns.
		/// </summary>
		private static void OpenFile(QuadPlayerInterface Window, string Filename)
		{
			// OpenFile is private, so it is called by reflection, which skips the file dialog.
			typeof(QuadPlayerInterface).GetMethod("OpenFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window, new object[] { Filename });
		}

		[Fact]
		public void MainPlaysTheSongOnItsCommandLineUntilFileExit()
		{
			string[] Tags = null;

			short[] Samples = Record(() =>
			{
				// STA is needed for the Windows Forms message loop.
				Thread Main = new Thread(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "\"" + Song + "\"" } }));
				Main.SetApartmentState(ApartmentState.STA);
				Main.Start();

				Form Window = null;

				// Polls for up to 200 × 50 ms, which is 10 seconds.
				for (int Wait = 0; Window == null && Wait < 200; Wait++)
				{
					Thread.Sleep(50);
					Window = Application.OpenForms.OfType<QuadPlayerInterface>().FirstOrDefault(Open => Open.Visible);
				}

				Thread.Sleep(300);
				// Controls are read on the window's own thread, and File > Exit must let Main
				// return.
				Window.Invoke(new Action(() =>
				{
					Tags = new[] { "TagSong", "TagArtist", "TagAlbum" }.Select(Name => Window.Controls.Find(Name, true)[0].Text).ToArray();
					Assert.Equal(new[] { "&File", "&Sound", "&Help" }, Window.MainMenuStrip.Items.Cast<ToolStripItem>().Select(Item => Item.Text));
					MenuItem(Window, "file", "exit").PerformClick();
				}));

				Assert.True(Main.Join(10000));
			});

			Assert.Equal(new[] { "Song", "Artist", "(Unknown)" }, Tags);

			// Channel 0's register of 10 gives a left square wave of 10 ticks high and 10 low.
			short[] Left = Samples.Where((Sample, Index) => Index % 2 == 0).ToArray();
			int[] Edges = Enumerable.Range(1, Left.Length - 1).Where(Index => Left[Index] != Left[Index - 1]).ToArray();
			Assert.True(Edges.Length > 100);
			Assert.All(Edges.Zip(Edges.Skip(1), (Edge, Next) => Next - Edge), Run => Assert.Equal(10, Run));
			Assert.Equal(new short[] { 0, 16000 }, Left.Distinct().OrderBy(Sample => Sample));
			// The right side stays silent because channels 1 to 3 hold register 0.
			Assert.All(Samples.Where((Sample, Index) => Index % 2 == 1), Sample => Assert.Equal(0, Sample));
		}

		[Fact]
		public void StreamIsSilentUntilASongIsOpen()
		{
			short[] Samples = RecordWindow(() =>
			{
				using (new QuadPlayerInterface())
				{
					Thread.Sleep(100);
				}
			});

			// The stream is written even before a song is open, but only with zero samples.
			Assert.NotEmpty(Samples);
			Assert.All(Samples, Sample => Assert.Equal(0, Sample));
		}

		[Fact]
		public void SoundMenuChecksCarryOntoANewlyOpenedSong()
		{
			RecordWindow(() =>
			{
				using (QuadPlayerInterface Window = new QuadPlayerInterface(Song))
				{
					// Two clicks leave mixing checked and delays unchecked, so the new song must
					// copy those settings.
					MenuItem(Window, "sound", "calculatorStyleMixing").PerformClick();
					MenuItem(Window, "sound", "internoteDelays").PerformClick();
					QuadPlayerSong FirstSong = QuadPlayerInterface.CurrentSong;
					Assert.True(FirstSong.CalcStyleMixing);
					Assert.False(FirstSong.InternoteDelays);

					OpenFile(Window, Song);

					Assert.NotSame(FirstSong, QuadPlayerInterface.CurrentSong);
					Assert.True(QuadPlayerInterface.CurrentSong.CalcStyleMixing);
					Assert.False(QuadPlayerInterface.CurrentSong.InternoteDelays);
				}
			});
		}

		[Fact]
		public void VolumeScalesTheStream()
		{
			short[] Samples = RecordWindow(() =>
			{
				using (QuadPlayerInterface Window = new QuadPlayerInterface())
				{
					Window.Volume = 128;
					OpenFile(Window, Song);
					Thread.Sleep(300);
				}
			});

			// The 16000 level seen at full volume drops to 8000.
			Assert.Equal(new short[] { 0, 8000 }, Samples.Distinct().OrderBy(Sample => Sample));
		}
	}
}

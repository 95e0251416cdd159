using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static QuadPlayer.Tests.SongFile;

namespace QuadPlayer.Tests
{
	public class QuadPlayerSongTests
	{
		private static QuadPlayerSong Open(int Repeats, params byte[][] Sections)
		{
			return new QuadPlayerSong(Write(Ti83Plus, QuadPlayerSignature, "Song\0Artist\0Album\0", Repeats, Sections)) { InternoteDelays = false };
		}

		private static List<int[]> Play(QuadPlayerSong Song, int Ticks)
		{
			return Enumerable.Range(0, Ticks).Select(Tick => Song.GetOutput()).ToList();
		}

		/// <summary>
		/// The ticks at which one side's level differs from the tick before.
		/// </summary>
		private static List<int> Changes(List<int[]> Output, int Side)
		{
			return Enumerable.Range(1, Output.Count - 1).Where(Tick => Output[Tick][Side] != Output[Tick - 1][Side]).ToList();
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void HeaderGivesModelNamesAndFirstNote(bool Ti83Mobile)
		{
			string Filename = Write(Ti83Mobile ? Ti83 : Ti83Plus, Ti83Mobile ? MobileTunesSignature : QuadPlayerSignature, "Song\0Artist\0Album\0", 0,
				Section(Note(0, 0, 1, 0, 2), SectionEnd));

			QuadPlayerSong Song;

			// Another reader that lets others only read the file, as a read-only file does.
			using (new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Song = new QuadPlayerSong(Filename) { InternoteDelays = false };
			}

			Assert.Equal(Ti83Mobile ? QuadPlayerSong.CalculatorModel.Ti83 : QuadPlayerSong.CalculatorModel.Ti83Plus, Song.Model);
			Assert.Equal(new[] { "SONG", "Song", "Artist", "Album" }, new[] { Song.VariableName, Song.SongName, Song.ArtistName, Song.AlbumName });
			// Channel 2's register of 1 toggles the right side every tick once its counter first wraps.
			Assert.Equal(Enumerable.Range(256, 257), Changes(Play(Song, 600), 1));
		}

		[Fact]
		public void OpenFailsOnForeignOrShortFiles()
		{
			Exception NotCalculator = Assert.Throws<Exception>(() => new QuadPlayerSong(Write(new byte[8], QuadPlayerSignature, "\0\0\0", 0)));
			Assert.Equal("This is not a valid TI-83 or TI-83 Plus file.", NotCalculator.Message);

			Exception NotPlayer = Assert.Throws<Exception>(() => new QuadPlayerSong(Write(Ti83Plus, new byte[8], "\0\0\0", 0)));
			Assert.Equal("This is not a recognised QuadPlayer or MobileTunes file.", NotPlayer.Message);

			string Short = Write(Ti83Plus, QuadPlayerSignature, "Song\0Artist\0Album\0", 0);
			File.WriteAllBytes(Short, File.ReadAllBytes(Short).Take(74 + 8).ToArray());
			Assert.Throws<EndOfStreamException>(() => new QuadPlayerSong(Short));
		}

		[Theory]
		[InlineData(false, 0)]
		[InlineData(true, 64)]
		public void RegisterTogglesEveryNTicksForLengthTimes256Ticks(bool InternoteDelays, int Hold)
		{
			QuadPlayerSong Song = Open(0, Section(Note(0, 0, 4, 0, 2), Note(0, 0, 0, 0, 1), SectionEnd));
			Song.InternoteDelays = InternoteDelays;

			// The first note loads on tick 0 and runs 512 ticks after the hold; the counter starts at 0,
			// so the first toggle waits 256 ticks. The zero register of the next note holds the level.
			Assert.Equal(Enumerable.Range(0, 65).Select(Toggle => Hold + 256 + Toggle * 4), Changes(Play(Song, 1500), 1));
		}

		[Fact]
		public void ChannelPairsSumOrInterlaceOnEachSide()
		{
			List<int[]> Summed = Play(Open(0, Section(Note(4, 4, 0, 4, 4), SectionEnd)), 1000);
			Assert.Equal(new[] { 0, 2 }, Summed.Select(Level => Level[0]).Distinct().OrderBy(Level => Level));
			Assert.Equal(new[] { 0, 1 }, Summed.Select(Level => Level[1]).Distinct().OrderBy(Level => Level));

			QuadPlayerSong Song = Open(0, Section(Note(4, 0, 0, 4, 4), SectionEnd));
			Song.CalcStyleMixing = true;
			List<int[]> Interlaced = Play(Song, 1000);

			// Each side reads its two channels in turn at double level, so the lone tone is high on
			// every other tick at most.
			for (int Side = 0; Side < 2; Side++)
			{
				List<int> Levels = Interlaced.Select(Level => Level[Side]).ToList();
				Assert.Equal(new[] { 0, 2 }, Levels.Distinct().OrderBy(Level => Level));
				Assert.DoesNotContain(Enumerable.Range(1, Levels.Count - 1), Tick => Levels[Tick] != 0 && Levels[Tick - 1] != 0);
			}
		}

		[Fact]
		public void SongEndsAtTableEndAfterRepeatsOrPastTheData()
		{
			byte[] Rest = Note(0, 0, 0, 0, 1);

			Func<QuadPlayerSong, int> EndTick = Song =>
			{
				int Tick = 0;

				while (!Song.SongEnded && Tick < 100000)
				{
					Song.GetOutput();
					Tick++;
				}

				return Tick;
			};

			// Each note of Length times 256 ticks and the load of the all-zero note after it take one
			// tick more.
			Assert.Equal(257, EndTick(Open(0, Section(Rest, SectionEnd))));
			Assert.Equal(257 * 256 + 1, EndTick(Open(0, Section(Note(0, 0, 0, 0, 257), SectionEnd))));
			Assert.Equal(514, EndTick(Open(0, Section(Rest, SectionEnd), Section(Rest, SectionEnd))));
			Assert.Equal(514, EndTick(Open(2, Section(Rest, SectionEnd))));
			Assert.Equal(257, EndTick(Open(0, Section(Rest))));
		}
	}
}

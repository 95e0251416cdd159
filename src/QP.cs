/*
 * Reads a calculator music program and plays it as a four-voice square-wave synthesizer, streamed
 * through FMOD from a window. QuadPlayerSong's constructor checks the file signatures, reads the
 * name strings and finds the section table. After that, each GetOutput call advances the song by
 * one Tick and returns a pair of levels. The form creates a looping user stream whose read
 * callback calls GetOutput once per stereo sample frame on the static CurrentSong, so song timing
 * follows the stream's sample rate. Opening a file replaces CurrentSong and copies the Sound
 * menu's check states into it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace QuadPlayer
{
	public class QuadPlayerSong
	{
		public enum CalculatorModel
		{
			Ti83Plus,
			Ti83
		}

		public QuadPlayerSong.CalculatorModel Model;

		public string SongName = "";
		public string ArtistName = "";
		public string AlbumName = "";
		public string VariableName;
		public bool CalcStyleMixing;
		public bool InternoteDelays = true;

		private int DataOffset;
		public byte[] SongData;
		private int SongOffset;
		private bool IsMobileTunes;

		/// <summary>
		/// Playback cursor: SectionPointer indexes the current two-byte entry of the section table
		/// in SongData, NotePointer the next six-byte note, CurrentNoteTimeout the ticks left in
		/// the current note, and RepeatCount how often the end marker was reached.
		/// </summary>
		private int SectionPointer, NotePointer, CurrentNoteTimeout, RepeatCount;

		/// <summary>
		/// Per channel, the register is the half-period in ticks, the counter counts down to the
		/// next toggle, and the level flips between 0 and 1. A register of 10 gives 10 ticks high,
		/// then 10 low. A register of 0 stops toggling and holds the level.
		/// </summary>
		private byte[] ToneRegisters = new byte[4];
		private byte[] ToneCounters = new byte[4];
		private byte[] OutputLevels = new byte[4];

		public bool SongEnded;

		private int MixingInterlacer;

		/// <summary>
		/// Starts at 255 but the constructor clears it; Tick sets it to 64 whenever a note is
		/// loaded.
		/// </summary>
		private int InternoteDelay = 255;

		/// <summary>
		/// Reads the little-endian 16-bit entry at SectionPointer and adds SongOffset, so bytes
		/// 0x10,0x02 give 0x0210 = 528 plus the offset.
		/// </summary>
		private int GetFirstNotePointer()
		{
			return SongData[SectionPointer] + (SongData[SectionPointer + 1] * 256) + SongOffset;
		}

		/// <summary>
		/// True when Count bytes starting at Index all lie within SongData; with 10 bytes, Index 4
		/// with Count 6 passes and Index 5 fails.
		/// </summary>
		private bool InSongData(int Index, int Count)
		{
			return Index >= 0 && Index <= SongData.Length - Count;
		}

		public QuadPlayerSong(string Filename)
		{
			// The offsets 60, 72 and 74 below are absolute file positions. SongData holds
			// everything after the header, so index 0 of SongData is file position DataOffset.
			using (BinaryReader Reader = new BinaryReader(new FileStream(Filename, FileMode.Open, FileAccess.Read)))
			{
				//Check the signature is correct for this TI-83 or 83 Plus program:
				byte[] Signature = Reader.ReadBytes(8);

				byte[] TI83Sig = { 0x2A, 0x2A, 0x54, 0x49, 0x38, 0x33, 0x2A, 0x2A };
				byte[] TI83PlusSig = { 0x2A, 0x2A, 0x54, 0x49, 0x38, 0x33, 0x46, 0x2A };

				// A file shorter than eight bytes also fails here, because ReadBytes returns fewer
				// bytes at end of file and CompareArray rejects lengths that differ.
				if (CompareArray(Signature, TI83Sig))
				{
					Model = CalculatorModel.Ti83;
				}
				else if (CompareArray(Signature, TI83PlusSig))
				{
					Model = CalculatorModel.Ti83Plus;
				}
				else
				{
					throw new Exception("This is not a valid TI-83 or TI-83 Plus file.");
				}

				//Read the variable name
				Reader.BaseStream.Seek(60, SeekOrigin.Begin);
				VariableName = "";
				byte b;

				// All eight bytes are read, and zero bytes are dropped wherever they occur rather
				// than ending the name.
				for (int i = 0; i < 8; i++)
				{
					b = Reader.ReadByte();

					if (b != 0x00)
					{
						VariableName += (char)b;
					}
				}


				//Skip the garbage at the start of the tune file.
				if (Model == CalculatorModel.Ti83)
				{
					Reader.BaseStream.Seek(72, SeekOrigin.Begin);
				}
				else if (Model == CalculatorModel.Ti83Plus)
				{
					Reader.BaseStream.Seek(74, SeekOrigin.Begin);
				}


				//Start of file data
				DataOffset = (int)Reader.BaseStream.Position;

				//Read to the end of the file
				SongData = Reader.ReadBytes((int)(Reader.BaseStream.Length - DataOffset));

				Reader.BaseStream.Seek(DataOffset, SeekOrigin.Begin);

				byte[] QuaSig = { 0x51, 0x55, 0x41, 0x44, 0x31, 0x00 };
				byte[] MobSig = { 0xBB, 0x6D, 0xC9, 0x31, 0x80, 0x00, 0x01, 0x04 };

				IsMobileTunes = false;

				//Check for the QuadPlayer Signature:
				byte[] Check = Reader.ReadBytes(QuaSig.Length);

				if (!CompareArray(Check, QuaSig))
				{
					//Check for the MobileTunes signature.
					Reader.BaseStream.Seek(-QuaSig.Length, SeekOrigin.Current);
					// The seek above steps back over the bytes just read, so MobSig is also
					// compared from the start of the song data.
					byte[] Check2 = Reader.ReadBytes(MobSig.Length);

					IsMobileTunes = CompareArray(Check2, MobSig);

					if (!IsMobileTunes)
					{
						throw new Exception("This is not a recognised QuadPlayer or MobileTunes file.");
					}
				}

				//Read the song name
				while ((b = Reader.ReadByte()) != 0x00)
				{
					// Each name is a zero-terminated byte string read as one char per byte. A
					// missing terminator makes ReadByte throw at end of file, and OpenFile reports
					// that error.
					SongName += (char)b;

				}

				//Read the artist name
				while ((b = Reader.ReadByte()) != 0x00)
				{
					ArtistName += (char)b;
				}

				//Read the album
				while ((b = Reader.ReadByte()) != 0x00)
				{
					AlbumName += (char)b;
				}


				//Get pointer to first section
				SectionPointer = (int)Reader.BaseStream.Position - DataOffset;

				//QuadPlayer does not have a song offset, whereas MobileTunes does.
				SongOffset = IsMobileTunes ? SectionPointer : 0;

				//Get pointer to first note
				NotePointer = GetFirstNotePointer();

				//The note at 0x200 counts down and starts at 1: 48KHz
				CurrentNoteTimeout = 1;

				// Clearing the delay lets the first Tick count CurrentNoteTimeout down from 1 to 0
				// and load the first note at once.
				InternoteDelay = 0;
			}
		}

		/// <summary>
		/// Advances the song by one output frame. While an enabled inter-note delay is pending
		/// nothing changes, so the levels are held. Otherwise each active channel counts down and
		/// toggles. When the note's time runs out, the next note is loaded: four tone registers,
		/// then a little-endian length multiplied by 256 ticks.
		/// </summary>
		private void Tick()
		{
			// Once the song has ended, the levels stay frozen at their last values.
			if (SongEnded)
				return;

			if (InternoteDelay != 0 && InternoteDelays)
			{
				InternoteDelay--;
				return;
			}
			//All channels
			for (int j = 0; j < 4; j++)
			{
				if (ToneRegisters[j] != 0)
				{
					ToneCounters[j]--;

					if (ToneCounters[j] == 0)
					{
						OutputLevels[j] ^= 1;
						ToneCounters[j] = ToneRegisters[j];
					}
				}
			}

			//Count Over. Note Timeout
			CurrentNoteTimeout--;
			// A note loaded with a length of 0 goes to -1 here, then wraps to 0xFFFF instead of
			// ending at once. Longer notes keep their full count.
			if (CurrentNoteTimeout < 0)
				CurrentNoteTimeout &= 0xFFFF;

			if (CurrentNoteTimeout == 0)
			{
				// Every note load starts a 64-tick pause, but only when inter-note delays are
				// enabled.
				InternoteDelay = 64;

				// A note needs six readable bytes; running past the data ends the song instead of
				// throwing.
				if (!InSongData(NotePointer, 6))
				{
					SongEnded = true;
					return;
				}

				//Read the register value
				for (int j = 0; j < 4; j++)
					ToneRegisters[j] = SongData[NotePointer++];

				// Length bytes 0x03,0x00 give 3 * 256 = 768 ticks.
				CurrentNoteTimeout = (SongData[NotePointer] + (SongData[NotePointer + 1] * 256)) * 256;

				NotePointer += 2;

				//All channels have a disabled tone, AND a delay of 0
				if ((ToneRegisters[0] == 0) &&
					(ToneRegisters[1] == 0) &&
					(ToneRegisters[2] == 0) &&
					(ToneRegisters[3] == 0) &&
					(CurrentNoteTimeout == 0))
				{

					//Go to next section - two bytes each:
					SectionPointer += 2;

					// The next section's entry must be readable; past the end of the table the
					// song ends.
					if (!InSongData(SectionPointer, 2))
					{
						SongEnded = true;
						return;
					}

					NotePointer = GetFirstNotePointer();

					// An entry that resolves to SongOffset (stored value 0) is the end marker. It
					// must be followed by 0xFE, 0x00, a repeat count byte and a two-byte
					// little-endian section pointer, or else the song ends.
					if (NotePointer == SongOffset)
					{
						//Check if the section marker is 0xFE00
						//otherwise, we are looping forever - 
						//which is the same as no looping.
						if (!InSongData(SectionPointer + 2, 1))
						{
							SongEnded = true;
						}
						else if (SongData[SectionPointer + 2] == 0xFE)
						{
							if (!InSongData(SectionPointer + 3, 1))
							{
								SongEnded = true;
							}
							else if (SongData[SectionPointer + 3] == 0x00)
							{
								// With a count byte of 3, reaching the marker with RepeatCount 1
								// or 2 jumps back, and reaching it with 3 ends the song. A count
								// of 0 is not matched until the int wraps, so the song keeps
								// repeating.
								RepeatCount++;

								if (!InSongData(SectionPointer + 4, 1) || RepeatCount == SongData[SectionPointer + 4])
								{
									//Song is over now!
									SongEnded = true;
								}
								else if (!InSongData(SectionPointer + 5, 2))
								{
									SongEnded = true;
								}
								else
								{
									//Repeat again
									SectionPointer = SongData[SectionPointer + 5] + (SongData[SectionPointer + 6] * 256);

									// The loop target is used as a SongData index as stored,
									// without SongOffset, and must point at a readable table
									// entry.
									if (InSongData(SectionPointer, 2))
									{
										NotePointer = GetFirstNotePointer();
									}
									else
									{
										SongEnded = true;
									}
								}

							}
						}
						else
						{
							SongEnded = true;
						}
					}

					//Kick the value to 1 very quickly (don't have to wait for count down)
					CurrentNoteTimeout = 1;

				}
			}
		}

		/// <summary>
		/// Each call runs one Tick, so each returned pair is one sample frame. Normal mixing sums
		/// channels 0 and 1 for the first value and channels 2 and 3 for the second, each from 0 to
		/// 2. Calculator-style mixing alternates between the two channels of each pair on
		/// successive calls and doubles the level to keep the same range.
		/// </summary>
		public int[] GetOutput()
		{
			Tick();

			//Inexact mixing like the calculator (uses one square wave for both)
			if (!CalcStyleMixing)
			{
				return new int[]{OutputLevels[0] + OutputLevels[1],
								OutputLevels[2] + OutputLevels[3]};
			}
			
			//Schmoove to keep cellphone engineer happy.

			MixingInterlacer++;
			MixingInterlacer&=1;

			return new int []{
				OutputLevels[MixingInterlacer] * 2,
				OutputLevels[2 + MixingInterlacer] * 2
			};
		}

		/// <summary>
		/// Byte-for-byte equality; arrays of different lengths, such as a short read, never match.
		/// </summary>
		private bool CompareArray(byte[] A, byte[] B)
		{
			if (A.Length != B.Length)
			{
				return false;
			}

			for (int i = 0; i < A.Length; i++)
			{
				if (A[i] != B[i])
				{
					return false;
				}
			}

			return true;
		}
	}

	/* ==============================================

		QuadPlayer GUI starts here!

	================================================= */


	public class QuadPlayerInterface : System.Windows.Forms.Form
	{
		#region Fmod Stuff

		/// <summary>
		/// The audio callback reads this every frame, so assigning a new song switches playback at
		/// the next frame. While it is null the output is silence.
		/// </summary>
		public static QuadPlayerSong CurrentSong = null;

		private static FMOD.Sound Sound = null;
		private static FMOD.Channel Channel = null;

		private static FMOD.CREATESOUNDEXINFO CreateSoundExInfo = new FMOD.CREATESOUNDEXINFO();
		private static FMOD.MODE Mode = FMOD.MODE._2D | FMOD.MODE.SOFTWARE | FMOD.MODE.LOOP_NORMAL | FMOD.MODE.OPENUSER;

		/// <summary>
		/// Kept in a static field so the delegate handed to native code stays referenced for the
		/// life of the program.
		/// </summary>
		private static FMOD.SOUND_PCMREADCALLBACK PCMReadCallback = new FMOD.SOUND_PCMREADCALLBACK(PCMREADCALLBACK);
		private static int Vol = 0xFF;

		/// <summary>
		/// Stored as 0 to 255 and passed to FMOD divided by 256, so 0xFF sets 255/256 ≈ 0.996.
		/// </summary>
		public int Volume
		{
			set
			{
				Vol = value;
				
				if (Channel != null)
				{
					Channel.setVolume(Vol/256f);
				}
			}
			get
			{
				return Vol;
			}
		}

		///<summary>
		/// Attempts to initialize the channel that QuadPlayer will run through.
		///</summary>
		///<returns> A FMOD result.</returns>
		private static FMOD.RESULT InitialiseSound()
		{
			// cbsize must hold the struct's marshalled size before the struct is passed to
			// createSound.
			CreateSoundExInfo.cbsize = Marshal.SizeOf(CreateSoundExInfo);

			CreateSoundExInfo.fileoffset = 0;

			//Notes are only 512 bytes.
			CreateSoundExInfo.length = 512;
			// With PCM16 and two channels each frame is 4 bytes, which is why the callback fills
			// DataLen >> 2 frames.
			CreateSoundExInfo.numchannels = 2;
			CreateSoundExInfo.defaultfrequency = 40333;

			CreateSoundExInfo.format = FMOD.SOUND_FORMAT.PCM16;
			CreateSoundExInfo.pcmreadcallback = PCMReadCallback;
			CreateSoundExInfo.pcmsetposcallback = null;

			//Not MIDI
			CreateSoundExInfo.dlsname = null;

			FMOD.RESULT Result;

			// A null name with OPENUSER creates the sound from the settings above; playSound then
			// starts it unpaused on the channel stored in Channel.
			Result = Program.FmodSystem.createSound((string)null, Mode | FMOD.MODE.CREATESTREAM, ref CreateSoundExInfo, ref Sound);

			if (Result != FMOD.RESULT.OK)
			{
				return Result;
			}

			return Program.FmodSystem.playSound(FMOD.CHANNELINDEX.REUSE, Sound, false, ref Channel);

		}


		///<summary>
		/// Method for the sound callback. This generates the PCM audio that will be returned.
		///</summary>
		///<returns> A FMOD result.</returns>
		private unsafe static FMOD.RESULT PCMREADCALLBACK(IntPtr SoundRaw, IntPtr Data, uint DataLen)
		{
			// Writes interleaved 16-bit pairs, first value then second, into the buffer FMOD
			// supplies.
			short* buf = (short*)Data.ToPointer();

			//Same amount of data for all channels.
			for (uint Sample = 0; Sample < (DataLen >> 2); Sample++)
			{

				if (CurrentSong == null)
				{
					*(buf++) = 0;
					*(buf++) = 0;
				}
				else
				{
					// Levels 0, 1 and 2 become 0, 16000 and 32000, all within the range of short.
					int[] Level = CurrentSong.GetOutput();


					*(buf++) = (short)(Level[0]*16000);
					*(buf++) = (short)(Level[1]*16000);


				}
			}

			return FMOD.RESULT.OK;
		}



		#endregion
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code from Visual Studio forms designer

		private System.ComponentModel.IContainer components;
		private OpenFileDialog OpenFileDialog;
		private MenuStrip MainMenu;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem openToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem soundToolStripMenuItem;
		private ToolStripMenuItem calculatorStyleMixingToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem aboutToolStripMenuItem;
		private ToolStripMenuItem internoteDelaysToolStripMenuItem;
		private TableLayoutPanel TagInfoPanel;
		private Label TagAlbum;
		private Label TagArtist;
		private Label TagSong;


		/// <summary>
		/// Both Sound menu items use CheckOnClick, so Checked is already toggled when their Click
		/// handlers run.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuadPlayerInterface));
			this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.MainMenu = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.soundToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.calculatorStyleMixingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.internoteDelaysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TagInfoPanel = new System.Windows.Forms.TableLayoutPanel();
			this.TagAlbum = new System.Windows.Forms.Label();
			this.TagArtist = new System.Windows.Forms.Label();
			this.TagSong = new System.Windows.Forms.Label();
			this.MainMenu.SuspendLayout();
			this.TagInfoPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// OpenFileDialog
			// 
			this.OpenFileDialog.Filter = "QuadPlayer Files (*.8xp;*.83p)|*.8xp;*.83p";
			// 
			// MainMenu
			// 
			this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.soundToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.MainMenu.Location = new System.Drawing.Point(0, 0);
			this.MainMenu.Name = "MainMenu";
			this.MainMenu.Size = new System.Drawing.Size(292, 24);
			this.MainMenu.TabIndex = 0;
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Image = global::QuadPlayer.Properties.Resources.open_document_16_h;
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.ToolTipText = "Open a QuadPlayer Song File";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(149, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// soundToolStripMenuItem
			// 
			this.soundToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.calculatorStyleMixingToolStripMenuItem,
            this.internoteDelaysToolStripMenuItem});
			this.soundToolStripMenuItem.Name = "soundToolStripMenuItem";
			this.soundToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
			this.soundToolStripMenuItem.Text = "&Sound";
			// 
			// calculatorStyleMixingToolStripMenuItem
			// 
			this.calculatorStyleMixingToolStripMenuItem.CheckOnClick = true;
			this.calculatorStyleMixingToolStripMenuItem.Name = "calculatorStyleMixingToolStripMenuItem";
			this.calculatorStyleMixingToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.calculatorStyleMixingToolStripMenuItem.Text = "&Calculator-Style Mixing";
			this.calculatorStyleMixingToolStripMenuItem.Click += new System.EventHandler(this.calculatorStyleMixingToolStripMenuItem_Click);
			// 
			// internoteDelaysToolStripMenuItem
			// 
			this.internoteDelaysToolStripMenuItem.Checked = true;
			this.internoteDelaysToolStripMenuItem.CheckOnClick = true;
			this.internoteDelaysToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.internoteDelaysToolStripMenuItem.Name = "internoteDelaysToolStripMenuItem";
			this.internoteDelaysToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.internoteDelaysToolStripMenuItem.Text = "Inter-note Delays";
			this.internoteDelaysToolStripMenuItem.Click += new System.EventHandler(this.internoteDelaysToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.aboutToolStripMenuItem.Text = "&About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// TagInfoPanel
			// 
			this.TagInfoPanel.ColumnCount = 1;
			this.TagInfoPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TagInfoPanel.Controls.Add(this.TagAlbum, 0, 2);
			this.TagInfoPanel.Controls.Add(this.TagArtist, 0, 1);
			this.TagInfoPanel.Controls.Add(this.TagSong, 0, 0);
			this.TagInfoPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TagInfoPanel.Location = new System.Drawing.Point(0, 24);
			this.TagInfoPanel.Name = "TagInfoPanel";
			this.TagInfoPanel.RowCount = 3;
			this.TagInfoPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.TagInfoPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.TagInfoPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.TagInfoPanel.Size = new System.Drawing.Size(292, 109);
			this.TagInfoPanel.TabIndex = 1;
			// 
			// TagAlbum
			// 
			this.TagAlbum.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.TagAlbum.AutoSize = true;
			this.TagAlbum.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TagAlbum.Location = new System.Drawing.Point(136, 82);
			this.TagAlbum.Name = "TagAlbum";
			this.TagAlbum.Size = new System.Drawing.Size(20, 16);
			this.TagAlbum.TabIndex = 3;
			this.TagAlbum.Text = "...";
			this.TagAlbum.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TagArtist
			// 
			this.TagArtist.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.TagArtist.AutoSize = true;
			this.TagArtist.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TagArtist.Location = new System.Drawing.Point(136, 46);
			this.TagArtist.Name = "TagArtist";
			this.TagArtist.Size = new System.Drawing.Size(20, 16);
			this.TagArtist.TabIndex = 2;
			this.TagArtist.Text = "...";
			this.TagArtist.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TagSong
			// 
			this.TagSong.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.TagSong.AutoSize = true;
			this.TagSong.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TagSong.Location = new System.Drawing.Point(136, 10);
			this.TagSong.Name = "TagSong";
			this.TagSong.Size = new System.Drawing.Size(20, 16);
			this.TagSong.TabIndex = 1;
			this.TagSong.Text = "...";
			this.TagSong.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// QuadPlayerInterface
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 133);
			this.Controls.Add(this.TagInfoPanel);
			this.Controls.Add(this.MainMenu);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.MainMenu;
			this.Name = "QuadPlayerInterface";
			this.Text = "QuadPlayer";
			this.Load += new System.EventHandler(this.QuadPlayerInterface_Load);
			this.MainMenu.ResumeLayout(false);
			this.MainMenu.PerformLayout();
			this.TagInfoPanel.ResumeLayout(false);
			this.TagInfoPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private void Init()
		{
			//Required for Windows Forms Designer support.
			InitializeComponent();

			FMOD.RESULT Result = InitialiseSound();

			if (Result != FMOD.RESULT.OK)
			{
				MessageBox.Show(this, "Error initialsing: " + Result.ToString(), "FMOD Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
			}
		}

		public QuadPlayerInterface()
		{
			Init();

		}

		/// <summary>
		/// Quotes are stripped from the command-line path before the file is opened.
		/// </summary>
		public QuadPlayerInterface(string Filename)
		{
			Init();

			OpenFile(Filename.Replace("\"", ""));

		}

		private void QuadPlayerInterface_Load(object sender, EventArgs e)
		{

		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (OpenFileDialog.ShowDialog() == DialogResult.OK)
			{
				OpenFile(OpenFileDialog.FileName);
			}
		}

		/// <summary>
		/// A file that fails to parse leaves the current song playing unchanged. On success the
		/// tags are shown, and the menu handlers are called directly to copy the Sound menu's check
		/// states into the new song, whose own defaults would otherwise apply.
		/// </summary>
		private void OpenFile(string Filename)
		{
			QuadPlayerSong NewSong;

			try
			{
				NewSong = new QuadPlayerSong(Filename);
			}
			catch (Exception Ex)
			{
				MessageBox.Show(this, "There was an error:\n" + Ex.Message, "Open", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			TagSong.Text = NewSong.SongName == "" ? "(Unknown)" : NewSong.SongName;
			TagAlbum.Text = NewSong.AlbumName == "" ? "(Unknown)" : NewSong.AlbumName;
			TagArtist.Text = NewSong.ArtistName == "" ? "(Unknown)" : NewSong.ArtistName;

			CurrentSong = NewSong;

			calculatorStyleMixingToolStripMenuItem_Click(null, null);
			internoteDelaysToolStripMenuItem_Click(null, null);

		}

		private void calculatorStyleMixingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (CurrentSong != null)
			{
				CurrentSong.CalcStyleMixing = calculatorStyleMixingToolStripMenuItem.Checked;
			}
		}

		private void internoteDelaysToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (CurrentSong != null)
			{
				CurrentSong.InternoteDelays = internoteDelaysToolStripMenuItem.Checked;
			}
		}

		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MessageBox.Show(this, "QuadPlayer for Windows by Sam Example 2006", "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}

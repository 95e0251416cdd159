// Stand-in for the FMOD Ex sound library's C# wrapper, which no package registry serves and which
// drives a sound card. It holds only the members that QuadPlayer calls. A user stream that it plays
// is pulled through its read callback on a background thread, paced to the stream's frame rate and
// scaled by the channel's volume. In place of a sound card the samples go to a 16-bit PCM WAV file
// at the path that the environment variable FMOD_WAVWRITER names, and are dropped when it is unset.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.Wave;

namespace FMOD
{
	public enum RESULT
	{
		OK
	}

	public enum INITFLAG
	{
		NORMAL
	}

	[Flags]
	public enum MODE : uint
	{
		_2D = 0x01,
		SOFTWARE = 0x02,
		LOOP_NORMAL = 0x04,
		CREATESTREAM = 0x08,
		OPENUSER = 0x10
	}

	public enum CHANNELINDEX
	{
		REUSE
	}

	public enum SOUND_FORMAT
	{
		PCM16
	}

	public delegate RESULT SOUND_PCMREADCALLBACK(IntPtr SoundRaw, IntPtr Data, uint DataLen);
	public delegate RESULT SOUND_PCMSETPOSCALLBACK(IntPtr SoundRaw, int SubSound, uint Position);

	[StructLayout(LayoutKind.Sequential)]
	public struct CREATESOUNDEXINFO
	{
		public int cbsize;
		public uint length;
		public uint fileoffset;
		public int numchannels;
		public int defaultfrequency;
		public SOUND_FORMAT format;
		public SOUND_PCMREADCALLBACK pcmreadcallback;
		public SOUND_PCMSETPOSCALLBACK pcmsetposcallback;
		public string dlsname;
	}

	public class Factory
	{
		public static RESULT System_Create(ref System NewSystem)
		{
			NewSystem = new System();
			return RESULT.OK;
		}
	}

	public class Sound
	{
		internal CREATESOUNDEXINFO Info;
	}

	public class Channel
	{
		internal volatile float Volume = 1f;
		internal volatile bool Stopping;
		internal Thread Player;

		public RESULT setVolume(float Volume)
		{
			this.Volume = Volume;
			return RESULT.OK;
		}
	}

	public class System
	{
		private string OutputPath;
		private WaveFileWriter Writer;
		private List<Channel> Channels = new List<Channel>();

		public RESULT init(int MaxChannels, INITFLAG Flags, IntPtr ExtraDriverData)
		{
			OutputPath = Environment.GetEnvironmentVariable("FMOD_WAVWRITER");
			return RESULT.OK;
		}

		public RESULT createSound(string Name, MODE Mode, ref CREATESOUNDEXINFO ExInfo, ref Sound NewSound)
		{
			// Only the user stream that QuadPlayer asks for is made: Name and Mode are not read.
			NewSound = new Sound { Info = ExInfo };
			return RESULT.OK;
		}

		public RESULT playSound(CHANNELINDEX ChannelId, Sound PlaySound, bool Paused, ref Channel PlayChannel)
		{
			// Reusing a channel stops whatever it played before.
			if (PlayChannel != null)
			{
				Stop(PlayChannel);
			}

			if (Writer == null && !string.IsNullOrEmpty(OutputPath))
			{
				Writer = new WaveFileWriter(OutputPath, new WaveFormat(PlaySound.Info.defaultfrequency, 16, PlaySound.Info.numchannels));
			}

			Channel NewChannel = new Channel();
			NewChannel.Player = new Thread(() => Play(PlaySound.Info, NewChannel)) { IsBackground = true };
			PlayChannel = NewChannel;

			lock (Channels)
			{
				Channels.Add(NewChannel);
			}

			if (!Paused)
			{
				NewChannel.Player.Start();
			}

			return RESULT.OK;
		}

		public RESULT close()
		{
			Channel[] Playing;

			lock (Channels)
			{
				Playing = Channels.ToArray();
			}

			foreach (Channel PlayingChannel in Playing)
			{
				Stop(PlayingChannel);
			}

			if (Writer != null)
			{
				Writer.Dispose();
				Writer = null;
			}

			return RESULT.OK;
		}

		public RESULT release()
		{
			return RESULT.OK;
		}

		private void Stop(Channel PlayingChannel)
		{
			PlayingChannel.Stopping = true;

			if (PlayingChannel.Player.IsAlive)
			{
				PlayingChannel.Player.Join();
			}

			lock (Channels)
			{
				Channels.Remove(PlayingChannel);
			}
		}

		private void Play(CREATESOUNDEXINFO Info, Channel PlayingChannel)
		{
			IntPtr Buffer = Marshal.AllocHGlobal((int)Info.length);
			short[] Samples = new short[Info.length / 2];
			int FramesPerBlock = Samples.Length / Info.numchannels;
			long FramesPlayed = 0;
			Stopwatch Clock = Stopwatch.StartNew();

			try
			{
				while (!PlayingChannel.Stopping)
				{
					// Stays no more than one block ahead of the frame rate.
					if (FramesPlayed >= Clock.Elapsed.TotalSeconds * Info.defaultfrequency)
					{
						Thread.Sleep(5);
						continue;
					}

					Info.pcmreadcallback(IntPtr.Zero, Buffer, Info.length);
					Marshal.Copy(Buffer, Samples, 0, Samples.Length);

					for (int i = 0; i < Samples.Length; i++)
					{
						Samples[i] = (short)(Samples[i] * PlayingChannel.Volume);
					}

					lock (Channels)
					{
						if (Writer != null)
						{
							Writer.WriteSamples(Samples, 0, Samples.Length);
						}
					}

					FramesPlayed += FramesPerBlock;
				}
			}
			finally
			{
				Marshal.FreeHGlobal(Buffer);
			}
		}
	}
}

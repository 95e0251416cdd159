/*
 * Starts the audio engine, runs the player window, then shuts the engine down. The shared FMOD
 * system is created and initialised before any form exists, because the window's constructor
 * builds its sound stream on it. Only the first command-line argument is passed on as a file to
 * open.
 */
using System;
using System.Windows.Forms;
using FMOD;

namespace QuadPlayer
{
	static class Program
	{
		public static FMOD.System FmodSystem;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{
			try
			{
				FMOD.RESULT Result;
				Result = Factory.System_Create(ref FmodSystem);

				if (Result != RESULT.OK)
				{
					MessageBox.Show("Error starting FMOD: " + Result, null, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not start FMOD:\n" + ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			FMOD.RESULT InitResult = FmodSystem.init(32, INITFLAG.NORMAL, IntPtr.Zero);

			if (InitResult != RESULT.OK)
			{
				MessageBox.Show("Error starting FMOD: " + InitResult, null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			if (Args.Length == 0)
			{
				Application.Run(new QuadPlayerInterface());
			}
			else
			{
				Application.Run(new QuadPlayerInterface(Args[0]));
			}

			// Runs after the window has closed: close stops the system before release frees it.
			if (FmodSystem != null)
			{
				FmodSystem.close();
				FmodSystem.release();
			}


		}
	}
}

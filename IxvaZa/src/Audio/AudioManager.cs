/*
 * Plays XACT cues through one audio engine, wave bank and sound bank held in static fields shared
 * by all instances. The constructor creates each of the three only if it does not exist yet, and
 * makes the new object the one Instance returns. Update must be called regularly to pump the
 * engine.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

#endregion

namespace IxvaZa.Audio
{
	public class AudioManager
	{
		static private AudioManager _instance;
		public static AudioEngine audioEngine;
		public static WaveBank waveBank;
		public static SoundBank soundBank;
		private static Cue musicCue;
		public Dictionary<string, Cue> CueMap = new Dictionary<string, Cue>();

		public AudioCategory GetCategory(string Category)
		{
			return AudioManager.audioEngine.GetCategory(Category);
		}

		public AudioManager(string ePath, string sPath, string wPath)
		{
			AudioManager._instance = this;
			if (AudioManager.audioEngine == null) {
				AudioManager.audioEngine = new AudioEngine(ePath);
			}

			if (AudioManager.waveBank == null) {
				AudioManager.waveBank = new WaveBank(AudioManager.audioEngine, wPath);
			}

			if (AudioManager.soundBank == null) {
				AudioManager.soundBank = new SoundBank(AudioManager.audioEngine, sPath);
			}
		}

		public Cue PlayMusic(string cue)
		{
			Cue music = soundBank.GetCue(cue);
			music.Play();
			return music;
		}

		public Cue PlayTimedCue(string cue)
		{
			try {
				Cue music = soundBank.GetCue(cue);
				music.Play();
				// Playing a cue again under the same name replaces the earlier entry in CueMap,
				// and any failure makes this method return null.
				CueMap[cue] = music;
				return music;
			} catch (Exception) {
			}

			return null;
		}

		public void PlaySound(string cue)
		{
			soundBank.PlayCue(cue);
		}

		public void Update(GameTime gameTime)
		{
			audioEngine.Update();
		}

		public static AudioManager Instance
		{
			get { return _instance; }
		}
	}
}

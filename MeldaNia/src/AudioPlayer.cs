using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Threading;

using MeldaNia.COM;
using Microsoft.Xna.Framework.Audio;

namespace MeldaNia
{
    /// <summary>Provides functions to play audio instructions from native code. Uses <see cref="SoundEffectInstance"/>.</summary>
    public class AudioPlayer : MeldaNia.COM.IAudioPlayer
    {
        /// <summary>Play back queue.</summary>
        private Queue<string> tracks;
        /// <summary>Timer used to check end of playback.</summary>
        private DispatcherTimer timer;
        /// <summary>Class instance to play back sound effects (ie. audio guidance) via <see cref="SoundEffect"/>.</summary>
        private SoundEffectInstance sfxInstance;
        /// <summary>Current audio volume.</summary>
        private float volume;

        /// <summary>Default constructor.</summary>
        public AudioPlayer()
        {
            tracks = new Queue<string>();
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            // Playback end is polled rather than signalled, so a finished clip is noticed up to
            // about 50 ms late before the next queued file starts.
            timer.Interval = TimeSpan.FromMilliseconds(50.0);
        }

        /// <summary>(Dummy) gets current audio volume.</summary>
        /// <returns>
        /// Current audio volume from 0.0 (mute) to 1.0 (max)
        /// </returns>
        public float GetVolume()
        {
            return volume;
        }

        /// <summary>Sets audio volume.</summary>
        /// <param name="vol">Audio volume from 0.0 (mute) to 1.0 (max).</param>
        public void SetVolume(float vol)
        {
            // The value is kept even when nothing plays, because PlayNextFile applies it to every
            // new instance.
            volume = vol;
            if (IsPlaying())
            {
                sfxInstance.Volume = volume;
            }
        }

        /// <summary>Checks if audio is currently played.</summary>
        /// <returns>
        /// <c>true</c> if any audio is currently played back, otherwise <c>false</c>.
        /// </returns>
        public bool IsPlaying()
        {
            return sfxInstance != null && sfxInstance.State == SoundState.Playing;
        }

        /// <summary>Plays an audio file.</summary>
        /// <param name="fileName">The path to the audio file to play back.</param>
        public void PlayFile(string fileName)
        {
            tracks.Enqueue(fileName);

            // While a clip is playing, the file only waits in the queue; timer_Tick starts it once
            // the current clip has stopped.
            if (!IsPlaying())
            {
                PlayNextFile();
            }
        }

        /// <summary>Stops the current instructions.</summary>
        public void Clear()
        {
            // Queue and instance are reset whether a clip is playing, has just ended or none
            // started, so nothing queued before plays later.
            timer.Stop();
            tracks.Clear();
            if (sfxInstance != null)
            {
                sfxInstance.Stop();
                sfxInstance.Dispose();
                sfxInstance = null;
            }
        }

        /// <summary>Plays the next file in the playback queue.</summary>
        private void PlayNextFile()
        {
            if (tracks.Count > 0)
            {
                String fileName = tracks.Dequeue();
                StreamResourceInfo streamInfo = Application.GetResourceStream(new Uri(fileName, UriKind.RelativeOrAbsolute));
                // A missing resource drops that file, and the next one in the queue is played.
                if (streamInfo != null && streamInfo.Stream != null)
                {
                    SoundEffect sfx;
                    using (streamInfo.Stream)
                    {
                        sfx = SoundEffect.FromStream(streamInfo.Stream);
                    }
                    // A clip that stopped before the timer noticed is released here.
                    if (sfxInstance != null)
                    {
                        sfxInstance.Dispose();
                    }
                    sfxInstance = sfx.CreateInstance();
                    sfxInstance.Volume = volume;
                    sfxInstance.Play();
                    // The timer runs only while sfxInstance is set, which is why timer_Tick can
                    // read it without a null check.
                    timer.Start();
                }
                else
                {
                    PlayNextFile();
                }
            }
        }

        /// <summary>Timer tick. Checks the end of the playback and starts next playback if available.</summary>
        /// <param name="source">The timer instance.</param>
        /// <param name="e">The event arguments.</param>
        private void timer_Tick(object source, EventArgs e)
        {
            // A paused instance is not Stopped, so polling continues until it ends.
            if (sfxInstance.State == SoundState.Stopped)
            {
                timer.Stop();
                sfxInstance.Dispose();
                sfxInstance = null;
                PlayNextFile();
            }
        }
    }
}

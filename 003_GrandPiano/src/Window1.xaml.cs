/*
 * A piano window that plays twelve keys from letter keys or mouse clicks, records them against a
 * running clock and plays the recording back. Each note name picks a key element and storyboard
 * resource (name plus "_wma") in keys, a pressed-key image ("key" plus name) and a media element
 * in audio. One 100 ms timer drives both modes by swapping its Elapsed handler: recording advances
 * min/sec/dec and stamps each played note as a Keyframe, while playback replays keyframes as the
 * same counters reach their times. Songs are saved to and loaded from .gps files as pairs of
 * strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;


namespace GrandPiano
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Name of the key currently held; the empty string means no key is down, and OnTextInput
        /// only takes a new key while it is empty.
        /// </summary>
        string note = "";
        /// <summary>
        /// Stops PlayNote from starting a note again while it is held; HideKeyImage and the
        /// playback tick clear it.
        /// </summary>
        bool isKeyPressed = false;
        /// <summary>
        /// Built from the counters by UpdateCurrentTime; totalTime is the last keyframe's time and
        /// marks the end of playback.
        /// </summary>
        TimeSpan currentTime;
        TimeSpan totalTime;
        /// <summary>
        /// The twelve key names, used as element names in keys and, with "_wma" added, as media and
        /// storyboard names.
        /// </summary>
        List<string> notesCache = new List<string>();
        /// <summary>
        /// Keyframes in the order they were recorded or read, so their times never decrease.
        /// </summary>
        List<Keyframe> song = new List<Keyframe>();
        Keyframe nextNoteToPlay;
        int indexNextNote;

        bool isRecording = false;
        bool isPlaying = false;

        /// <summary>
        /// Shared by recording and playback; OnPlay, OnRec and their stop paths add or remove the
        /// matching Elapsed handler before starting or stopping it.
        /// </summary>
        System.Timers.Timer tick = new System.Timers.Timer();
        /// <summary>
        /// Clock counters advanced once per tick by GetElapsedTime and turned into a TimeSpan as
        /// min minutes, sec seconds and dec * 10 milliseconds, e.g. 1, 5, 3 gives 1:05 and 30 ms.
        /// </summary>
        int min = 0;
        int sec = 0;
        int dec = 0;


        public Window1()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after base.OnInitialized so the named elements from the markup can be found.
            CacheAudioFiles();
        }

        private void CacheAudioFiles()
        {
            notesCache.Add("C7"); notesCache.Add("C_7"); notesCache.Add("D7"); notesCache.Add("D_7");
            notesCache.Add("E7"); notesCache.Add("F7"); notesCache.Add("F_7"); notesCache.Add("G7"); notesCache.Add("G_7");
            notesCache.Add("A7"); notesCache.Add("A_7"); notesCache.Add("B7");

            // Every note storyboard is begun once while all media are muted; PlayNote unmutes them
            // on the first real note.
            ChangeNotesMute(true);
            foreach (string str in notesCache)
            {
                FrameworkElement tmpKey = (FrameworkElement)this.keys.FindName(str);
                Storyboard tmpPlay = (Storyboard)tmpKey.FindResource(str + "_wma");
                tmpPlay.Begin(tmpKey);
            }
        }

        /// <summary>
        /// Sets IsMuted on each media element named after a cached note plus "_wma".
        /// </summary>
        private void ChangeNotesMute(bool mute)
        {
            foreach (string str in notesCache)
            {
                MediaElement tmpNote = (MediaElement)this.audio.FindName(str + "_wma");
                tmpNote.IsMuted = mute;
            }
        }

        private void OnLoadSong(object sender, RoutedEventArgs e)
        {
            OnOpenFile();
        }

        private void OnSaveSong(object sender, RoutedEventArgs e)
        {
            // Only a song with at least one keyframe is offered for saving.
            if (song.Count > 0)
            {
                OnSaveFile();
            }
            else
            {
                MessageBox.Show("There is no song to save.");
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Open and Save
        /// <summary>
        /// Refuses to overwrite an existing file; each keyframe becomes two length-prefixed
        /// strings, its TimeSpan text and its note, e.g. "00:01:05.0300000" then "C7".
        /// </summary>
        public void Save(string fileName)
        {
            if (File.Exists(fileName))
            {
                MessageBox.Show(String.Format("{0} already exists!", fileName));
                return;
            }

            // CreateNew also throws if the file exists by now; OnSaveFile catches and reports it.
            FileStream fs = new FileStream(fileName, FileMode.CreateNew);
            BinaryWriter bw = new BinaryWriter(fs);
            foreach (Keyframe kf in song)
            {
                bw.Write(kf.Time.ToString());
                bw.Write(kf.Note);
            }
            bw.Close();
            fs.Close();
        }

        /// <summary>
        /// Reads string pairs until the stream ends, rebuilding each time in the same
        /// min/sec/hundredths form that SetKeyframe produces.
        /// </summary>
        public void Load(string fileName)
        {
            using FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            song = new List<Keyframe>();
            // Rewind and Forward index the new song, so a load during playback restarts the index.
            indexNextNote = 0;
            // A file cut after a time string makes the next ReadString throw, which OnOpenFile
            // reports; song has already been replaced by then and keeps the keyframes read so far.
            while (fs.Position < fs.Length)
            {
                string str = br.ReadString();
                // TimeSpan text splits into hours, minutes and seconds with fraction; the hours
                // part is not read.
                string[] split = str.Split(new char[] { ':' });
                int minutes = Convert.ToInt32(split[1]);
                // The fraction has seven digits, so dividing by 100000 keeps hundredths: "0300000"
                // gives 3, then 30 ms, restoring dec as 3.
                string[] split2 = split[2].Split(new char[] { '.' });
                int seconds = Convert.ToInt32(split2[0]);
                int milliseconds;
                // A time with no fraction, such as "00:00:02", has no dot part and gets zero
                // milliseconds.
                if (split2.Length > 1)
                {
                    milliseconds = Convert.ToInt32(split2[1]);
                }
                else
                {
                    milliseconds = 0;
                }
                milliseconds = milliseconds / 100000;
                TimeSpan time = new TimeSpan(0, 0, minutes, seconds, milliseconds * 10);

                // The second string of each pair is the note name, or "END" for the marker
                // StopRecording writes.
                string note = br.ReadString();
                song.Add(new Keyframe(time, note));
            }
            br.Close();
            fs.Close();
        }

        private void OnOpenFile()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = "Open Song";
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = Directory.GetCurrentDirectory();
            dialog.Filter = "Grand Piano Songs (*.gps)|*.gps";
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog skips the
            // load.
            if (dialog.ShowDialog(this) == true)
            {
                try
                {
                    Load(dialog.FileName);
                }
                catch (Exception ex)
                {
                    string msg = String.Format("Cannot open file '{0}'.\n{1}", dialog.FileName, ex.Message);
                    MessageBox.Show(this, msg, "Cannot open file",
                      MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnSaveFile()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = "Save Song As";
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = Directory.GetCurrentDirectory();
            dialog.Filter = "Grand Piano Songs (*.gps)|*.gps";
            if (dialog.ShowDialog(this) == true)
            {
                try
                {
                    Save(dialog.FileName);
                }
                catch (Exception ex)
                {
                    string msg = String.Format("Cannot save file '{0}'.\n{1}", dialog.FileName, ex.Message);
                    MessageBox.Show(this, msg, "Cannot save file",
                      MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        #endregion

        #region Press and Release Keys
        /// <summary>
        /// Accepts a key only when none is held and no song is playing; z to m map to the white
        /// keys C7 to B7 and s, d, g, h, j to the sharps named with an underscore.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (String.IsNullOrEmpty(note) && !isPlaying)
            {
                HideKeyImage();
                note = "";

                // Lowercasing lets capital letters play the same notes.
                switch (e.Text.ToLower())
                {
                    case "z":
                        note = "C7";
                        break;
                    case "x":
                        note = "D7";
                        break;
                    case "c":
                        note = "E7";
                        break;
                    case "v":
                        note = "F7";
                        break;
                    case "b":
                        note = "G7";
                        break;
                    case "n":
                        note = "A7";
                        break;
                    case "m":
                        note = "B7";
                        break;
                    case "s":
                        note = "C_7";
                        break;
                    case "d":
                        note = "D_7";
                        break;
                    case "g":
                        note = "F_7";
                        break;
                    case "h":
                        note = "G_7";
                        break;
                    case "j":
                        note = "A_7";
                        break;
                }
                // For an unmapped letter note stays empty, so PlayNote only unmutes and the event
                // is marked handled.
                PlayNote();
                if (!String.IsNullOrEmpty(note))
                    base.OnTextInput(e);
                else
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Any key release ends the held note, whichever key was let go.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!isPlaying)
            {
                base.OnKeyUp(e);
                HideKeyImage();
                note = "";
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isPlaying)
            {
                FrameworkElement elem = sender as FrameworkElement;
                // The clicked element's Name becomes the note, so it must match one of the cached
                // key names.
                note = elem.Name;
                PlayNote();
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isPlaying)
            {
                HideKeyImage();
            }
        }

        /// <summary>
        /// Unmutes on first use, using C7_wma as the flag for all notes, then shows the key image,
        /// starts the note's storyboard and, while recording, stamps it with the current clock.
        /// </summary>
        private void PlayNote()
        {
            if (C7_wma.IsMuted) ChangeNotesMute(false);

            if (note != "" && !isKeyPressed)
            {
                isKeyPressed = true;
                FrameworkElement tmpKey = (FrameworkElement)keys.FindName(note);
                FrameworkElement tmpKeyImg = (FrameworkElement)this.keys.FindName("key" + note);
                tmpKeyImg.Visibility = Visibility.Visible;
                Storyboard tmpPlay = (Storyboard)tmpKey.FindResource(note + "_wma");
                tmpPlay.Begin(tmpKey);

                if (isRecording)
                    SetKeyframe(note);
            }
        }

        /// <summary>
        /// Does nothing when no note is held; otherwise hides its image and clears note and
        /// isKeyPressed.
        /// </summary>
        private void HideKeyImage()
        {
            if (note != "")
            {
                FrameworkElement tmpKey = (FrameworkElement)this.keys.FindName("key" + note);
                tmpKey.Visibility = Visibility.Hidden;
                isKeyPressed = false;
                note = "";
            }
        }

        /// <summary>
        /// Uses the counters as they stand, so a note lands on the last tick's time.
        /// </summary>
        private void SetKeyframe(string note)
        {
            TimeSpan time = new TimeSpan(0, 0, min, sec, dec * 10);
            song.Add(new Keyframe(time, note));
        }
        #endregion

        #region MediaButtonEvents
        /// <summary>
        /// Ignored while recording; an empty song shows "showEmpty", otherwise the clock restarts
        /// at zero and the play handler is attached.
        /// </summary>
        private void OnPlay(object sender, RoutedEventArgs e)
        {
            if (!isRecording)
            {
                if (song.Count != 0)
                {
                    if (!isPlaying)
                    {
                        GetTotalTime();
                        this.dec = this.sec = this.min = 0;
                        isPlaying = true;
                        Storyboard tmpStart = (Storyboard)LayoutRoot.FindResource("showPlaying");
                        tmpStart.Begin(LayoutRoot);

                        tick.Elapsed += new System.Timers.ElapsedEventHandler(tick_ElapsedPlay);
                        tick.Interval = 100;
                        tick.Start();

                        indexNextNote = 0;
                        // A song holding only its END marker plays no notes; the tick handler also
                        // skips notes when Count is 1.
                        if (song.Count > 1)
                        {
                            UpdateCurrentTime();
                            nextNoteToPlay = song[indexNextNote];
                        }
                    }
                }
                else
                {
                    Storyboard tmpEmpty = (Storyboard)LayoutRoot.FindResource("showEmpty");
                    tmpEmpty.Begin(LayoutRoot);
                }
            }
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            if (isRecording)
            {
                StopRecording();
            }
            else if (isPlaying)
            {
                isPlaying = false;
                Storyboard tmpStart = (Storyboard)LayoutRoot.FindResource("hidePlaying");
                tmpStart.Begin(LayoutRoot);
                // Removing a new delegate works because delegates compare equal when target and
                // method match.
                tick.Elapsed -= new System.Timers.ElapsedEventHandler(tick_ElapsedPlay);
                tick.Stop();
            }
        }

        /// <summary>
        /// Starting a recording discards the current song and restarts the clock; it cannot start
        /// during playback.
        /// </summary>
        private void OnRec(object sender, RoutedEventArgs e)
        {
            if (!isPlaying)
            {
                if (isRecording)
                {
                    StopRecording();
                }
                else
                {
                    this.dec = this.sec = this.min = 0;
                    song = new List<Keyframe>();
                    isRecording = true;
                    recOn.Visibility = Visibility.Visible;
                    Storyboard tmpStart = (Storyboard)LayoutRoot.FindResource("showRecording");
                    tmpStart.Begin(LayoutRoot);

                    tick.Elapsed += new System.Timers.ElapsedEventHandler(tick_ElapsedRec);
                    tick.Interval = 100;
                    tick.Start();
                }
            }
        }

        private void StopRecording()
        {
            isRecording = false;
            recOn.Visibility = Visibility.Hidden;
            Storyboard tmpEnd = (Storyboard)LayoutRoot.FindResource("hideRecording");
            tmpEnd.Begin(LayoutRoot);
            // The END keyframe records the stop time, which GetTotalTime later uses as the end of
            // playback.
            SetKeyframe("END");

            tick.Elapsed -= new System.Timers.ElapsedEventHandler(tick_ElapsedRec);
            tick.Stop();
        }

        /// <summary>
        /// Each tick advances the clock and shows it; the work is passed to DelayedCallback.Invoke
        /// with zero delay because timer events arrive off the window's thread.
        /// </summary>
        private void tick_ElapsedRec(object sender, System.Timers.ElapsedEventArgs e)
        {
            DelayedCallback.Invoke(TimeSpan.Zero, delegate
        {
            recTime.Text = GetElapsedTime();
        });
        }

        /// <summary>
        /// Checks the clock before advancing it; once it equals the last keyframe's time playback
        /// stops, so a recorded END marker ends playback instead of being played.
        /// </summary>
        private void tick_ElapsedPlay(object sender, System.Timers.ElapsedEventArgs e)
        {
            DelayedCallback.Invoke(TimeSpan.Zero, delegate
        {
            UpdateCurrentTime();
            if (currentTime != totalTime)
            {
                if (song.Count > 1)
                {
                    // Releasing the previous note on every tick keeps each played key image
                    // visible for about one tick.
                    HideKeyImage();

                    // At most one keyframe plays per tick; isKeyPressed is reset so PlayNote
                    // accepts it even if the same key just played.
                    if (nextNoteToPlay != null && currentTime >= nextNoteToPlay.Time)
                    {
                        note = nextNoteToPlay.Note;
                        isKeyPressed = false;
                        PlayNote();

                        indexNextNote++;
                        if (indexNextNote < song.Count)
                            nextNoteToPlay = song[indexNextNote];
                        else
                            nextNoteToPlay = null;
                    }
                }
                playTimeElapsed.Text = GetElapsedTime();
            }
            else
            {
                HideKeyImage();
                isPlaying = false;
                Storyboard tmpStart = (Storyboard)LayoutRoot.FindResource("hidePlaying");
                tmpStart.Begin(LayoutRoot);
                tick.Elapsed -= new System.Timers.ElapsedEventHandler(tick_ElapsedPlay);
                tick.Stop();
            }
        });
        }

        private void UpdateCurrentTime()
        {
            currentTime = new TimeSpan(0, 0, min, sec, dec * 10);
        }

        /// <summary>
        /// Advances the clock one step and formats it with unpadded dec, e.g. 0, 9, 9 becomes
        /// "00:10:0".
        /// </summary>
        private string GetElapsedTime()
        {
            dec++;
            if (dec == 10)
            {
                dec = 0;
                sec++;
            }
            if (sec == 60)
            {
                sec = 0;
                min++;
            }
            string str_sec = sec.ToString();
            string str_min = min.ToString();
            if (sec < 10)
                str_sec = "0" + str_sec;
            if (min < 10)
                str_min = "0" + str_min;

            return str_min + ":" + str_sec + ":" + dec;
        }

        /// <summary>
        /// Sets totalTime from the last keyframe; OnPlay ignores the returned text, which for 1:05
        /// and 30 ms is "01:05:3".
        /// </summary>
        private string GetTotalTime()
        {
            totalTime = song[song.Count - 1].Time;
            double ms = (double)totalTime.Milliseconds / 10;
            double dec = Math.Floor(ms);
            int sec = totalTime.Seconds;
            int min = totalTime.Minutes;

            string str_dec = dec.ToString();
            string str_sec = sec.ToString();
            string str_min = min.ToString();

            if (sec < 10)
                str_sec = "0" + str_sec;
            if (min < 10)
                str_min = "0" + str_min;

            return str_min + ":" + str_sec + ":" + str_dec;
        }

        /// <summary>
        /// Jumps to the next keyframe, clamped at the last, and moves the clock to its minute and
        /// second with dec at zero, so that note plays within the next few ticks.
        /// </summary>
        private void OnForward(object sender, RoutedEventArgs e)
        {
            if (isPlaying)
            {
                indexNextNote = (indexNextNote + 1 > song.Count - 1) ? song.Count - 1 : indexNextNote + 1;
                nextNoteToPlay = song[indexNextNote];
                currentTime = song[indexNextNote].Time;

                min = currentTime.Minutes;
                sec = currentTime.Seconds;
                dec = 0;
            }
        }

        /// <summary>
        /// Same as OnForward but steps back one keyframe, clamped at the first.
        /// </summary>
        private void OnRewind(object sender, RoutedEventArgs e)
        {
            if (isPlaying)
            {
                indexNextNote = (indexNextNote - 1 < 0) ? 0 : indexNextNote - 1;
                nextNoteToPlay = song[indexNextNote];
                currentTime = song[indexNextNote].Time;

                min = currentTime.Minutes;
                sec = currentTime.Seconds;
                dec = 0;
            }
        }
        #endregion
    }
}

/*
 * Holds an ink flip-book animation as an ordered list of stroke collections, one per frame, with a
 * current index that bound views draw on and onion-skin through the three preceding frames.
 * Commands built in Setup forward to the navigation and editing methods, and index changes go
 * through the clamping CurrentIndex setter, which raises the notifications views rely on. Playback
 * uses a DispatcherTimer whose ticks step the index by playDirection according to the repeat mode.
 * Save and Load move the book to and from a file as two header bytes followed by each frame's
 * serialized ink. InkPen and two value converters support the bound view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;

namespace UntitledProject1 {
    /// <summary>
    /// Notifications are raised by property name, so every name passed to OnPropertyChanged must
    /// match a public property exactly or the view will not refresh it.
    /// </summary>
    public class FlipBook : INotifyPropertyChanged {
        /// <summary>
        /// One empty collection shared by every FlipBook, returned whenever a requested frame index
        /// lies outside the list.
        /// </summary>
        private static StrokeCollection EmptyStrokeCollection = new StrokeCollection();

        private RepeatMode repeatMode = RepeatMode.Once;
        private DispatcherTimer timer = null;
        /// <summary>
        /// Step applied to the index on each timer tick: 1 forward, -1 backward while bouncing, 0
        /// when paused.
        /// </summary>
        private int playDirection = 0;

        private ObservableCollection<StrokeCollection> frames = new ObservableCollection<StrokeCollection>();
        private int currentIndex = 0;
        private int framesPerSecond = 10;

        /// <summary>
        /// Constructs a FlipBook object with no initial frames.
        /// </summary>
        public FlipBook() {
            Setup();
        }

        /// <summary>
        /// Adds specified number of frames to the FlipBook.
        /// </summary>
        public FlipBook(int frameCount) {
            // A count below one still yields one frame, and Setup appends another, so FlipBook(3)
            // ends with four frames and the fourth is current.
            if (frameCount < 1)  frameCount = 1;

            for (int i = 0; i < frameCount; ++i)
                frames.Add(new StrokeCollection());

            Setup();
        }

        /// <summary>
        /// Encapsulates all of the buttons.  This allows us to define the appropriate behavior for each button
        /// in one place, rather than having button behavior scattered throughout the app as in traditional GUI.
        /// </summary>
        public void Setup() {
            playCommand = new DelegateCommand(delegate() { Play(); });
            pauseCommand = new DelegateCommand(delegate() { Pause(); });
            newCommand = new DelegateCommand(delegate() { Clear(); });
            newFrameCommand = new DelegateCommand(() => CreateNewFrame());
            cloneFrameCommand = new DelegateCommand(delegate() { CloneCurrentFrame(); });
            removeFrameCommand = new DelegateCommand(delegate() { RemoveCurrentFrame(); });
            nextFrameCommand = new DelegateCommand(delegate() { NextFrame(); });
            previousFrameCommand = new DelegateCommand(delegate() { PreviousFrame(); });
            firstFrameCommand = new DelegateCommand(delegate() { FirstFrame(); });
            lastFrameCommand = new DelegateCommand(delegate() { LastFrame(); });

            // set the defaults for the InkAttributes:
            drawAtt = new DrawingAttributes();
            // Curve fitting smooths strokes; color and width are also kept in their own fields so
            // the InkColor and InkWidth setters can rebuild the attributes through UpdateAtt.
            drawAtt.FitToCurve = true;
            color = Colors.Black;
            drawAtt.Color = color;
            // Width also sets Height so the pen tip stays round; UpdateAtt keeps the same pairing.
            width = 9;
            drawAtt.Width = width;
            drawAtt.Height = width;

            // make sure that all the bindings get set:
            OnPropertyChanged("InkColor");
            OnPropertyChanged("InkWidth");
            OnPropertyChanged("InkAttributes");

            // create the first frame:
            CreateNewFrame();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposed as the live collection, so additions raise the ObservableCollection's change
        /// events; Clear and Load replace the instance and announce that under Frames.
        /// </summary>
        public ICollection<StrokeCollection> Frames { get { return frames; } }

        public int CurrentIndex {
            get { return currentIndex; }
            set { 
                // Clamps to the list: with three frames 5 becomes 2 and -1 becomes 0; with no
                // frames the result is -1.
                if (value >= frames.Count) value = frames.Count - 1;
                else if (value < 0) value = 0;

                currentIndex = value;
                // Raised on every set, even when the value is unchanged, and also for CurrentFrame
                // and the three onion-skin properties, whose getters all derive from currentIndex.
                OnPropertyChanged("CurrentIndex");
                OnPropertyChanged("CurrentFrame");
                OnPropertyChanged("PreviousFrame1");
                OnPropertyChanged("PreviousFrame2");
                OnPropertyChanged("PreviousFrame3");
            }
        }

        public StrokeCollection CurrentFrame {
            get {
                // Out-of-range indexes, such as -1 on an empty list, read as the shared empty
                // collection instead of throwing.
                if (currentIndex >= 0 && currentIndex < frames.Count)
                    return frames[currentIndex];

                return EmptyStrokeCollection;
            }
        }

        public StrokeCollection PreviousFrame1 {
            get {
                // Onion skin one frame back; PreviousFrame2 and PreviousFrame3 look two and three
                // back the same way, so at index 1 only PreviousFrame1 shows strokes and the
                // others are empty.
                int i = currentIndex - 1;

                if (i >= 0 && i < frames.Count)
                    return frames[i];

                return EmptyStrokeCollection;
            }
        }

        public StrokeCollection PreviousFrame2 {
            get {
                int i = currentIndex - 2;

                if (i >= 0 && i < frames.Count)
                    return frames[i];

                return EmptyStrokeCollection;
            }
        }

        public StrokeCollection PreviousFrame3 {
            get {
                int i = currentIndex - 3;

                if (i >= 0 && i < frames.Count)
                    return frames[i];

                return EmptyStrokeCollection;
            }
        }

        public RepeatMode RepeatMode {
            get { return repeatMode; }
            set {
                if (repeatMode != value) {
                    repeatMode = value;
                    OnPropertyChanged("RepeatMode");

                    // Only Bounce walks backward; leaving Bounce mid-reverse turns playback
                    // forward so the end-of-list check in PlayNextFrame, which for Loop and Once
                    // only looks at the last frame going forward, still applies.
                    if (playDirection == -1 && value != RepeatMode.Bounce) {
                        playDirection = 1;
                    }
                }
            }
        }

        private System.Windows.Media.Color color;

        public System.Windows.Media.Color InkColor {
            get { return color; }
            set {
                color = value;
                OnPropertyChanged("InkColor");
                // Color and width both feed the same DrawingAttributes object, updated in place by
                // UpdateAtt.
                UpdateAtt();
            }
        }

        private double width;

        public double InkWidth {
            get { return width; }
            set {
                width = value;
                OnPropertyChanged("InkWidth");
                UpdateAtt();
            }
        }

        private DrawingAttributes drawAtt;

        public DrawingAttributes InkAttributes {
            get{return drawAtt;}
        }

        public int FramesPerSecond {
            get { return framesPerSecond; }
            set {
                if (framesPerSecond != value) {
                    framesPerSecond = value;
                    if (timer != null)
                        timer.Interval = TimeSpan.FromMilliseconds(1000 / framesPerSecond);
                    OnPropertyChanged("FramesPerSecond");
                }
            }
        }

        public bool IsPlaying {
            // Playing means a timer exists; Play creates it and Pause discards it.
            get { return timer != null; }
            set {
                // Acts only on a real change, because Play called while already playing would
                // pause instead.
                if (IsPlaying != value) {
                    if (value == true) Play();
                    else Pause();
                }
            }
        }

        private DelegateCommand playCommand;

        public DelegateCommand PlayCommand {
            get { return playCommand; }
        }

        private DelegateCommand pauseCommand;

        public DelegateCommand PauseCommand {
            get { return pauseCommand; }
        }

        private DelegateCommand newCommand;

        public DelegateCommand NewCommand {
            get { return newCommand; }
        }

        private DelegateCommand newFrameCommand;

        public DelegateCommand NewFrameCommand {
            get { return newFrameCommand; }
        }

        private DelegateCommand cloneFrameCommand;

        public DelegateCommand CloneFrameCommand {
            get { return cloneFrameCommand; }
        }

        private DelegateCommand removeFrameCommand;

        public DelegateCommand RemoveFrameCommand {
            get { return removeFrameCommand; }
        }

        private DelegateCommand nextFrameCommand;

        public DelegateCommand NextFrameCommand {
            get { return nextFrameCommand; }
        }

        private DelegateCommand previousFrameCommand;

        public DelegateCommand PreviousFrameCommand {
            get { return previousFrameCommand; }
        }

        private DelegateCommand firstFrameCommand;

        public DelegateCommand FirstFrameCommand {
            get { return firstFrameCommand; }
        }

        private DelegateCommand lastFrameCommand;

        public DelegateCommand LastFrameCommand {
            get { return lastFrameCommand; }
        }

        /// <summary>
        /// Create new frame and make it current
        /// </summary>
        public void CreateNewFrame() {
            // Always appended at the end, not after the current frame, and the index moves to the
            // new frame.
            frames.Add(new StrokeCollection());
            CurrentIndex = frames.Count - 1;
        }
        /// <summary>
        /// Clone current frame and make the clone the current frame
        /// </summary>
        public void CloneCurrentFrame() {
            // The clone's strokes are separate objects, so drawing on the new frame leaves the
            // source frame unchanged.
            frames.Add(CurrentFrame.Clone());
            CurrentIndex = frames.Count - 1;
        }
        /// <summary>
        /// Remove current frame (but if it is the only frame, then clear it)
        /// </summary>
        public void RemoveCurrentFrame() {
            if (frames.Count > 1) {
                // Kept before the removal, because the frame list's two-way SelectedIndex pushes
                // -1 into CurrentIndex when the selected frame leaves it.
                int index = currentIndex;
                // The frame is emptied first, and Remove looks it up by the object CurrentFrame
                // returns, which at this point still reflects the old index.
                CurrentFrame.Clear();
                frames.Remove(CurrentFrame);
                // Re-assigning that index re-clamps it and refreshes the onion skins. With
                // three frames, removing index 2 moves to 1, while removing index 0 stays at 0 and
                // shows the former second frame.
                CurrentIndex = index;
            }
            else {
                // The last remaining frame is kept and only emptied, so the book is not left
                // without frames.
                CurrentFrame.Clear();
                CurrentIndex = 0;
            }
        }

        public void Play() {
            if (IsPlaying == false) {
                // Playback starts forward from the current frame, not from the first.
                playDirection = 1;

                TimeSpan frameInterval = TimeSpan.FromMilliseconds(1000 / framesPerSecond);
                // The timer ticks on the dispatcher of the thread that calls Play, so
                // PlayNextFrame runs on that thread and can update bound properties.
                timer = new DispatcherTimer(
                            frameInterval,
                            DispatcherPriority.Normal, PlayNextFrame,
                            Dispatcher.CurrentDispatcher);
                timer.Start();
                OnPropertyChanged("IsPlaying");
            }
            else {
                // Calling Play while playing acts as a toggle and pauses.
                Pause();
            }
        }

        public void Pause() {
            if (IsPlaying == true) {
                playDirection = 0;

                // The timer is dropped after stopping so IsPlaying reads false and the next Play
                // builds a fresh one at the current rate.
                timer.Stop();
                timer = null;
                OnPropertyChanged("IsPlaying");
            }
        }

        private void PlayNextFrame(object sender, EventArgs e) {
            // At the last frame going forward, Once pauses and the step below adds 0, Loop
            // restarts at 0, and Bounce reverses so the index drops by one; with three frames
            // Bounce visits 0, 1, 2, 1, 0, 1 and so on.
            if (playDirection == 1 && currentIndex == frames.Count - 1) {
                switch (repeatMode) // apply repeat mode going forward:
                {
                    case RepeatMode.Once: Pause(); break;
                    // Written to the field directly, skipping the setter's clamp that would turn
                    // -1 into 0 and make the following step land on 1.
                    case RepeatMode.Loop: currentIndex = -1; break;
                    case RepeatMode.Bounce: playDirection = -1; break;
                }
            }
            // they're not currently at the last frame, but the playDirection is backwards:
            else if (playDirection == -1 && currentIndex == 0) {
                // time to go back up, but check for that this is bounce mode:
                if (repeatMode == RepeatMode.Bounce) playDirection = 1;
                else Pause();
            }

            // Goes through the setter so the index is clamped and every view notified, even when
            // the step is 0.
            CurrentIndex += playDirection;
        }

        /// <summary>
        /// Clears everything from FlipBook, effectively starting over
        /// </summary>
        public void Clear() {
            // Playback stops first so no tick runs against the list being replaced.
            Pause();

            // A new collection replaces the old one rather than clearing it, so views bound to
            // Frames pick up the change only from the Frames notification raised at the end.
            frames = new ObservableCollection<StrokeCollection>();
            frames.Add(new StrokeCollection());
            currentIndex = 0;

            OnAllPropertiesChanged();
        }

        public void NextFrame() {
            // Stepping past either end is absorbed by the CurrentIndex clamp, so this and
            // PreviousFrame do nothing at the boundaries.
            CurrentIndex += 1;
        }

        public void PreviousFrame() {
            CurrentIndex -= 1;
        }

        public void FirstFrame() {
            CurrentIndex = 0;
        }

        public void LastFrame() {
            CurrentIndex = Frames.Count - 1;
        }

        /// <summary>
        /// Save:
        /// 1 byte: repeat mode (as integer)
        /// 1 byte: frames per second
        /// [then for each frame]
        /// the frame's strokes in ink serialized format
        /// </summary>
        public void Save(string path) {
            using FileStream fs = new FileStream(path, FileMode.Create);
            // The repeat mode and rate each take one byte, so only values 0 to 255 come back
            // unchanged on Load.
            fs.WriteByte((byte)repeatMode);
            fs.WriteByte((byte)framesPerSecond);

            // Frames are written back to back with no count or length prefix; Load finds them by
            // reading until the end of the stream.
            foreach (var frame in Frames)
                frame.Save(fs);
            
            fs.Close();
        }

        public void Load(string path) {
            Pause();

            using FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

            // Header bytes are read in the order Save wrote them.
            RepeatMode newRepeatMode = (RepeatMode)fs.ReadByte();
            int newFramesPerSecond = fs.ReadByte();
            ObservableCollection<StrokeCollection> newFrames = new ObservableCollection<StrokeCollection>();

            // Each pass builds one frame from the stream at its current position, so frames come
            // back in saved order.
            while (fs.Position < fs.Length) {
                newFrames.Add(new StrokeCollection(fs));
            }

            fs.Close();

            // Fields are assigned only after the whole file is read, so a failure while reading
            // leaves the current frames and settings in place.
            repeatMode = newRepeatMode;
            framesPerSecond = newFramesPerSecond;
            frames = newFrames;
            // The book reopens at the first frame; ink color and width are not stored in the file
            // and keep their current values.
            currentIndex = 0;

            OnAllPropertiesChanged();
        }        

        private void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Used after Clear and Load replace state wholesale, so every bound property is re-read.
        /// </summary>
        private void OnAllPropertiesChanged() {
            OnPropertyChanged("Frames");
            OnPropertyChanged("CurrentIndex");
            OnPropertyChanged("CurrentFrame");
            OnPropertyChanged("PreviousFrame1");
            OnPropertyChanged("PreviousFrame2");
            OnPropertyChanged("PreviousFrame3");
            OnPropertyChanged("RepeatMode");
            OnPropertyChanged("FramesPerSecond");
            OnPropertyChanged("InkColor");
            OnPropertyChanged("InkWidth");
            OnPropertyChanged("InkAttributes");
        }

        private void UpdateAtt() {
            // The same DrawingAttributes instance is changed in place; raising InkAttributes
            // afterwards prompts bindings to re-read it.
            drawAtt.Color = color;
            drawAtt.Width = width;
            drawAtt.Height = width;

            OnPropertyChanged("InkAttributes");
        }
    }

    /// <summary>
    /// This class encapsulates the appearance of the ink when drawn on the screen.
    /// </summary>
    public class InkPen : INotifyPropertyChanged {
        /// <summary>
        /// The getters below copy penColor into these cached objects on each read and return the
        /// same instances every time.
        /// </summary>
        private Color penColor = Colors.Black;
        private SolidColorBrush myBrush = new SolidColorBrush(Colors.Black);
        private DrawingAttributes attributes = new DrawingAttributes();

        /// <summary>
        /// Returns a DrawingAttributes object for the pen.
        /// </summary>
        public DrawingAttributes Attributes {
            get {
                attributes.Color = penColor;
                return attributes;
            }
        }

        /// <summary>
        /// Returns a Brush with the same color for use in other controls
        /// </summary>
        public System.Windows.Media.Brush InkBrush {
            get { 
                myBrush.Color = penColor;
                return myBrush;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// One-way converter for the rate label, turning 10 into "10 Frames per sec."; ConvertBack
    /// returns null, so edits are not pushed back.
    /// </summary>
    class FrameSliderToLabel : IValueConverter {
        public object Convert(object input, Type callerType,
                              object parameter, CultureInfo cultureInfo) {
            return input.ToString() + " Frames per sec.";
        }

        public object ConvertBack(
                              object input, Type callerType,
                              object parameter, CultureInfo cultureInfo) {
            return null;
        }
    }
    /// <summary>
    /// Compares a bound value's text with the parameter: RepeatMode.Loop gives "Loop", which equals
    /// a parameter "Loop" and yields true; this is string equality, so a non-string parameter never
    /// matches.
    /// </summary>
    class EqualityConverter : IValueConverter {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture) {
            return value.ToString().Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture) {
            // A true value hands the parameter back as the new source value; false or anything
            // else returns null.
            if (object.Equals(value, true)) return parameter;
            return null;
        }
    }
}

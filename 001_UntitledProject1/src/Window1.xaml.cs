/*
 * The window links the File commands (new, open, save as, exit) to a FlipBook that it takes from
 * the "FlipBookDS" resource when it loads. It also lets the user pick one of several pencil
 * buttons, and the picked pencil then follows the mouse over the studio. Grabbing a pencil puts
 * the previous one back at its dock position and size. It then records the new pencil's dock
 * position, enlarges it and subscribes DragPencil to MouseMove. Ink color comes from the pencil's
 * background, ink width from the stroke radio button's FontSize, and repeat mode from the menu
 * header text.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using Microsoft.Win32;

namespace UntitledProject1
{
    // LESSON LEARNED BY DOING: You can't DataBind an enum directly to a menu -- since there's
    // two radio groups for like menu items.

    public enum RepeatMode
    {
        Once,
        Loop,
        Bounce
    }

    public partial class Window1 : System.Windows.Window
    {
        /// <summary>
        /// A custom routed command that the constructor binds to Exit, which shuts down the whole
        /// application.
        /// </summary>
        public static readonly RoutedCommand ExitCommand = new RoutedCommand("Exit", typeof(Window1));

        /// <summary>
        /// Null until OnLoaded gets the instance from the data provider; the ink and repeat-mode
        /// handlers check for null before using it.
        /// </summary>
        private FlipBook flipBook = null;
        public Window1()
        {
            // Markup bindings that name no explicit source resolve against this window's own
            // members.
            this.DataContext = this;

            InitializeComponent();

            // Create File commands and event handlers:
            CommandBindings.Add(new CommandBinding(
                ApplicationCommands.New, NewFlipBook));
            CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Open, OpenFlipBook));
            CommandBindings.Add(new CommandBinding(
                ApplicationCommands.SaveAs, SaveFlipBookAs));

            // Could have also just specified Application.Close in the .XAML, but did so here to
            // show how it'd work otherwise, and because there's no Application.Quit.
            CommandBindings.Add(new CommandBinding(
                ExitCommand, Exit));

        }

        private void NewFlipBook(object sender, EventArgs e)
        {
            flipBook.Clear();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If the resource is not an ObjectDataProvider, the cast yields null and flipBook
            // stays null.
            ObjectDataProvider data = FindResource("FlipBookDS") as ObjectDataProvider;
            if (data != null)
            {
                flipBook = data.Data as FlipBook;
            }

            // ActivatePencil works on currentPencil rather than only on its argument, so
            // currentPencil must be assigned first.
            currentPencil = colorBlack;
            ActivatePencil(currentPencil);
        }

        void OpenFlipBook(object caller, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = "Open Animation";
            dlg.RestoreDirectory = true;
            // A relative path, so it resolves against the process's current directory.
            dlg.InitialDirectory = "../../Animations";
            dlg.Filter = "Flipbook Animations (*.fba)|*.fba";

            // ShowDialog returns a nullable bool, and only an explicit true (the user confirmed)
            // goes on to load.
            bool? result = dlg.ShowDialog(this);
            if (result == true)
            {
                try
                {
                    // Any exception from Load is shown in a message box, so a bad file does not
                    // end the application.
                    flipBook.Load(dlg.FileName);
                }
                catch (System.Exception exc)
                {
                    string msg = String.Format("Cannot open file '{0}'.\n{1}",
                        dlg.FileName,
                        exc.Message);
                    MessageBox.Show(this, msg, "Cannot open file",
                        MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        void SaveFlipBookAs(object caller, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Title = "Save Animation As";
            dlg.RestoreDirectory = true;
            dlg.InitialDirectory = "../../Animations";
            dlg.Filter = "Flipbook Animations (*.fba)|*.fba";

            bool? result = dlg.ShowDialog(this);
            if (result == true)
            {
                try
                {
                    // As with opening, any exception from Save is reported to the user and not
                    // rethrown.
                    flipBook.Save(dlg.FileName);
                }
                catch (System.Exception exc)
                {
                    string msg = String.Format("Cannot save file '{0}'.\n{1}",
                        dlg.FileName,
                        exc.Message);
                    MessageBox.Show(this, msg, "Cannot save file",
                        MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        private void Exit(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }


        //////////////////////////////////////////////////

        void OnGrabPencil(object sender, RoutedEventArgs e)
        {
            // The previous pencil is restored to z-index 0, its dock position and width 55. It is
            // also made visible again in case OnHidePencil had hidden it.
            Panel.SetZIndex(currentPencil, 0);
            Canvas.SetLeft(currentPencil, keepDockPosPencil.X);
            Canvas.SetTop(currentPencil, keepDockPosPencil.Y);

            currentPencil.Width = 55;
            currentPencil.Visibility = Visibility.Visible;

            // ActivatePencil subscribes DragPencil again, so removing it here keeps exactly one
            // subscription instead of adding another with each grab.
            this.MouseMove -= DragPencil;

            // The clicked pencil becomes current; ActivatePencil casts it to Button to read its
            // Background.
            currentPencil = sender as FrameworkElement;
            ActivatePencil(currentPencil);
        }

        void ActivatePencil(FrameworkElement pencil)
        {
            Button btn = pencil as Button;
            if (flipBook != null)
                flipBook.InkColor = (Color)ColorConverter.ConvertFromString(btn.Background.ToString());
            Panel.SetZIndex(currentPencil, 10);

            currentPencil.Width = 177;

            // The dock position must be stored before UpdatePencilPosition moves the pencil to the
            // cursor, or the cursor position would be saved as the dock.
            keepDockPosPencil = new Point(Canvas.GetLeft(currentPencil), Canvas.GetTop(currentPencil));
            UpdatePencilPosition();

            this.MouseMove += DragPencil;
        }

        void DragPencil(object sender, MouseEventArgs e)
        {
            UpdatePencilPosition();
        }

        void UpdatePencilPosition()
        {
            UpdateMousePos();
            // Offsets the pencil from the cursor: with the pointer at (100, 50), the pencil's left
            // becomes 71 and its top 75.
            Canvas.SetLeft(currentPencil, mouseX - 29);
            Canvas.SetTop(currentPencil, mouseY + 25);
        }

        void UpdateMousePos()
        {
            // The position is measured relative to the studio element.
            Point p = Mouse.GetPosition(studio);
            mouseX = p.X;
            mouseY = p.Y;
        }

        private FrameworkElement currentPencil;
        private Point keepDockPosPencil;

        private double mouseX;
        private double mouseY;

        void ShowPencil()
        {
            currentPencil.Visibility = Visibility.Visible;
        }

        void HidePencil()
        {
            currentPencil.Visibility = Visibility.Hidden;
        }

        void OnShowPencil(object sender, MouseEventArgs e)
        {
            ShowPencil();
        }

        void OnHidePencil(object sender, MouseEventArgs e)
        {
            HidePencil();
        }

        void OnChangeStroke(object sender, RoutedEventArgs e)
        {
            var radio = sender as RadioButton;
            // Each stroke radio button carries its ink width in its FontSize property.
            if (flipBook != null)
                flipBook.InkWidth = radio.FontSize;
        }

        void OnRepeatMode(object sender, RoutedEventArgs e)
        {
            if (flipBook != null)
            {
                var menuItem = sender as MenuItem;
                RepeatMode mode = RepeatMode.Once;
                // Matches the header text including the access-key underscore. An unmatched header
                // hits default, which leaves the mode at Once and unchecks nothing. Each case
                // unchecks the other two items, so the three menu items act as one radio group.
                switch (menuItem.Header.ToString())
                {
                    case "_Once":
                        mode = RepeatMode.Once;
                        itemMenuLoop.IsChecked = false;
                        itemMenuBounce.IsChecked = false;
                        break;
                     case "_Loop":
                        mode = RepeatMode.Loop;
                        itemMenuOnce.IsChecked = false;
                        itemMenuBounce.IsChecked = false;
                        break;
                    case "_Bounce":
                        mode = RepeatMode.Bounce;
                        itemMenuOnce.IsChecked = false;
                        itemMenuLoop.IsChecked = false;
                        break;
                     default:
                        break;
               }
               // The mode is set even when default was taken, so an unrecognised header resets the
               // book to Once.
               flipBook.RepeatMode = mode;
            }
        }
    }
}

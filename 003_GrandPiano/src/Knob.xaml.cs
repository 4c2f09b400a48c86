/*
 * Rotary knob control that turns with mouse drags and maps its angle to Value. A press captures
 * the mouse and hooks a move handler, which adds each change in the pointer's angle about the
 * centre to a stored angle limited to ±130 degrees, then maps that to Value and raises
 * PropertyChanged. Release unhooks the handler. On load, the current Value sets the starting
 * rotation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace GrandPiano {

  public partial class Knob : UserControl, INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Knob position in degrees, held in -130..130; the drawn rotation is this minus 160.
    /// </summary>
    private double angle;
    private double previousAngle;
    private double currentAngle;

    private double minimum;
    private double maximum;
    private double value;

    /// <summary>
    /// Only the sign of Minimum is read: negative selects a -1..1 range, otherwise Value runs
    /// 0..Maximum.
    /// </summary>
    public double Minimum {
      get { return minimum; }
      set { minimum = value; }
    }

    public double Maximum {
      get { return maximum; }
      set { maximum = value; }
    }

    /// <summary>
    /// Raises PropertyChanged on every set, even with an unchanged value; it does not redraw the
    /// knob.
    /// </summary>
    public double Value {
      get { return value; }
      set {
        this.value = value;
        if (PropertyChanged != null) {
          PropertyChanged(this, new PropertyChangedEventArgs("Value"));
        }
      }
    }

    public Knob() {
      InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e) {
      base.OnInitialized(e);
    }

    private void OnLoaded(object sender, RoutedEventArgs e) {
      UpdateKnobRotation();
    }

    private void UpdateKnobRotation() {
      if (minimum < 0) {
        angle = value * 130;
      } else {
        // With maximum 10 and Value 7.5, middle is 5 and delta is 0.5, so angle is 65 and rotation
        // is -95.
        double middle = maximum / 2;
        double delta = (Value - middle) / middle;
        angle = delta * 130;
      }
      rotateKnob.Angle = angle - 160;
    }

    private void OnStartMoveKnob(object sender, MouseButtonEventArgs e) {
      // Capture keeps move events coming while the pointer is outside the knob.
      knob.CaptureMouse();
      // The drag measures from where this press lands, not from where the last drag ended.
      previousAngle = GetMouseAngle();
      knob.PreviewMouseMove += new MouseEventHandler(Knob_PreviewMouseMove);
    }

    private void OnStopMoveKnob(object sender, MouseButtonEventArgs e) {
      knob.ReleaseMouseCapture();
      // A new delegate for the same method and target still removes the earlier subscription.
      knob.PreviewMouseMove -= new MouseEventHandler(Knob_PreviewMouseMove);
    }

    private void Knob_PreviewMouseMove(object sender, MouseEventArgs e) {
      currentAngle = GetMouseAngle();

      // don't allow a huge angle
      if (Math.Abs(currentAngle - previousAngle) < 130) {
        angle += currentAngle - previousAngle;
      }
      // An out-of-range angle is clamped back to the limit, and the rotation keeps its last
      // in-range value.
      if (angle >= -130 && angle <= 130) {
        rotateKnob.Angle = angle - 160;
      } else {
        if (angle > 130) {
          angle = 130;
        }
        if (angle < -130) {
          angle = -130;
        }
      }
      previousAngle = currentAngle;
      // Angle 65 gives delta 0.5: Value is 0.5 for a negative minimum, or 7.5 when maximum is 10.
      double delta = angle / 130;
      if (minimum < 0) {
        Value = delta;
      } else {
        double middle = maximum / 2;
        Value = middle + delta * middle;
      }
    }

    private Point GetMouseDelta() {
      Point mousePosition = Mouse.GetPosition(knob);
      double x = mousePosition.X - knob.Width / 2;
      double y = mousePosition.Y - knob.Width / 2;
      return new Point(x, y);
    }

    /// <summary>
    /// The pointer's angle about the knob's centre, in degrees.
    /// </summary>
    private double GetMouseAngle() {
      Point mouseDelta = GetMouseDelta();
      // Result is in -180..180; screen Y points down, so the angle grows clockwise.
      return Math.Atan2(mouseDelta.Y, mouseDelta.X) * 180 / Math.PI;
    }
  }
}

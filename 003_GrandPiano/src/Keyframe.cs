/*
 * Holds one time and note pair; both are set in the constructor and can be changed later without
 * any checks.
 */
using System;

namespace GrandPiano {

  public class Keyframe {
    private TimeSpan time;
    private string note;

    public Keyframe(TimeSpan time, string note) {
      this.time = time;
      this.note = note;
    }

    public TimeSpan Time {
      get { return time; }
      set { time = value; }
    }

    public string Note {
      get { return note; }
      set { note = value; }
    }
  }
}

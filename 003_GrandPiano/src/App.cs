/*
 * WPF application class whose constructor adds no setup of its own.
 */
using System.Windows;

namespace GrandPiano {
  public partial class App : Application {
    public App() {
    }
  }
}

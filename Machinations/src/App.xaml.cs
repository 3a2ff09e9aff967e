using System.Windows;

namespace Machinations {
    public partial class App : Application {
    }
}

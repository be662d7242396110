using System.Windows;

namespace ZenlaLix.ConnectWin.GUI
{
    public partial class App : Application
    {
    }
}

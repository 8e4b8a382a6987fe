using System.Windows;

namespace MiniaturaMasterDeluxePlus.WPF
{
    /// <summary>
    /// Aplicativo
    /// </summary>
    public partial class App : Application
    {
    }
}

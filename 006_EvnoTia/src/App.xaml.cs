using log4net;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Windows;
using EvnoTia.Model;
using static EvnoTia.CONFIG;

namespace EvnoTia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
    }
}

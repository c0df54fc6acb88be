using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NetMonitor;
using NetMonitor.View;
using Xunit;

namespace LowMonitor.Tests
{
    public class WindowTests
    {
        [Fact]
        public void StartReadsConfigLoadsCsvOpensCaptureAndShowsNoSelfInfo()
        {
            Helpers.DrainConsole();
            Helpers.SetExeDir(Helpers.BinDir);
            using (var window = new MainWindow())
            {
                Assert.False(NMConsole.Error, NMConsole.ErrorMes);
                window.Show();
                var console = Helpers.Field<TextBox>(window, "textBoxConsole");
                for (int i = 0; i < 100 && !console.Text.Contains("キャプチャ開始"); i++)
                {
                    Thread.Sleep(50);
                    Helpers.Call(window, "timer_Tick", window, EventArgs.Empty);
                }
                Assert.Contains("csvファイル読み取り完了", console.Text);
                Assert.Contains("キャプチャ開始:local = 127.0.0.1 / target = 127.0.0.2", console.Text);
                Assert.StartsWith("◆自己情報がありません", Helpers.Field<TextBox>(window, "textBoxMain").Text);
                window.Close();
            }
        }

        [Fact]
        public void StartWithoutConfigQuits()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(dir);
            Helpers.SetExeDir(dir);
            try
            {
                using (new MainWindow())
                {
                    Assert.True(NMConsole.Error);
                    Assert.Equal("configの読み込みに失敗", NMConsole.ErrorMes);
                }
            }
            finally
            {
                NMConsole.Error = false;
            }
        }
    }
}

/*
 * UI tests for the main window and the single-instance check, run against a real WinForms form.
 * Helpers.OpenWindow builds the form, Helpers.Field reads its private controls by field name, and
 * Helpers.Call raises its protected handlers. Helpers.Tick is given a condition on the form's text
 * to wait for, before asserts that depend on output from other threads. Each window is closed and
 * disposed inside the test that opens it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NetMonitor;
using NetMonitor.View;
using Xunit;

namespace LowMonitor.Tests
{
    public class WindowTests
    {
        public WindowTests()
        {
            Helpers.Reset();
        }

        [Fact]
        public void StartReadsConfigLoadsCsvOpensCaptureAndShowsNoSelfInfo()
        {
            // using disposes the form even when an assert fails.
            using (var window = Helpers.OpenWindow())
            {
                var console = Helpers.Field<TextBox>(window, "textBoxConsole");
                // The capture line comes from its own thread, before or after the CSV line.
                Helpers.Tick(window, () => console.Text.Contains("キャプチャ開始") && console.Text.Contains("csv"));
                Assert.Contains("csvファイル読み取り完了", console.Text);
                Assert.Contains("キャプチャ開始:local = 127.0.0.1 / target = 127.0.0.2", console.Text);
                // With no self data received yet, the main box opens with the no-self-info notice.
                Assert.StartsWith("◆自己情報がありません", Helpers.Field<TextBox>(window, "textBoxMain").Text);
                window.Close();
            }
        }

        [Fact]
        public void ASecondCopyUnderTheRuntimeIsSeen()
        {
            // With no other copy running, the check is false to start with.
            Assert.False(BravaLix._Library.Sys.PrevInstance());
            // A process named like the runtime whose command line names this exe, as
            // "mono LowMonitor.exe" does.
            string runtime = Helpers.TempDir() + "mono-copy";
            // A copy of /bin/sh with a name beginning "mono" passes for the runtime, so this runs
            // only where /bin/sh exists.
            File.Copy("/bin/sh", runtime);
            // sh takes the extra argument as $0, so the exe name sits on the command line without
            // being run.
            using (var copy = System.Diagnostics.Process.Start(runtime, "-c \"sleep 10; true\" " + BravaLix._Library.Sys.ExeName))
            {
                // Gives the shell time to start before the process list is read.
                System.Threading.Thread.Sleep(300);
                try
                {
                    Assert.True(BravaLix._Library.Sys.PrevInstance());
                }
                finally
                {
                    // Killed in finally so the sleeping shell doesn't outlive a failed assert.
                    copy.Kill();
                }
            }
        }

        [Fact]
        public void StartWithoutConfigQuits()
        {
            // An empty directory as the exe dir leaves no config to read.
            Helpers.SetExeDir(Helpers.TempDir());
            // Constructing the window is enough to run the startup that fails.
            using (new MainWindow())
            {
                Assert.True(NMConsole.Error);
                Assert.Equal("configの読み込みに失敗", NMConsole.ErrorMes);
            }
            // NMConsole's error state is static and would carry into later tests, so it is cleared
            // here.
            NMConsole.Error = false;
        }

        [Fact]
        public void DroppedAmfFileShowsCharacterAndOtherFilesAreSkipped()
        {
            string dir = Helpers.TempDir();
            File.WriteAllBytes(dir + "me.amf", Amf.Reply("chara_data", Amf.O("chara_name", "ドロップ勇者", "lv", 5)));
            // Same content as the .amf file but with another extension, so only the extension can
            // explain why it is skipped.
            File.WriteAllBytes(dir + "other.txt", Amf.Reply("chara_data", Amf.O("chara_name", "別人", "lv", 9)));
            using (var window = Helpers.OpenWindow())
            {
                var files = new DataObject(DataFormats.FileDrop, new[] { dir + "me.amf", dir + "other.txt" });
                var drop = new DragEventArgs(files, 0, 10, 10, DragDropEffects.Copy, DragDropEffects.None);
                // Raised as the form raises them, so the handlers must be subscribed.
                Assert.True(window.AllowDrop);
                Helpers.Call(window, "OnDragEnter", drop);
                // DragEnter must offer Copy for a file drop, or the drop would be refused.
                Assert.Equal(DragDropEffects.Copy, drop.Effect);
                Helpers.Call(window, "OnDragDrop", drop);

                var main = Helpers.Field<TextBox>(window, "textBoxMain");
                Helpers.Tick(window, () => main.Text.Contains("ドロップ勇者"));
                Assert.StartsWith("ドロップ勇者", main.Text);
                Assert.DoesNotContain("別人", main.Text);
                window.Close();
            }
        }

        [Fact]
        public void CompactModeShowsOnlyTheTopStripAndTopKeepsTheWindowAbove()
        {
            using (var window = Helpers.OpenWindow())
            {
                var tabs = Helpers.Field<TabControl>(window, "tabControl");
                var compact = Helpers.Field<CheckBox>(window, "checkBoxMinMode");
                int full = window.Height;

                compact.Checked = true;
                // Compact mode takes off the tab control's height plus 6, and unchecking restores
                // the exact original height.
                Assert.Equal(full - (tabs.Height + 6), window.Height);
                Assert.False(tabs.Visible);

                compact.Checked = false;
                Assert.Equal(full, window.Height);
                Assert.True(tabs.Visible);

                Helpers.Field<CheckBox>(window, "checkBoxTopMost").Checked = true;
                Assert.True(window.TopMost);
                window.Close();
            }
        }
    }
}

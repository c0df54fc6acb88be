/*
 * Main form that opens a packet capture on a background thread and drives the rest of the program
 * from a UI timer. The constructor loads config and CSV data, starts DeviceOpen, and calls
 * MainData.Start. DeviceOpen sets deviceOpened once the device is open, and only after that does
 * timer_Tick touch capture. On each tick the timer handles, in order, a pending error, one queued
 * console line, a pending screen refresh from NMConsole, the Go/Stop button state, and one queued
 * data item for MainData.ReceiveData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using NetMonitor.Network;
using NetMonitor.AmfFormat;
using NetMonitor.Setting;
using NetMonitor.View;
using NetMonitor.LoW;
using NetMonitor.LoW.StaticData;

namespace NetMonitor
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Full form size and the compact size used when the tab control is hidden; both are set
        /// once in the constructor.
        /// </summary>
        Size maxSize;
        Size minSize;
        private PacketCapture capture = null;
        /// <summary>
        /// Written by the DeviceOpen thread and read by the UI timer, hence volatile; while it is
        /// false the timer leaves capture alone.
        /// </summary>
        volatile bool deviceOpened = false;

        public MainWindow()
        {
            InitializeComponent();
            // Go stays disabled until the timer sees an open device, and the timer runs from here
            // on even when setup stops early.
            this.buttonGo.Enabled = false;
            this.timer.Enabled = true;

            try // 設定ファイル読み込み
            {
                Config.Load();
            }
            catch
            {
                NMConsole.Quit("configの読み込みに失敗", "configエラー");
                // Stops with capture null and deviceOpened false, so the timer never reaches the
                // capture-dependent code below its deviceOpened check.
                return;
            }

            this.capture = new PacketCapture();
            this.capture.SetIP(Config.Instance.ServerIP, Config.Instance.LocalIP);

            // Opening can be slow, so it runs on its own thread and overlaps the CSV load that
            // follows.
            Thread captureThread = new Thread(DeviceOpen);
            captureThread.Start();

            // Unlike the config failure, this path does not return, so the rest of setup and
            // MainData.Start still run.
            if (LoWDataStatic.LoadCsvFiles() == false)
            {
                NMConsole.Quit("csvの読み込みに失敗", "csvエラー");
            }

            // フォームが閉じられた時の処理
            this.FormClosed += new FormClosedEventHandler(this.MainWindow_FormClosed);

            // 設定タブを削除
            tabControl.Controls.Remove(tabPageSet);

            // サイズを記録
            this.maxSize = this.Size;
            this.minSize = this.maxSize;
            // The compact height removes the tab control plus a 6-pixel margin; at the designer
            // sizes that is 400 − (319 + 6) = 75.
            this.minSize.Height -= (this.tabControl.Height + 6);

            // LowMonitorの動作を開始
            MainData.Start();
        }

        // フォームのDisposeを行う
        private void MainWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (capture != null)
                capture.Dispose();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (NMConsole.Error)
            {
                // Disabled first because the modal MessageBox keeps pumping messages and would
                // otherwise let further ticks re-enter this branch.
                timer.Enabled = false;
                if (deviceOpened && capture.captureRunning)
                    capture.Stop();

                // The message is shown and the form closed only once the window handle exists.
                if (this.Created)
                {
                    MessageBox.Show(NMConsole.ErrorMes, NMConsole.ErrorCaption);
                    this.Close();
                    NMConsole.Error = false;
                }
                return;
            }

            // Only one console line is appended per tick, so a backlog drains at the timer's rate.
            if (NMConsole.TextCount > 0 && this.Created)
            {
                textBoxConsole.Text += NMConsole.TextDequeue() + Environment.NewLine;
            }

            if (NMConsole.NeedFocus)
            {
                NMConsole.NeedFocus = false;
                this.textBoxWindow.Text = NMConsole.TextBoxText;

                // Entries 0 to 4 go to Main, LBoss, Tower, Battle and Log; later entries are
                // ignored, and the Console tab is not written here.
                for (int i = 0; i < NMConsole.TabTextList.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            textBoxMain.Text = NMConsole.TabTextList[i];
                            break;
                        case 1:
                            textBoxLBoss.Text = NMConsole.TabTextList[i];
                            break;
                        case 2:
                            textBoxTower.Text = NMConsole.TabTextList[i];
                            break;
                        case 3:
                            textBoxBattle.Text = NMConsole.TabTextList[i];
                            break;
                        case 4:
                            textBoxLog.Text = NMConsole.TabTextList[i];
                            break;
                    }
                }

                // FocusTab indexes the tabs as they stand after the Set tab was removed; -1 leaves
                // the selection alone, and the reset makes each switch happen once.
                if (NMConsole.FocusTab >= 0)
                    tabControl.SelectedIndex = NMConsole.FocusTab;

                NMConsole.FocusTab = -1;
            }

            if (this.deviceOpened == false)
                return;

            // The buttons follow capture state on every tick, so a capture stopped elsewhere shows
            // up without a click.
            if (capture.captureRunning)
            {
                this.buttonStop.Enabled = true;
                this.buttonGo.Enabled = false;
            }
            else
            {
                this.buttonStop.Enabled = false;
                this.buttonGo.Enabled = true;
            }

            // Only one queued data item is passed on per tick.
            if (NMConsole.DataCount > 0 && this.Created)
            {
                MainData.ReceiveData(NMConsole.DataDequeue());
            }
        }

        // キャプチャデバイスのオープン
        private void DeviceOpen()
        {
            try
            {
                // キャプチャデバイスのオープンは時間がかかる場合があるのでバックグラウンド動作
                this.capture.Open();
                // Set as soon as Open succeeds, so the timer starts syncing the buttons before
                // logging and Start have run.
                this.deviceOpened = true;

                // ログ
                StringBuilder log = new StringBuilder();
                log.Append("キャプチャ開始:");
                if (capture.localIP != null)
                    log.Append("local = " + capture.localIP.ToString() + " / ");
                if (capture.targetServer != null)
                    log.Append("target = " + capture.targetServer.ToString());
                NMConsole.TextEnqueue(log.ToString(), TextType.Network);

                // キャプチャ開始
                this.capture.Start();
            }
            catch (DllNotFoundException)
            {
                NMConsole.Quit("動作に必要なdllが見つかりませんでした\n" +
                    "Winpcapが正しくインストールされていることを確認してください", "DllNotFoundException");
                // deviceOpened stays false, so the timer never uses the null capture.
                capture = null;
            }
            catch (FileNotFoundException)
            {
                NMConsole.Quit("動作に必要なdllが見つかりませんでした\n" +
                    "PacketDotNet.dll, SharpPcap.dllが実行ファイルと同じフォルダにあることを確認してください", "FileNotFoundException");
                capture = null;
            }
            catch (Exception e)
            {
                // Start may throw after deviceOpened was set; the timer must not use the null capture.
                this.deviceOpened = false;
                NMConsole.Quit("キャプチャデバイスのオープンに失敗しました", e.GetType().ToString());
                capture = null;
            }
        }

        #region FormEvents

        // コンパクトモード切替
        private void checkBoxMinMode_CheckedChanged(object sender, EventArgs e)
        {
            this.SuspendLayout();

            // Shrinking lowers MinimumSize before Size, and growing raises MaximumSize before
            // Size, because the old limit would otherwise clamp the new size.
            if (checkBoxMinMode.Checked)
            {
                this.MinimumSize = minSize;
                this.Size = minSize;
                this.MaximumSize = minSize;

                tabControl.Visible = false;
            }
            else
            {
                this.MaximumSize = maxSize;
                this.Size = maxSize;
                this.MinimumSize = maxSize;

                tabControl.Visible = true;
            }

            this.ResumeLayout();
        }

        // 最前面表示
        private void checkBoxTopMost_CheckedChanged(object sender, EventArgs e)
        {
            this.TopMost = checkBoxTopMost.Checked;
        }

        private void buttonGo_Click(object sender, EventArgs e)
        {
            // The buttons are flipped right away; the timer re-syncs them with captureRunning on
            // its next tick.
            this.buttonStop.Enabled = true;
            this.buttonGo.Enabled = false;
            capture.Start();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            this.buttonStop.Enabled = false;
            this.buttonGo.Enabled = true;
            capture.Stop();
        }

        private void form_DragEnter(object sender, DragEventArgs e)
        {
            // Copy is allowed only if every dropped path is an existing file; one missing path
            // returns with Effect left unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePathList = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string s in filePathList)
                    if (File.Exists(s) == false)
                        return;

                e.Effect = DragDropEffects.Copy;
            }
        }

        private void form_DragDrop(object sender, DragEventArgs e)
        {
            string[] filePathList = (string[])e.Data.GetData(DataFormats.FileDrop);

            foreach (string path in filePathList)
            {
                // Only .amf files pass, matched case-insensitively; other dropped files are
                // skipped without notice.
                if (!path.EndsWith(".amf", StringComparison.OrdinalIgnoreCase))
                    continue;

                byte[] data = File.ReadAllBytes(path);
                // Goes straight to MainData with the current time, bypassing the queue and the
                // deviceOpened check.
                MainData.ReceiveData(data, DateTime.Now);
            }
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            // Overwrites amf\test3.txt in Shift-JIS with, for each .amf file in the executable's
            // folder, its path followed by a dump of its first message.
            using (StreamWriter sw = new StreamWriter(Program.ExeDir + "amf\\test3.txt", false, Encoding.GetEncoding("SHIFT-JIS")))
            {
                List<Amf0Archive> amfList = new List<Amf0Archive>();

                string[] filePathList = Directory.GetFiles(Program.ExeDir, "*.amf");
                foreach(string path in filePathList) {
                    Amf0Archive amf;
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                        amf = Amf0Reader.ReadAmf0(fs);
                    amfList.Add(amf);

                    sw.WriteLine(path);
                    amf.Messages[0].Data.Write(sw, 0, 999);
                }
            }
        }

        private void checkBoxFileGz_CheckedChanged(object sender, EventArgs e)
        {
            // All three output checkboxes share this handler, which copies all three states to
            // Program whenever any one of them changes.
            Program.FlagOutputAmf = checkBoxFileAmf.Checked;
            Program.FlagOutputGz = checkBoxFileGz.Checked;
            Program.FlagOutputTxt = checkBoxFileTxt.Checked;
        }

        #endregion

     }
}

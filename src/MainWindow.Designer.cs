namespace NetMonitor
{
    partial class MainWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonGo = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.buttonTest = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageMain = new System.Windows.Forms.TabPage();
            this.textBoxMain = new System.Windows.Forms.TextBox();
            this.tabPageLBoss = new System.Windows.Forms.TabPage();
            this.textBoxLBoss = new System.Windows.Forms.TextBox();
            this.tabPageTower = new System.Windows.Forms.TabPage();
            this.textBoxTower = new System.Windows.Forms.TextBox();
            this.tabPageTowerBattle = new System.Windows.Forms.TabPage();
            this.textBoxBattle = new System.Windows.Forms.TextBox();
            this.tabPageBattleLog = new System.Windows.Forms.TabPage();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.tabPageConsole = new System.Windows.Forms.TabPage();
            this.textBoxConsole = new System.Windows.Forms.TextBox();
            this.tabPageSet = new System.Windows.Forms.TabPage();
            this.checkBoxFileTxt = new System.Windows.Forms.CheckBox();
            this.checkBoxFileGz = new System.Windows.Forms.CheckBox();
            this.checkBoxFileAmf = new System.Windows.Forms.CheckBox();
            this.textBoxWindow = new System.Windows.Forms.TextBox();
            this.checkBoxTopMost = new System.Windows.Forms.CheckBox();
            this.checkBoxMinMode = new System.Windows.Forms.CheckBox();
            this.tabControl.SuspendLayout();
            this.tabPageMain.SuspendLayout();
            this.tabPageLBoss.SuspendLayout();
            this.tabPageTower.SuspendLayout();
            this.tabPageTowerBattle.SuspendLayout();
            this.tabPageBattleLog.SuspendLayout();
            this.tabPageConsole.SuspendLayout();
            this.tabPageSet.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonGo
            // 
            this.buttonGo.Location = new System.Drawing.Point(121, 366);
            this.buttonGo.Name = "buttonGo";
            this.buttonGo.Size = new System.Drawing.Size(111, 31);
            this.buttonGo.TabIndex = 1;
            this.buttonGo.Text = "Go";
            this.buttonGo.UseVisualStyleBackColor = true;
            this.buttonGo.Visible = false;
            this.buttonGo.Click += new System.EventHandler(this.buttonGo_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Enabled = false;
            this.buttonStop.Location = new System.Drawing.Point(238, 366);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(100, 31);
            this.buttonStop.TabIndex = 2;
            this.buttonStop.Text = "Stop";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Visible = false;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // buttonTest
            // 
            this.buttonTest.Location = new System.Drawing.Point(4, 366);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(111, 31);
            this.buttonTest.TabIndex = 3;
            this.buttonTest.Text = "Test";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Visible = false;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageMain);
            this.tabControl.Controls.Add(this.tabPageLBoss);
            this.tabControl.Controls.Add(this.tabPageTower);
            this.tabControl.Controls.Add(this.tabPageTowerBattle);
            this.tabControl.Controls.Add(this.tabPageBattleLog);
            this.tabControl.Controls.Add(this.tabPageConsole);
            this.tabControl.Controls.Add(this.tabPageSet);
            this.tabControl.Location = new System.Drawing.Point(6, 35);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(334, 319);
            this.tabControl.TabIndex = 4;
            // 
            // tabPageMain
            // 
            this.tabPageMain.Controls.Add(this.textBoxMain);
            this.tabPageMain.Location = new System.Drawing.Point(4, 21);
            this.tabPageMain.Name = "tabPageMain";
            this.tabPageMain.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMain.Size = new System.Drawing.Size(326, 294);
            this.tabPageMain.TabIndex = 0;
            this.tabPageMain.Text = "Main";
            this.tabPageMain.UseVisualStyleBackColor = true;
            // 
            // textBoxMain
            // 
            this.textBoxMain.AcceptsReturn = true;
            this.textBoxMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMain.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBoxMain.Location = new System.Drawing.Point(3, 3);
            this.textBoxMain.Multiline = true;
            this.textBoxMain.Name = "textBoxMain";
            this.textBoxMain.ReadOnly = true;
            this.textBoxMain.Size = new System.Drawing.Size(320, 288);
            this.textBoxMain.TabIndex = 2;
            // 
            // tabPageLBoss
            // 
            this.tabPageLBoss.Controls.Add(this.textBoxLBoss);
            this.tabPageLBoss.Location = new System.Drawing.Point(4, 21);
            this.tabPageLBoss.Name = "tabPageLBoss";
            this.tabPageLBoss.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLBoss.Size = new System.Drawing.Size(326, 294);
            this.tabPageLBoss.TabIndex = 1;
            this.tabPageLBoss.Text = "LBoss";
            this.tabPageLBoss.UseVisualStyleBackColor = true;
            // 
            // textBoxLBoss
            // 
            this.textBoxLBoss.AcceptsReturn = true;
            this.textBoxLBoss.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLBoss.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBoxLBoss.Location = new System.Drawing.Point(3, 3);
            this.textBoxLBoss.Multiline = true;
            this.textBoxLBoss.Name = "textBoxLBoss";
            this.textBoxLBoss.ReadOnly = true;
            this.textBoxLBoss.Size = new System.Drawing.Size(320, 287);
            this.textBoxLBoss.TabIndex = 3;
            // 
            // tabPageTower
            // 
            this.tabPageTower.Controls.Add(this.textBoxTower);
            this.tabPageTower.Location = new System.Drawing.Point(4, 21);
            this.tabPageTower.Name = "tabPageTower";
            this.tabPageTower.Size = new System.Drawing.Size(326, 294);
            this.tabPageTower.TabIndex = 2;
            this.tabPageTower.Text = "Tower";
            this.tabPageTower.UseVisualStyleBackColor = true;
            // 
            // textBoxTower
            // 
            this.textBoxTower.AcceptsReturn = true;
            this.textBoxTower.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTower.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBoxTower.Location = new System.Drawing.Point(0, 0);
            this.textBoxTower.Multiline = true;
            this.textBoxTower.Name = "textBoxTower";
            this.textBoxTower.ReadOnly = true;
            this.textBoxTower.Size = new System.Drawing.Size(326, 293);
            this.textBoxTower.TabIndex = 4;
            // 
            // tabPageTowerBattle
            // 
            this.tabPageTowerBattle.Controls.Add(this.textBoxBattle);
            this.tabPageTowerBattle.Location = new System.Drawing.Point(4, 21);
            this.tabPageTowerBattle.Name = "tabPageTowerBattle";
            this.tabPageTowerBattle.Size = new System.Drawing.Size(326, 294);
            this.tabPageTowerBattle.TabIndex = 3;
            this.tabPageTowerBattle.Text = "Battle";
            this.tabPageTowerBattle.UseVisualStyleBackColor = true;
            // 
            // textBoxBattle
            // 
            this.textBoxBattle.AcceptsReturn = true;
            this.textBoxBattle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxBattle.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBoxBattle.Location = new System.Drawing.Point(0, 0);
            this.textBoxBattle.Multiline = true;
            this.textBoxBattle.Name = "textBoxBattle";
            this.textBoxBattle.ReadOnly = true;
            this.textBoxBattle.Size = new System.Drawing.Size(326, 293);
            this.textBoxBattle.TabIndex = 5;
            // 
            // tabPageBattleLog
            // 
            this.tabPageBattleLog.Controls.Add(this.textBoxLog);
            this.tabPageBattleLog.Location = new System.Drawing.Point(4, 21);
            this.tabPageBattleLog.Name = "tabPageBattleLog";
            this.tabPageBattleLog.Size = new System.Drawing.Size(326, 294);
            this.tabPageBattleLog.TabIndex = 5;
            this.tabPageBattleLog.Text = "Log";
            this.tabPageBattleLog.UseVisualStyleBackColor = true;
            // 
            // textBoxLog
            // 
            this.textBoxLog.AcceptsReturn = true;
            this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLog.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBoxLog.Location = new System.Drawing.Point(0, 0);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.Size = new System.Drawing.Size(326, 293);
            this.textBoxLog.TabIndex = 6;
            // 
            // tabPageConsole
            // 
            this.tabPageConsole.Controls.Add(this.textBoxConsole);
            this.tabPageConsole.Location = new System.Drawing.Point(4, 21);
            this.tabPageConsole.Name = "tabPageConsole";
            this.tabPageConsole.Size = new System.Drawing.Size(326, 294);
            this.tabPageConsole.TabIndex = 4;
            this.tabPageConsole.Text = "Console";
            this.tabPageConsole.UseVisualStyleBackColor = true;
            // 
            // textBoxConsole
            // 
            this.textBoxConsole.AcceptsReturn = true;
            this.textBoxConsole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxConsole.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.textBoxConsole.Location = new System.Drawing.Point(0, 0);
            this.textBoxConsole.Multiline = true;
            this.textBoxConsole.Name = "textBoxConsole";
            this.textBoxConsole.ReadOnly = true;
            this.textBoxConsole.Size = new System.Drawing.Size(326, 293);
            this.textBoxConsole.TabIndex = 7;
            // 
            // tabPageSet
            // 
            this.tabPageSet.Controls.Add(this.checkBoxFileTxt);
            this.tabPageSet.Controls.Add(this.checkBoxFileGz);
            this.tabPageSet.Controls.Add(this.checkBoxFileAmf);
            this.tabPageSet.Location = new System.Drawing.Point(4, 21);
            this.tabPageSet.Name = "tabPageSet";
            this.tabPageSet.Size = new System.Drawing.Size(326, 294);
            this.tabPageSet.TabIndex = 6;
            this.tabPageSet.Text = "Set";
            this.tabPageSet.UseVisualStyleBackColor = true;
            // 
            // checkBoxFileTxt
            // 
            this.checkBoxFileTxt.AutoSize = true;
            this.checkBoxFileTxt.Location = new System.Drawing.Point(6, 47);
            this.checkBoxFileTxt.Name = "checkBoxFileTxt";
            this.checkBoxFileTxt.Size = new System.Drawing.Size(65, 16);
            this.checkBoxFileTxt.TabIndex = 2;
            this.checkBoxFileTxt.Text = "Txt出力";
            this.checkBoxFileTxt.UseVisualStyleBackColor = true;
            this.checkBoxFileTxt.CheckedChanged += new System.EventHandler(this.checkBoxFileGz_CheckedChanged);
            // 
            // checkBoxFileGz
            // 
            this.checkBoxFileGz.AutoSize = true;
            this.checkBoxFileGz.Location = new System.Drawing.Point(6, 3);
            this.checkBoxFileGz.Name = "checkBoxFileGz";
            this.checkBoxFileGz.Size = new System.Drawing.Size(61, 16);
            this.checkBoxFileGz.TabIndex = 1;
            this.checkBoxFileGz.Text = "Gz出力";
            this.checkBoxFileGz.UseVisualStyleBackColor = true;
            this.checkBoxFileGz.CheckedChanged += new System.EventHandler(this.checkBoxFileGz_CheckedChanged);
            // 
            // checkBoxFileAmf
            // 
            this.checkBoxFileAmf.AutoSize = true;
            this.checkBoxFileAmf.Location = new System.Drawing.Point(6, 25);
            this.checkBoxFileAmf.Name = "checkBoxFileAmf";
            this.checkBoxFileAmf.Size = new System.Drawing.Size(69, 16);
            this.checkBoxFileAmf.TabIndex = 0;
            this.checkBoxFileAmf.Text = "Amf出力";
            this.checkBoxFileAmf.UseVisualStyleBackColor = true;
            this.checkBoxFileAmf.CheckedChanged += new System.EventHandler(this.checkBoxFileGz_CheckedChanged);
            // 
            // textBoxWindow
            // 
            this.textBoxWindow.Location = new System.Drawing.Point(6, 10);
            this.textBoxWindow.Name = "textBoxWindow";
            this.textBoxWindow.Size = new System.Drawing.Size(234, 19);
            this.textBoxWindow.TabIndex = 1;
            // 
            // checkBoxTopMost
            // 
            this.checkBoxTopMost.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxTopMost.AutoSize = true;
            this.checkBoxTopMost.Location = new System.Drawing.Point(298, 7);
            this.checkBoxTopMost.Name = "checkBoxTopMost";
            this.checkBoxTopMost.Size = new System.Drawing.Size(34, 22);
            this.checkBoxTopMost.TabIndex = 5;
            this.checkBoxTopMost.Text = "Top";
            this.checkBoxTopMost.UseVisualStyleBackColor = true;
            this.checkBoxTopMost.CheckedChanged += new System.EventHandler(this.checkBoxTopMost_CheckedChanged);
            // 
            // checkBoxMinMode
            // 
            this.checkBoxMinMode.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxMinMode.AutoSize = true;
            this.checkBoxMinMode.Location = new System.Drawing.Point(252, 7);
            this.checkBoxMinMode.Name = "checkBoxMinMode";
            this.checkBoxMinMode.Size = new System.Drawing.Size(40, 22);
            this.checkBoxMinMode.TabIndex = 6;
            this.checkBoxMinMode.Text = "Cmp.";
            this.checkBoxMinMode.UseVisualStyleBackColor = true;
            this.checkBoxMinMode.CheckedChanged += new System.EventHandler(this.checkBoxMinMode_CheckedChanged);
            // 
            // MainWindow
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(352, 366);
            this.Controls.Add(this.checkBoxMinMode);
            this.Controls.Add(this.checkBoxTopMost);
            this.Controls.Add(this.textBoxWindow);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.buttonGo);
            this.MaximumSize = new System.Drawing.Size(360, 400);
            this.MinimumSize = new System.Drawing.Size(360, 400);
            this.Name = "MainWindow";
            this.Text = "LowMonitor";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.form_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.form_DragEnter);
            this.tabControl.ResumeLayout(false);
            this.tabPageMain.ResumeLayout(false);
            this.tabPageMain.PerformLayout();
            this.tabPageLBoss.ResumeLayout(false);
            this.tabPageLBoss.PerformLayout();
            this.tabPageTower.ResumeLayout(false);
            this.tabPageTower.PerformLayout();
            this.tabPageTowerBattle.ResumeLayout(false);
            this.tabPageTowerBattle.PerformLayout();
            this.tabPageBattleLog.ResumeLayout(false);
            this.tabPageBattleLog.PerformLayout();
            this.tabPageConsole.ResumeLayout(false);
            this.tabPageConsole.PerformLayout();
            this.tabPageSet.ResumeLayout(false);
            this.tabPageSet.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonGo;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageMain;
        private System.Windows.Forms.TabPage tabPageLBoss;
        private System.Windows.Forms.TabPage tabPageTower;
        private System.Windows.Forms.TabPage tabPageTowerBattle;
        private System.Windows.Forms.TabPage tabPageConsole;
        private System.Windows.Forms.TextBox textBoxConsole;
        private System.Windows.Forms.TextBox textBoxMain;
        private System.Windows.Forms.TextBox textBoxLBoss;
        private System.Windows.Forms.TextBox textBoxTower;
        private System.Windows.Forms.TextBox textBoxBattle;
        private System.Windows.Forms.TextBox textBoxWindow;
        private System.Windows.Forms.TabPage tabPageBattleLog;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.TabPage tabPageSet;
        private System.Windows.Forms.CheckBox checkBoxFileTxt;
        private System.Windows.Forms.CheckBox checkBoxFileGz;
        private System.Windows.Forms.CheckBox checkBoxFileAmf;
        private System.Windows.Forms.CheckBox checkBoxTopMost;
        private System.Windows.Forms.CheckBox checkBoxMinMode;
    }
}

namespace DravoNor.AWRLupdate
{
    partial class FormAWRLupdater
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAWRLupdater));
            this.bInstall = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            this.lDescription = new System.Windows.Forms.Label();
            this.lvUpdateProducts = new System.Windows.Forms.ListView();
            this.chProductName = new System.Windows.Forms.ColumnHeader();
            this.chInstalledVersion = new System.Windows.Forms.ColumnHeader();
            this.chOldVersion = new System.Windows.Forms.ColumnHeader();
            this.chNewVersion = new System.Windows.Forms.ColumnHeader();
            this.chTargetUpdate = new System.Windows.Forms.ColumnHeader();
            this.progressBar = new DravoNor.Utility.CustomProgressBar();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // bInstall
            // 
            this.bInstall.Location = new System.Drawing.Point(314, 219);
            this.bInstall.Name = "bInstall";
            this.bInstall.Size = new System.Drawing.Size(92, 23);
            this.bInstall.TabIndex = 0;
            this.bInstall.Text = "インストール(&I)";
            this.bInstall.UseVisualStyleBackColor = true;
            this.bInstall.Click += new System.EventHandler(this.bInstall_Click);
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(412, 219);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 1;
            this.bClose.Text = "閉じる(&X)";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // lDescription
            // 
            this.lDescription.AutoSize = true;
            this.lDescription.Location = new System.Drawing.Point(13, 13);
            this.lDescription.Name = "lDescription";
            this.lDescription.Size = new System.Drawing.Size(263, 12);
            this.lDescription.TabIndex = 2;
            this.lDescription.Text = "ApeosWare Record Linkのパッチをインストールします。";
            // 
            // lvUpdateProducts
            // 
            this.lvUpdateProducts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chProductName,
            this.chInstalledVersion,
            this.chOldVersion,
            this.chNewVersion,
            this.chTargetUpdate});
            this.lvUpdateProducts.Location = new System.Drawing.Point(12, 38);
            this.lvUpdateProducts.Name = "lvUpdateProducts";
            this.lvUpdateProducts.Size = new System.Drawing.Size(475, 175);
            this.lvUpdateProducts.TabIndex = 3;
            this.lvUpdateProducts.UseCompatibleStateImageBehavior = false;
            this.lvUpdateProducts.View = System.Windows.Forms.View.Details;
            // 
            // chProductName
            // 
            this.chProductName.Text = "製品名";
            this.chProductName.Width = 164;
            // 
            // chInstalledVersion
            // 
            this.chInstalledVersion.Text = "インストール状態";
            this.chInstalledVersion.Width = 95;
            // 
            // chOldVersion
            // 
            this.chOldVersion.Text = "現バージョン";
            this.chOldVersion.Width = 70;
            // 
            // chNewVersion
            // 
            this.chNewVersion.Text = "更新バージョン";
            this.chNewVersion.Width = 81;
            // 
            // chTargetUpdate
            // 
            this.chTargetUpdate.Text = "更新対象";
            this.chTargetUpdate.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 248);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(475, 23);
            this.progressBar.TabIndex = 5;
            // 
            // statusStrip
            // 
            this.statusStrip.AllowMerge = false;
            this.statusStrip.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip.Location = new System.Drawing.Point(0, 274);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(499, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 0;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // FormAWRLupdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(499, 296);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lvUpdateProducts);
            this.Controls.Add(this.lDescription);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.bInstall);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormAWRLupdater";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ApeosWare Record Link リビジョン・パッチインストーラ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAWRLupdater_FormClosing);
            this.Load += new System.EventHandler(this.FormAWRLupdater_Load);
            this.Shown += new System.EventHandler(this.FormAWRLupdater_Shown);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button bInstall;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.Label lDescription;
        private System.Windows.Forms.ListView lvUpdateProducts;
        private System.Windows.Forms.ColumnHeader chProductName;
        private System.Windows.Forms.ColumnHeader chInstalledVersion;
        private DravoNor.Utility.CustomProgressBar progressBar;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.ColumnHeader chTargetUpdate;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ColumnHeader chOldVersion;
        private System.Windows.Forms.ColumnHeader chNewVersion;
    }
}

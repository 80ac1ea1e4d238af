namespace pclpvscfg
{
	partial class Main
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vsPathList = new System.Windows.Forms.ListView();
			this.cb64 = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// vsPathList
			// 
			this.vsPathList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vsPathList.Location = new System.Drawing.Point(0, 0);
			this.vsPathList.MultiSelect = false;
			this.vsPathList.Name = "vsPathList";
			this.vsPathList.Size = new System.Drawing.Size(1136, 260);
			this.vsPathList.TabIndex = 0;
			this.vsPathList.UseCompatibleStateImageBehavior = false;
			this.vsPathList.View = System.Windows.Forms.View.List;
			this.vsPathList.ItemActivate += new System.EventHandler(this.vsPathList_ItemActivate);
			// 
			// cb64
			// 
			this.cb64.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cb64.AutoSize = true;
			this.cb64.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cb64.Location = new System.Drawing.Point(981, 230);
			this.cb64.Name = "cb64";
			this.cb64.Size = new System.Drawing.Size(143, 30);
			this.cb64.TabIndex = 1;
			this.cb64.Text = "64-bit build";
			this.cb64.UseVisualStyleBackColor = true;
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(1136, 260);
			this.Controls.Add(this.cb64);
			this.Controls.Add(this.vsPathList);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Main";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Choose Microsoft Visual Studio Installation Path...";
			this.Load += new System.EventHandler(this.Main_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ListView vsPathList;
		private System.Windows.Forms.CheckBox cb64;
	}
}

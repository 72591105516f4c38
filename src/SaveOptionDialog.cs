/*
 * Asks for the width in pixels of the image to save, kept between 1 and 10000. The up-down control
 * is public so the caller can preset it before ShowDialog and read the chosen width back after it.
 * OK and Cancel set the dialog result themselves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PhotoPanorama
{
	/// <summary>
	/// 保存する画像のサイズを指定するダイアログ
	/// </summary>
	public class SaveOptionDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label horizonalSizeLabel;
		public System.Windows.Forms.NumericUpDown horizonalSizeUpDown;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		public SaveOptionDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。この箇所の内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.horizonalSizeLabel = new System.Windows.Forms.Label();
			this.horizonalSizeUpDown = new System.Windows.Forms.NumericUpDown();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.horizonalSizeUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// horizonalSizeLabel
			// 
			this.horizonalSizeLabel.Location = new System.Drawing.Point(16, 16);
			this.horizonalSizeLabel.Name = "horizonalSizeLabel";
			this.horizonalSizeLabel.Size = new System.Drawing.Size(96, 24);
			this.horizonalSizeLabel.TabIndex = 0;
			this.horizonalSizeLabel.Text = "Width (pixel)";
			// 
			// horizonalSizeUpDown
			// 
			// The maximum keeps the saved bitmap within what GDI+ can still allocate.
			this.horizonalSizeUpDown.Location = new System.Drawing.Point(120, 16);
			this.horizonalSizeUpDown.Maximum = new System.Decimal(new int[] {
																				10000,
																				0,
																				0,
																				0});
			this.horizonalSizeUpDown.Minimum = new System.Decimal(new int[] {
																				1,
																				0,
																				0,
																				0});
			this.horizonalSizeUpDown.Name = "horizonalSizeUpDown";
			this.horizonalSizeUpDown.Size = new System.Drawing.Size(80, 19);
			this.horizonalSizeUpDown.TabIndex = 1;
			this.horizonalSizeUpDown.Value = new System.Decimal(new int[] {
																			  1,
																			  0,
																			  0,
																			  0});
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(24, 56);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 24);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(120, 56);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 24);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// SaveOptionDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(224, 96);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.okButton,
																		  this.horizonalSizeUpDown,
																		  this.horizonalSizeLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveOptionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Save option";
			((System.ComponentModel.ISupportInitialize)(this.horizonalSizeUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}

/*
 * Shows the product name and version, which the constructor reads into the label from the
 * Application properties. The public OK button carries DialogResult.OK and is also the accept
 * button, so either clicking it or pressing Enter closes the modal dialog with that result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PhotoPanorama
{
	/// <summary>
	/// バージョン情報ダイアログ
	/// </summary>
	public class VersionDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label nameLabel;
		public System.Windows.Forms.Button okButton;
		private System.ComponentModel.Container components = null;

		public VersionDialog()
		{
			InitializeComponent();

			// The name and version are read from the assembly, so they follow the build.
			nameLabel.Text = Application.ProductName + " Version " + Application.ProductVersion;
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
			this.nameLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(16, 16);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(240, 24);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(96, 56);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 24);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// VersionDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(272, 96);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.okButton,
																		  this.nameLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Version";
			this.ResumeLayout(false);

		}
		#endregion
	}
}

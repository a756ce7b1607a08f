/*
 * Shows a topmost, borderless "please wait" box with a prompt and a looping progress bar. It runs
 * its own modal loop on a background thread, so the creating thread can keep working. Because the
 * window lives on that thread, changeLabel, changeTopMost and kill marshal through Invoke when
 * called from elsewhere. The bar is redrawn into one bitmap on each tick of a 20 ms timer started
 * in the Load handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace JalvaVel
{
	public class SulWaitDiag : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label PromptLabel;
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private double pbUnit;
		private int mWidth;
		private int mHeight;
		private int mComplete;
		private Bitmap bmp;
		private Panel HeaderPanel;
		private Label FormHeader;
		private Graphics g;
		public string PromptLabelText
		{
			get
			{
				if (PromptLabel.Text == null)
					return "";
				return PromptLabel.Text;
			}
		}

		private System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
		public SulWaitDiag(string pText, string pHeaderText)
		{
			InitializeComponent();
			// Centres the box horizontally on the primary screen, a fifth of the way down;
			// StartPosition is Manual, so this position holds.
			int x = (Screen.PrimaryScreen.Bounds.Width - this.ClientSize.Width) / 2;
			Location = new Point(x, (Screen.PrimaryScreen.Bounds.Height / 5));
			PromptLabel.Text = pText;
			// ShowDialog blocks, so it runs on a background thread, which ends with the process if
			// the box is never closed.
			Thread t = new Thread(new System.Threading.ThreadStart(ShowForm));
			t.IsBackground = true;
			t.Start();
			System.Windows.Forms.Application.DoEvents();
		}

		private void ShowForm()
		{
			if (!this.IsDisposed)
				this.ShowDialog();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			
            base.Dispose(disposing);			
		}

	
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PromptLabel = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.FormHeader = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.HeaderPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// PromptLabel
			// 
			this.PromptLabel.BackColor = System.Drawing.Color.White;
			this.PromptLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PromptLabel.Location = new System.Drawing.Point(51, 34);
			this.PromptLabel.Name = "PromptLabel";
			this.PromptLabel.Size = new System.Drawing.Size(224, 60);
			this.PromptLabel.TabIndex = 0;
			this.PromptLabel.Text = "label";
			this.PromptLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Location = new System.Drawing.Point(24, 117);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(279, 25);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
			this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.HeaderPanel.Controls.Add(this.FormHeader);
			this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
			this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
			this.HeaderPanel.Name = "HeaderPanel";
			this.HeaderPanel.Size = new System.Drawing.Size(326, 31);
			this.HeaderPanel.TabIndex = 115;
			// 
			// FormHeader
			// 
			this.FormHeader.AutoSize = true;
			this.FormHeader.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
			this.FormHeader.ForeColor = System.Drawing.Color.White;
			this.FormHeader.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.FormHeader.Location = new System.Drawing.Point(5, 5);
			this.FormHeader.Name = "FormHeader";
			this.FormHeader.Size = new System.Drawing.Size(114, 21);
			this.FormHeader.TabIndex = 3;
			this.FormHeader.Text = "Please Wait ...";
			this.FormHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SulWaitDiag
			// 
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(326, 154);
			this.ControlBox = false;
			this.Controls.Add(this.HeaderPanel);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.PromptLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Location = new System.Drawing.Point(250, 250);
			this.MinimizeBox = false;
			this.Name = "SulWaitDiag";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.SulWaitDiag_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.HeaderPanel.ResumeLayout(false);
			this.HeaderPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		public void changeLabel(string pText)
		{
			if (this.InvokeRequired)
			{
				MethodInvoker inv = delegate
				{
					PromptLabel.Text = pText;
				};
				this.Invoke(inv);
			}
			else
			{
				PromptLabel.Text = pText;
			}
			// Pumps the calling thread's messages so its own windows repaint while it works.
			System.Windows.Forms.Application.DoEvents();
		}

		public void changeTopMost(bool pTopMost)
		{
			if (this.InvokeRequired)
			{
				MethodInvoker inv = delegate { TopMost = pTopMost; };
				this.Invoke(inv);
			}
			else
			{
				TopMost = pTopMost;
			}
		}

		private void SulWaitDiag_Load(object sender, System.EventArgs e)
		{
			mWidth = pictureBox1.Width;
			mHeight = pictureBox1.Height;
			// One step is a hundredth of the bar: with the designer width of 279, each step is
			// 2.79 pixels.
			pbUnit = ((double) mWidth) / 100;

			mComplete = 0;
			bmp = new Bitmap(mWidth, mHeight);

			t.Interval = 20;
			t.Tick += new EventHandler(timer1_Tick);
			t.Start();
		}

		public void kill()
		{
			try
			{
				// Any exception from closing is caught and dropped, so calling kill does not
				// throw.
				if (this.IsDisposed)
					return;

				if (this.InvokeRequired)
				{
					MethodInvoker d = delegate { Close(); };
					this.Invoke(d);
				}
				else
					Close();
			}
			catch
			{ }
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			g = Graphics.FromImage(bmp);
			g.Clear(Color.LightSkyBlue);
			// At step 50 the filled width is (int)(50 × 2.79) = 139 pixels. After step 99 the bar
			// restarts from empty, so a full sweep takes 100 ticks, about two seconds.
			g.FillRectangle(Brushes.CornflowerBlue, new Rectangle(0, 0, ((int)(mComplete * pbUnit)), mHeight));
			pictureBox1.Image = bmp;
			mComplete++;
			if (mComplete == 100)
			{
				mComplete = 0;
				t.Start();
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
		}
	}
}

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using System.IO;




namespace ScalaToPreset
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.TextBox txtInputFolder;
		private System.Windows.Forms.Button btSelect;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.TextBox txtConsole;
		private System.Windows.Forms.Button btGo;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.txtInputFolder = new System.Windows.Forms.TextBox();
			this.btSelect = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.txtConsole = new System.Windows.Forms.TextBox();
			this.btGo = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.label1 = new System.Windows.Forms.Label();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.SuspendLayout();
			// 
			// txtInputFolder
			// 
			this.txtInputFolder.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtInputFolder.Location = new System.Drawing.Point(8, 120);
			this.txtInputFolder.Name = "txtInputFolder";
			this.txtInputFolder.ReadOnly = true;
			this.txtInputFolder.Size = new System.Drawing.Size(248, 20);
			this.txtInputFolder.TabIndex = 0;
			this.txtInputFolder.Text = "Input folder";
			// 
			// btSelect
			// 
			this.btSelect.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btSelect.Location = new System.Drawing.Point(264, 120);
			this.btSelect.Name = "btSelect";
			this.btSelect.TabIndex = 1;
			this.btSelect.Text = "Select";
			this.btSelect.Click += new System.EventHandler(this.btSelect_Click);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.progressBar.Location = new System.Drawing.Point(8, 336);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(416, 24);
			this.progressBar.TabIndex = 2;
			// 
			// txtConsole
			// 
			this.txtConsole.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtConsole.Location = new System.Drawing.Point(8, 144);
			this.txtConsole.Multiline = true;
			this.txtConsole.Name = "txtConsole";
			this.txtConsole.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtConsole.Size = new System.Drawing.Size(416, 184);
			this.txtConsole.TabIndex = 3;
			this.txtConsole.Text = "";
			// 
			// btGo
			// 
			this.btGo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btGo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btGo.Location = new System.Drawing.Point(352, 120);
			this.btGo.Name = "btGo";
			this.btGo.TabIndex = 1;
			this.btGo.Text = "Go!";
			this.btGo.Click += new System.EventHandler(this.btGo_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(416, 112);
			this.label1.TabIndex = 4;
			this.label1.Text = "Instructions:\r\nStep 1: Select an input folder containing .scl files.\r\nStep 2: Hit go, and select a name for the output preset file.\r\n             This will OVERWRITE the file you select.\r\nStep 3: Use Buzz's Import functionality from the PeerTune\r\n             parameter window to import your new presets\r\n\r\nIf you don't get a result, make sure you are using less than 12 notes";
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 368);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(432, 22);
			this.statusBar1.TabIndex = 5;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(432, 390);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtConsole);
			this.Controls.Add(this.txtInputFolder);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.btSelect);
			this.Controls.Add(this.btGo);
			this.Name = "Form1";
			this.Text = "Scala to PeerTune preset";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// Only an OK result changes the path. The text box is read-only, so this is the only way
		/// to set the input folder.
		/// </summary>
		private void btSelect_Click(object sender, System.EventArgs e)
		{
			DialogResult result = folderBrowserDialog.ShowDialog(this);
			if (result == DialogResult.OK) 
			{
				txtInputFolder.Text = folderBrowserDialog.SelectedPath;
			}
		}

		//! Advance to next non-empty line.
		//! This also advances past Scala comment lines, since
		//! we don't need them for our purposes.
		private string ReadSkipComments(StreamReader sr)
		{
			// Returns the next line trimmed, skipping blank lines and lines starting with "!".
			// Returns null at the end of the stream.
			string sLine = sr.ReadLine();
			if (sLine != null)
			{
				sLine = sLine.Trim();
			}

			while ((sLine != null) &&
				((sLine.Trim().StartsWith("!")) || (sLine.Length < 1)))
			{
				sLine = sr.ReadLine();
				if (sLine != null) 
				{
					sLine = sLine.Trim();
				}

			}
			return sLine;
		}


		//! Convert a Scala pitch value to cents, relative to 0 cents at index 0.
		private float scalaToCents(string scl)
		{
			// get rid of whitespace junk
			char[] splitchars = " \t".ToCharArray();
			char[] fractionChars = "/".ToCharArray();
			scl = scl.Trim();
			// get the first token, ignore comment strings
			string[] strTokens = scl.Split(splitchars);
			// Only the first space- or tab-separated token is used, so any text after the pitch
			// value is ignored.
			scl = strTokens[0];

			// A dot after the first character marks a value already in cents. Anything else is
			// read as a ratio like 3/2 or a whole number like 2.
			if (scl.IndexOf(".") > 0) 
			{
				// value is a floating-point value, already in cents
				return float.Parse(scl, System.Globalization.CultureInfo.InvariantCulture);
			} 
			else 
			{
				// value in "fraction" notation
				string[] fractions = scl.Split(fractionChars);
				if (fractions.Length == 0) 
				{
					// empty string?
					return .0f;
				} 
				else 
				{
					// we need to do stuff if the
					// value is too big
					int longMax = 15;
					int reduce = 0;
					// Numerators longer than 15 digits are cut so long.Parse can read them. The
					// same number of trailing digits is dropped from the denominator, which keeps
					// the ratio roughly the same.
					if (fractions[0].Length > longMax) 
					{
						reduce = fractions[0].Length - longMax;
					}

					// top of the fraction
					fractions[0] = 
						fractions[0].Substring(0, fractions[0].Length - reduce);
					long ftop = long.Parse(fractions[0]);

					// bottom, optional
					long fbottom;
					if (fractions.Length < 2) 
					{
						fbottom = 1;
					} 
					else 
					{
						fractions[1] = 
							fractions[1].Substring(0, fractions[1].Length - reduce);
						fbottom = long.Parse(fractions[1]);
					}

					// calculate the ratio as double
					double dfreq = (double)ftop / fbottom;

					// convert to cents
					double cents = 1200*(Math.Log(dfreq) / Math.Log(2.0));
					return (float)cents;
				}
			}

		}



		private void btGo_Click(object sender, System.EventArgs e)
		{
			// get the input dir from the text box
			string inputPath = txtInputFolder.Text;
			if (!Directory.Exists(inputPath)) 
			{
				MessageBox.Show(this, "Select an input folder first");
				return;
			}
			DialogResult result = saveFileDialog1.ShowDialog();
			if (result != DialogResult.OK) 
			{
				return;
			}

			// set up the output file...we'll write directly to
			// it without waiting
			this.Invalidate();
			// The output file is created and overwritten here, before any scale is read. A run
			// with no usable scales still leaves a file holding zero presets.
			PresetFile pf = PresetFile.Create(saveFileDialog1.FileName, "telrinor PeerTune");


			try
			{
				// ok there...look through the directory for .scl's
				string[] sclfiles = Directory.GetFiles(inputPath, "*.scl");
				progressBar.Minimum = 0;
				progressBar.Maximum = sclfiles.Length;
				progressBar.Value = 0;
				txtConsole.AppendText("Found " + sclfiles.Length + " scales" + Environment.NewLine);

				foreach (string fpath in sclfiles)
				{
					// open a stream for later parsing; using closes it even if parsing throws
					using (StreamReader sr = File.OpenText(fpath))
					{

						// update the progress bar
						progressBar.Value = progressBar.Value + 1;

						// create a Preset object with defaults
						Preset newP = new Preset();
				
						// set the preset name
						newP.name = Path.GetFileNameWithoutExtension(fpath);

						// get the description; it may be an empty line, so only comments are skipped
						string desc = sr.ReadLine();
						while ((desc != null) && desc.Trim().StartsWith("!"))
						{
							desc = sr.ReadLine();
						}
						if (desc == null)
						{
							// ignore if no description
							txtConsole.AppendText("No preset name in: " + fpath + Environment.NewLine);
							continue;
						}
						newP.comment = desc.Trim();

						// get the number of degrees
						string s_count = ReadSkipComments(sr);

						if (s_count == null) 
						{
							txtConsole.AppendText("No count string in: " + fpath + Environment.NewLine);
							continue;
						}

						int count;
						try 
						{
							// The whole trimmed line must be an integer. On failure the error is shown and
							// the file is skipped.
							count = Int32.Parse(s_count);
						}
						catch (Exception ex) 
						{
							txtConsole.AppendText("Invalid count string in: " + fpath + Environment.NewLine);
							MessageBox.Show(ex.Message);
							continue;
						}

						// check for limits, and skip this piece if needed
						if (count > 12) 
						{
							// we don't handle more than 12 columns, so
							// skip this one
							continue;
						} 
						if (count < 2) 
						{
							// skip...what was the point
							continue;
						}


						// ok, set up the first two points, because 0 and 12000 
						// cents are required
						newP.AddParamVal(0);
						newP.AddParamVal(12000);

						// ok, start reading in the other values...start where 
						// we left off
						int i = 1;
						// Reads count - 1 pitch lines, one for each degree from 1 upward. The count-th
						// listed pitch is never read.
						for (; i < count; i++)
						{
							string scalaStr = ReadSkipComments(sr);
							if (scalaStr == null)
							{
								// the file ends before its count of pitches
								break;
							}

							// parse scl into a float
							float sclF = scalaToCents(scalaStr);

							// Stored as the deviation from i * 100 cents, in tenths of a cent, offset by
							// 12000. Example: 111.73 cents at i = 1 gives (111.73 - 100) * 10 + 12000,
							// about 12117.
							sclF -= (i * 100);
							sclF *= 10;
							sclF += 12000;
					
							int irangeval = Convert.ToInt32(sclF);

							// and now here's our param value
							newP.AddParamVal(irangeval);
						}

						if (i < count)
						{
							txtConsole.AppendText("Too few pitch strings in: " + fpath + Environment.NewLine);
							continue;
						}

						// fill the rest of the line
						for (; i < 12; i++)
						{
							// Unused degrees get 12000, meaning no deviation. With the two leading values
							// this gives 13 values for any count from 2 to 12.
							newP.AddParamVal(12000);
						}

						// This is always the 14th value of every preset.
						newP.AddParamVal(1000); // add the @ param
				
				
						// we finished...write the preset
						pf.WritePreset(newP);
					}
				}
			}
			finally
			{
				// close the output file
				pf.Close();
			}

			// fill the progress bar
			progressBar.Value = progressBar.Maximum;


			MessageBox.Show(this, "Done!");
		}

	}
}

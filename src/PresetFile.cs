using System.IO;
using System.Text;

namespace ScalaToPreset
{
	/// <summary>
	/// conversion for Preset Files...when done, actually does the work to 
	/// create preset files.
	/// </summary>
	public class PresetFile
	{
		BinaryWriter bw;
		bool ready;
		int numPresets;
		/// <summary>
		/// File position of the preset count. It is written as 0 at first and patched by Close.
		/// </summary>
		long numPresetsOffset;

		/// <summary>
		/// Private constructor...use the Create factory method.
		/// </summary>
		private PresetFile()
		{
			ready = false;
			numPresets = 0;
		}

		/// <summary>
		/// Write a string to the current file
		/// </summary>
		private void writeString(string str)
		{
			if (!ready) 
			{
				return;
			}

			// Null and empty strings are both written as length 0, so a reader cannot tell them
			// apart.
			if ( (str == null) || (str.Length == 0) )
			{
				// write null string
				bw.Write(0);
				return;
			} 

			// otherwise we write the length
			// followed by the characters
			bw.Write(str.Length);
			// The writer uses ASCII, one byte per char, so the length matches the bytes written.
			// Non-ASCII characters come out as '?'.
			bw.Write(str.ToCharArray());
		}


		/// <summary>
		/// initialize the outputfile with writeStrings
		/// </summary>
		private void initFile(string filename, string machineName)
		{
			ready = true;
			bw.Write(1);					// magic number
			writeString(machineName);
			// File layout: int 1, the machine name, the int preset count, then the presets.
			numPresetsOffset = bw.Seek(0, SeekOrigin.Current);
			bw.Write(0);					// this gets updated later
		}


		/// <summary>
		/// create a new file and return a PresetFile object
		/// that we can start writing presets to
		/// </summary>
		public static PresetFile Create(string filename, string machineName)
		{
			PresetFile pf = new PresetFile();
			pf.bw = new BinaryWriter(File.Create(filename), Encoding.ASCII);

			// call the initfile method to open and write strings
			pf.initFile(filename, machineName);

			return pf;
		}


		/// <summary>
		/// write a preset to the current file and count it
		/// </summary>
		public void WritePreset(Preset pr)
		{
			if (pr.name == null)
			{
				// break
				return;
			}
			if (!ready) 
			{
				return;
			}
			// Counted only after both checks pass, so dropped presets never raise the count.
			numPresets++;
			writeString(pr.name);		// write preset name with checks
			bw.Write(0);					// NEW STUFF!!! :)

			// write the number of paramaters
			bw.Write(pr.ParamCount());

			// and the param itself
			for (int i = 0; i < pr.ParamCount(); i++)
			{
				// write the i'th param from this preset
				bw.Write(pr.GetParam(i));
			}

			// write the comment
			writeString(pr.comment);
		}


		/// <summary>
		/// update and close any open files
		/// </summary>
		public void Close()
		{
			if (!ready) 
			{
				return;
			}

			// move the seek pointer to the preset total
			// and write the number of presets
			bw.Seek((int)numPresetsOffset, SeekOrigin.Begin);
			bw.Write(numPresets);

			// we're all done, so close
			bw.Seek(0, SeekOrigin.End);
			bw.Close(); 
			// Later writes and a second Close are ignored.
			ready = false;
		}


	}

}

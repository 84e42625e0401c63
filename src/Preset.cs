using System.Collections;

namespace ScalaToPreset
{
	/// <summary>
	/// Preset class -- holds a preset -- so we can keep them organized
	/// before writing.
	/// </summary>
	public class Preset
	{
		/// <summary>
		/// preset name
		/// </summary>
		public string name;

		/// <summary>
		/// An arraylist of param values
		/// </summary>
		private ArrayList paramValues;

		/// <summary>
		/// Constructor...set up the arraylist
		/// </summary>
		public Preset()
		{
			paramValues = new ArrayList();
		}


		/// <summary>
		/// Push a new parameter value into the ArrayList
		/// </summary>
		public void AddParamVal(int i)
		{
			// Values are kept in call order, and that order becomes their parameter index when the
			// preset is written.
			paramValues.Add(i);
		}


		/// <summary>
		/// Return the number of parameter values in the
		/// ArrayList
		/// </summary>
		/// <returns></returns>
		public int ParamCount()
		{
			return paramValues.Count;
		}


		/// <summary>
		/// Return the i'th parameter value
		/// </summary>
		public int GetParam(int i)
		{
			// Throws if i is outside 0 to ParamCount() - 1. Values are stored boxed and are
			// unboxed here.
			return (int)paramValues[i];
		}

		/// <summary>
		/// Preset comments
		/// </summary>
		public string comment;
		


	}

}

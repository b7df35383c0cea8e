/*
 * Sets ID to the parent ID, an underscore, then the lowercased name with everything except a-z,
 * 0-9 and hyphens removed. For example, "Big Jump!" under "jump" gives "jump_bigjump".
 */
using System.Text.RegularExpressions;

namespace EvveTix.CrowdControl
{
	[System.Serializable]
	public class ParameterOption
	{
		public string ID { get; private set; }
		public string Name { get; private set; }
		public string ParentID { get; private set; }

		public ParameterOption(string name, string parentID)
		{
			Name = name;
			ParentID = parentID;

			Regex rgx = new Regex("[^a-z0-9-]");
			name = name.ToLower();
			name = rgx.Replace(name, "");

			ID = ParentID + "_" + name;
		}
	}
}

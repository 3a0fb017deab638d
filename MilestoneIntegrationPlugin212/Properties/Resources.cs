using System.Drawing;
using System.Reflection;

namespace MilestonePlugin.Properties
{
	/// <summary>
	/// The plug-in's resources, embedded in its assembly.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The company logo (a blank placeholder image).
		/// </summary>
		internal static Bitmap MilestoneLogo
		{
			// Each read builds a new Bitmap. If no resource has this name, the stream is null and
			// the Bitmap constructor throws.
			get { return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("MilestoneLogo.png")); }
		}
	}
}

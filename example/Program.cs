/*
 * Builds a styled LinkList with one link, saves its appearance preset to a temporary file and
 * prints it, reads the preset's header back through PresetInfo, then loads the preset into a fresh
 * LinkList and prints that list's values. Each later step reads the file that the save wrote, so
 * the steps must run in this order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web.UI.WebControls;
using Infragistics.WebUI;
using Infragistics.WebUI.Util.Serialization;

namespace LinkListExample
{
	/// <summary>
	/// Saves an appearance preset of a LinkList to a file, reads its header and loads it into a new LinkList.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Runs the example.
		/// </summary>
		public static void Main()
		{
			LinkList source = new LinkList();
			source.BackColor = Color.Navy;
			source.ForeColor = Color.White;
			source.Font.Bold = true;
			source.Width = Unit.Pixel( 240 );
			// ToolTip is a behavior property in the filter document, so the appearance preset
			// leaves it out and the target prints it empty.
			source.ToolTip = "Not in an appearance preset";
			LinkItem home = new LinkItem();
			home.Text = "Home";
			home.NavigateUrl = "/";
			source.Links.Add( home );

			string path = Path.Combine( Path.GetTempPath(), "LinkList.preset.xml" );
			Serializer.SavePreset( source, path, "Night", "White on navy", PresetType.Appearance );
			Console.WriteLine( File.ReadAllText( path ) );

			using ( FileStream stream = File.OpenRead( path ) )
			{
				// This stream is opened only to read the header; LoadFromXml puts the position
				// back where it found it.
				PresetInfo info = PresetInfo.LoadFromXml( stream, source );
				Console.WriteLine( "Preset {0} ({1}): {2}", info.Name, info.Description, info.PresetType );
			}

			LinkList target = new LinkList();
			// The blank item gives the loaded link a slot to fill, because the tests show that
			// loading without a designer site fills only existing items.
			target.Links.Add( new LinkItem() );
			Serializer.LoadPreset( target, path, true );
			Console.WriteLine( "BackColor {0}, ForeColor {1}, Bold {2}, Width {3}, ToolTip \"{4}\", link \"{5}\" to \"{6}\"",
				target.BackColor.Name, target.ForeColor.Name, target.Font.Bold, target.Width, target.ToolTip, target.Links[ 0 ].Text, target.Links[ 0 ].NavigateUrl );
		}
	}
}

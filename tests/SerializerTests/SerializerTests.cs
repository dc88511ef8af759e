/*
 * Exercises Serializer and PresetInfo against the example LinkList. The tests save whole layouts
 * and presets to writers, files and streams, read preset headers back, and load XML or presets
 * into controls. Sample builds the source control, Parse reads the saved XML, and EmptyTarget
 * supplies one blank link, because loading without a designer only fills items a target already
 * has. DesignerSite gives the last test a design-mode site that resolves tag names to types.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Xml;
using Infragistics.WebUI;
using Infragistics.WebUI.Util.Serialization;
using LinkListExample;
using Xunit;

namespace SerializerTests
{
	public class SerializerTests
	{
		#region Helpers

		/// <summary>
		/// Sets values in both preset groups, plus AccessKey, which the filter excludes, so each
		/// test can see which values a save kept.
		/// </summary>
		private static LinkList Sample()
		{
			LinkList list = new LinkList();
			list.BackColor = Color.Navy;
			list.Font.Bold = true;
			list.Width = Unit.Pixel( 240 );
			list.ToolTip = "Tip";
			list.AccessKey = "k";
			LinkItem home = new LinkItem();
			home.Text = "Home";
			home.NavigateUrl = "/";
			list.Links.Add( home );
			return list;
		}

		private static XmlDocument Parse( string xml )
		{
			// The saved XML names the tag prefix without declaring it.
			XmlTextReader reader = new XmlTextReader( new StringReader( xml ) );
			reader.Namespaces = false;
			XmlDocument document = new XmlDocument();
			document.Load( reader );
			return document;
		}

		/// <summary>
		/// Saves Sample as a preset of the given type to a string and returns the parsed root for
		/// attribute checks.
		/// </summary>
		private static XmlElement SavePreset( PresetType presetType )
		{
			StringWriter writer = new StringWriter();
			Serializer.SavePreset( Sample(), writer, "Name", "Desc", presetType );
			return Parse( writer.ToString() ).DocumentElement;
		}

		private static LinkList EmptyTarget()
		{
			LinkList target = new LinkList();
			target.Links.Add( new LinkItem() );
			return target;
		}

		/// <summary>
		/// GetService answers only for IWebFormReferenceManager, with the site itself;
		/// GetObjectType turns a type name into an example type, so "LinkItem" becomes
		/// LinkListExample.LinkItem.
		/// </summary>
		private class DesignerSite : ISite, IWebFormReferenceManager
		{
			public IComponent Component { get { return null; } }
			public IContainer Container { get { return null; } }
			public bool DesignMode { get { return true; } }
			public string Name { get; set; }
			public object GetService( Type serviceType ) { return serviceType == typeof( IWebFormReferenceManager ) ? this : null; }
			public Type GetObjectType( string tagPrefix, string typeName ) { return typeof( LinkList ).Assembly.GetType( "LinkListExample." + typeName ); }
			public string GetRegisterDirectives() { return string.Empty; }
			public string GetTagPrefix( Type objectType ) { return "demo"; }
		}

		#endregion Helpers

		[Fact]
		public void SaveAsXmlWritesEveryVisiblePropertyUnderThePrefixedRoot()
		{
			StringWriter writer = new StringWriter();
			Serializer.SaveAsXml( Sample(), writer );

			XmlElement root = Parse( writer.ToString() ).DocumentElement;
			// The root name carries the same demo prefix that the TagPrefix attribute gives the
			// example namespace.
			Assert.Equal( "demo:LinkList", root.Name );
			Assert.Equal( "Navy", root.GetAttribute( "BackColor" ) );
			Assert.Equal( "True", root.GetAttribute( "Font-Bold" ) );
			Assert.Equal( "True", root.GetAttribute( "Enabled" ) );
			// CssClass was never set, yet it is written, so a full save covers default-valued
			// properties too.
			Assert.True( root.HasAttribute( "CssClass" ) );
			XmlElement item = (XmlElement)root.SelectSingleNode( "Links/*" );
			Assert.Equal( "demo:LinkItem", item.Name );
			Assert.Equal( "/", item.GetAttribute( "NavigateUrl" ) );
		}

		[Fact]
		public void SaveAsXmlToAPresetInfoWritesItsHeaderToItsFile()
		{
			string path = Path.GetTempFileName();
			PresetInfo presetInfo = new PresetInfo();
			presetInfo.Name = "Night";
			presetInfo.PresetType = PresetType.Behavior;
			// FileInfo picks where the save goes, and the same object supplies the header's name
			// and type.
			presetInfo.FileInfo = new FileInfo( path );
			Serializer.SaveAsXml( Sample(), presetInfo );

			using ( FileStream stream = File.OpenRead( path ) )
			{
				PresetInfo read = PresetInfo.LoadFromXml( stream, Sample() );
				Assert.Equal( "Night", read.Name );
				Assert.Equal( PresetType.Behavior, read.PresetType );
			}
			XmlElement root = Parse( File.ReadAllText( path ) ).DocumentElement;
			// The Behavior type in the header limits the body, so BackColor is absent while
			// ToolTip is present.
			Assert.False( root.HasAttribute( "BackColor" ) );
			Assert.Equal( "Tip", root.GetAttribute( "ToolTip" ) );
		}

		[Fact]
		public void SavePresetWritesTheFilteredPropertiesOfItsTypeLessTheExclusions()
		{
			XmlElement appearance = SavePreset( PresetType.Appearance );
			Assert.Equal( "Navy", appearance.GetAttribute( "BackColor" ) );
			Assert.False( appearance.HasAttribute( "ToolTip" ) );
			// Links is an appearance property, and its items are filtered by their own child
			// element, so Text stays and NavigateUrl goes.
			XmlElement item = (XmlElement)appearance.SelectSingleNode( "Links/*" );
			Assert.Equal( "Home", item.GetAttribute( "Text" ) );
			Assert.False( item.HasAttribute( "NavigateUrl" ) );

			XmlElement behavior = SavePreset( PresetType.Behavior );
			Assert.Equal( "Tip", behavior.GetAttribute( "ToolTip" ) );
			Assert.False( behavior.HasAttribute( "BackColor" ) );

			XmlElement all = SavePreset( PresetType.All );
			Assert.Equal( "Navy", all.GetAttribute( "BackColor" ) );
			Assert.Equal( "Tip", all.GetAttribute( "ToolTip" ) );

			// AccessKey is listed as a behavior property but also as an exclusion, and the
			// exclusion wins for every preset type.
			foreach ( XmlElement root in new XmlElement[] { appearance, behavior, all } )
				Assert.False( root.HasAttribute( "AccessKey" ) );
		}

		[Fact]
		public void SavePresetToAFileWritesTheHeaderAndTheLayout()
		{
			string path = Path.GetTempFileName();
			Serializer.SavePreset( Sample(), path, "Night", "Dark", PresetType.Appearance );

			XmlDocument document = Parse( File.ReadAllText( path ) );
			// The header is the comment just before the root element.
			Assert.Contains( "PresetType=\"Appearance\"", ( (XmlComment)document.DocumentElement.PreviousSibling ).Value );
			Assert.Equal( "Navy", document.DocumentElement.GetAttribute( "BackColor" ) );
		}

		[Fact]
		public void LoadFromXmlSetsPropertiesButNeverTheIdAndFillsExistingItems()
		{
			LinkList target = EmptyTarget();
			target.ID = "mine";
			// The XML brings two items and a different ID into a target that holds one item and
			// its own ID.
			Serializer.LoadFromXml( target, "<demo:LinkList ID=\"other\" BackColor=\"Red\" Font-Bold=\"True\"><Links><demo:LinkItem Text=\"One\" /><demo:LinkItem Text=\"Two\" /></Links></demo:LinkList>", false );

			Assert.Equal( "Red", target.BackColor.Name );
			Assert.True( target.Font.Bold );
			Assert.Equal( "mine", target.ID );
			// No item is added, so the second one is dropped.
			Assert.Equal( 1, target.Links.Count );
			Assert.Equal( "One", target.Links[ 0 ].Text );

			// The root tag here is never closed; the load raises nothing and leaves the earlier
			// Red in place.
			Serializer.LoadFromXml( target, "<demo:LinkList BackColor=\"Blue\"", false );
			Assert.Equal( "Red", target.BackColor.Name );
		}

		[Fact]
		public void ASavedWidthLoadsBack()
		{
			LinkList source = new LinkList();
			source.Width = Unit.Pixel( 120 );
			StringWriter writer = new StringWriter();
			Serializer.SaveAsXml( source, writer );

			LinkList target = new LinkList();
			Serializer.LoadFromXml( target, writer.ToString(), false );
			Assert.Equal( Unit.Pixel( 120 ), target.Width );
		}

		[Fact]
		public void LoadPresetTakesTheHeadersTypeAndResetsOnlyItsProperties()
		{
			string path = Path.GetTempFileName();
			Serializer.SavePreset( Sample(), path, "Night", null, PresetType.Appearance );

			// The same preset is loaded through a path, a stream and a reader, and each load must
			// take its type from the header.
			Action<LinkList>[] loads = new Action<LinkList>[]
			{
				target => Serializer.LoadPreset( target, path, true ),
				target => { using ( FileStream stream = File.OpenRead( path ) ) Serializer.LoadPreset( target, stream, true ); },
				target => { using ( StreamReader reader = new StreamReader( path ) ) Serializer.LoadPreset( target, reader, true ); }
			};
			foreach ( Action<LinkList> load in loads )
			{
				LinkList target = EmptyTarget();
				// ForeColor is an appearance property the preset never set, so the reset clears
				// Red; ToolTip is a behavior property and keeps its value.
				target.ForeColor = Color.Red;
				target.ToolTip = "keep";
				load( target );

				Assert.Equal( "Navy", target.BackColor.Name );
				Assert.Equal( Unit.Pixel( 240 ), target.Width );
				Assert.Equal( "Home", target.Links[ 0 ].Text );
				Assert.True( target.ForeColor.IsEmpty );
				Assert.Equal( "keep", target.ToolTip );
			}
		}

		[Fact]
		public void PresetsGoThroughAnyStream()
		{
			MemoryStream stream = new MemoryStream();
			Serializer.SavePreset( Sample(), stream, "Night", null, PresetType.Behavior );
			// Rewinding lets the load read what the save just wrote.
			stream.Position = 0;
			LinkList target = EmptyTarget();
			target.BackColor = Color.Red;
			Serializer.LoadPreset( target, stream, true );
			Assert.Equal( "Tip", target.ToolTip );
			// BackColor is an appearance property, so a behavior load keeps the target's Red.
			Assert.Equal( "Red", target.BackColor.Name );

			StringWriter writer = new StringWriter();
			Serializer.SaveAsXml( Sample(), writer );
			target = EmptyTarget();
			// The XML arrives as UTF-16 bytes without a byte order mark, and it still loads.
			Serializer.LoadFromXml( target, new MemoryStream( Encoding.Unicode.GetBytes( writer.ToString() ) ), false );
			Assert.Equal( "Navy", target.BackColor.Name );
		}

		[Fact]
		public void PresetInfoReadsTheEscapedHeaderOrNullWithoutOne()
		{
			StringWriter writer = new StringWriter();
			// The name and description hold characters that XML escapes, and the round trip must
			// give them back unchanged.
			Serializer.SavePreset( Sample(), writer, "Blue & white", "Say \"hi\" <now>", PresetType.Appearance );
			StringReader reader = new StringReader( writer.ToString() );
			PresetInfo presetInfo = PresetInfo.LoadFromXml( reader, Sample() );
			Assert.Equal( "Blue & white", presetInfo.Name );
			Assert.Equal( "Say \"hi\" <now>", presetInfo.Description );
			Assert.Equal( PresetType.Appearance, presetInfo.PresetType );
			// The reader overload consumes the input only through the header comment, so what
			// remains starts at the root element.
			Assert.StartsWith( "<demo:LinkList", reader.ReadToEnd().Trim() );

			MemoryStream stream = new MemoryStream( Encoding.Unicode.GetBytes( writer.ToString() ) );
			Assert.Equal( "Blue & white", PresetInfo.LoadFromXml( stream, Sample() ).Name );
			// The stream overload restores the position it found, which here is zero.
			Assert.Equal( 0, stream.Position );

			writer = new StringWriter();
			Serializer.SaveAsXml( Sample(), writer );
			// Plain SaveAsXml output has no header comment, so both overloads return null.
			Assert.Null( PresetInfo.LoadFromXml( new StringReader( writer.ToString() ), Sample() ) );
			Assert.Null( PresetInfo.LoadFromXml( new MemoryStream( Encoding.Unicode.GetBytes( writer.ToString() ) ), Sample() ) );
		}

		[Fact]
		public void ADesignerSiteGivesTheControlTheItemsItLacked()
		{
			LinkList target = new LinkList();
			// A design-mode site that can resolve tag types lets loading create the second item
			// that the target lacked.
			target.Site = new DesignerSite();
			Serializer.LoadFromXml( target, "<demo:LinkList><Links><demo:LinkItem Text=\"One\" /><demo:LinkItem Text=\"Two\" /></Links></demo:LinkList>", false );

			Assert.Equal( 2, target.Links.Count );
			Assert.Equal( "Two", target.Links[ 1 ].Text );
		}
	}
}

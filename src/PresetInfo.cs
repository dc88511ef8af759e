using System;
using System.IO;
using System.Text;
using System.Xml;
using Infragistics.WebUI.Util.Serialization;

namespace Infragistics.WebUI
{
	/// <summary>
	/// The name, description and type of a preset, as its header holds them, and the file it is saved to.
	/// </summary>
	public class PresetInfo
	{
		#region Fields

		private string		name;
		private string		description;
		private PresetType	presetType = PresetType.All;
		private FileInfo	fileInfo;

		#endregion Fields

		#region Properties

		/// <summary>
		/// The preset's name.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// The preset's description.
		/// </summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		/// <summary>
		/// Which of the filtered properties the preset holds.
		/// </summary>
		public PresetType PresetType
		{
			get { return this.presetType; }
			set { this.presetType = value; }
		}

		/// <summary>
		/// The file that Serializer.SaveAsXml( object, PresetInfo ) writes to.
		/// </summary>
		public FileInfo FileInfo
		{
			get { return this.fileInfo; }
			set { this.fileInfo = value; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Reads the header of the preset in a stream, and leaves the stream where it found it.
		/// </summary>
		/// <returns>The header, or null when the XML has none.</returns>
		public static PresetInfo LoadFromXml( Stream stream, ISupportPresetSerialization target )
		{
			if ( null == stream || null == target )
				return null;

			long position = stream.Position;
			XmlDocument document = new Serializer( target ).GetDocumentFromStream( stream );
			stream.Position = position;

			foreach ( XmlNode node in document.ChildNodes )
			{
				if ( node.NodeType == XmlNodeType.Comment )
					return FromComment( node.Value );
			}
			return null;
		}

		/// <summary>
		/// Reads the header of the preset in a reader, consuming it up to and including the header comment.
		/// </summary>
		/// <returns>The header, or null when the XML has none.</returns>
		public static PresetInfo LoadFromXml( TextReader reader, ISupportPresetSerialization target )
		{
			if ( null == reader )
				return null;

			StringBuilder text = new StringBuilder();
			int c;
			while ( -1 != ( c = reader.Read() ) )
			{
				text.Append( (char)c );
				if ( text.Length > 2 && text.ToString( text.Length - 3, 3 ) == "-->" )
					break;
			}

			string xml = text.ToString();
			int start = xml.IndexOf( "<!--" );
			if ( start < 0 || !xml.EndsWith( "-->" ) )
				return null;
			return FromComment( xml.Substring( start + 4, xml.Length - start - 7 ) );
		}

		/// <summary>
		/// The comment holds the header as a PresetInfo element; any other comment is none.
		/// </summary>
		private static PresetInfo FromComment( string comment )
		{
			if ( null == comment || !comment.Trim().StartsWith( "<PresetInfo " ) )
				return null;

			XmlDocument header = new XmlDocument();
			header.LoadXml( comment );
			XmlElement element = header.DocumentElement;

			PresetInfo presetInfo = new PresetInfo();
			presetInfo.Name = element.GetAttribute( "PresetName" );
			presetInfo.Description = element.GetAttribute( "PresetDescription" );
			presetInfo.PresetType = (PresetType)Enum.Parse( typeof( PresetType ), element.GetAttribute( "PresetType" ) );
			return presetInfo;
		}

		#endregion Methods
	}
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Infragistics.WebUI;

[assembly: TagPrefix( "LinkListExample", "demo" )]

namespace LinkListExample
{
	/// <summary>
	/// A web control that shows a list of links, and whose presets its filter document picks.
	/// </summary>
	public class LinkList : WebControl, ISupportPresetSerialization
	{
		private LinkItemCollection links = new LinkItemCollection();

		/// <summary>
		/// The links, persisted as an inner property.
		/// </summary>
		[PersistenceMode( PersistenceMode.InnerProperty ), DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public LinkItemCollection Links
		{
			get { return this.links; }
		}

		/// <summary>
		/// Appearance presets hold the colors, font, width and link texts; behavior presets the
		/// enabled state, tool tip and link addresses. The access key is never in a preset.
		/// </summary>
		public XmlDocument FilterDocument
		{
			get
			{
				XmlDocument filter = new XmlDocument();
				filter.LoadXml(
					"<LinkList AppearanceProperties=\"BackColor ForeColor Font Width Links\" BehaviorProperties=\"Enabled ToolTip AccessKey\" Exclusions=\"AccessKey\">" +
					"<Links AppearanceProperties=\"Text\" BehaviorProperties=\"NavigateUrl\" />" +
					"</LinkList>" );
				return filter;
			}
		}
	}

	/// <summary>
	/// The links of a LinkList.
	/// </summary>
	public class LinkItemCollection : CollectionBase
	{
		/// <summary>
		/// Adds a link.
		/// </summary>
		public int Add( LinkItem item )
		{
			return this.List.Add( item );
		}

		/// <summary>
		/// The link at an index.
		/// </summary>
		public LinkItem this[ int index ]
		{
			get { return (LinkItem)this.List[ index ]; }
		}
	}

	/// <summary>
	/// One link of a LinkList.
	/// </summary>
	public class LinkItem
	{
		private string text = string.Empty;
		private string navigateUrl = string.Empty;

		/// <summary>
		/// The text shown.
		/// </summary>
		[DefaultValue( "" )]
		public string Text
		{
			get { return this.text; }
			set { this.text = value; }
		}

		/// <summary>
		/// The address linked to.
		/// </summary>
		[DefaultValue( "" )]
		public string NavigateUrl
		{
			get { return this.navigateUrl; }
			set { this.navigateUrl = value; }
		}
	}
}

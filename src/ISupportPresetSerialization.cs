using System;
using System.Xml;

namespace Infragistics.WebUI
{
	/// <summary>
	/// Implemented by a control whose properties are saved and loaded as presets.
	/// </summary>
	public interface ISupportPresetSerialization
	{
		/// <summary>
		/// The document whose root element lists the control's AppearanceProperties, BehaviorProperties
		/// and Exclusions, and whose child elements do so for its inner properties.
		/// </summary>
		XmlDocument FilterDocument { get; }
	}
}

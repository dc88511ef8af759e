using System;

namespace Infragistics.WebUI
{
	/// <summary>
	/// Picks which of the properties named by a control's filter document a preset holds.
	/// </summary>
	public enum PresetType
	{
		/// <summary>
		/// The appearance and the behavior properties together.
		/// </summary>
		All,

		/// <summary>
		/// The behavior properties only.
		/// </summary>
		Behavior,

		/// <summary>
		/// The appearance properties only.
		/// </summary>
		Appearance
	}
}

/*
 * Turns the public properties of a target object into an XML layout and applies such a layout back
 * onto the object. The static Save and Load entry points each wrap the target in a Serializer, set
 * its preset type, and pass an XmlTextWriter or XmlTextReader to WriteLayoutToXml or
 * ReadLayoutFromXml. Writing walks the object through TypeDescriptor: plain properties become
 * attributes, Content sub-properties become Outer-Inner attributes, and InnerProperty values and
 * collection items become nested elements. Reading finds the element named after the target's
 * type, may reset filtered properties, then converts attributes back and recurses into child
 * elements. The target's filter document and the preset type narrow which properties take part, in
 * both directions.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Xml;
using System.Text;
using System.IO;
using System.Drawing.Text;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.Util.Serialization
{
	/// <summary>
	/// Each instance serves one target. The only other per-instance state is the preset type, which
	/// entry points must set before writing or reading, because GetFilteredProperties reads it when
	/// choosing properties.
	/// </summary>
	public class Serializer
	{
		#region Fields

		/// <summary>
		/// Root object being written or read. The tag prefix, the namespace, the root element name
		/// and the designer site used for type lookup all come from it.
		/// </summary>
		private object					target;

        /// <summary>
        /// Defaults to All, so paths that never set it, such as SaveAsXml and LoadFromXml or a
        /// preset whose header cannot be read, filter as an All preset would.
        /// </summary>
        private PresetType presetType = Infragistics.WebUI.PresetType.All;

		#endregion Fields

		#region Construction

        internal Serializer( object target )
		{
			this.target = target;
		}

		#endregion Construction

		#region Properties

		#region Private

        /// <summary>
        /// Filter document from a target that implements ISupportPresetSerialization, otherwise
        /// null. With a null filter every TypeDescriptor property is used and no reset takes place
        /// on read.
        /// </summary>
        private XmlDocument Exclusions
        {
            get
            {
                return (this.target is ISupportPresetSerialization) ? ((ISupportPresetSerialization)this.target).FilterDocument : null;
            }
        }

        private PresetType PresetType
        {
            get
            {
                return this.presetType;
            }

            set
            {
                this.presetType = value;
            }
        }

        /// <summary>
        /// Name and description are escaped and put inside attribute quotes. The string is written
        /// as an XML comment, not an element.
        /// </summary>
        private string GetPresetHeader( string name, string desc, PresetType presetType )
        {
            // Empty name or description parts become empty strings, leaving extra spaces. For
            // example, name "A&B", no description and type Appearance give <PresetInfo
            // PresetName="A&amp;B"  PresetType="Appearance" />.
            return string.Format( "<PresetInfo {0} {1} {2} />",
                ( name != null && name.Length > 0 ) ? string.Format( "PresetName=\"{0}\"", System.Security.SecurityElement.Escape( name ) ) : string.Empty,
                ( desc != null && desc.Length > 0 ) ? string.Format( "PresetDescription=\"{0}\"", System.Security.SecurityElement.Escape( desc ) ) : string.Empty,
                string.Format( "PresetType=\"{0}\"", Enum.GetName( typeof( PresetType ), presetType ) ) );
        }

        /// <summary>
        /// Resolves a prefix and element name to a Type only through the IWebFormReferenceManager
        /// service of the target's designer site. With no site or no service it returns null, and
        /// then the collection reader creates no new item.
        /// </summary>
        private Type GetTypeFromPrefix( string prefix, string objectName )
        {
            Type type = null;
            IComponent component = this.target as IComponent;
            if ( null != component && null != component.Site )
            {
                IWebFormReferenceManager referenceManager = component.Site.GetService( typeof( IWebFormReferenceManager ) ) as IWebFormReferenceManager;
                if ( null != referenceManager )
                    type = referenceManager.GetObjectType( prefix, objectName );
            }
            return type;
        }

        /// <summary>
        /// Gathers the TagPrefix of every TagPrefixAttribute on the assembly, in the order
        /// GetCustomAttributes returns them. It returns null, not an empty array, when the assembly
        /// is null or carries no such attribute.
        /// </summary>
        private string[] GetAllAssemblyPrefixes( Assembly assembly )
        {
            string[] prefixes = null;
            if ( null != assembly )
            {
                Attribute[] atts = assembly.GetCustomAttributes( typeof( TagPrefixAttribute ), true ) as Attribute[];
                TagPrefixAttribute att = null;
                if ( null != atts && atts.Length > 0 )
                {
                    prefixes = new string[ atts.Length ];
                    for ( int i = 0; i < atts.Length; i++ )
                    {
                        att = atts[ i ] as TagPrefixAttribute;
                        prefixes[ i ] = att.TagPrefix;
                    }
                }
            }
            return prefixes;
        }

        /// <summary>
        /// With a designer site, the reference manager decides the prefix. Without one, the first
        /// TagPrefixAttribute on the type's assembly is used, whatever namespace it names. If
        /// neither applies the result is an empty string, and callers then write the bare type name
        /// with no colon.
        /// </summary>
        private string GetTagPrefixForType( Type objectType )
        {
            string prefix = "";

            IComponent component = this.target as IComponent;
            if ( null != component && null != component.Site )
            {
                IWebFormReferenceManager referenceManager = component.Site.GetService( typeof( IWebFormReferenceManager ) ) as IWebFormReferenceManager;
                if ( null != referenceManager )
                    prefix = referenceManager.GetTagPrefix( objectType );
            }
            else
            {
                Assembly asm = Assembly.GetAssembly( objectType );
                if ( null != asm )
                {
                    Attribute[] atts = asm.GetCustomAttributes( typeof( TagPrefixAttribute ), true ) as Attribute[];
                    TagPrefixAttribute att = null;
                    if ( null != atts && atts.Length > 0 )
                        att = atts[ 0 ] as TagPrefixAttribute;
                    if ( null != att )
                        prefix = att.TagPrefix;
                }
            }
            return prefix;
        }

        /// <summary>
        /// Prefix of the target's own type. It qualifies the root element name on both write and
        /// read and is mapped to the target namespace in the reader's namespace manager.
        /// </summary>
        private string TagPrefix
        {
            get
            {
                if ( this.target == null )
                    return string.Empty;
                return GetTagPrefixForType( this.target.GetType() );
            }
        }

        /// <summary>
        /// CLR namespace of the target's type. GetXmlReader binds TagPrefix to "urn:" plus this
        /// value so prefixed names in a layout parse without xmlns declarations.
        /// </summary>
        private string TargetNamespace
        {
            get
            {
                if ( this.Target == null )
                    return string.Empty;
                return this.Target.GetType().Namespace;
            }
        }

        private string GetTargetNamespaceForType( Type objectType )
        {
            return objectType.Namespace;
        }

        private object Target
        {
            get
            {
                return this.target;
            }

            set
            {
                this.target = value;
            }
        }

		#endregion Private

		#endregion Properties

		#region Methods

        /// <summary>
        /// Passes no header text, no filter and serializeAllValues true, so every visible property
        /// with a string conversion is written, not only those ShouldSerializeValue reports as
        /// changed. The comment node written is empty.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public static void SaveAsXml( object target, TextWriter writer )
		{
			if ( null == target || null == writer )
				return;

			Serializer s = new Serializer( target );
			XmlTextWriter wr = new XmlTextWriter( writer );
			wr.Formatting = Formatting.Indented;
			s.WriteLayoutToXml( wr, String.Empty, null, true );
		}

        [EditorBrowsable( EditorBrowsableState.Never ), Browsable( false )]
        public static void SaveAsXml( object target, PresetInfo presetInfo )
        {
            // Returns without writing when the preset, its file or the target is missing.
            if ( presetInfo == null || presetInfo.FileInfo == null || target == null )
				return;

            XmlTextWriter wr = null;

            // If the file cannot be created, the exception is swallowed, wr stays null and nothing
            // is written.
            try
            {
                wr = new XmlTextWriter( presetInfo.FileInfo.FullName, Encoding.UTF8 );
            }
            catch ( Exception )
            {
            }

            if ( wr == null )
                return;

            wr.Formatting = Formatting.Indented;

            Serializer s = new Serializer( target );
            // The PresetInfo's type picks the filtered properties, as the header claims.
            s.PresetType = presetInfo.PresetType;
            // The target's own filter is used with serializeAllValues false. Close sits in finally
            // so the file is released even when writing throws.
            try
            {
                s.WriteLayoutToXml( wr, s.GetPresetHeader( presetInfo.Name, presetInfo.Description, presetInfo.PresetType ) );
            }
            finally
            {
                wr.Close();
            }
        }

		/// <summary>
		/// Follows the file overload's path over a caller-owned TextWriter. Neither the
		/// XmlTextWriter nor the TextWriter is flushed or closed here.
		/// </summary>
		public static void SavePreset( ISupportPresetSerialization target, TextWriter textWriter, string name, string desc, PresetType presetType )
		{
            if ( target == null || textWriter == null )
                return;

            XmlTextWriter wrtr = new XmlTextWriter( textWriter );
            wrtr.Formatting = Formatting.Indented;
            Serializer s = new Serializer( target );
            s.PresetType = presetType;
            s.WriteLayoutToXml( wrtr, s.GetPresetHeader( name, desc, presetType ) );
            s = null;
		}

		/// <summary>
		/// Saves the layout as xml to a stream.
		/// </summary>
        public static void SavePreset( ISupportPresetSerialization target, Stream fileStream, string name, string desc, PresetType presetType )
        {
            if ( target == null || fileStream == null )
                return;

            Serializer s = new Serializer( target );
            // The writer is flushed but not closed, so the caller's stream stays open.
            XmlTextWriter writer = new XmlTextWriter( fileStream, Encoding.UTF8 );
            writer.Formatting = Formatting.Indented;
            s.PresetType = presetType;
            s.WriteLayoutToXml( writer, s.GetPresetHeader( name, desc, presetType ) );
            writer.Flush();
            s = null;
            writer = null;
        }

		public static void SavePreset( ISupportPresetSerialization target, string fileName, string name, string desc, PresetType presetType )
		{
            if (target == null || fileName == null || fileName.Length < 0)
                return;

            XmlTextWriter wrtr = null;

            // A path that cannot be opened for writing makes the method return without saving, and
            // the exception is swallowed.
            try
            {
                wrtr = new XmlTextWriter(fileName, Encoding.UTF8);
                wrtr.Formatting = Formatting.Indented;
            }
            catch (Exception)
            {
                return;
            }

			if (null == wrtr)
				return;

            Serializer s = new Serializer(target);
            s.PresetType = presetType;
            try
            {
                // Flush runs before Close, and Close in finally releases the file handle even when
                // serialization throws part way.
                s.WriteLayoutToXml(wrtr, s.GetPresetHeader( name, desc, presetType ));
                wrtr.Flush();
            }
            finally
            {
                wrtr.Close();
            }
            s = null;
		}

        #region WriteLayoutToXml

        private void WriteLayoutToXml(XmlTextWriter xmlWriter, string commentNode)
        {
            // Defaults the filter to the target's Exclusions document.
            WriteLayoutToXml( xmlWriter, commentNode, this.Exclusions );
        }

        private void WriteLayoutToXml( XmlTextWriter xmlWriter, string commentNode, XmlDocument filterDoc )
		{
            // Filtered saves always pass serializeAllValues false. Only SaveAsXml with a
            // TextWriter calls the four-argument overload with true.
            WriteLayoutToXml( xmlWriter, commentNode, filterDoc, false );
        }

        /// <summary>
        /// Emits the XML declaration, the header comment, and one root element named
        /// prefix:TypeName (for example p:MyControl, or MyControl with no prefix). All of the
        /// target's properties are written inside that root element.
        /// </summary>
        private void WriteLayoutToXml( XmlTextWriter xmlWriter, string commentNode, XmlDocument filterDoc, bool serializeAllValues )
        {
            string prefix = TagPrefix;
            if ( null != prefix && prefix.Length > 0 )
                prefix += ":";

            if ( null == xmlWriter )
                return;

			xmlWriter.WriteStartDocument();
			xmlWriter.WriteComment( commentNode );
            xmlWriter.WriteStartElement( prefix + this.target.GetType().Name );

            // The filter document's root element acts as the filter for the target itself. Filters
            // for nested objects are found below it by property name.
            XmlNode node = ( null != filterDoc ) ? filterDoc.DocumentElement : null;

            WriteProperties( xmlWriter, this.target, node, serializeAllValues );

			xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }

        /// <summary>
        /// Writes the XML representation of a property.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter used.</param>
        /// <param name="prop">The PropertyDescriptor to write XML for.</param>
        /// <param name="component">The component that contains the property.</param>
        private void WriteInnerProperty(XmlTextWriter xmlWriter, PropertyDescriptor prop, object component, XmlNode filterNode, bool serializeAllValues )
		{
			// Wraps the property's current value in an element named after the property and
			// recurses into it. A null value leaves an empty element, because WriteProperties
			// returns at once on null.
			xmlWriter.WriteStartElement(prop.Name);
			WriteProperties(xmlWriter, prop.GetValue(component), filterNode, serializeAllValues);
			xmlWriter.WriteEndElement();
		}

		private void WriteProperties( XmlTextWriter xmlWriter, object component, XmlNode filterNode )
		{
            WriteProperties( xmlWriter, component, filterNode, false );
        }

        /// <summary>
        /// Writes the component's attributes first and queues inner properties, so nested elements
        /// start only after every attribute of the current element. An XmlWriter cannot add
        /// attributes once child content has begun.
        /// </summary>
        private void WriteProperties( XmlTextWriter xmlWriter, object component, XmlNode filterNode, bool serializeAllValues )
		{
			if (component == null)
				return;

            // Holds {descriptor, owner, filter node} triples for InnerProperty members until the
            // attribute pass is over.
            Queue queue = new Queue();

			// Collections are written item by item. Each non-null item becomes an element named by
			// its own type's prefix and class name, and every item gets the same filter node. Null
			// items are skipped, so element positions can differ from the source indexes.
			if (component is ICollection)
			{
				// Create an array of the component's properties.
				object[] children = new object[((ICollection)component).Count];
				((ICollection)component).CopyTo(children, 0);

				// Set each item in the array (if not null).
				for (int i = 0; i < children.Length; i++)
				{
					object obj = children[i];

					// If it is not null.
					if (null != obj)
					{
						// Get the tag prefix for the object's assembly.
						string prefix = GetTagPrefixForType(obj.GetType());
						// A null or empty prefix gives a bare type name without a colon.
						if ( prefix != null && prefix.Length > 0 )
							prefix += ":";

						// Start an xmlElement to represent the property.
						xmlWriter.WriteStartElement(prefix + obj.GetType().Name);

						// Write the properties for the XML element.
						WriteProperties( xmlWriter, obj, filterNode, serializeAllValues );

						// Close the XML property element.
						xmlWriter.WriteEndElement();
					}
				}
			}
			else
			{
                // Create an array of the component's properties.
                PropertyDescriptorCollection props = GetFilteredProperties( component, filterNode );

                if ( null != props )
                {
                    foreach ( PropertyDescriptor prop in props )
                    {
                        // If null - bug out.
                        if ( null == prop )
                            continue;

                        // If the property must be persisted as inner then - make sure that instance variable is
                        // set so that the node will be properly nested.
                        //
                        bool isinnerProperty = false;
                        // InnerProperty marks values that are written as child elements rather
                        // than attributes.
                        PersistenceModeAttribute att = prop.Attributes[ typeof( PersistenceModeAttribute ) ] as PersistenceModeAttribute;
                        if ( null != att )
                            isinnerProperty = att.Mode == PersistenceMode.InnerProperty;

                        // Check to see if this Property should be persisted.
                        if ( prop.SerializationVisibility == DesignerSerializationVisibility.Hidden )
                            continue;

                        // A property is skipped when ShouldSerializeValue is false, unless its
                        // current value is a collection or all values were requested. Collections
                        // are kept so that their items are always examined.
                        if ( false == prop.ShouldSerializeValue( component )
                            && false == typeof( ICollection ).IsInstanceOfType( prop.GetValue( component ) )
                            && false == serializeAllValues )
                            continue;

                        // The filter for the nested element is the first node below the current
                        // filter node with the property's name. The search runs at any depth, not
                        // only among direct children.
                        if ( isinnerProperty )
                        {
                            XmlNode node = null;
                            if ( null != filterNode )
                                node = filterNode.SelectSingleNode( "descendant::" + prop.Name );

                            queue.Enqueue( new object[] 
                            {
                                prop,
                                component,
                                node
                            } );
                        }
                        else if ( prop.SerializationVisibility == DesignerSerializationVisibility.Content )
                        {
                            // Content properties are flattened into attributes named Outer-Inner.
                            // For example, child Width of property Style becomes Style-Width="…".
                            // Only Visible children are written, so flattening goes one level
                            // deep.
                            if ( prop.ShouldSerializeValue( component ) || serializeAllValues )
                            {
                                foreach ( PropertyDescriptor prop1 in prop.GetChildProperties( prop.GetValue( component ) ) )
                                {
                                    if ( prop1.SerializationVisibility == DesignerSerializationVisibility.Visible )
                                    {
                                        if ( prop1.ShouldSerializeValue( prop.GetValue( component ) ) || serializeAllValues )
                                        {
                                            // Children without a string conversion are dropped
                                            // silently. ConvertTo(object, Type) uses the current
                                            // culture, the same culture the reader uses to parse.
                                            if ( prop1.Converter.CanConvertTo( typeof( string ) ) )
                                                xmlWriter.WriteAttributeString( prop.Name + "-" + prop1.Name, prop1.Converter.ConvertTo( prop1.GetValue( prop.GetValue( component ) ), typeof( string ) ) as string );
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Plain properties become attributes named after the property. Values
                            // that cannot convert to a string are left out.
                            if ( prop.ShouldSerializeValue(component) || serializeAllValues )
                            {
                                if ( prop.Converter.CanConvertTo( typeof( string ) ) )
                                    xmlWriter.WriteAttributeString( prop.Name, prop.Converter.ConvertTo( prop.GetValue( component ), typeof( string ) ) as string );
                            }
                        }
                    }
                }
            }

            // Process properties that must be persisted as inner.
            //
            if ( null != queue && queue.Count > 0 )
            {
                object[] innerProperties = null;
                while ( queue.Count > 0 )
                {
                    // Entries are dequeued in insertion order, so nested elements follow property
                    // order. Each entry is unpacked by position: descriptor, owner, filter node.
                    innerProperties = queue.Dequeue() as object[];

                    WriteInnerProperty(xmlWriter, innerProperties[0] as PropertyDescriptor, innerProperties[1], innerProperties[2] as XmlNode, serializeAllValues );
                }
            }
        }

        /// <summary>
        /// Without a filter node, returns all TypeDescriptor properties of the component. With one,
        /// it reads the space-separated Exclusions, BehaviorProperties and AppearanceProperties
        /// attributes. A list whose first entry is "*" places no restriction. The preset type
        /// chooses the base list, then the exclusions are removed.
        /// </summary>
        private PropertyDescriptorCollection GetFilteredProperties( object component, XmlNode filterNode )
        {
            // If null - bug out.
            if ( null == component )
                return null;

            string[] appearanceProps = null;
            string[] behaviorProps = null;
            string[] exclusionProps = null;

            PropertyDescriptorCollection props = TypeDescriptor.GetProperties( component );
            ArrayList propList = new ArrayList( props );

            ArrayList appearances = null;
            ArrayList behaviors = null;

            if ( null != filterNode )
            {
                // extract filtering info
                //
                if ( null != filterNode.Attributes && filterNode.Attributes.Count > 0 )
                {
                    // Values are split on single spaces only, so "Width Height" gives two names,
                    // while a doubled space yields an empty name.
                    XmlAttribute att = filterNode.Attributes[ "Exclusions" ];

                    if ( null != att )
                        exclusionProps = att.Value.Split( new char[] { ' ' } );

                    att = filterNode.Attributes[ "BehaviorProperties" ];

                    if ( null != att )
                        behaviorProps = att.Value.Split( new char[] { ' ' } );

                    att = filterNode.Attributes[ "AppearanceProperties" ];

                    if ( null != att )
                        appearanceProps = att.Value.Split( new char[] { ' ' } );
                }

                // add appearance filtering
                //       
                if ( null != appearanceProps && appearanceProps.Length > 0 && appearanceProps[ 0 ] != "*" )
                {
                    // Each name is looked up by exact name in the component's descriptor
                    // collection.
                    appearances = new ArrayList();

                    for ( int i = 0; i < appearanceProps.Length; i++ )
                    {
                        appearances.Add( props[ appearanceProps[ i ] ] );
                    }
                }

                // add behavior filtering...
                //
                if ( null != behaviorProps && behaviorProps.Length > 0 && behaviorProps[ 0 ] != "*" )
                {
                    behaviors = new ArrayList();

                    for ( int i = 0; i < behaviorProps.Length; i++ )
                    {
                        behaviors.Add( props[ behaviorProps[ i ] ] );
                    }
                }

                // Example with appearance "A B", behavior "C" and exclusions "B": All gives A and
                // C, Behavior gives C, Appearance gives A. When the list a case needs is missing
                // or "*", that case keeps the full property list.
                switch ( this.PresetType )
                {
                    // With appearance names given, All joins the appearance and behavior names.
                    // Without them all properties stay, and behavior names alone do not narrow the
                    // list.
                    case PresetType.All:
                        if ( null != appearances )
                        {
                            // propList is now the appearances list itself, so AddRange extends it
                            // in place.
                            propList = appearances;

                            if ( null != behaviors )
                                propList.AddRange( behaviors );
                        }
                        break;

                    case PresetType.Behavior:
                        if ( null != behaviors )
                            propList = behaviors;
                        break;

                    // When appearance is "*" or missing, Appearance means every property except
                    // the behavior names. For example, all properties minus C.
                    case PresetType.Appearance:
                        if ( null != appearances )
                            propList = appearances;

                        // make sure that properties included in behaviors list are not serialized. 
                        if ( null == appearanceProps || ( appearanceProps.Length <= 1 && appearanceProps[ 0 ] == "*" ) )
                        {
                            if ( null != behaviors && behaviors.Count > 0 )
                            {
                                for ( int i = 0; i < behaviors.Count; i++ )
                                {
                                    propList.Remove( behaviors[ i ] );
                                }
                            }
                        }
                        break;
                }

                // remove exclusions...
                //
                if ( null != exclusionProps && exclusionProps.Length > 0 )
                {
                    // Descriptors are removed by instance, taken from the same collection the
                    // lists were built from.
                    for ( int i = 0; i < exclusionProps.Length; i++ )
                    {
                        propList.Remove( props[ exclusionProps[ i ] ] );
                    }
                }

                // The filtered list becomes a new collection. Its order is the appearance names,
                // then the behavior names, or else the original descriptor order.
                return new PropertyDescriptorCollection( propList.ToArray( typeof( PropertyDescriptor ) ) as PropertyDescriptor[] );
            }
            return props;
        }
		#endregion WriteLayoutToXml

        [EditorBrowsable( EditorBrowsableState.Never ), Browsable( false )]
        public static void LoadFromXml( object target, Stream stream, bool reset )
        {
            // A null filter document is passed, and ProcessXmlData resets only under a filter
            // node, so the reset flag changes nothing on this path.
            if ( target == null || stream == null )
                return;

            Serializer serializer = new Serializer( target );
            XmlTextReader xmlReader = serializer.GetXmlReader( stream );
            if ( null != xmlReader )
                serializer.ReadLayoutFromXml( xmlReader, reset, null );
        }

		/// <summary>
		/// Loads layout from a XML string fragment.
		/// </summary>
		/// <param name="XmlFragment">Xml fragment representing layout information.</param>
		[EditorBrowsable( EditorBrowsableState.Never ), Browsable( false )]
		public static void LoadFromXml( object target, string XmlFragment, bool reset )
		{
			// A string that fails to parse ends in GetXmlDocument, which swallows the
			// XmlException. With no root element found, nothing is applied.
			if ( target == null || null == XmlFragment || XmlFragment.Length == 0 )
				return;

			Serializer serializer = new Serializer( target );
			XmlTextReader xmlReader = serializer.GetXmlReader( XmlFragment );
			if ( xmlReader != null )
            {
				serializer.ReadLayoutFromXml(xmlReader, reset, null);
                serializer = null;
            }
		}

        public static void LoadPreset( ISupportPresetSerialization target, string filePath, bool reset )
        {
            PresetInfo presetInfo = null;
            // File.Exists returns false for a null or missing path, so those cases return at once.
            if ( !File.Exists( filePath ) || target == null )
                return;

            FileStream fileStream = null;
            try
            {
                // The PresetInfo header is read first to learn the preset type. Header errors are
                // swallowed and leave the default All.
                fileStream = File.OpenRead( filePath );
                presetInfo = PresetInfo.LoadFromXml( fileStream, target );
            }
            catch ( Exception )
            {
            }
            finally
            {
                if ( null != fileStream )
                {
                    // The layout is read from the same open FileStream inside finally. If the file
                    // could not be opened, fileStream is null and nothing is loaded.
                    Serializer s = new Serializer( target );
                    if ( presetInfo != null )
                        s.presetType = presetInfo.PresetType;
                    try
                    {
                        s.ReadLayoutFromXml( s.GetXmlReader( fileStream ), reset );
                    }
                    finally
                    {
                        // The stream is closed even when applying the layout throws.
                        fileStream.Close();
                    }
                    fileStream = null;
                    s = null;
                }
            }
        }

        public static void LoadPreset( ISupportPresetSerialization target, Stream stream, bool reset )
        {
            if ( target == null || stream == null )
                return;

            // The header and the layout are both read from this one stream; the header read
            // leaves the stream where it found it.
            PresetInfo presetInfo = PresetInfo.LoadFromXml( stream, target );
            // The preset type from the header, when one is found, replaces the default All before
            // the layout is applied.
            Serializer s = new Serializer( target );
            if ( presetInfo != null )
                s.presetType = presetInfo.PresetType;
            s.ReadLayoutFromXml( s.GetXmlReader( stream ), reset );
            s = null;
        }

        public static void LoadPreset( ISupportPresetSerialization target, TextReader reader, bool reset )
        {
            if ( target == null || reader == null )
                return;

            Serializer s = new Serializer( target );
            PresetInfo presetInfo = PresetInfo.LoadFromXml( reader, target );
            if ( presetInfo != null )
                s.presetType = presetInfo.PresetType;
            // GetXmlReader calls ReadToEnd on this reader, so the layout parse sees only the text
            // still unread after the header read.
            s.ReadLayoutFromXml( s.GetXmlReader( reader ), reset );
            s = null;
        }

        /// <summary>
        /// Accepts the same string, Stream or TextReader inputs as GetXmlReader and loads them into
        /// a document through the same resolver-free reader.
        /// </summary>
        internal XmlDocument GetDocumentFromStream( object stream )
        {
            XmlTextReader reader = GetXmlReader( stream );
            return GetXmlDocument( reader );
        }

        /// <summary>
        /// Builds a namespace manager so that prefixed names such as p:Type parse without xmlns
        /// declarations. The target's prefix maps to "urn:" plus its CLR namespace, and related
        /// assemblies add their own prefixes.
        /// </summary>
        private XmlTextReader GetXmlReader( object stream )
        {
            XmlTextReader xmlReader = null;

            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager( nt );

            nsmgr.AddNamespace( TagPrefix, "urn:" + TargetNamespace );

            AssemblyName[] names = this.target.GetType().Assembly.GetReferencedAssemblies();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach ( AssemblyName name in names )
            {
                // Referenced assemblies whose public key token text matches the target assembly's
                // are also mapped, but only those already loaded in the current AppDomain. Their
                // first exported type supplies a prefix and namespace.
                if ( Encoding.ASCII.GetString( name.GetPublicKeyToken() ).Equals( Encoding.ASCII.GetString( this.target.GetType().Assembly.GetName().GetPublicKeyToken() ) ) )
                {
                    foreach ( Assembly a in assemblies )
                    {
                        if ( a.FullName == name.FullName )
                        {
                            Type[] types = a.GetExportedTypes();
                            if ( null != types && types.Length > 0 )
                            {
                                nsmgr.AddNamespace( GetTagPrefixForType( types[ 0 ] ), "urn:" + GetTargetNamespaceForType( types[ 0 ] ) );
                            }

                            string[] prefixes = GetAllAssemblyPrefixes( a );
                            if ( null != prefixes && prefixes.Length > 0 )
                            {
                                for ( int i = 0; i < prefixes.Length; i++ )
                                {
                                    // LookupNamespace returns null for a prefix that is not bound.
                                    // Prefixes already bound keep their earlier URI, so the first
                                    // mapping wins and the rest get a fixed urn.
                                    string ns = nsmgr.LookupNamespace( prefixes[ i ] );
                                    if ( null == ns || ns.Length == 0 )
                                        nsmgr.AddNamespace( prefixes[ i ], "urn:infragistics.com" );
                                }
                            }
                        }
                    }
                }
            }

            // No name table, base URI or language is given beyond the namespace manager.
            // XmlSpace.None leaves whitespace handling to the reader's defaults.
            XmlParserContext pctx = new XmlParserContext( null
                                        , nsmgr
                                        , null
                                        , XmlSpace.None );

            // Strings, Streams and TextReaders are handled; anything else yields a null reader.
            if ( stream is String )
            {
                try
                {
                    xmlReader = new XmlTextReader( (string)stream, XmlNodeType.Document, pctx );
                }
                catch ( XmlException )
                {
                }
            }
            else if ( stream is System.IO.Stream )
            {
                xmlReader = new XmlTextReader( (System.IO.Stream)stream, XmlNodeType.Document, pctx );
            }
            else if ( stream is System.IO.TextReader )
            {
                string tempXml = ( (System.IO.TextReader)stream ).ReadToEnd();
                xmlReader = new XmlTextReader( tempXml, XmlNodeType.Document, pctx );
            }

            // A null XmlResolver stops the reader from fetching external DTDs or entities.
            if ( null != xmlReader )
                xmlReader.XmlResolver = null;

            return xmlReader;
        }

        private XmlDocument GetXmlDocument(XmlTextReader xmlReader)
        {
            // Load the document.
            XmlDocument xmlDocument = new XmlDocument();
            // Same null resolver on the document, for the same reason. Parse errors are swallowed
            // below, and the document is returned either way.
            xmlDocument.XmlResolver = null;

            try
            {
                xmlDocument.Load( xmlReader );
            }
            catch ( XmlException )
            {
            }

            return xmlDocument;
        }

        #region ReadLayoutFromXml
        private void ReadLayoutFromXml(XmlTextReader xmlReader, bool reset)
        {
            // Defaults the filter to the target's Exclusions, so preset loads are narrowed by it
            // and can reset under it.
            ReadLayoutFromXml( xmlReader, reset, this.Exclusions );
        }

        private void ReadLayoutFromXml( XmlTextReader xmlReader, bool reset, XmlDocument filterDoc )
		{
            string prefix = TagPrefix;
            if ( null != prefix && prefix.Length > 0 )
                prefix = prefix + ":";

			XmlDocument xmlDocument = GetXmlDocument( xmlReader );

			if ( null == xmlDocument )
				return;

			// The control's element is found by a case-insensitive, depth-first search for
			// prefix:TypeName, so the layout may wrap it in other elements. The first match in
			// document order wins, and no match means nothing is applied.
			XmlNode controlNode = FindControlNode(xmlDocument.DocumentElement, prefix + this.target.GetType().Name);

			// Process the XML with the target as the initial object to process.
            XmlNode filterNode = null;
            if ( null != filterDoc )
                filterNode = filterDoc.DocumentElement;

            // The target is also passed as the control argument. ProcessXmlData returns at once
            // when that is null, so a target that is not a WebControl has nothing applied.
            // ignoreCase starts as false.
            ProcessXmlData( this.target as WebControl, controlNode, this.target, false, reset, filterNode );
        }

        /// <summary>
        /// Finds the node that represents the control's serialized representation.
        /// </summary>
        /// <param name="node">Xml node to begin search.</param>
        /// <param name="componentName">the component's name, whose node will be identified.</param>
        /// <returns>XmlNode which represents the specified component. May be null.</returns>
        private XmlNode FindControlNode( XmlNode node, string componentName )
		{
			// Returns null for a null node or when no descendant matches.
			if ( null == node )
				return null;

			XmlNode xmlNode = null;

			// Qualified names are compared ignoring case, so "P:MYCONTROL" matches "p:MyControl".
			if ( 0 == string.Compare( node.Name, componentName, true ) )
				return node;
			else if ( node.HasChildNodes )
			{
				foreach ( XmlNode newnode in node.ChildNodes )
				{
					xmlNode = FindControlNode(newnode, componentName);
					if ( xmlNode != null )
						return xmlNode;
				}
				return xmlNode;
			}
			else
				return null;
		}

        /// <summary>
        /// Processes XML node's data changing the specified object's properties recursively.
        /// </summary>
        /// <param name="control">The main control.</param>
        /// <param name="node">The Xml node.</param>
        /// <param name="currentObj">The object to whom the XML probably will be applied.</param>
        /// <param name="ignoreCase">specifies whether the serializer should ignore case sensitivity.</param>
        private void ProcessXmlData( WebControl control, XmlNode node, Object currentObj, bool ignoreCase )
        {
            ProcessXmlData( control, node, currentObj, ignoreCase, false, null );
        }

        /// <summary>
        /// Processes XML node's data changing the specified object's properties recursively.
        /// </summary>
        /// <param name="node">The Xml node.</param>
        /// <param name="currentObj">The object to whom the XML probably will be applied.</param>
        private void ProcessXmlData( WebControl control, XmlNode node, Object currentObj, bool ignoreCase, bool reset, XmlNode filterNode )
		{
            // test input values...
            //
            if ( null == control  || null == node || null == currentObj )
                return;

            // reset values if reset flag is true...
            //
            if ( reset && null != filterNode )
            {
                // Resetting happens before any value is applied and only for the filtered
                // properties. A property whose reset throws is skipped, so one failure does not
                // stop the others.
                PropertyDescriptorCollection props = GetFilteredProperties( currentObj, filterNode );
                if ( null != props )
                {
                    foreach ( PropertyDescriptor pd in props )
                    {
                        try
                        {
                            if ( pd.CanResetValue( currentObj ) )
                                pd.ResetValue( currentObj );
                        }
                        catch ( Exception )
                        {
                        }
                    }
                }
            }

			// Check to see if the object implements a collection interface.
			if ( currentObj is Array )
			{
				// This was an array type object.

				Array array = (Array)currentObj;

				// Set the array's values.
				foreach ( XmlNode xmlNode in node.ChildNodes )
				{
					// Array elements are matched by explicit Index and Value attributes. For
					// example, <Item Index="2" Value="5"/> sets element 2 to the converted 5.
					// Children missing either attribute are ignored, and the array is never
					// resized.
					if ( xmlNode != null && xmlNode.Attributes != null && xmlNode.Attributes[ "Index" ] != null && xmlNode.Attributes[ "Value" ] != null )
					{
						int index = Convert.ToInt32( xmlNode.Attributes[ "Index" ].Value );
						object obj = xmlNode.Attributes[ "Value" ].Value;
						TypeConverter converter = TypeDescriptor.GetConverter( array.GetType().GetElementType() );
						if ( converter != null && converter.CanConvertFrom( typeof( System.String ) ) )
							obj = converter.ConvertFromString( (string)obj );

						// Set the value of the object.
						array.SetValue( obj, index );
					}
				}
			}
			else if ( currentObj is CollectionBase )
			{
				CollectionBase collection = (CollectionBase)currentObj;

				// Child elements match collection items by position: child n reuses item n when it
				// exists, otherwise a new item is created. Comment nodes also take up a position.
				int index = 0;
				// Enumerate each child node of the current node.
				foreach ( XmlNode xmlNode in node.ChildNodes )
				{
					// If null - bug out.
					if ( xmlNode == null )
					{
                        index++;
						continue;
					}

					// Initially assume that no object exists in the collection to serialize
					// into.
					object newObj = null;

					// If there is no object in the collection's index for what the current
					// node is, then add a new object.
					if ( collection.Count < index + 1 )
					{
						// An element named "p:Item" splits into prefix p and name Item, while an
						// unprefixed name uses the target's TagPrefix. Only the first two parts of
						// the split are used.
						string fullName = xmlNode.Name;
						string[] startName = { TagPrefix, xmlNode.LocalName };

						if ( fullName != null && fullName.IndexOf( ':' ) > -1 )
							startName = fullName.Split(':');

						// The type comes only from the designer reference manager. Without one no
						// item is added, and the recursion below receives a null object and
						// returns at once.
						Type type = GetTypeFromPrefix(startName[0], startName[1]);
                        
						if ( null != type )
						{
							// Get a constructor for the specified type.
							ConstructorInfo constructorInfo = type.GetConstructor( Type.EmptyTypes );

							// If a constructor was retrieved...create a new item and add it.
							if ( null != constructorInfo )
								newObj = constructorInfo.Invoke( new object[] {} );

							// If an object was created OK then add it and process it.
							if ( null != newObj )
							{
                                // Give the OM a chance to add to the object model
                                MethodInfo method = currentObj.GetType().GetMethod( "Add", new Type[] { type } );
                                // A public Add that takes exactly the item type is preferred.
                                // Otherwise the item is added through IList.
                                if ( method != null )
                                    method.Invoke( currentObj, new object[] {newObj} );
                                else
								    ((IList)currentObj).Add( newObj );
							}
						}
					}
					else 
					{
						newObj = ((IList)collection)[ index ];
					}
						
					// The filter for child n is the filter node's n-th child, when there are that
					// many. Otherwise the item is read unfiltered and not reset.
					ProcessXmlData( control, xmlNode, newObj, false, reset, filterNode != null && filterNode.ChildNodes != null && filterNode.ChildNodes.Count > index ? filterNode.ChildNodes[ index ] : null );
					index++;
				}
			}
			else
			{
				foreach ( XmlAttribute nodeAttrib in node.Attributes )
				{
                    // set owner object...
                    //
                    object ownerObj = currentObj;

					// Get the property descriptor for the attribute.
					PropertyDescriptor prop = null;

                    // A name with exactly one hyphen, such as Outer-Inner, reads property Outer
                    // and sets Inner on its value, mirroring how Content properties are written.
                    // Names with more hyphens find no property and are skipped.
                    if ( nodeAttrib.Name.IndexOf( '-' ) > -1 )
                    {
                        string[] propParts = nodeAttrib.Name.Split( '-' );

                        if ( null != propParts && propParts.Length == 2 )
                        {
                            prop = TypeDescriptor.GetProperties( currentObj ).Find( propParts[ 0 ], ignoreCase );

                            if ( null != prop )
                            {
                                ownerObj = prop.GetValue( currentObj );
                                prop = TypeDescriptor.GetProperties( ownerObj ).Find( propParts[ 1 ], ignoreCase );
                            }
                        }
                    }
                    else
                        prop = TypeDescriptor.GetProperties( ownerObj ).Find( nodeAttrib.Name, ignoreCase );

					// Attributes that name no property, including unknown names, are ignored.
					if ( prop != null )
					{
                        // The ID property of a control is never deserialized.
                        if ( !( currentObj is Control ) || string.Compare( prop.Name, "ID" ) != 0 )
                        {
                            // Check to see if this is a read-only property.
                            if ( false == prop.IsReadOnly )
                            {
                                // Get the property's value.
                                object propertyValue = nodeAttrib.Value;

                                // Convert the property to its appropriate object type
                                // if the type has a converter that is capable of
                                // converting from a string...except if the object's property's type is an object
                                if ( prop.Converter.CanConvertFrom( typeof( System.String ) ) || prop.PropertyType == typeof( object ) )
                                {
                                    // Properties typed object receive the raw attribute string.
                                    // Others are parsed with the current culture, and properties
                                    // whose converter cannot read a string are left unchanged.
                                    if ( prop.PropertyType != typeof( object ) )
                                        propertyValue = prop.Converter.ConvertFromString( null, System.Globalization.CultureInfo.CurrentCulture, (string)propertyValue );

                                    prop.SetValue( ownerObj, propertyValue );
                                }

                            }
                        }
					}
				}

				// Enumerate each child node.
				foreach ( XmlNode xmlNode in node.ChildNodes )
				{
                    // Child elements name properties of the current object, and unknown names are
                    // ignored. The recursion works on the property's current value, so inner
                    // objects and collections are filled in place and never replaced.
                    PropertyDescriptor prop = TypeDescriptor.GetProperties( currentObj ).Find( xmlNode.Name, ignoreCase );
           
                    // try locating corresponding descriptor in filter tree...
                    //
                    XmlNode filterChildNode = null;
                    // The child filter is the first node below the filter node with the property's
                    // name, the same lookup the writer uses.
                    if ( null != filterNode && null != filterNode.ChildNodes && prop != null )
                        filterChildNode = filterNode.SelectSingleNode( "descendant::" + prop.Name );

                    if ( prop != null )
						ProcessXmlData( control, xmlNode, prop.GetValue( currentObj ), ignoreCase, reset, filterChildNode );
				}
			}
		}
        #endregion ReadLayoutFromXml

		#endregion Methods
	}
}

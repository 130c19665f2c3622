/*
 * Translates the user-visible text of a Windows Forms control tree by walking it recursively and
 * passing string property values and tool-tip texts through Resources.StringTable.GetString.
 * Static lists decide which control types are skipped and which properties are translated. The
 * static constructor fills them first, and the public registration methods can extend them.
 * Controls implementing ILocalizable translate themselves and may name child controls to leave
 * alone. Values that are empty or start with an underscore are never looked up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Resources;

namespace UI.Localization
{
	public class ControlLocalizer
	{
		/// <summary>
		/// Pairs of control type and property name that are translated only on that type and its
		/// subclasses, on top of the general property names.
		/// </summary>
		private static List<KeyValuePair<Type, string>> msControlSpecificLocalizableProperties;

		private static List<Type> msNonLocalizableControls;

		private static List<string> msLocalizeablePropertyNames;

		/// <summary>
		/// Full type names compared with Type.ToString, used for types that typeof cannot reach
		/// here, such as the internal PropertyGrid parts.
		/// </summary>
		private static List<string> msNonLocalizableControlTypes;

		static ControlLocalizer()
		{
			msControlSpecificLocalizableProperties = new List<KeyValuePair<Type, string>>();
			msNonLocalizableControls = new List<Type>();
			msLocalizeablePropertyNames = new List<string>();
			msNonLocalizableControlTypes = new List<string>();
			ExcludeControlFromLocalization(typeof(TextBox));
			ExcludeControlFromLocalization(typeof(MaskedTextBox));
			ExcludeControlFromLocalization(typeof(RichTextBox));
			ExcludeControlFromLocalization(typeof(NumericUpDown));
			ExcludeControlFromLocalization(typeof(DateTimePicker));
			ExcludeControlFromLocalization(typeof(ComboBox));
			ExcludeControlFromLocalization(typeof(ListBox));
			ExcludeControlFromLocalization(typeof(ToolStrip));
			ExcludeControlFromLocalization(typeof(PropertyGrid));
			ExcludeControlFromLocalization(typeof(SplitContainer));
			ExcludeControlFromLocalization(typeof(StatusStrip));
			ExcludeControlFromLocalization(typeof(ToolStripContainer));
			ExcludeControlFromLocalization(typeof(DataGridView));
			ExcludeControlTypeFromLocalization("System.Windows.Forms.PropertyGridInternal.DocComment");
			ExcludeControlTypeFromLocalization("System.Windows.Forms.PropertyGridInternal.HotCommands");
			ExcludeControlTypeFromLocalization("System.Windows.Forms.PropertyGridInternal.PropertyGridView");
			// Text is the only property translated on every control unless more names are
			// registered.
			AddLocalizablePropertyName("Text");
		}

		public static void ExcludeControlFromLocalization(Type controlType)
		{
			if (!msNonLocalizableControls.Contains(controlType))
			{
				msNonLocalizableControls.Add(controlType);
			}
		}

		public static void ExcludeControlTypeFromLocalization(string type)
		{
			msNonLocalizableControlTypes.Add(type);
		}

		public static void AddLocalizablePropertyName(string propertyName)
		{
			msLocalizeablePropertyNames.Add(propertyName);
		}

		public static void AddLocalizablePropertyName(Type controlType, string propertyName)
		{
			foreach (KeyValuePair<Type, string> pair in msControlSpecificLocalizableProperties)
			{
				if (pair.Key == controlType && pair.Value == propertyName)
				{
					return;
				}
			}
			msControlSpecificLocalizableProperties.Add(new KeyValuePair<Type, string>(controlType, propertyName));
		}

		/// <summary>
		/// Excluded controls are skipped together with their whole subtree. A parent implementing
		/// ILocalizable adds its own exclusions to the list. That list is appended to, not copied,
		/// so the exclusions stay in force for the rest of the walk. When no list was passed, the
		/// parent's own list object is adopted.
		/// </summary>
		public static void LocalizeChildControls(Control parentControl, List<Control> excludedControls)
		{
			ILocalizable localizable = parentControl as ILocalizable;
			if (localizable != null)
			{
				List<Control> localExcludedControls = localizable.GetExcludedControls();
				if (localExcludedControls != null)
				{
					if (excludedControls == null)
					{
						excludedControls = localExcludedControls;
					}
					else
					{
						excludedControls.AddRange(localExcludedControls);
					}
				}
			}
			foreach (Control control in parentControl.Controls)
			{
				if (excludedControls == null || !excludedControls.Contains(control))
				{
					// Only controls that did not translate themselves through ILocalizable are
					// descended into.
					if (!LocalizeSingleControl(control))
					{
						LocalizeChildControls(control, excludedControls);
					}
				}
			}
		}

		public static bool LocalizeSingleControl(Control control)
		{
			ILocalizable localizable = control as ILocalizable;
			if (localizable != null)
			{
				localizable.LocalizeText();
				return true;
			}
			// Excluded types such as TextBox are skipped inside LocalizeStaticText, but their tool
			// tips and children are still handled.
			LocalizeStaticText(control);
			LocalizeToolTipText(control);
			return false;
		}

		public static void LocalizeStaticText(Control control)
		{
			Type type = control.GetType();
			// Exact full-name match only, so subclasses of these types pass this check.
			if (msNonLocalizableControlTypes.Contains(type.ToString()))
			{
				return;
			}
			foreach (Type nonLocalizableControlType in msNonLocalizableControls)
			{
				// Types in this list also exclude every subclass.
				if (type == nonLocalizableControlType || type.IsSubclassOf(nonLocalizableControlType))
				{
					return;
				}
			}
			foreach (string propertyName in msLocalizeablePropertyNames)
			{
				LocalizeProperty(control, propertyName);
			}
			foreach (KeyValuePair<Type, string> localizablePropertyPair in msControlSpecificLocalizableProperties)
			{
				if (type == localizablePropertyPair.Key || type.IsSubclassOf(localizablePropertyPair.Key))
				{
					LocalizeProperty(control, localizablePropertyPair.Value);
				}
			}
		}

		public static void LocalizeToolTipText(Control parentControl)
		{
			if (!parentControl.HasChildren)
			{
				return;
			}
			// Collects the control's non-public instance fields whose type is or implements
			// IContainer, then every ToolTip held in those containers. Private fields declared on
			// base classes are not returned by this lookup.
			MemberInfo[] members = parentControl.GetType().FindMembers(MemberTypes.Field, BindingFlags.Instance | BindingFlags.NonPublic, FilterByIContainer, null);
			if (members.Length == 0)
			{
				return;
			}
			List<ToolTip> toolTips = new List<ToolTip>();
			foreach (MemberInfo memberInfo in members)
			{
				FieldInfo fieldInfo = memberInfo as FieldInfo;
				if (fieldInfo != null)
				{
					IContainer container = fieldInfo.GetValue(parentControl) as IContainer;
					if (container == null)
					{
						return;
					}
					foreach (Component component in container.Components)
					{
						if (component is ToolTip)
						{
							toolTips.Add((ToolTip)component);
						}
					}
				}
			}
			if (toolTips.Count == 0)
			{
				return;
			}
			// Only direct children of parentControl are handled. Each tool tip that can extend a
			// child and holds non-empty text not starting with an underscore gets the looked-up
			// string in its place.
			foreach (Control control in parentControl.Controls)
			{
				foreach (ToolTip toolTip in toolTips)
				{
					if (!toolTip.CanExtend(control))
					{
						continue;
					}
					string text = toolTip.GetToolTip(control);
					if (text != null)
					{
						if (text.Length > 0 && !text.StartsWith("_"))
						{
							toolTip.SetToolTip(control, Resources.StringTable.GetString(text));
						}
					}
				}
			}
		}

		private static void LocalizeProperty(Control control, string propertyName)
		{
			// Looks up a public instance property by name on the runtime type; a missing or
			// non-string property is skipped silently.
			PropertyInfo property = control.GetType().GetProperty(propertyName);
			if (property == null || property.PropertyType != typeof(string))
			{
				return;
			}
			string text = property.GetValue(control, null) as string;
			if (text == null || text.Length == 0)
			{
				return;
			}
			// A leading underscore marks text that is kept as it is.
			if (text.StartsWith("_"))
			{
				return;
			}
			// The current text is the lookup key, and the result replaces it.
			string value = Resources.StringTable.GetString(text);
			property.SetValue(control, value, null);
		}

		private static bool FilterByIContainer(MemberInfo memberInfo, object objSearch)
		{
			FieldInfo fieldInfo = (FieldInfo)memberInfo;
			// FindMembers was asked for fields only, so the cast holds; the interface is matched
			// by its full name.
			return fieldInfo.FieldType == typeof(IContainer) || fieldInfo.FieldType.GetInterface("System.ComponentModel.IContainer") != null;
		}
	}
}

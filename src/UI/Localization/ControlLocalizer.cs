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
		private static List<KeyValuePair<Type, string>> msControlSpecificLocalizableProperties;

		private static List<Type> msNonLocalizableControls;

		private static List<string> msLocalizeablePropertyNames;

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
			foreach (KeyValuePair<Type, string> msControlSpecificLocalizableProperty in msControlSpecificLocalizableProperties)
			{
				if (msControlSpecificLocalizableProperty.Key == controlType && msControlSpecificLocalizableProperty.Value == propertyName)
				{
					return;
				}
			}
			msControlSpecificLocalizableProperties.Add(new KeyValuePair<Type, string>(controlType, propertyName));
		}

		public static void LocalizeChildControls(Control parentControl, List<Control> excludedControls)
		{
			ILocalizable localizable = parentControl as ILocalizable;
			if (localizable != null)
			{
				List<Control> excludedControls2 = localizable.GetExcludedControls();
				if (excludedControls2 != null)
				{
					if (excludedControls == null)
					{
						excludedControls = excludedControls2;
					}
					else
					{
						excludedControls.AddRange(excludedControls2);
					}
				}
			}
			foreach (Control control in parentControl.Controls)
			{
				if (excludedControls == null || !excludedControls.Contains(control))
				{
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
			LocalizeStaticText(control);
			LocalizeToolTipText(control);
			return false;
		}

		public static void LocalizeStaticText(Control control)
		{
			Type type = control.GetType();
			if (msNonLocalizableControlTypes.Contains(type.ToString()))
			{
				return;
			}
			foreach (Type msNonLocalizableControl in msNonLocalizableControls)
			{
				if (type == msNonLocalizableControl || type.IsSubclassOf(msNonLocalizableControl))
				{
					return;
				}
			}
			foreach (string msLocalizeablePropertyName in msLocalizeablePropertyNames)
			{
				LocalizeProperty(control, msLocalizeablePropertyName);
			}
			foreach (KeyValuePair<Type, string> msControlSpecificLocalizableProperty in msControlSpecificLocalizableProperties)
			{
				if (type == msControlSpecificLocalizableProperty.Key || type.IsSubclassOf(msControlSpecificLocalizableProperty.Key))
				{
					LocalizeProperty(control, msControlSpecificLocalizableProperty.Value);
				}
			}
		}

		public static void LocalizeToolTipText(Control parentControl)
		{
			if (!parentControl.HasChildren)
			{
				return;
			}
			MemberInfo[] array = parentControl.GetType().FindMembers(MemberTypes.Field, BindingFlags.Instance | BindingFlags.NonPublic, FilterByIContainer, null);
			if (array.Length == 0)
			{
				return;
			}
			List<ToolTip> list = new List<ToolTip>();
			MemberInfo[] array2 = array;
			foreach (MemberInfo memberInfo in array2)
			{
				FieldInfo fieldInfo = memberInfo as FieldInfo;
				if (!(fieldInfo == null))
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
							list.Add((ToolTip)component);
						}
					}
				}
			}
			if (list.Count == 0)
			{
				return;
			}
			foreach (Control control in parentControl.Controls)
			{
				foreach (ToolTip item in list)
				{
					if (!item.CanExtend(control))
					{
						continue;
					}
					string toolTip = item.GetToolTip(control);
					if (toolTip != null)
					{
						if (toolTip.Length > 0 && !toolTip.StartsWith("_"))
						{
							item.SetToolTip(control, Resources.StringTable.GetString(toolTip));
						}
					}
				}
			}
			return;
		}

		private static void LocalizeProperty(Control control, string propertyName)
		{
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
			if (text.StartsWith("_"))
			{
				return;
			}
			string value = Resources.StringTable.GetString(text);
			property.SetValue(control, value, null);
		}

		private static bool FilterByIContainer(MemberInfo memberInfo, object objSearch)
		{
			FieldInfo fieldInfo = (FieldInfo)memberInfo;
			return fieldInfo.FieldType == typeof(IContainer) || fieldInfo.FieldType.GetInterface("System.ComponentModel.IContainer") != null;
		}
	}
}

  /*
   * Translates Windows Forms control text in place through StringTable.GetString, using
   * reflection. Static registries, seeded in the static constructor and extendable at runtime,
   * decide which controls are skipped and which string properties are translated. Skipping works
   * by Type, which also covers subclasses, or by the exact type-name string. Properties are
   * translated either for every control ("Text" by default) or only for a given type.
   * LocalizeChildControls walks a control tree: ILocalizable controls localize themselves and
   * their subtree is not entered, while other controls get static text and tooltip translation and
   * are then recursed into. Empty values and values starting with "_" are left as they are.
   */
  using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using Alvovio.Resources;

namespace Alvovio.UI.Localization
{
    public class ControlLocalizer
    {
        /// <summary>
        /// Each pair applies to its type and all subclasses of it.
        /// </summary>
        private static List<KeyValuePair<Type, string>> msControlSpecificLocalizableProperties = new List<KeyValuePair<Type, string>>();
        /// <summary>
        /// A match here skips only the control's own properties; LocalizeSingleControl still
        /// returns false, so its children are still visited (for example the panels inside a
        /// SplitContainer).
        /// </summary>
        private static List<Type> msNonLocalizableControls = new List<Type>();
        /// <summary>
        /// No duplicate check, unlike the type-specific overload.
        /// </summary>
        private static List<string> msLocalizeablePropertyNames = new List<string>();
        /// <summary>
        /// Compared exactly with Type.ToString(), so subclasses are not covered; this suits
        /// non-public types that typeof cannot name.
        /// </summary>
        private static List<string> msNonLocalizableControlTypes = new List<string>();

        static ControlLocalizer()
        {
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

            // These PropertyGrid parts are internal types, so they can only be registered by name.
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

        /// <param name="type">This should be a control's 'Type' (e.g. <code>typeof (control).ToString()</code>, or the type's fully qualified name.</param>
        public static void ExcludeControlTypeFromLocalization(string type)
        {
            msNonLocalizableControlTypes.Add(type);
        }

        public static void AddLocalizablePropertyName(string propertyName)
        {
            msLocalizeablePropertyNames.Add(propertyName);
        }

        /// <summary>
        /// Adds the pair only if the same type and name combination is not already registered.
        /// </summary>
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
        /// If the parent is ILocalizable, its exclusions are merged in. When the caller passed
        /// null, the parent's own list object is used directly. Otherwise the caller's list is
        /// extended with AddRange, so with a passed list [a] and a parent excluding [b], the
        /// caller's list becomes [a, b]. The merged list is then used at every depth below.
        /// </summary>
        public static void LocalizeChildControls(Control parentControl, List<Control> excludedControls)
        {
            //if we're localizable, get any controls we're excluding during a localization pass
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
                // An excluded control is skipped together with its whole subtree.
                if (excludedControls != null && excludedControls.Contains(control))
                {
                    continue;
                }

                // Recursion happens only for controls that did not localize themselves; an
                // ILocalizable child handles its own descendants.
                if (!LocalizeSingleControl(control))
                {
                    LocalizeChildControls(control, excludedControls);
                }
            }
        }

        /// <summary>
        /// Localize an individual control (if allowed)
        /// </summary>
        /// <param name="control"></param>
        /// <returns>if localization was allowed</returns>
        public static bool LocalizeSingleControl(Control control)
        {
            //if our control is localizable, call its method, and move on
            ILocalizable localizableControl = control as ILocalizable;
            if (localizableControl != null)
            {
                localizableControl.LocalizeText();
                // Don't bother localizing the rest of the properties as we're being
                // taken care of already.
                return true;
            }

            LocalizeStaticText(control);
            LocalizeToolTipText(control);
            return false;
        }

        public static void LocalizeStaticText(Control control)
        {
            Type controlType = control.GetType();

            // don't localize these controls (list not exhaustive)
            if (msNonLocalizableControlTypes.Contains(controlType.ToString()))
            {
                return;
            }
            foreach (Type nonLocalizableControlType in msNonLocalizableControls)
            {
                // Subclasses match too, so a control derived from TextBox is also skipped.
                if ((controlType == nonLocalizableControlType) || (controlType.IsSubclassOf(nonLocalizableControlType)))
                {
                    return;
                }
            }

            foreach (string propertyName in msLocalizeablePropertyNames)
            {
                LocalizeProperty(control, propertyName);
            }

            // Runs after the global names, so a type-specific property is translated in addition
            // to them.
            foreach (KeyValuePair<Type, string> localizablePropertyPair in msControlSpecificLocalizableProperties)
            {
                if ((controlType == localizablePropertyPair.Key) || (controlType.IsSubclassOf(localizablePropertyPair.Key)))
                {
                    LocalizeProperty(control, localizablePropertyPair.Value);
                }
            }
        }

        public static void LocalizeToolTipText(Control parentControl)
        {
            // Only direct children's tooltips are handled here, so a control without children has
            // nothing to do.
            if (!parentControl.HasChildren)
            {
                return;
            }

            //get the tooltip members from the parent
            MemberInfo[] members = parentControl.GetType().FindMembers(MemberTypes.Field, BindingFlags.Instance | BindingFlags.NonPublic, new MemberFilter(FilterByIContainer), null);
            if (members.Length == 0)
            {
                return;
            }

            List<ToolTip> toolTips = new List<ToolTip>();
            foreach (MemberInfo member in members)
            {
                FieldInfo field = member as FieldInfo;
                if (field != null)
                {
                    // A field that is null at this point is skipped.
                    IContainer components = field.GetValue(parentControl) as IContainer;
                    if (components == null)
                    {
                        continue;
                    }

                    foreach (Component component in components.Components)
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

            // Deeper descendants are handled when the recursion reaches their own parent, via
            // LocalizeSingleControl.
            foreach (Control control in parentControl.Controls)
            {
                foreach (ToolTip toolTip in toolTips)
                {
                    if (toolTip.CanExtend(control))
                    {
                        string text = toolTip.GetToolTip(control);
                        // Same rule as LocalizeProperty: empty text or text starting with "_" is
                        // kept unchanged.
                        if (text != null && text.Length > 0 && !text.StartsWith("_"))
                        {
                            toolTip.SetToolTip(control, StringTable.GetString(text));
                        }
                    }
                }
            }
        }

        private static void LocalizeProperty(Control control, string propertyName)
        {
            PropertyInfo pi = control.GetType().GetProperty(propertyName);
            // A property of that name with a non-string type is ignored.
            if (pi == null || pi.PropertyType != typeof(string))
            {
                return;
            }
            string propertyValue = pi.GetValue(control, null) as string;
            if (propertyValue == null || propertyValue.Length == 0)
            {
                return;
            }
            // allow the string to translate itself
            if (propertyValue.StartsWith("_"))
            {
                return;
            }
            string localizedValue = StringTable.GetString(propertyValue);
            // Writes back whatever the string table returns for the current value.
            pi.SetValue(control, localizedValue, null);
        }

        private static bool FilterByIContainer(MemberInfo memberInfo, object objSearch)
        {
            FieldInfo fieldInfo = (FieldInfo)memberInfo;
            // Matches both the interface type itself and any concrete type implementing it, such
            // as Container.
            bool match = (fieldInfo.FieldType == typeof(IContainer) || fieldInfo.FieldType.GetInterface("System.ComponentModel.IContainer") != null);
            return match;
        }
    }
}

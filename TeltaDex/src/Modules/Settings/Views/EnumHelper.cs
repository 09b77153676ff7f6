/*
 * Maps an enum value to a localized display text, using the value's name as the resource key.
 */
using System;
using System.Text;

namespace TeltaDex.Modules.Settings.Views;
public static class EnumHelper
{
    public static string GetEnumDescription(Enum value)
    {
        string enumKey = value.ToString();

        return Properties.SettingResources.ResourceManager.GetString(enumKey)??value.ToString();
    }
}

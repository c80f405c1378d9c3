/*
 * Attribute for marking properties only. It carries a tooltip text, which is empty when none is
 * given.
 */
using System;

namespace MelriLor.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExposePropertyAttribute : Attribute
    {
        public readonly string ToolTip;

        public ExposePropertyAttribute()
        {
            ToolTip = string.Empty;
        }

        public ExposePropertyAttribute(string toolTip)
        {
            ToolTip = toolTip;
        }
    }
}

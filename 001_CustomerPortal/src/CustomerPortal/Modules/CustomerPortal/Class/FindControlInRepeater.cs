/*
 * Adds a Repeater extension that searches each item's first child for a named control and returns
 * the first match, or null.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CustomerPortal.Modules.CustomerPortal.Class
{
    public static class FindControlInRepeater
    {
        /// <summary>
        /// Call it as FindControlInRepeater.FindControl(repeater, name); written
        /// repeater.FindControl(name), C# binds Repeater's own instance method instead.
        /// </summary>
        public static System.Web.UI.Control FindControl(this System.Web.UI.WebControls.Repeater repeater, string controlName)
        {
            for(int i = 0; i <repeater.Controls.Count;i++)
            {
                // An item with no child controls makes Controls[0] throw
                // ArgumentOutOfRangeException.
                if (repeater.Controls[i].Controls[0].FindControl(controlName) != null)
                {
                    return repeater.Controls[i].Controls[0].FindControl(controlName);
                }
            }
            return null;
        }
    }
    
}

// Stands in for DevExpress.LookAndFeel and DevExpress.UserSkins (DevExpress WinForms skins, not
// obtainable here): the skin settings a control or the whole add-in uses. Plain WinForms draws
// no skins, so the settings are only kept.
using System.ComponentModel;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        /// <summary>The add-in wide look and feel that controls follow while UseDefaultLookAndFeel is set.</summary>
        public static readonly UserLookAndFeel Default = new UserLookAndFeel();

        private string _skinName;

        public UserLookAndFeel()
        {
            UseDefaultLookAndFeel = true;
        }

        public bool UseDefaultLookAndFeel { get; set; }

        public bool UseWindowsXPTheme { get; set; }

        public string SkinName
        {
            get { return UseDefaultLookAndFeel && this != Default ? Default.SkinName : _skinName; }
            set { _skinName = value; }
        }
    }

    /// <summary>Component that gives access to the add-in wide look and feel.</summary>
    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel() { }

        public DefaultLookAndFeel(IContainer container) { container.Add(this); }

        public UserLookAndFeel LookAndFeel { get { return UserLookAndFeel.Default; } }
    }
}

namespace DevExpress.UserSkins
{
    public static class OfficeSkins
    {
        /// <summary>True once the Office skins are registered for the add-in's controls.</summary>
        public static bool Registered { get; private set; }

        public static void Register()
        {
            Registered = true;
        }
    }
}

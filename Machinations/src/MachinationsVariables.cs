/*
 * Holds shared name constants and a settable components directory path. Reading the path falls
 * back to the default whenever no usable directory is set.
 */
using System.IO;

namespace Machinations
{
    public static class MachinationsVariables
    {
        public const string DefaultComponentsDirectory = "Components/";

        public const string UserComponentInitName     = "InitComponent";
        public const string ComponentTemplate         = "ComponentTemplate";

        public const string CardsInitName = "InitCards";
        public const string CardsTemplate = "CardsTemplate";

        #region Components directory

        private static string m_componentsDirectory;

        public static string ComponentsDirectory
        {
            // Checked on every read, so a path that was set but later removed from disk, or was
            // never an existing directory, reads back as "Components/" while the stored value
            // stays unchanged.
            get => (string.IsNullOrEmpty(m_componentsDirectory) || !Directory.Exists(m_componentsDirectory)) ? DefaultComponentsDirectory : m_componentsDirectory;
            set
            {
                if (m_componentsDirectory != value)
                {
                    m_componentsDirectory = value;
                }
            }
        }

        #endregion
    }
}

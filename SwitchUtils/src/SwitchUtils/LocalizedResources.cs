/*
 * Exposes one shared static UtilsL10n instance through a property, so every LocalizedResources
 * object returns that same instance.
 */
using SwitchUtils.Resources;

namespace SwitchUtils
{
    public class LocalizedResources
    {
        private static UtilsL10n localizedresources = new UtilsL10n();

        public LocalizedResources() { }

        public UtilsL10n Localizedresources
        {
            get { return localizedresources; }
        }
    }
}

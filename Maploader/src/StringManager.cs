/*
 * Holds one StringResources instance behind a settable property.
 */
using Maploader.Resources.Lang;

namespace Maploader
{
    public class StringManager
    {
        public StringManager()
        {
            Strings = new StringResources();
        }

        public StringResources Strings { get; set; }
    }
}

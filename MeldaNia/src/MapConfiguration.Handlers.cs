using System.Windows;

namespace MeldaNia
{
    /// <summary>
    /// The part of the configuration that ties it to its map's bridge, and the change handlers
    /// of the settings that have no equivalent in the bridge: they only raise their events.
    /// </summary>
    public partial class MapConfiguration
    {
        /// <summary>
        /// The configuration of one map, created by the map with its bridge.
        /// </summary>
        internal MapConfiguration(MapCOMBridgeWrapper mapCOMBridge)
        {
            this.mapCOMBridge = mapCOMBridge;
        }

        private void OnPedestrianFeatureVisibilityChanged(DependencyPropertyChangedEventArgs e)
        {
            PedestrianFeatureVisibilityChanged?.Invoke(this, e);
        }

        private void OnCategoriesVisibilityChanged(DependencyPropertyChangedEventArgs e)
        {
            CategoriesVisibilityChanged?.Invoke(this, e);
        }

        private void OnTrafficEventsVisibilityChanged(DependencyPropertyChangedEventArgs e)
        {
            TrafficEventsVisibilityChanged?.Invoke(this, e);
        }

        private void OnSafetySpotsVisibilityChanged(DependencyPropertyChangedEventArgs e)
        {
            SafetySpotsVisibilityChanged?.Invoke(this, e);
        }

        private void On3DLandmarksVisibilityChanged(DependencyPropertyChangedEventArgs e)
        {
            ThreeDLandmarksVisibilityChanged?.Invoke(this, e);
        }

        private void OnSchemeChanged(DependencyPropertyChangedEventArgs e)
        {
            SchemeChanged?.Invoke(this, e);
        }
    }
}

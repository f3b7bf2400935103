/*
 * Declares an empty class whose constructor does nothing.
 */
namespace CustomerPortal.Modules.CustomerPortal.Components
{
    public class FeatureController
    {
        public FeatureController() { }
    }
}

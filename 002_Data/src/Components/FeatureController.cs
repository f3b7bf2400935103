/*
 * Declares a class with an empty public constructor and no other members.
 */
using System.Security.Cryptography;

namespace CustomerPortalAdmin.Modules.CustomerPortalAdmin.Components
{
    public class FeatureController
    { 
        public FeatureController()
        {
        }
    }
}

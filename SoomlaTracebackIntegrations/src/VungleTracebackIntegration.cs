/*
 * Describes the Vungle integration to the base traceback integration. A single instance, created
 * on first use, reports fixed names, a version and the paths of its two native libraries.
 */
using UnityEngine;

namespace Soomla.Traceback.Integrations {
    public class VungleTracebackIntegration : NativeTracebackIntegration {
        private const string TAG = "SoomlaTraceback VungleIntegration";
        private static VungleTracebackIntegration instance = null;
        /// <summary>
        /// Built on the first read and returned unchanged after that.
        /// </summary>
        private static VungleTracebackIntegration Instance {
            get {
                if (instance == null) {
                    instance = new VungleTracebackIntegration();
                }
                return instance;
            }
        }
        /// <summary>
        /// Private, so code outside this class can only reach an object through Instance.
        /// </summary>
        private VungleTracebackIntegration() { }

        public override string GetIntegrationName() {
            return "vungle";
        }
        
        public override string GetIntegrationDisplayName() {
            return "Vungle";
        }
        
        public override string GetIntegrationVersion() {
            return "3.5.2";
        }
        
        /// <summary>
        /// Each call builds a new array, so a caller can change it without affecting later calls.
        /// </summary>
        public override string[] GetDependencies() {
            return new string[]{
                "Plugins/iOS/SoomlaTraceback/libVungleTracebackIntegration.a",
                "Plugins/Android/SoomlaTraceback/libs/VungleTracebackIntegration.jar"
            };
        }
        
        public override string GetiOSClassName() {
            return "";
        }
        
        public override string GetAndroidClassName() {
            return "";
        }
    }
}
